using System;
using LorraVo.Core.Services.Configuration;
using LorraVo.Services.CommandLine;
using Calsafen.RaySuite.Common.Core.Services;

namespace LorraVo.Core.Services.RayFlow
{
    /// <summary>
    /// Implements <see cref="IRayFlowUrlResolver"/>.
    /// </summary>
    public class RayFlowUrlResolver : IRayFlowUrlResolver
    {
        ///<summary>
        /// ServerUrl.
        ///</summary>
        private readonly string serverUrl;

        /// <summary>
        /// Initializes a new instance of the <see cref="RayFlowUrlResolver"/> class.
        /// </summary>
        /// <param name="serverConfigurator">The configuration action for RayFlow Server</param>
        public RayFlowUrlResolver(Action serverConfigurator)
        {
            // A null, empty or whitespace-only command-line URL falls back to the configured one.
            // The choice is made once here, so later changes to either source are not seen.
            this.serverUrl = string.IsNullOrWhiteSpace(CommandLineService.Instance.RayFlowUrl) ? ConfigurationService.Instance.RayFlowUrl : CommandLineService.Instance.RayFlowUrl;
            this.ServerConfigurator = serverConfigurator;
        }

        /// <summary>
        /// Gets the server configurator.
        /// </summary>
        public Action ServerConfigurator { get; private set; }

        /// <summary>
        /// Gets the RayFlow server URL from the command line or the configuration.
        /// </summary>
        /// <returns>The RayFlow URL.</returns>
        public string GetRayFlowServerUrl()
        {
            return this.serverUrl;
        }
    }
}

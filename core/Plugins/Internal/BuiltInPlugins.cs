using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Calsafen.RaySuite.Common.Localization.Localization;
using Calsafen.RaySuite.Common.RayFlow.Helpers;
using LorraVo.Core.Helpers;
using LorraVo.Data.Definition.Element;
using LorraVo.Data.Definition.Plugin;
using LorraVo.Plugins.Model.Parameter;
using LorraVo.Plugins.Services;

namespace LorraVo.Plugins.Internal
{
    /// <summary>
    /// The program's built-in plug-ins.
    /// </summary>
    internal static class BuiltInPlugins
    {
        public const string RayFlowPlugin = "BuiltIn_RayFlow";

        /// <summary>The package id the viewer fills when a RayFlow package is assigned (empty: the connector's current package).</summary>
        public const string PackageIdParameter = "RayFlow_Package_Id";

        public const string FileParameter = "File";

        public static List<IPlugin> Create()
        {
            var rayFlow = new InternalPlugin { Name = RayFlowPlugin, Version = "1.0", Type = PluginType.Workflow };
            var upload = new InternalFunction(rayFlow, "UploadFile", UploadFile)
            {
                AllowedElementType = ElementType.Checkpoint,
                ExpectedRuntime = ExpectedRuntime.Long
            };
            upload.Parameters.Add(new StringParameter { Name = PackageIdParameter, IsOptional = true });
            upload.Parameters.Add(new MultiStringParameter { Name = FileParameter });
            return new List<IPlugin> { rayFlow };
        }

        /// <summary>
        /// Makes the package of the id the connector's current package and uploads the file (a resource file of the
        /// checklist, or a full path) into it; answers "true".
        /// </summary>
        private static string UploadFile(IDictionary<string, string> parameters)
        {
            var connector = PluginService.Instance.RayFlowConnectorService;
            if (connector == null || !connector.IsAuthenticated)
            {
                throw new InvalidOperationException(LocalizationHelper.GetLocalizedString("LorraVo", "RayFlowNotConnected"));
            }
            var id = parameters[PackageIdParameter];
            var project = connector.PreferredProject;
            var package = string.IsNullOrEmpty(id) ? connector.CurrentPackage
                : project == null ? null : AsyncHelper.RunSync(() => project.GetTaskAsync(id, CancellationToken.None));
            if (package == null)
            {
                throw new InvalidOperationException(string.Format(LocalizationHelper.GetLocalizedString("LorraVo", "RayFlowPackageNotFound"), id));
            }
            connector.CurrentPackage = package;
            connector.PushFileToRayflow(Path.Combine(DirectoryHelper.ResourcesDirectory, parameters[FileParameter]), package, null);
            return bool.TrueString;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using log4net;

namespace LorraVo.Plugins.Services
{
    /// <summary>
    /// The PowerShell that runs the PowerShell plug-ins (hosted in-process).
    /// </summary>
    public interface IPowerShellService
    {
        /// <summary>The version of the PowerShell; throws when it cannot run.</summary>
        Version GetPowerShellVersion();

        /// <summary>
        /// Runs a test script: the PowerShell major version, or 0 when it cannot run (the reason is added to the messages).
        /// </summary>
        int ExecutionCheck(ref List<string> messages);
    }

    /// <summary>
    /// The in-process PowerShell of Microsoft.PowerShell.SDK.
    /// </summary>
    public class PowerShellService : IPowerShellService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PowerShellService));

        private PowerShellService()
        {
        }

        public static PowerShellService Instance { get; } = new PowerShellService();

        public Version GetPowerShellVersion()
        {
            using (var shell = System.Management.Automation.PowerShell.Create())
            {
                var version = (SemanticVersion)shell.AddScript("$PSVersionTable.PSVersion").Invoke().Single().BaseObject;
                return new Version(version.Major, version.Minor, version.Patch);
            }
        }

        public int ExecutionCheck(ref List<string> messages)
        {
            messages ??= new List<string>();
            try
            {
                return this.GetPowerShellVersion().Major;
            }
            catch (Exception ex)
            {
                Log.Warn("PowerShell cannot run.", ex);
                messages.Add(ex.Message);
                return 0;
            }
        }
    }
}

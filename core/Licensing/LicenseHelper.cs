using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorraVo.License;
using LorraVo.Plugins;
using LorraVo.Plugins.Internal;
using LorraVo.Plugins.PowerShell;

namespace LorraVo.Core.Services.Licensing
{
    /// <summary>
    /// The licence questions of the program, answered from <see cref="LicenseService"/>.
    /// </summary>
    public static class LicenseHelper
    {
        /// <summary>The licence data naming the licensed plug-in DLLs (separated by ';').</summary>
        public const string LicensedDllsData = "LicensedDlls";

        /// <summary>
        /// With the product licence: a built-in plug-in is licensed, a PowerShell plug-in by the PowerShell term, a DLL
        /// plug-in when the licence names its DLL.
        /// </summary>
        public static bool IsPluginLicensed(IPlugin plugin)
        {
            if (!IsPluginLicenseValid)
            {
                return false;
            }
            switch (plugin)
            {
                case InternalPlugin _:
                    return true;
                case PowerShellPlugin _:
                    return HasTerm(Terms.PowerShell);
                default:
                    return LicensedDlls.Contains(Path.GetFileName(plugin.GetType().Assembly.Location), StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>The product licence is there.</summary>
        public static bool IsPluginLicenseValid => LicenseService.Instance.LorraVoLicense != null;

        public static bool RayFlowConnectivityEnabled => HasTerm(Terms.RayFlow);

        public static bool VirtualMachinesEnabled => HasTerm(Terms.VirtualMachines);

        public static bool SigningEnabled => HasTerm(Terms.Signing);

        /// <summary>The plug-in DLLs the licence names.</summary>
        public static List<string> LicensedDlls =>
            (LicenseService.Instance.GetLicenseData<string>(LicensedDllsData) ?? string.Empty)
                .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

        private static bool HasTerm(string term)
        {
            var license = LicenseService.Instance.LorraVoLicense;
            return license != null && license.Terms.HasTerm(term);
        }
    }
}

// Stand-in for the vendor's Calsafen.RaySuite.Common library: finds an installed product in the Windows uninstall registry.
using System;
using Microsoft.Win32;

namespace Calsafen.RaySuite.Common.Interop
{
    /// <summary>
    /// An installed product.
    /// </summary>
    public class ProductInfo
    {
        public ProductInfo(string name, string version, string installDir)
        {
            this.Name = name;
            this.Version = version;
            this.InstallDir = installDir;
        }

        public string Name { get; private set; }

        public string Version { get; private set; }

        public string InstallDir { get; private set; }
    }

    /// <summary>
    /// Looks products up among the installed programs.
    /// </summary>
    public class ProductBrowser
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// The installed product of that display name (and version and publisher, where given); null when there is
        /// none, and on other systems than Windows.
        /// </summary>
        public ProductInfo GetProductInfo(string name, string version, string publisher)
        {
            if (!OperatingSystem.IsWindows())
            {
                return null;
            }

            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (var uninstall = root.OpenSubKey(UninstallKey))
                {
                    foreach (var subKeyName in uninstall?.GetSubKeyNames() ?? new string[0])
                    {
                        using (var key = uninstall.OpenSubKey(subKeyName))
                        {
                            if (key != null && key.GetValue("DisplayName") as string == name
                                && (version == null || key.GetValue("DisplayVersion") as string == version)
                                && (publisher == null || key.GetValue("Publisher") as string == publisher))
                            {
                                return new ProductInfo(name, key.GetValue("DisplayVersion") as string, key.GetValue("InstallLocation") as string);
                            }
                        }
                    }
                }
            }

            return null;
        }
    }
}

// Stand-in for the vendor's Calsafen.RaySuite.Common library: the stored virtual machine definitions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace Calsafen.RaySuite.Common.VirtualMachines.Services
{
    public interface IVirtualMachinesConfigurationService
    {
        IEnumerable<VirtualMachineConfiguration> GetMachineConfigurations();

        void SaveMachineConfigurations(IEnumerable<VirtualMachineConfiguration> configurations);
    }

    /// <summary>
    /// Keeps the definitions as JSON in shared_VirtualMachines.json of a config directory.
    /// </summary>
    public class VirtualMachinesConfigurationService : IVirtualMachinesConfigurationService
    {
        /// <summary>
        /// Uses %AppData%\&lt;entry assembly name&gt;.
        /// </summary>
        public VirtualMachinesConfigurationService()
            : this(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name))
        {
        }

        public VirtualMachinesConfigurationService(string configDirectory)
        {
            this.FilePath = Path.Combine(configDirectory, "shared_VirtualMachines.json");
        }

        public string FilePath { get; private set; }

        public IEnumerable<VirtualMachineConfiguration> GetMachineConfigurations()
        {
            return File.Exists(this.FilePath)
                ? JsonSerializer.Deserialize<List<VirtualMachineConfiguration>>(File.ReadAllText(this.FilePath))
                : new List<VirtualMachineConfiguration>();
        }

        public void SaveMachineConfigurations(IEnumerable<VirtualMachineConfiguration> configurations)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(this.FilePath));
            File.WriteAllText(this.FilePath, JsonSerializer.Serialize(configurations.ToList(), new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}

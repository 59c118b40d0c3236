// Stand-in for the vendor's Calsafen.RaySuite.Common library: a virtual machine taken into use.
using Calsafen.RaySuite.Common.VirtualMachines.API.Core;

namespace Calsafen.RaySuite.Common.VirtualMachines.Domain
{
    /// <summary>
    /// A configured machine with its host API object.
    /// </summary>
    public class VirtualMachineEntry
    {
        public VirtualMachineEntry(VirtualMachineConfiguration configuration, IVirtualMachine instance)
        {
            this.Configuration = configuration;
            this.Instance = instance;
        }

        public VirtualMachineConfiguration Configuration { get; private set; }

        public IVirtualMachine Instance { get; private set; }

        /// <summary>
        /// True while the machine is in use and its guest is initialised.
        /// </summary>
        public bool IsRunning { get; internal set; }
    }
}

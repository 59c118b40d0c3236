// Stand-in for the vendor's Calsafen.RaySuite.Common library: a stored virtual machine definition.
namespace Calsafen.RaySuite.Common.VirtualMachines
{
    /// <summary>
    /// One virtual machine definition.
    /// </summary>
    public class VirtualMachineConfiguration
    {
        public string Name { get; set; }

        /// <summary>
        /// Where the machine is reached. For the stand-in host: the local folder that holds the guest's
        /// file system (blank: a folder under the temp directory).
        /// </summary>
        public string Connection { get; set; }

        /// <summary>
        /// The program in the guest is to run elevated.
        /// </summary>
        public bool RunAsAdmin { get; set; }
    }
}

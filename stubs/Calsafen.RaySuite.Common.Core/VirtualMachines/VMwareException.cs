// Stand-in for the vendor's Calsafen.RaySuite.Common library: the error of the VMware host API.
using System;

namespace Calsafen.RaySuite.Common.VirtualMachines.API.Vmware.Exceptions
{
    /// <summary>
    /// A host API operation on a virtual machine failed.
    /// </summary>
    public class VMwareException : Exception
    {
        public VMwareException(string message)
            : base(message)
        {
        }

        public VMwareException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

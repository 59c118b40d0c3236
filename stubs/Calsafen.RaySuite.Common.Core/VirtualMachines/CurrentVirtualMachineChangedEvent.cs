// Stand-in for the vendor's Calsafen.RaySuite.Common library: the event raised when the machine in use changes.
using Calsafen.RaySuite.Common.Practises.EventAggregator;
using Calsafen.RaySuite.Common.VirtualMachines.Domain;

namespace Calsafen.RaySuite.Common.VirtualMachines.Events
{
    /// <summary>
    /// Published by VirtualMachineServiceBase when a machine is taken into use or released.
    /// </summary>
    public class CurrentVirtualMachineChangedEvent : PubSubEvent<CurrentVirtualMachineChangedEventPayLoad>
    {
    }

    public class CurrentVirtualMachineChangedEventPayLoad
    {
        public CurrentVirtualMachineChangedEventPayLoad(VirtualMachineEntry currentMachine)
        {
            this.CurrentMachine = currentMachine;
        }

        /// <summary>
        /// The machine now in use, or null when none is.
        /// </summary>
        public VirtualMachineEntry CurrentMachine { get; private set; }
    }
}

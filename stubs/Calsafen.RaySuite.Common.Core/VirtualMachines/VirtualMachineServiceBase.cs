// Stand-in for the vendor's Calsafen.RaySuite.Common library: the service that takes a virtual machine into use and
// hosts the remoting server its guest connects back to.
using System;
using System.Threading;
using System.Threading.Tasks;
using Calsafen.RaySuite.Common.Interop.Remoting.Facade;
using Calsafen.RaySuite.Common.Practises.EventAggregator;
using Calsafen.RaySuite.Common.VirtualMachines.API.Vmware.Exceptions;
using Calsafen.RaySuite.Common.VirtualMachines.API.Vmware.Workstation;
using Calsafen.RaySuite.Common.VirtualMachines.Domain;
using Calsafen.RaySuite.Common.VirtualMachines.Events;

namespace Calsafen.RaySuite.Common.VirtualMachines.Services
{
    /// <summary>
    /// Holds at most one machine in use, with the server of that use.
    /// </summary>
    public abstract class VirtualMachineServiceBase
    {
        private readonly IEventAggregator eventAggregator;

        private readonly object sync = new object();

        private VirtualMachineEntry machineInUse;

        protected VirtualMachineServiceBase(IVirtualMachinesConfigurationService configurationService, IEventAggregator eventAggregator)
        {
            this.MachineConfigurationService = configurationService;
            this.eventAggregator = eventAggregator;
        }

        public IVirtualMachinesConfigurationService MachineConfigurationService { get; private set; }

        /// <summary>
        /// The started server of the machine in use; null when none is in use.
        /// </summary>
        public PackagingSuiteServerBase Server { get; private set; }

        public VirtualMachineEntry GetVirtualMachineInUse()
        {
            return this.machineInUse;
        }

        /// <summary>
        /// Releases the machine in use. With inUse it then takes the given machine into use: starts a server from
        /// CreateServer, initialises the guest through the hooks, and returns the server (null after a release).
        /// Publishes CurrentVirtualMachineChangedEvent. A failed initialisation stops the server and throws.
        /// </summary>
        public Task<PackagingSuiteServerBase> SetVirtualMachineInUseAsync(VirtualMachineConfiguration configuration, bool inUse, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                lock (this.sync)
                {
                    if (this.machineInUse != null)
                    {
                        this.machineInUse.IsRunning = false;
                        this.machineInUse = null;
                    }

                    this.Server?.Stop();
                    this.Server = null;

                    var entry = inUse ? new VirtualMachineEntry(configuration, new WorkstationVirtualMachine(configuration)) : null;
                    if (entry != null)
                    {
                        this.Server = this.CreateServer();
                        this.Server.Start();
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            if (!this.OnGuestInitializing(entry) || !this.OnGuestInitialized(entry))
                            {
                                throw new VMwareException("The guest of " + configuration.Name + " was not initialised.");
                            }
                        }
                        catch
                        {
                            this.Server.Stop();
                            this.Server = null;
                            throw;
                        }

                        entry.IsRunning = true;
                        this.machineInUse = entry;
                    }

                    this.eventAggregator.GetEvent<CurrentVirtualMachineChangedEvent>().Publish(new CurrentVirtualMachineChangedEventPayLoad(entry));
                    return this.Server;
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Creates the server that the guest connects back to.
        /// </summary>
        protected abstract PackagingSuiteServerBase CreateServer();

        /// <summary>
        /// Prepares the guest (deploys the program); the server is already listening.
        /// </summary>
        protected abstract bool OnGuestInitializing(VirtualMachineEntry virtualMachine, Action<int> progressCallback = null);

        /// <summary>
        /// Called after OnGuestInitializing succeeded.
        /// </summary>
        protected abstract bool OnGuestInitialized(VirtualMachineEntry virtualMachine);
    }
}

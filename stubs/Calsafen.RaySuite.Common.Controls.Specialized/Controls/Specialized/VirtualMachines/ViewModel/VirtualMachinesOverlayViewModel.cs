// Stand-in for the vendor's Calsafen.RaySuite.Common.Controls.Specialized library: the chooser of the virtual machine to run on.
using System;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Calsafen.RaySuite.Common.Core.Services;
using Calsafen.RaySuite.Common.Practises.Mvvm;
using Calsafen.RaySuite.Common.VirtualMachines;
using Calsafen.RaySuite.Common.VirtualMachines.Services;

namespace Calsafen.RaySuite.Common.Controls.Specialized.VirtualMachines.ViewModel
{
    /// <summary>
    /// Takes the chosen machine into use or releases the one in use, then closes (CloseHandler);
    /// where editing is allowed, edit mode changes the stored definitions.
    /// </summary>
    public class VirtualMachinesOverlayViewModel : NotifyPropertyChangedImpl
    {
        private readonly VirtualMachineServiceBase service;

        private readonly IMessageBoxService messageBoxService;

        private bool isInEditMode;

        private bool isBusy;

        private ICommand useCommand;

        private ICommand releaseCommand;

        private ICommand editCommand;

        private ICommand saveCommand;

        private ICommand closeCommand;

        public VirtualMachinesOverlayViewModel(VirtualMachineServiceBase service, IMessageBoxService messageBoxService, bool canEdit)
        {
            this.service = service;
            this.messageBoxService = messageBoxService;
            this.CanEdit = canEdit;
            this.Editor = new VirtualMachinesEditorViewModel(messageBoxService);
        }

        public Action CloseHandler { get; set; }

        public bool CanEdit { get; private set; }

        /// <summary>
        /// The machines and the selected one.
        /// </summary>
        public VirtualMachinesEditorViewModel Editor { get; private set; }

        /// <summary>
        /// The name of the machine in use; null when none is.
        /// </summary>
        public string MachineInUse
        {
            get { return this.service.GetVirtualMachineInUse()?.Configuration.Name; }
        }

        public bool IsInEditMode
        {
            get { return this.isInEditMode; }
            private set
            {
                this.isInEditMode = value;
                this.RaisePropertyChanged(nameof(this.IsInEditMode));
            }
        }

        public ICommand UseCommand
        {
            get { return this.useCommand ?? (this.useCommand = new RelayCommand(p => this.SetInUse(this.Editor.SelectedMachine, true), p => !this.isBusy && !this.IsInEditMode && this.Editor.SelectedMachine != null)); }
        }

        public ICommand ReleaseCommand
        {
            get { return this.releaseCommand ?? (this.releaseCommand = new RelayCommand(p => this.SetInUse(null, false), p => !this.isBusy && !this.IsInEditMode && this.MachineInUse != null)); }
        }

        public ICommand EditCommand
        {
            get { return this.editCommand ?? (this.editCommand = new RelayCommand(p => this.IsInEditMode = true, p => this.CanEdit && !this.isBusy && !this.IsInEditMode)); }
        }

        public ICommand SaveCommand
        {
            get
            {
                return this.saveCommand ?? (this.saveCommand = new RelayCommand(p =>
                {
                    this.service.MachineConfigurationService.SaveMachineConfigurations(this.Editor.Machines);
                    this.Initialize();
                }, p => this.IsInEditMode));
            }
        }

        /// <summary>
        /// Leaves edit mode without saving, or closes.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return this.closeCommand ?? (this.closeCommand = new RelayCommand(p =>
                {
                    if (this.IsInEditMode)
                    {
                        this.Initialize();
                    }
                    else
                    {
                        this.CloseHandler?.Invoke();
                    }
                }, p => !this.isBusy));
            }
        }

        /// <summary>
        /// Loads the stored machines and selects the one in use.
        /// </summary>
        public void Initialize()
        {
            this.IsInEditMode = false;
            this.Editor.Load(this.service.MachineConfigurationService);
            this.Editor.SelectedMachine = this.Editor.Machines.FirstOrDefault(m => m.Name == this.MachineInUse) ?? this.Editor.Machines.FirstOrDefault();
            this.RaisePropertyChanged(nameof(this.MachineInUse));
        }

        private async void SetInUse(VirtualMachineConfiguration machine, bool inUse)
        {
            this.isBusy = true;
            try
            {
                await this.service.SetVirtualMachineInUseAsync(machine, inUse, CancellationToken.None);
                this.CloseHandler?.Invoke();
            }
            catch (Exception ex)
            {
                this.messageBoxService.ShowErrorMessage(ex);
            }
            finally
            {
                this.isBusy = false;
                this.RaisePropertyChanged(nameof(this.MachineInUse));
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }
}

// Stand-in for the vendor's Calsafen.RaySuite.Common.Controls.Specialized library: the editor of the virtual machine definitions.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using Calsafen.RaySuite.Common.Core.Services;
using Calsafen.RaySuite.Common.Practises.Mvvm;
using Calsafen.RaySuite.Common.VirtualMachines;
using Calsafen.RaySuite.Common.VirtualMachines.Services;

namespace Calsafen.RaySuite.Common.Controls.Specialized.VirtualMachines.ViewModel
{
    /// <summary>
    /// Edits the machine definitions in memory; IsChanged compares them with the loaded ones.
    /// </summary>
    public class VirtualMachinesEditorViewModel : NotifyPropertyChangedImpl
    {
        private readonly IMessageBoxService messageBoxService;

        private string loaded = "[]";

        private VirtualMachineConfiguration selectedMachine;

        private ICommand addCommand;

        private ICommand removeCommand;

        public VirtualMachinesEditorViewModel(IMessageBoxService messageBoxService)
        {
            this.messageBoxService = messageBoxService;
        }

        public ObservableCollection<VirtualMachineConfiguration> Machines { get; } = new ObservableCollection<VirtualMachineConfiguration>();

        public VirtualMachineConfiguration SelectedMachine
        {
            get { return this.selectedMachine; }
            set
            {
                this.selectedMachine = value;
                this.RaisePropertyChanged(nameof(this.SelectedMachine));
            }
        }

        public bool IsChanged
        {
            get { return JsonSerializer.Serialize(this.Machines) != this.loaded; }
        }

        public ICommand AddCommand
        {
            get
            {
                return this.addCommand ?? (this.addCommand = new RelayCommand(p =>
                {
                    this.Machines.Add(new VirtualMachineConfiguration { Name = "Machine " + (this.Machines.Count + 1) });
                    this.SelectedMachine = this.Machines[this.Machines.Count - 1];
                }));
            }
        }

        public ICommand RemoveCommand
        {
            get { return this.removeCommand ?? (this.removeCommand = new RelayCommand(p => this.Machines.Remove(this.SelectedMachine), p => this.SelectedMachine != null)); }
        }

        /// <summary>
        /// Replaces the machines with the stored ones; a store that cannot be read is reported and gives none.
        /// </summary>
        public Task Load(IVirtualMachinesConfigurationService configurationService)
        {
            this.Machines.Clear();
            try
            {
                foreach (var machine in configurationService.GetMachineConfigurations())
                {
                    this.Machines.Add(machine);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException)
            {
                this.messageBoxService.ShowErrorMessage(ex);
            }

            this.loaded = JsonSerializer.Serialize(this.Machines);
            return Task.CompletedTask;
        }
    }
}

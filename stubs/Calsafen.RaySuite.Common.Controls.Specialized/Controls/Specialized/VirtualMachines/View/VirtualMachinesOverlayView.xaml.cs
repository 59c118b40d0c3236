// Stand-in for the vendor's Calsafen.RaySuite.Common.Controls.Specialized library: the view of the virtual machine chooser.
using System.Windows.Controls;

namespace Calsafen.RaySuite.Common.Controls.Specialized.VirtualMachines.View
{
    /// <summary>
    /// Shows a <see cref="ViewModel.VirtualMachinesOverlayViewModel"/>.
    /// </summary>
    public partial class VirtualMachinesOverlayView : UserControl
    {
        public VirtualMachinesOverlayView()
        {
            this.InitializeComponent();
        }
    }
}

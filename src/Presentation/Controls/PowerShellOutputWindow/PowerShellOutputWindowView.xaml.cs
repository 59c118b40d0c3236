/*
 * A window for PowerShell informational records. After building its XAML content, the constructor
 * wraps the given list in a PowerShellOutputWindowViewModel and sets it as the DataContext, so all
 * displayed data comes from that view model.
 */
using System.Collections.Generic;
using LorraVo.Presentation.Controls.LicenseDetailsControl;
using Calsafen.RaySuite.Common.Controls.Shell;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Calsafen.RaySuite.Common.Localization;
using System.Management.Automation;

namespace LorraVo.Presentation.Controls.PowerShellOutputWindow
{
    /// <summary>
    /// Interaktionslogik für PowerShellOutputWindowView.xaml
    /// </summary>
    public partial class PowerShellOutputWindowView : RayWindow
    {
        
        public PowerShellOutputWindowView(List<InformationalRecord> streams )
        {
            InitializeComponent();

            DataContext = new PowerShellOutputWindowViewModel(streams);

        }
    }
}

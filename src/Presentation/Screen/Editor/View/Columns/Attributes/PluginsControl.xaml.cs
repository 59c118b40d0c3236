using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Calsafen.RaySuite.Common.PresentationFramework;

namespace LorraVo.Presentation.Screen.Editor.View.Columns.Attributes
{
    /// <summary>
    /// Interaction logic for PluginsControl.xaml
    /// </summary>
    public partial class PluginsControl : RayScreenControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PluginsControl" /> class.
        /// </summary>
        public PluginsControl()
        {
            // Loads PluginsControl.xaml; named child elements can only be used after this call.
            InitializeComponent();
        }
    }
}

/*
 * Hosts the description editor. It also provides a template selector that gives elements and
 * groups the description template with hints, and gives every other item type nothing.
 */
using LorraVo.Presentation.Checklist.ViewModel;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using System.Windows;
using System.Windows.Controls;
using Calsafen.RaySuite.Common;
using Calsafen.RaySuite.Common.PresentationFramework;

namespace LorraVo.Presentation.Screen.Editor.View.Columns.Attributes.Properties
{
    /// <summary>
    /// Interaktionslogik für Description.xaml
    /// </summary>
    public partial class Description : RayScreenControl
    {
        public Description()
        {
            InitializeComponent();
        }
    }

    public class DescriptionTemplate : DataTemplateSelector
    {
        public DataTemplate DescriptionWithHintsTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Any other item, including null, gets null back, so the selector chooses no template for
        /// it.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is BaseElementViewModel || item is GroupViewModel)
            {
                return DescriptionWithHintsTemplate;
            }
            return null;
        }
    }
}

/*
 * Code-behind for a footer screen control whose constructor only loads the content defined in its
 * XAML.
 */
using Calsafen.RaySuite.Common.PresentationFramework;

namespace LorraVo.Presentation.Screen.Editor.View.Columns.Elements
{
    /// <summary>
    /// Interaktionslogik für FooterControl.xaml
    /// </summary>
    public partial class FooterControl : RayScreenControl
    {
        public FooterControl()
        {
            InitializeComponent();
        }
    }
}

// Stand-in for the vendor's Calsafen.RaySuite.Common.Controls.Specialized library: the search field.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Calsafen.RaySuite.Common.Controls.SearchBox
{
    /// <summary>
    /// A text box whose Text reaches its binding on every keystroke, so the search follows the
    /// typing.
    /// </summary>
    public class SearchBoxControl : TextBox
    {
        static SearchBoxControl()
        {
            TextProperty.OverrideMetadata(typeof(SearchBoxControl), new FrameworkPropertyMetadata(
                string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, null, true, UpdateSourceTrigger.PropertyChanged));
        }
    }
}

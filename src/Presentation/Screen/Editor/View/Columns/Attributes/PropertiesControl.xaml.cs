/*
 * Checks a new display name for an option label. The name must be non-empty and must differ, using
 * an ordinal case-sensitive comparison, from every other option of the same parent. Failures set
 * IsValid to false with a localized message.
 */
using LorraVo.Presentation.Screen.Editor.ViewModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Calsafen.RaySuite.Common;
using Calsafen.RaySuite.Common.PresentationFramework;
using Calsafen.RaySuite.Common.Controls.ContentEditor;
using Calsafen.RaySuite.Common.Localization;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using LorraVo.Locale.Strings;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using LorraVo.Presentation.Screen.Editor.View.Columns.Attributes.Properties;
using LorraVo.Data;

namespace LorraVo.Presentation.Screen.Editor.View.Columns.Attributes
{
    /// <summary>
    /// Interaction logic for PropertiesControl.xaml
    /// </summary>
    public partial class PropertiesControl : RayScreenControl
    {
        public PropertiesControl()
        {
            InitializeComponent();
        }

        private void display_Validating(object sender, RoutedEventArgs e)
        {
            var validateEventArgs = (ValidatingRoutedEventArgs)e;
            var editor = (ContentEditorControl)sender;
            var option = (OptionLabel)editor.DataContext;
            // The parent holds the full list of option names that the uniqueness check compares
            // against.
            var parent = option.GetParent();
            var currentValue = (string)validateEventArgs.Value;
            // Both checks always run, and neither one sets IsValid back to true. When both fail,
            // the not-unique message written later is the one left in Error.
            if (string.IsNullOrEmpty(currentValue))
            {
                validateEventArgs.IsValid = false;
                validateEventArgs.Error = Calsafen.RaySuite.Common.Localization.Localization.LocalizationHelper.GetLocalizedString(CommonStrings.General, CommonStrings.Validation_Display_NotEmpty);
            }
            // The label's current name is excluded so that re-entering it passes. For example,
            // with options "Yes" and "No", editing "Yes" to "No" fails, while keeping "Yes"
            // succeeds.
            var otherOptions = parent.Options.Where(x => x != option.DisplayName);
            if (otherOptions.Any(x=> string.Equals(currentValue , x, System.StringComparison.Ordinal)))
            {
                validateEventArgs.IsValid = false;
                validateEventArgs.Error = Calsafen.RaySuite.Common.Localization.Localization.LocalizationHelper.GetLocalizedString(CommonStrings.General, CommonStrings.Validation_Display_NotUnique);
            }
        }
    }
}

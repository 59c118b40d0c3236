/*
 * Validates a new element id typed into the content editor. It hands the value to IsValidElementId
 * on the BaseElementViewModel in the DataContext and copies the verdict and error message onto the
 * validating event args.
 */
using LorraVo.Presentation.Checklist.ViewModel;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using LorraVo.Presentation.Screen.Editor.ViewModel;
using System.Windows;
using Calsafen.RaySuite.Common;
using Calsafen.RaySuite.Common.PresentationFramework;
using Calsafen.RaySuite.Common.Controls.ContentEditor;

namespace LorraVo.Presentation.Screen.Editor.View.Columns.Attributes.Properties
{
    /// <summary>
    ///     Interaktionslogik für CommonProps.xaml
    /// </summary>
    public partial class CommonProps : RayScreenControl
    {
        public CommonProps()
        {
            InitializeComponent();
        }

        #region ContentEditor

        private void DisplayNameEditor_OnValidating(object sender, RoutedEventArgs e)
        {
            var viewmodel = this.DataContext as BaseElementViewModel;
            var args = e as ValidatingRoutedEventArgs;

            // When the context is not an element or the args are not validating args, the args are
            // left unchanged and the editor's own default applies.
            if (viewmodel == null || args == null)
                return;

            string error;
            // A value that is not a string is passed to the view model as null.
            args.IsValid = viewmodel.IsValidElementId(out error, args.Value as string);
            args.Error = error;
        }

        #endregion ContentEditor
    }
}

/*
 * Handles plugin functions dropped onto the editor's currently selected element, whatever object
 * lies under the pointer. Handle accepts a drop only when it is InsertInto, the first dragged
 * object is a function, and the selected item is an element of a type that function allows. DoDrop
 * then attaches the function, asking before it replaces an existing plugin. DoDrop casts without
 * checks, so it depends on Handle having refused everything else.
 */
using System.Linq;
using static Calsafen.RaySuite.Common.DragDrop.DragAndDropManager;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using LorraVo.Plugins.Model;

namespace LorraVo.Presentation.Screen.Editor.ViewModel.DragDrop
{
    public class PluginDropHandler : IDropHandler
    {
        private readonly EditorViewModel _editorViewModel;

        public PluginDropHandler(EditorViewModel editor)
        {
            _editorViewModel = editor;
        }

        public void Handle(DropInfo dropInfo, DragInfo dragInfo)
        {
            // Any drop type other than InsertInto is refused before the source or the target is
            // examined.
            if (dropInfo.DropType != DropType.InsertInto)
            {
                dropInfo.DropType = DropType.Disallow;
                return;
            }

            var function = dragInfo.DraggedObjects.Cast<object>().FirstOrDefault() as IFunction;
            if (function == null)
            {
                dropInfo.DropType = DropType.Disallow;
                return;
            }

            // The target is the editor's SelectedItem, not dropInfo.DropObject, so the plugin goes
            // to whichever element is selected.
            var dropViewModel = _editorViewModel.SelectedItem as BaseElementViewModel;
            if (dropViewModel == null)
            {
                if (dropInfo.DropType != DropType.None)
                {
                    dropInfo.DropType = DropType.Disallow;
                }
                return;
            }

            // AllowedElementType is a flag mask, and the target's type must be fully inside it.
            // For example, a mask of MultiOption|DataField accepts DataField but refuses
            // Information.
            if ((function.AllowedElementType & dropViewModel.Type) != dropViewModel.Type)
            {
                dragInfo.ToolTip = Calsafen.RaySuite.Common.Localization.Localization.LocalizationHelper.GetLocalizedString(EditorViewModel.RessourceName, "INVALID_PLUGIN_FOR_TARGET_NAME");
                dropInfo.DropType = DropType.Disallow;
            }
        }

        public bool DoDrop(DropInfo dropInfo, DragInfo dragInfo)
        {
            // The direct casts throw InvalidCastException for a source or selection that Handle
            // would have refused.
            var plugin = (IFunction)dragInfo.DraggedObjects.Cast<object>().First();

            var viewModel = (BaseElementViewModel)_editorViewModel.SelectedItem;
            if (viewModel.HasPlugin)
            {
                var oldPluginName = viewModel.BaseElement.Function.PluginName;
                var oldPluginFunction = viewModel.BaseElement.Function.FunctionName;
                var oldPluginVersion = viewModel.BaseElement.Function.PluginVersion;

                var result = _editorViewModel.RayScreen.RayApplication.MessageBoxService.Show(
                    new Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox.MessageBoxTextData(Calsafen.RaySuite.Common.Localization.Localization.LocalizationHelper.GetLocalizedString(EditorViewModel.RessourceName, "MESSAGEBOX_CAPTION_USE_THIS_PLUGIN"), System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxButton.YesNoCancel)
                    {
                        More = string.Format(Calsafen.RaySuite.Common.Localization.Localization.LocalizationHelper.GetLocalizedString(EditorViewModel.RessourceName, "MESSAGEBOX_TEXT_PLUGIN_IS_ALREADY_USED"), oldPluginName, oldPluginVersion, oldPluginFunction),
                        YesCaption = Calsafen.RaySuite.Common.Localization.Localization.LocalizationHelper.GetLocalizedString(EditorViewModel.RessourceName, "MESSAGEBOX_YES_DEFAULT"),
                        NoCaption = Calsafen.RaySuite.Common.Localization.Localization.LocalizationHelper.GetLocalizedString(EditorViewModel.RessourceName, "MESSAGEBOX_NO_CANCEL")
                    });

                // Declining the replacement still returns true and leaves the old plugin in place.
                if (result != System.Windows.MessageBoxResult.Yes)
                {
                    return true;
                }
                viewModel.RemovePlugin();
            }

            viewModel.AddPlugIn(plugin);

            // Raises the editor's header, title, function and inputs properties so their bindings
            // read the values again after the plugin change.
            _editorViewModel.RaisePropertyChanged(() => _editorViewModel.HeaderText);
            _editorViewModel.RaisePropertyChanged(() => _editorViewModel.Title);
            _editorViewModel.RaisePropertyChanged(() => _editorViewModel.Function);
            _editorViewModel.RaisePropertyChanged(() => _editorViewModel.Inputs);

            return true;
        }

    }
}

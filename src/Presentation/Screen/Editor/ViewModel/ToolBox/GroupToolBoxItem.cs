using LorraVo.Data.Definition.Element;
using LorraVo.Locale;
using LorraVo.Presentation.Screen.Editor.ViewModel.ToolBox;
using Calsafen.RaySuite.Common.Localization.Localization;
using Calsafen.RaySuite.Common.Practises.Mvvm;

namespace LorraVo.Presentation.Screen.Editor.ViewModel.ToolBox
{
    /// <summary>
    /// Toolbox entry for the group type Group; ToolBoxGroups lists it under GroupItems,
    /// apart from the four basic element entries.
    /// </summary>
    class GroupToolBoxItem : ToolBoxItem
    {
        public override string DisplayName
        {
            get { return LocalizationHelper.GetLocalizedString("Scope", "checklist_group"); }
        }

        public override ElementType BaseElementType
        {
            get { return ElementType.Group; }
        }
    }
}

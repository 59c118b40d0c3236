using LorraVo.Data.Definition.Element;
using LorraVo.Presentation.Screen.Editor.ViewModel.ToolBox;
using Calsafen.RaySuite.Common.Localization.Localization;

namespace LorraVo.Presentation.Screen.Editor.ViewModel.ToolBox
{
    /// <summary>
    /// Toolbox entry for Checkpoint, labelled by the element_type_1 text; one of
    /// ToolBoxGroups.BasicItems.
    /// </summary>
    class CheckpointToolBoxItem : ToolBoxItem
    {
        public override string DisplayName
        {
            get { return LocalizationHelper.GetLocalizedString("Scope", "element_type_1"); }
        }

        public override ElementType BaseElementType
        {
            get { return ElementType.Checkpoint; }
        }
    }

    /// <summary>
    /// Toolbox entry for Information, labelled by the element_type_2 text; listed first in
    /// ToolBoxGroups.BasicItems.
    /// </summary>
    class InformationToolBoxItem : ToolBoxItem
    {
        public override string DisplayName
        {
            get { return LocalizationHelper.GetLocalizedString("Scope", "element_type_2"); }
        }

        public override ElementType BaseElementType
        {
            get { return ElementType.Information; }
        }
    }

    /// <summary>
    /// Toolbox entry for DataField, labelled by the element_type_4 text; one of
    /// ToolBoxGroups.BasicItems.
    /// </summary>
    class DataFieldToolBoxItem : ToolBoxItem
    {
        public override string DisplayName
        {
            get { return LocalizationHelper.GetLocalizedString("Scope", "element_type_4"); }
        }

        public override ElementType BaseElementType
        {
            get { return ElementType.DataField; }
        }
    }

    /// <summary>
    /// Toolbox entry for MultiOption, labelled by the element_type_8 text; listed last in
    /// ToolBoxGroups.BasicItems.
    /// </summary>
    class MultiOptionToolBoxItem : ToolBoxItem
    {
        public override string DisplayName
        {
            get { return LocalizationHelper.GetLocalizedString("Scope", "element_type_8"); }
        }

        public override ElementType BaseElementType
        {
            get { return ElementType.MultiOption; }
        }
    }
}

using System.Runtime.CompilerServices;
using LorraVo.Data.Definition.Element;
using LorraVo.Presentation.Screen.Editor.ViewModel.ToolBox;
using Calsafen.RaySuite.Common.Localization.Localization;

namespace ElementTypeOneItems
{
    /// <summary>
    /// Toolbox entry for eKontrEl, labelled by the element_type_1 text; one of
    /// ToolBoxGroups.BasicItems.
    /// </summary>
    class OneTypeToolBoxItem : ToolBoxItem
    {
        public override string DisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return LocalizationHelper.GetLocalizedString("Scope", "element_type_1"); }
        }

        public override ElementType BaseElementType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ElementType.eKontrEl; }
        }
    }
}

namespace ElementTypeTwoItems
{
    /// <summary>
    /// Toolbox entry for eInfoEl, labelled by the element_type_2 text; listed first in
    /// ToolBoxGroups.BasicItems.
    /// </summary>
    class TwoTypeToolBoxItem : ToolBoxItem
    {
        public override string DisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return LocalizationHelper.GetLocalizedString("Scope", "element_type_2"); }
        }

        public override ElementType BaseElementType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ElementType.eInfoEl; }
        }
    }
}

namespace ElementTypeFourItems
{
    /// <summary>
    /// Toolbox entry for eEingabeEl, labelled by the element_type_4 text; one of
    /// ToolBoxGroups.BasicItems.
    /// </summary>
    class FourTypeToolBoxItem : ToolBoxItem
    {
        public override string DisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return LocalizationHelper.GetLocalizedString("Scope", "element_type_4"); }
        }

        public override ElementType BaseElementType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ElementType.eEingabeEl; }
        }
    }
}

namespace ElementTypeEightItems
{
    /// <summary>
    /// Toolbox entry for eAuswahlEl, labelled by the element_type_8 text; listed last in
    /// ToolBoxGroups.BasicItems.
    /// </summary>
    class EightTypeToolBoxItem : ToolBoxItem
    {
        public override string DisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return LocalizationHelper.GetLocalizedString("Scope", "element_type_8"); }
        }

        public override ElementType BaseElementType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ElementType.eAuswahlEl; }
        }
    }
}

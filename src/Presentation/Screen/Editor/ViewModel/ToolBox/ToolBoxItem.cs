using LorraVo.Data.Definition.Element;

using Calsafen.RaySuite.Common.Practises.Mvvm;

namespace LorraVo.Presentation.Screen.Editor.ViewModel.ToolBox
{
    /// <summary>
    /// Represents a toolbox item.
    /// </summary>
    abstract class ToolBoxItem : NotifyPropertyChangedImpl
    {
        #region Properties

        /// <summary>
        /// Gets the display text of the item.
        /// </summary>
        public abstract string DisplayName
        {
            // Shown as the entry's label and returned by ToString.
            get;
        }

        /// <summary>
        /// Gets the check element type this toolbox item refers to.
        /// </summary>
        public abstract ElementType BaseElementType
        {
            // Each subclass returns one fixed type; ToolBoxGroups creates one entry per type.
            get;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the text representation of the toolbox item.
        /// </summary>
        /// <returns>Returns the display text of the item.</returns>
        public override string ToString()
        {
            // Lets controls that show the item as plain text display the localized label.
            return DisplayName;
        }

        #endregion
    }
}

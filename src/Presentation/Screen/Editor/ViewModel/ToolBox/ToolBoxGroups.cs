/*
 * Supplies the editor toolbox's entries as two static lists: GroupItems holds the single group
 * entry, and BasicItems holds the four element entries in display order. Each getter builds a new
 * list of new item instances on every read, so callers never share a list. A caller that changes
 * its copy does not affect later reads.
 */
using System.Collections.Generic;
using LorraVo.Presentation.Screen.Editor.ViewModel.ToolBox;

namespace LorraVo.Presentation.Screen.Editor.ViewModel.ToolBox
{
    /// <summary>
    /// Represents a container of toolbox items.
    /// </summary>
    class ToolBoxGroups
    {
        public static IList<ToolBoxItem> GroupItems
        {
            get
            {
                return new List<ToolBoxItem>
                {
                    new GroupToolBoxItem(),
                };
            }
        }

        /// <summary>
        /// Gets the group of basic toolbox items.
        /// </summary>
        public static IList<ToolBoxItem> BasicItems
        {
            get
            {
                return new List<ToolBoxItem>
                {
                    new InformationToolBoxItem(),
                    new DataFieldToolBoxItem(),
                    new CheckpointToolBoxItem(),
                    new MultiOptionToolBoxItem(),
                };
            }
        }
    }
}

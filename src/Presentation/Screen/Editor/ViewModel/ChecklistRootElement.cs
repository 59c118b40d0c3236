/*
 * Presents a collection of groups as a two-level tree model. A null parent stands for the root,
 * which yields the groups, and a group yields its items. Any other object is treated as a leaf.
 */
using System.Collections;
using System.Linq;
using LorraVo.Presentation.Checklist.ViewModel;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using System.Collections.ObjectModel;
using LorraVo.Presentation.Controls.tree;
using LorraVo.Presentation.Screen.Editor.View.Columns;
using LorraVo.Presentation.Controls;

namespace LorraVo.Presentation.Screen.Editor.ViewModel
{
    public class ChecklistRootElement : ITreeModel
    {
        private readonly ObservableCollection<GroupViewModel> groups;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChecklistRootElement"/> class.
        /// </summary>
        public ChecklistRootElement(ObservableCollection<GroupViewModel> groups)
        {
            this.groups = groups;
        }
        public IEnumerable GetChildren(object parent)
        {
            if (parent == null)
                return groups;

            // The parent is typed as object, so the comparison with each group is by reference.
            var group = groups.FirstOrDefault(x => x == parent);
            if (group != null)
                return group.Items;

            // Items and any object that is not one of the groups have no children, and null is
            // returned for them.
            return null;
        }

        public bool HasChildren(object parent)
        {
            if (parent == null)
                return groups != null && groups.Count > 0;

            var group = groups.FirstOrDefault(x => x == parent);

            return group != null && group.Items != null && group.Items.Count > 0;
        }

    }


}

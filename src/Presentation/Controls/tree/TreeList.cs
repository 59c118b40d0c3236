using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LorraVo.Presentation.Controls.tree
{
    /// <summary>
    /// A list whose rows are the visible nodes of a tree given by <see cref="Model"/>: each item's
    /// children follow it while it is expanded.
    /// </summary>
    public class TreeList : ListBox
    {
        private ITreeModel model;

        public TreeList()
        {
            this.Rows = new ObservableCollectionAdv<TreeNode>();
            this.ItemsSource = this.Rows;
        }

        /// <summary>
        /// The visible nodes, in display order; these are the list's items.
        /// </summary>
        public ObservableCollectionAdv<TreeNode> Rows { get; private set; }

        /// <summary>
        /// The tree shown; setting it rebuilds the rows with the top level expanded.
        /// </summary>
        public ITreeModel Model
        {
            get { return this.model; }
            set
            {
                if (this.Root != null)
                {
                    this.Root.Detach();
                }

                this.model = value;
                this.Rows.Clear();
                this.Root = new TreeNode(this, null, null);
                this.Root.IsExpanded = true;
                foreach (TreeNode node in this.Root.Nodes)
                {
                    node.IsExpanded = true;
                }
            }
        }

        internal TreeNode Root { get; private set; }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            ((TreeListItem)element).Node = item as TreeNode;
            base.PrepareContainerForItemOverride(element, item);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            foreach (TreeNode node in e.RemovedItems.OfType<TreeNode>())
            {
                node.SetSelected(false);
            }

            foreach (TreeNode node in e.AddedItems.OfType<TreeNode>())
            {
                node.SetSelected(true);
            }

            base.OnSelectionChanged(e);
        }
    }

    /// <summary>
    /// The row of a <see cref="TreeList"/>.
    /// </summary>
    public class TreeListItem : ListBoxItem
    {
        public TreeNode Node { get; internal set; }
    }
}

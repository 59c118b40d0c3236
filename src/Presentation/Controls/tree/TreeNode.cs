/*
 * Mirrors one model item in a TreeList and keeps the list's flat Rows in step with the tree. The
 * constructor loads child nodes from the model, and each child loads its own in turn. When an
 * observable child collection changes, the node reloads its children and then calls SyncRows.
 * Expanding or collapsing a node also calls SyncRows, which edits only the rows under that node.
 * Selection is kept in step both ways: IsSelected sets the list's SelectedItem, and the list calls
 * SetSelected back.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace LorraVo.Presentation.Controls.tree
{
    /// <summary>
    /// One item of a <see cref="TreeList"/>'s model; its children follow the model's collection.
    /// The visible nodes (those under expanded parents) are the list's rows.
    /// </summary>
    public class TreeNode : INotifyPropertyChanged
    {
        /// <summary>
        /// The owning list, whose Model supplies the children and whose Rows this node edits.
        /// </summary>
        private readonly TreeList tree;
        /// <summary>
        /// LoadChildren replaces this list as a whole rather than editing it, and Nodes hands it
        /// out read-only.
        /// </summary>
        private List<TreeNode> children = new List<TreeNode>();
        /// <summary>
        /// The model collection whose changes this node follows; null when that collection is not
        /// observable or after Detach.
        /// </summary>
        private INotifyCollectionChanged source;
        private bool isExpanded;
        private bool isSelected;

        internal TreeNode(TreeList tree, TreeNode parent, object tag)
        {
            this.tree = tree;
            this.Parent = parent;
            this.Tag = tag;
            // This builds the whole subtree at once, so the list's Model must already be set when
            // a node is made.
            this.LoadChildren();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The model item (null for the hidden root).</summary>
        public object Tag { get; private set; }

        public TreeNode Parent { get; private set; }

        /// <summary>The root's children have level 0.</summary>
        public int Level
        {
            // The root is -1, so a child of the root is 0 and that child's own child is 1.
            get { return this.Parent == null ? -1 : this.Parent.Level + 1; }
        }

        public IList<TreeNode> Nodes
        {
            get { return this.children.AsReadOnly(); }
        }

        public bool IsExpandable
        {
            // This reflects the children as last loaded, so OnChildrenChanged is what raises a
            // change of this value.
            get { return this.children.Count > 0; }
        }

        public bool IsExpanded
        {
            get { return this.isExpanded; }
            set
            {
                if (this.isExpanded == value)
                {
                    return;
                }

                this.isExpanded = value;
                // The rows are updated before the event is raised, so handlers already see the new
                // rows.
                this.SyncRows();
                this.Raise("IsExpanded");
            }
        }

        /// <summary>
        /// Selecting a node selects its row in the list.
        /// </summary>
        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                if (value)
                {
                    this.tree.SelectedItem = this;
                }
                else if (this.tree.SelectedItem == this)
                {
                    this.tree.SelectedItem = null;
                }

                // When the list's selection handler has already set the flag, this call changes
                // nothing.
                this.SetSelected(value);
            }
        }

        /// <summary>
        /// All descendants, depth first.
        /// </summary>
        public IEnumerable<TreeNode> FlattenTree()
        {
            // This walk also includes the children of collapsed nodes, unlike VisibleDescendants.
            return this.children.SelectMany(c => new[] { c }.Concat(c.FlattenTree()));
        }

        internal void SetSelected(bool value)
        {
            if (this.isSelected != value)
            {
                this.isSelected = value;
                this.Raise("IsSelected");
            }
        }

        /// <summary>
        /// Stops following the model, for this node and its descendants.
        /// </summary>
        internal void Detach()
        {
            if (this.source != null)
            {
                this.source.CollectionChanged -= this.OnChildrenChanged;
                this.source = null;
            }

            this.children.ForEach(c => c.Detach());
        }

        /// <summary>
        /// Brings the rows below this node in line with its expanded descendants, moving only what changed.
        /// </summary>
        internal void SyncRows()
        {
            // A hidden node has no rows; when an ancestor expands, that ancestor's SyncRows places
            // this node's rows.
            if (!this.IsShown)
            {
                return;
            }

            var rows = this.tree.Rows;
            int start = this.Parent == null ? 0 : rows.IndexOf(this) + 1;
            var wanted = this.isExpanded ? this.VisibleDescendants().ToList() : new List<TreeNode>();
            int end = start;
            // Rows deeper than this node form its current block. For example, with this node at
            // level 0 in row 2, rows 3 and 4 at levels 1 and 2, and row 5 at level 0, end becomes
            // 5.
            while (end < rows.Count && rows[end].Level > this.Level)
            {
                end++;
            }

            // Rows are removed from the back so that the indexes still to be visited stay valid.
            for (int i = end - 1; i >= start; i--)
            {
                if (!wanted.Contains(rows[i]))
                {
                    rows.RemoveAt(i);
                }
            }

            // After the removals the block holds only wanted rows, so each wanted node is inserted
            // or moved into its place in order.
            for (int i = 0; i < wanted.Count; i++)
            {
                int current = rows.IndexOf(wanted[i]);
                if (current < 0)
                {
                    rows.Insert(start + i, wanted[i]);
                }
                else if (current != start + i)
                {
                    rows.Move(current, start + i);
                }
            }
        }

        /// <summary>The root, or a node whose ancestors are all expanded (so it has a row).</summary>
        private bool IsShown
        {
            get { return this.Parent == null || (this.Parent.isExpanded && this.Parent.IsShown); }
        }

        private IEnumerable<TreeNode> VisibleDescendants()
        {
            // An expanded child gives itself followed by its visible descendants; a collapsed
            // child gives only itself.
            return this.children.SelectMany(c => c.isExpanded ? new[] { c }.Concat(c.VisibleDescendants()) : new[] { c });
        }

        private void LoadChildren()
        {
            // For the root, Tag is null.
            IEnumerable items = this.tree.Model == null ? null : this.tree.Model.GetChildren(this.Tag);
            var old = this.children;
            this.children = new List<TreeNode>();
            if (items != null)
            {
                foreach (object item in items)
                {
                    // Nodes of items still present are kept, with their expanded state.
                    TreeNode node = old.FirstOrDefault(n => ReferenceEquals(n.Tag, item)) ?? new TreeNode(this.tree, this, item);
                    // Taking the node out of the old list means a second occurrence of the same
                    // item gets a new node, and it leaves in the old list only the nodes whose
                    // items are gone.
                    old.Remove(node);
                    this.children.Add(node);
                }
            }

            old.ForEach(n => n.Detach());
            // The handler is attached once, so reloading children never adds a second handler.
            if (this.source == null)
            {
                this.source = items as INotifyCollectionChanged;
                if (this.source != null)
                {
                    this.source.CollectionChanged += this.OnChildrenChanged;
                }
            }
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // This is read before the reload so that a change in it can be noticed afterwards.
            bool wasExpandable = this.IsExpandable;
            this.LoadChildren();
            this.SyncRows();
            if (wasExpandable != this.IsExpandable)
            {
                this.Raise("IsExpandable");
            }
        }

        private void Raise(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

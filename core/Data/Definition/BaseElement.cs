using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using LorraVo.Data.Definition.Condition;
using LorraVo.Data.Definition.Element;
using LorraVo.Data.Definition.Plugin;

namespace LorraVo.Data.Definition
{
    /// <summary>
    /// One checklist item in the tree under its group; its kind adds the answers.
    /// </summary>
    public abstract class BaseElement : INotifyPropertyChanged
    {
        private Group group;

        protected BaseElement()
        {
            this.Children = new ElementList(null, this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string ElementId { get; private set => this.Set(ref field, value); }

        public string InternalText { get; set => this.Set(ref field, value); }

        public string HelpFile { get; set => this.Set(ref field, value); }

        public FunctionCommunicationInfo Function { get; set => this.Set(ref field, value); }

        public ConditionTerm Condition { get; set => this.Set(ref field, value); }

        public abstract ElementType Type { get; }

        /// <summary>Null at the top level of a group.</summary>
        public BaseElement Parent { get; private set; }

        public Group Group => this.Parent != null ? this.Parent.Group : this.group;

        public Checklist Checklist => this.Group?.Checklist;

        public ElementList Children { get; }

        /// <summary>The list this element stands in (its parent's children or its group's items).</summary>
        private ElementList Siblings => this.Parent != null ? this.Parent.Children : this.group?.Items;

        /// <summary>Position such as "2.1.3": group, then 1-based position on each level.</summary>
        public string Index => (this.Parent != null ? this.Parent.Index : this.group?.Index) + "." + (this.Siblings?.IndexOf(this) + 1);

        public string DisplayName => this.Index;

        public int IndentionLevel => this.Parent == null ? 0 : this.Parent.IndentionLevel + 1;

        /// <summary>An element can go under the sibling before it.</summary>
        public bool CanIncreaseIndention => this.Siblings?.IndexOf(this) > 0;

        public bool CanDecreaseIndention => this.Parent != null;

        public bool HasPlugin => this.Function != null;

        public bool HasCondition => this.Condition != null && this.Condition.Count > 0;

        /// <summary>Shown when its condition holds and what it stands under is shown.</summary>
        public bool IsVisible => (this.Parent?.IsVisible ?? this.group?.IsVisible ?? true) && (!this.HasCondition || this.Condition.IsFulfilled(this.Checklist));

        /// <summary>No answer given and no function run.</summary>
        public virtual bool IsDefaultState => this.Function == null || !this.Function.AlreadyStarted;

        /// <summary>Names of the answer values, in the order of <see cref="GetValues"/>.</summary>
        internal virtual string[] ValueNames => Array.Empty<string>();

        /// <summary>
        /// Renames the element and every condition literal and element-reference parameter of its checklist that names it.
        /// </summary>
        public void SetElementId(string elementId)
        {
            var checklist = this.Checklist;
            if (checklist != null && !this.ElementId.IsNullOrEmpty())
            {
                foreach (var literal in checklist.AllConditions.SelectMany(c => c.AllLiterals).Where(l => l.ElementId == this.ElementId))
                {
                    literal.ElementId = elementId;
                }
                foreach (var parameter in checklist.AllElements.Where(e => e.HasPlugin).SelectMany(e => e.Function.Parameters)
                             .Where(p => p.ParameterType == ParameterType.ChecklistItem && p.Input == this.ElementId))
                {
                    parameter.Input = elementId;
                }
            }
            this.ElementId = elementId;
        }

        /// <summary>
        /// Clears the answers (back to the defaults) and the function's run state.
        /// </summary>
        public virtual void Reset()
        {
            if (this.Function != null)
            {
                this.Function.AlreadyStarted = false;
                this.Function.HasError = false;
                this.Function.ErrorMessage = null;
                this.Function.Exception = null;
            }
        }

        /// <summary>
        /// Sets the answers from values in the order of <see cref="ValueNames"/>; missing values count as null.
        /// </summary>
        public void RestoreValues(List<string> values)
        {
            this.SetValues(i => values != null && i < values.Count ? values[i] : null);
        }

        /// <summary>The answers, in the order of <see cref="ValueNames"/>.</summary>
        internal virtual List<string> GetValues()
        {
            return new List<string>();
        }

        protected virtual void SetValues(Func<int, string> value)
        {
        }

        internal void Attach(Group owner, BaseElement parent)
        {
            this.group = owner;
            this.Parent = parent;
        }

        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// The elements of a group or the children of an element; adding an element places it there.
    /// </summary>
    public class ElementList : System.Collections.ObjectModel.Collection<BaseElement>
    {
        private readonly Group group;
        private readonly BaseElement parent;

        internal ElementList(Group group, BaseElement parent)
        {
            this.group = group;
            this.parent = parent;
        }

        /// <summary>All elements below, depth-first in document order.</summary>
        public List<BaseElement> Traverse => this.SelectMany(e => e.Children.Traverse.Prepend(e)).ToList();

        protected override void InsertItem(int index, BaseElement item)
        {
            base.InsertItem(index, item);
            item.Attach(this.group, this.parent);
        }

        protected override void SetItem(int index, BaseElement item)
        {
            base.SetItem(index, item);
            item.Attach(this.group, this.parent);
        }
    }
}

/*
 * Carries what changed in the current checklist with the checklist service's change event: the
 * kind of change, and the group, element and insert position when they apply. Handlers switch on
 * the operation and read only the other properties that the operation fills.
 */
using System;
using LorraVo.Data.Definition;

namespace LorraVo.Core.Services.ChecklistManagement
{
    /// <summary>
    /// What changed in the current checklist.
    /// </summary>
    public class ChecklistChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Group and element default to null and the index to -1, which appends. A change to the
        /// whole checklist, such as New or Reset, can pass just the operation.
        /// </summary>
        public ChecklistChangedEventArgs(ListOperation operation, Group group = null, BaseElement element = null, int index = -1)
        {
            this.Operation = operation;
            this.Group = group;
            this.Element = element;
            this.Index = index;
        }

        public enum ListOperation
        {
            /// <summary>A checklist was loaded or created.</summary>
            New,
            /// <summary>The checklist was closed.</summary>
            Reset,
            TitleChanged,
            ElementChanged,
            ValueChanged,
            GroupChanged,
            GroupInserted,
            GroupRemoved,
            ResultChanged,
            ExceptReasonChanged,
            ResultReset,
            ElementReset,
            PostProcessActionsFinished,
            AutoReportFinished
        }

        public ListOperation Operation { get; }

        public Group Group { get; }

        public BaseElement Element { get; }

        /// <summary>Position of an inserted group; -1 appends.</summary>
        public int Index { get; }
    }
}

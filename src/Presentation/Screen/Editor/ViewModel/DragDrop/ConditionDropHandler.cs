/*
 * Links a dragged element into the condition of the element or group currently selected in the
 * editor. Handle runs during the drag. It asks StructureHelper.IsValidReference whether the
 * selected item may refer to the dragged element, and any non-empty tooltip left at the end turns
 * the drop into Disallow. DoDrop then changes the condition through ChecklistService.Instance.
 * Dropped onto no clause, it appends a clause and puts the literal into the last clause; dropped
 * onto a clause or one of its literals, it adds the literal to that clause. Both methods read the
 * editor's SelectedItem at call time.
 */
using System;
using System.Linq;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Data;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Condition;
using LorraVo.Data.Definition.Element;
using LorraVo.Locale;

using LorraVo.Presentation.Checklist.ViewModel;
using LorraVo.Presentation.Checklist.ViewModel.Items;


using LorraVo.Presentation.Controls.tree;

using LorraVo.Services;
using Calsafen.RaySuite.Common.DragDrop;
using Calsafen.RaySuite.Common.Localization.Localization;

namespace LorraVo.Presentation.Screen.Editor.ViewModel.DragDrop
{
    internal class ConditionDropHandler : DragAndDropManager.IDropHandler
    {
        /// <summary>
        /// Its SelectedItem decides which element or group receives the literal, and it is notified
        /// through "ConditionViewModel" after each change.
        /// </summary>
        private readonly EditorViewModel _mEditorViewModel;

        public ConditionDropHandler(EditorViewModel editorViewModel)
        {
            _mEditorViewModel = editorViewModel;
        }

        public void Handle(DragAndDropManager.DropInfo dropInfo, DragAndDropManager.DragInfo dragInfo)
        {
            // Only the first dragged object counts; an empty drag or a node without an element
            // view model tag yields null and is disallowed below.
            var dragged = dragInfo.DraggedObjects.FirstOrDefault() as TreeNode;
            var draggedElement = dragged?.Tag as BaseElementViewModel;

            var selectedElement = _mEditorViewModel.SelectedItem as BaseElementViewModel;
            var selectedGroup = _mEditorViewModel.SelectedItem as GroupViewModel;
            // Without an element view model behind the dragged node, or with no element or group
            // selected to take the condition, there is nothing to link.
            if (draggedElement == null || (selectedElement == null && selectedGroup == null))
            {
                dropInfo.DropType = DragAndDropManager.DropType.Disallow;
                return;
            }


            if (selectedElement != null)
            {
                // The returned string doubles as the tooltip: null or empty means the reference is
                // valid, anything else is the message shown and later forces Disallow.
                dragInfo.ToolTip = StructureHelper.IsValidReference(selectedElement.BaseElement,
                    draggedElement.BaseElement);
            }


            if (selectedGroup != null)
            {
                // This is a separate check rather than an else, so whenever the selected item
                // casts to a group, the group's result is the tooltip.
                dragInfo.ToolTip = StructureHelper.IsValidReference(selectedGroup.Group,  draggedElement.BaseElement);
            }

            // A drop onto a literal is treated as a drop onto the clause that holds it; any other
            // drop object gives null, meaning "no clause target".
            var clause = dropInfo.DropObject as ClauseViewModel ?? (dropInfo.DropObject as LiteralViewModel)?.ParentClause;
            // A valid reference with no clause target is refused unless the drop is InsertInto; the
            // switch below then sets the info8 message.
            if (dragInfo.ToolTip.IsNullOrEmpty() && clause == null && dropInfo.DropType != DragAndDropManager.DropType.InsertInto)
                dropInfo.DropType = DragAndDropManager.DropType.Disallow;

            // Trace: valid reference (empty tooltip), type After, target a clause. The After case
            // keeps the empty tooltip and the drop stays allowed. The same drop with no clause
            // target was already turned into Disallow above, so it reaches the default case.
            switch (dropInfo.DropType)
            {
                case DragAndDropManager.DropType.After:
                {
                    break;
                }
                case DragAndDropManager.DropType.InsertInto:
                {
                    break;
                }
                default:
                    // Disallow and any other non-move type land here, so the user sees the info8
                    // message.
                    dragInfo.ToolTip = LocalizationHelper.GetLocalizedString("DragDropHandler", "info8");
                    break;
            }

            // Any tooltip at this point, whether the reference message or info8, forces Disallow,
            // so a visible tooltip always means no drop.
            if (!dragInfo.ToolTip.IsNullOrEmpty())
            {
                dropInfo.DropType = DragAndDropManager.DropType.Disallow;
            }
        }

        public bool DoDrop(DragAndDropManager.DropInfo dropInfo, DragAndDropManager.DragInfo dragInfo)
        {
            var clause = dropInfo.DropObject as ClauseViewModel ?? (dropInfo.DropObject as LiteralViewModel)?.ParentClause;
            // Unlike Handle's FirstOrDefault, First throws InvalidOperationException when nothing
            // was dragged.
            var dragged = dragInfo.DraggedObjects.First() as TreeNode;
            var draggedElement = dragged?.Tag as BaseElementViewModel;
            var selectedElement = _mEditorViewModel.SelectedItem as BaseElementViewModel;
            if (selectedElement == null)
            {
                var selectedGroup = _mEditorViewModel.SelectedItem as GroupViewModel;
                if (selectedGroup != null)
                {
                    switch (dropInfo.DropType)
                    {
                        case DragAndDropManager.DropType.InsertInto:
                            if (clause == null)
                            {
                                // Order matters: the literal is added to Condition.Last(), which
                                // is relied on to be the clause created by the call just before.
                                ChecklistService.Instance.AddClauseToCondition(selectedGroup.Group);


                                ChecklistService.Instance.AddLiteralToCondition(
                                    selectedGroup.Group, selectedGroup.Group.Condition.Last(),
                                    draggedElement.ElementId);
                                // Raised on the editor so that whatever is bound to its
                                // ConditionViewModel property rebuilds the shown condition.
                                _mEditorViewModel.RaisePropertyChanged("ConditionViewModel");
                            }
                            else
                            {
                                ChecklistService.Instance.AddLiteralToCondition(selectedGroup.Group, clause.Clause,
                                    draggedElement.ElementId);
                                _mEditorViewModel.RaisePropertyChanged("ConditionViewModel");
                            }
                            break;
                    }
                    // Raised and reported as success for every drop type, though only InsertInto changes
                    // the condition.
                    selectedGroup.RaisePropertyChanged(nameof(GroupViewModel.HasCondition));
                    return true;
                }
                // A selection that is neither an element nor a group has nothing to hold a
                // condition; this throws with no message.
                throw new ApplicationException();
            }


            // For a selected element only InsertInto changes anything; other types fall through.
            switch (dropInfo.DropType)
            {
                case DragAndDropManager.DropType.InsertInto:
                    if (clause == null)
                    {
                        // Same two-step pattern as for a group: a new clause is appended, then the
                        // literal goes into the condition's last clause.
                        ChecklistService.Instance.AddClauseToCondition(selectedElement.BaseElement);

                        ChecklistService.Instance.AddLiteralToCondition(
                            selectedElement.BaseElement, selectedElement.BaseElement.Condition.Last(),
                            draggedElement.ElementId);
                        _mEditorViewModel.RaisePropertyChanged("ConditionViewModel");
                    }
                    else
                    {
                        ChecklistService.Instance.AddLiteralToCondition(selectedElement.BaseElement, clause.Clause,
                            draggedElement.ElementId);
                        _mEditorViewModel.RaisePropertyChanged("ConditionViewModel");
                    }
                    // Raised after either branch, so an element that had no condition before now
                    // reports one.
                    selectedElement.RaisePropertyChanged(nameof(BaseElementViewModel.HasCondition));
                    return true;
            }

            // A non-InsertInto drop without a clause target throws; one onto a clause returns false with
            // no change.
            if (clause == null)
            {
                // The message is the localized info9 text.
                throw new NullReferenceException(LocalizationHelper.GetLocalizedString("DragDropHandler", "info9"));
            }
            return false;
        }
    }
}

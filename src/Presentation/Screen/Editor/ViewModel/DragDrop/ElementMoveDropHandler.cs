/*
 * Moves one checklist element within the editor tree by drag and drop. CanDrop filters on the drop
 * type (InsertInto or After only), on the target (a tagged tree node or an element view model) and
 * on every dragged object being a tree node tagged with an element view model. Handle maps
 * InsertInto to MoveType.Into and After to MoveType.Append, then asks
 * MoveValidationHelper.IsElementMoveValid for an error message; a non-empty message disallows the
 * drop and becomes the tooltip. DoDrop resolves the same target and dragged element again and
 * calls ChecklistService.Instance.MoveElement. Only the first dragged element is moved.
 */
using System;
using System.Linq;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Data;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using LorraVo.Presentation.Controls.tree;
using LorraVo.Presentation.Screen.Editor.ViewModel;
using LorraVo.Locale;
using Calsafen.RaySuite.Common.DragDrop;
using Calsafen.RaySuite.Common.Localization.Localization;

namespace LorraVo.Presentation.Screen.Editor.ViewModel.DragDrop
{
    /// <summary>
    /// Moves a dragged element in the checklist tree: InsertInto puts it into the target element,
    /// After after it.
    /// </summary>
    internal class ElementMoveDropHandler : IDragDropHandler
    {
        private readonly EditorViewModel _editorViewModel;


        public ElementMoveDropHandler(EditorViewModel editorViewModel)
        {
            _editorViewModel = editorViewModel;
        }


        public bool CanDrop(DragAndDropManager.DropInfo dropInfo, DragAndDropManager.DragInfo dragInfo)
        {
            if (dropInfo.DropType != DragAndDropManager.DropType.InsertInto && dropInfo.DropType != DragAndDropManager.DropType.After)
            {
                return false;
            }

            // A tree node passes here only if its Tag is set; whether that tag is an element view
            // model is checked in Handle.
            if ((dropInfo.DropObject as TreeNode)?.Tag == null &&
                !(dropInfo.DropObject is BaseElementViewModel))
            {
                return false;
            }

            // The Any check is needed because All returns true for an empty sequence, which would
            // accept a drag with nothing in it.
            if (dragInfo.DraggedObjects.Any())
            {
                return dragInfo.DraggedObjects.All(x =>
                {
                    var node = x as TreeNode;
                    if (node != null)
                    {
                        return node.Tag is BaseElementViewModel;
                    }
                    return false;
                });
            }
            return false;
        }

        public void Handle(DragAndDropManager.DropInfo dropInfo, DragAndDropManager.DragInfo dragInfo)
        {
            // A drop already marked Disallow has its tooltip cleared, so no stale message stays
            // visible.
            if (dropInfo.DropType == DragAndDropManager.DropType.Disallow)
            {
                dragInfo.ToolTip = null;
                dropInfo.DropType = DragAndDropManager.DropType.Disallow;
                return;
            }


            // OfType skips anything that is not a tree node, and the first node's tag is cast to
            // an element view model.
            var draggedElement = dragInfo.DraggedObjects.OfType<TreeNode>().Select(x => x.Tag)
                .FirstOrDefault() as BaseElementViewModel;
            // The target is resolved the same way as in CanDrop: a tree node's tag, or the drop
            // object itself.
            var dropNodeVm =
                (dropInfo.DropObject is TreeNode ? ((TreeNode) dropInfo.DropObject).Tag : dropInfo.DropObject) as
                    BaseElementViewModel;
            if (dropNodeVm == null)
            {
                dropInfo.DropType = DragAndDropManager.DropType.Disallow;
                dragInfo.ToolTip = null;
                return;
            }


            MoveType moveType;
            switch (dropInfo.DropType)
            {
                case DragAndDropManager.DropType.InsertInto:
                    moveType = MoveType.Into;
                    break;
                case DragAndDropManager.DropType.After:
                    moveType = MoveType.Append;
                    break;
                default:
                    dropInfo.DropType = DragAndDropManager.DropType.Disallow;
                    return;
            }


            // A null or empty result means the move is allowed. For example, an After drop onto a
            // sibling is checked as Append relative to that sibling.
            var toolTip = MoveValidationHelper.IsElementMoveValid(draggedElement.BaseElement, dropNodeVm.BaseElement,
                moveType);
            if (!toolTip.IsNullOrEmpty())
            {
                dropInfo.DropType = DragAndDropManager.DropType.Disallow;
                dragInfo.ToolTip = toolTip;
                return;
            }
            // On success only the tooltip is cleared; the drop type set by the caller stays.
            dragInfo.ToolTip = null;
        }

        public bool DoDrop(DragAndDropManager.DropInfo dropInfo, DragAndDropManager.DragInfo dragInfo)
        {
            var dropNodeVm =
                (dropInfo.DropObject is TreeNode ? ((TreeNode) dropInfo.DropObject).Tag : dropInfo.DropObject) as
                    BaseElementViewModel;
            if (dropNodeVm == null)
            {
                // Both lookup failures throw the same localized info7 message.
                throw new ApplicationException(LocalizationHelper.GetLocalizedString("DragDropHandler", "info7"));
            }


            var dragged = dragInfo.DraggedObjects.OfType<TreeNode>().Select(x => x.Tag)
                .FirstOrDefault() as BaseElementViewModel;
            if (dragged == null)
            {
                throw new ApplicationException(LocalizationHelper.GetLocalizedString("DragDropHandler", "info7"));
            }

            var dropNode = dropNodeVm.BaseElement;


            MoveType moveType;
            switch (dropInfo.DropType)
            {
                case DragAndDropManager.DropType.InsertInto:
                    moveType = MoveType.Into;
                    break;
                case DragAndDropManager.DropType.After:
                    moveType = MoveType.Append;
                    break;
                default:
                    // Any other type has no move meaning.
                    throw new NotSupportedException();
            }

            // The move works on the model elements behind the view models, not on the view models
            // or tree nodes.
            ChecklistService.Instance.MoveElement(dragged.BaseElement, dropNode, moveType);
            return true;
        }
    }
}

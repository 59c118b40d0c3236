/*
 * Blocks dragging an element view model whose group holds fewer than two items. It sets CanDrag to
 * false and puts a localization-key marker into the tooltip. Only the first element view model
 * among the dragged objects is checked; tree nodes and other objects are ignored. DoDrag always
 * returns false.
 */
using System;
using System.Linq;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using LorraVo.Locale;

using LorraVo.Presentation.Controls.tree;

using Calsafen.RaySuite.Common.DragDrop;

namespace LorraVo.Presentation.Screen.Editor.ViewModel.DragDrop
{
    internal class FlowDragHandler : DragAndDropManager.IDragHandler
    {
        public void Handle(DragAndDropManager.DragInfo dragInfo)
        {
            var baseElementViewModel =
                dragInfo.DraggedObjects.OfType<BaseElementViewModel>()
                    .FirstOrDefault();
            if (baseElementViewModel != null)
            {
                // Example: a group with exactly one item, the dragged one, has Count 1, which is
                // below 2, so the drag is refused.
                if (baseElementViewModel.GroupViewModel.Items.Count < 2)
                {
                    dragInfo.CanDrag = false;
                    dragInfo.ToolTip = "@LOCALKEY@$mustAtLeastTwoChildren";
                }
            }
        }

        public bool DoDrag(DragAndDropManager.DragInfo dragInfo, DragAndDropManager.DropInfo dropInfo)
        {
            return false;
        }
    }
}

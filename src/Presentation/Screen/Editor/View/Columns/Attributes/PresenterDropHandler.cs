/*
 * Drag-and-drop handler that lets a checklist tree node be dropped onto a function parameter row
 * so that parameter references the dragged element. Handle checks the hovered target and sets the
 * drop type and tooltip, and DoDrop then writes the element id into the parameter's view model.
 * Both read the target view model from the drop object's DataContext.
 */
using System.Linq;
using System.Windows;
using LorraVo.Data;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Plugin;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using LorraVo.Presentation.Controls.tree;
using LorraVo.Presentation.Screen.Editor.ViewModel;
using LorraVo.Services;
using Calsafen.RaySuite.Common.DragDrop;

namespace LorraVo.Presentation.Screen.Editor.View.Columns.Attributes
{
    public class PresenterDropHandler :DragAndDropManager.IDropHandler
    {
        private static PresenterDropHandler instance;
        public static PresenterDropHandler Instance
        {
            // Created on first access and reused afterwards.
            get { return instance ?? (instance = new PresenterDropHandler()); }
        }

        public void Handle(DragAndDropManager.DropInfo dropInfo, DragAndDropManager.DragInfo dragInfo)
        {
            if (dropInfo.DropType == DragAndDropManager.DropType.InsertInto)
            {
                var draggedItem = dragInfo.DraggedObjects.FirstOrDefault() as TreeNode;
                if (draggedItem != null && draggedItem.Tag is BaseElementViewModel draggedElement)
                {
                    var model = (FunctionParameterViewModel)((FrameworkElement)dropInfo.DropObject).DataContext;
                    BaseElement parent = model.ParentElement.BaseElement;

                    // The validation result doubles as tooltip text: an empty result returns early
                    // and leaves the drop allowed, while any text falls through to disallow the
                    // drop and stays as the tooltip.
                    dragInfo.ToolTip = StructureHelper.IsValidReference(parent, model.FunctionParameter, draggedElement.BaseElement);
                    if (dragInfo.ToolTip.IsNullOrEmpty())
                    {
                        return;
                    }
                }

            }
            // Reached for other drop types, drags that are not tree nodes with an element view
            // model, and failed validation.
            dropInfo.DropType = DragAndDropManager.DropType.Disallow;
        }

        public bool DoDrop(DragAndDropManager.DropInfo dropInfo,DragAndDropManager.DragInfo dragInfo)
        {
            var draggedItem = dragInfo.DraggedObjects.First() as TreeNode;
            if (draggedItem != null)
            {
                var draggedElement = draggedItem.Tag as BaseElementViewModel;
                var model = (FunctionParameterViewModel)((FrameworkElement)dropInfo.DropObject).DataContext;
               
                model.Input = draggedElement.ElementId;
                // ParameterType marks the stored Input as a checklist item reference rather than
                // literal text.
                model.ParameterType = ParameterType.ChecklistItem;
            }

            // Returns true whether or not a tree node was dropped.
            return true;
        }
    }
}

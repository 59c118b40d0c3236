/*
 * Decides whether dragged checklist elements may be dropped into a group in the editor tree, shows
 * why a drop is refused, and carries out the move. CanDrop decides whether this rule applies,
 * Handle sets the drop type and tooltip while hovering, and DoDrop moves the elements on release.
 * The target may arrive either as a tree node whose Tag is the group view model or as the view
 * model itself.
 */
using System;
using System.Linq;

using Calsafen.RaySuite.Common.DragDrop;
using Calsafen.RaySuite.Common.Localization.Localization;

using LorraVo.Core.Helpers;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Data;
using LorraVo.Data.Definition;
using LorraVo.Presentation.Checklist.ViewModel;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using LorraVo.Presentation.Controls.tree;

namespace LorraVo.Presentation.Screen.Editor.ViewModel.DragDrop
{
  internal class ElementDropRule : IDragDropHandler
  {
    private readonly EditorViewModel _editor;

    public ElementDropRule(EditorViewModel editor)
    {
      _editor = editor;
    }

    public bool CanDrop(DragAndDropManager.DropInfo dropInfo, DragAndDropManager.DragInfo dragInfo)
    {
      // Only dropping into a node is handled here; Before and After positions are refused.
      if (dropInfo.DropType != DragAndDropManager.DropType.InsertInto)
      {
        return false;
      }

      if (!((dropInfo.DropObject is TreeNode ? ((TreeNode)dropInfo.DropObject).Tag : dropInfo.DropObject) is GroupViewModel))
      {
        return false;
      }

      // An empty drag is refused, because All over no items would otherwise return true.
      if (dragInfo.DraggedObjects.Any())
      {
        return dragInfo.DraggedObjects.All(x =>
        {
          TreeNode treeNode = x as TreeNode;
          return treeNode != null && treeNode.Tag is BaseElementViewModel;
        });
      }
      return false;
    }

    /// <summary>
    /// Handle relies on CanDrop having accepted the drop, since it casts the target to a group
    /// without checking.
    /// </summary>
    public void Handle(DragAndDropManager.DropInfo dropInfo, DragAndDropManager.DragInfo dragInfo)
    {
      // Every dragged element is validated against the target group, since DoDrop moves each of
      // them; the first refusal counts.
      GroupViewModel dropOverGroup = (GroupViewModel)(dropInfo.DropObject is TreeNode ? ((TreeNode)dropInfo.DropObject).Tag : dropInfo.DropObject);
      string errorMsg = dragInfo.DraggedObjects.OfType<TreeNode>().Select(x => x.Tag).OfType<BaseElementViewModel>()
        .Select(x => MoveValidationHelper.IsElementMoveValid(x.BaseElement, dropOverGroup.Group)).FirstOrDefault(x => !x.IsNullOrEmpty());
      // A null or empty message means every element passed; the first non-empty one becomes the
      // tooltip and the drop is refused.
      if (!errorMsg.IsNullOrEmpty())
      {
        dragInfo.ToolTip = errorMsg;
        dropInfo.DropType = DragAndDropManager.DropType.Disallow;
      }
      else
        dropInfo.DropType = DragAndDropManager.DropType.InsertInto;
    }

    public bool DoDrop(DragAndDropManager.DropInfo dropInfo, DragAndDropManager.DragInfo dragInfo)
    {
      GroupViewModel dropOverGroup = (dropInfo.DropObject is TreeNode ? ((TreeNode)dropInfo.DropObject).Tag : dropInfo.DropObject) as GroupViewModel;
      // Unlike Handle, DoDrop checks the target itself and throws ApplicationException when it is
      // not a group; FlowDropHandler shows such exceptions in a message box.
      if (dropOverGroup == null)
        throw new ApplicationException(LocalizationHelper.GetLocalizedString("Global", @"Unrecognized Drop Type"));

      foreach (TreeNode treeNode in dragInfo.DraggedObjects.OfType<TreeNode>())
      {
        BaseElement element = ((BaseElementViewModel)treeNode.Tag).BaseElement;
        // Elements already in the target group are skipped, so dropping an element onto its own
        // group leaves it where it is.
        if (element.Group == dropOverGroup.Group)
          continue;

        // Appends to the target group's top-level items; in an empty group it becomes the first.
        ChecklistService.Instance.MoveElement(element, dropOverGroup.Group);
      }

      return true;
    }
  }
}

/*
 * Reorders groups in the editor tree when one or more groups are dragged before or after another
 * group. CanDrop claims drags made up only of group nodes, Handle checks each dragged group with
 * the move validator and refuses with a tooltip when one fails, and DoDrop turns the drop position
 * into calls to the checklist service. Handle and DoDrop expect the drop target to be a tree node,
 * and DoDrop also needs the target's sibling collection to contain the group it was dropped on.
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
  internal class GroupDropRule : IDragDropHandler
  {
    private readonly EditorViewModel _editor;

    public GroupDropRule(EditorViewModel editor)
    {
      _editor = editor;
    }

    public bool CanDrop(DragAndDropManager.DropInfo dropInfo, DragAndDropManager.DragInfo dragInfo)
    {
      // InsertInto passes here so this rule claims the drag, but Handle then turns it into
      // Disallow, so groups can only be placed before or after another group.
      if (dropInfo.DropType != DragAndDropManager.DropType.After && dropInfo.DropType != DragAndDropManager.DropType.Before && dropInfo.DropType != DragAndDropManager.DropType.InsertInto)
      {
        return false;
      }

      // Disallow drop on items without ViewModels
      if ((dropInfo.DropObject as TreeNode).Tag == null)
      {
        return false;
      }

      // An empty drag is refused, because All over no items would be true.
      if (dragInfo.DraggedObjects.Any())
      {
        return dragInfo.DraggedObjects.All(x =>
        {
          TreeNode treeNode = x as TreeNode;
          return treeNode != null && treeNode.Tag is GroupViewModel;
        });
      }
      return false;
    }

    public void Handle(DragAndDropManager.DropInfo dropInfo, DragAndDropManager.DragInfo dragInfo)
    {
      // Only the first dragged node is checked here; the others are filtered by type in the
      // validation below.
      GroupViewModel draggedGroup = ((TreeNode)dragInfo.DraggedObjects.FirstOrDefault()).Tag as GroupViewModel;
      if (draggedGroup == null)
      {
        dropInfo.DropType = DragAndDropManager.DropType.Disallow;
        return;
      }

      GroupViewModel dropOverGroup = ((TreeNode)dropInfo.DropObject).Tag as GroupViewModel;
      if (dropOverGroup == null)
      {
        dropInfo.DropType = DragAndDropManager.DropType.Disallow;
        return;
      }

      MoveType moveType;
      // Before maps to Insert and After to Append, the same mapping DoDrop uses for the move.
      switch (dropInfo.DropType)
      {
        case DragAndDropManager.DropType.Before:
          moveType = MoveType.Insert;
          break;
        case DragAndDropManager.DropType.After:
          moveType = MoveType.Append;
          break;
        default:
          dropInfo.DropType = DragAndDropManager.DropType.Disallow;
          return;
      }

      // Every dragged group is validated, since DoDrop moves each of them. A non-empty message
      // refuses the move and becomes the tooltip. Otherwise the user's drop type stays as it is.
      String errorMsg = dragInfo.DraggedObjects.OfType<TreeNode>().Select(x => x.Tag).OfType<GroupViewModel>()
        .Select(x => MoveValidationHelper.IsGroupMoveValid(x.Group, dropOverGroup.Group, moveType)).FirstOrDefault(x => !x.IsNullOrEmpty());
      if (!errorMsg.IsNullOrEmpty())
      {
        dropInfo.DropType = DragAndDropManager.DropType.Disallow;
        dragInfo.ToolTip = errorMsg;
      }
    }

    public bool DoDrop(DragAndDropManager.DropInfo dropInfo, DragAndDropManager.DragInfo dragInfo)
    {
      GroupViewModel dropOverGroup = ((TreeNode)dropInfo.DropObject).Tag as GroupViewModel;
      // A non-group target throws ApplicationException, which FlowDropHandler shows in a message
      // box.
      if (dropOverGroup == null)
        throw new ApplicationException(LocalizationHelper.GetLocalizedString("Global", @"Unrecognized Drop Type"));

      IChecklistService service = ChecklistService.Instance;
      // Positions are counted among the group nodes of the target collection only, so other node
      // types in that collection do not shift the indices.
      var viewModels = dropInfo.TargetCollection.OfType<TreeNode>().Select(x => x.Tag).OfType<GroupViewModel>().ToList();
      int position = viewModels.IndexOf(dropOverGroup);
      // A drop group missing from the target collection throws IndexOutOfRangeException before
      // anything is moved.
      if (position == -1)
        throw new IndexOutOfRangeException(LocalizationHelper.GetLocalizedString("Global", @"Couldn't find group with drop type."));

      // Position becomes the index of the slot the groups land in: for groups [A, B, C] dropped on
      // B, Before gives 1 and After gives 2.
      if (dropInfo.DropType == DragAndDropManager.DropType.After)
        position++;

      // Insert puts each group before the drop group, and Append after the group placed last, so
      // the dragged groups keep their order.
      Group target = dropOverGroup.Group;
      foreach (GroupViewModel group in dragInfo.DraggedObjects.OfType<TreeNode>().Select(x => x.Tag).OfType<GroupViewModel>())
      {
        // A group whose index is position minus one already sits in that slot and is not moved:
        // with After on B (position 2), B itself gives 1 + 1 = 2 and is skipped; with Before on B
        // (position 1), A gives 0 + 1 = 1 and is skipped.
        if (viewModels.IndexOf(group) + 1 != position)
        {
          // Position only serves the skip check above.
          service.MoveGroup(group.Group, target, dropInfo.DropType == DragAndDropManager.DropType.Before ? MoveType.Insert : MoveType.Append);
        }
        // The target advances even for a skipped group, so the next dragged group is appended
        // after it.
        if (dropInfo.DropType == DragAndDropManager.DropType.After)
          target = group.Group;
      }
      return true;
    }
  }
}

/*
 * Routes editor tree drag-and-drop events to the first rule in an ordered list that accepts them.
 * Handle runs while hovering and lets the chosen rule set the drop type and tooltip, and DoDrop
 * repeats the same selection on release and runs that rule's move. Because selection goes by
 * order, an earlier rule wins whenever several accept the same drop.
 */
using System;
using System.Linq;
using System.Windows;

using Calsafen.RaySuite.Common.DragDrop;
using Calsafen.RaySuite.Common.Localization.Localization;

using LorraVo.Presentation.Checklist.ViewModel.Items;
using LorraVo.Presentation.Controls.tree;

namespace LorraVo.Presentation.Screen.Editor.ViewModel.DragDrop
{
  public class FlowDropHandler : DragAndDropManager.IDropHandler
  {
    private readonly EditorViewModel _editor;
    private readonly IDragDropHandler[] _dropHandlers;

    internal FlowDropHandler(EditorViewModel editor)
    {
      _editor = editor;

      // The order matters: ElementDropRule and GroupDropRule are asked first, and later entries
      // only get a turn when both refuse.
      _dropHandlers = new IDragDropHandler[]
                        {
                            new ElementDropRule(editor),
                            new GroupDropRule(editor),
                            new ElementMoveDropHandler(editor),
                            new ChecklistDropHandler(editor),
                        };
    }

    public void Handle(DragAndDropManager.DropInfo dropInfo, DragAndDropManager.DragInfo dragInfo)
    {
      TreeNode dragNode = dragInfo.DraggedObjects.OfType<TreeNode>().FirstOrDefault();
      var baseElement = dragNode == null ? null : dragNode.Tag as BaseElementViewModel;

      // An element dragged out of a group holding fewer than two items is refused before any rule
      // is asked; a group with one element gives Count 1, so its only element cannot leave. Only
      // the first dragged tree node is checked.
      if (baseElement != null && baseElement.GroupViewModel.Items.Count < 2)
      {
        dragInfo.ToolTip = LocalizationHelper.GetLocalizedString("Global", @"TheGroupMustContainAtLeastTwoElements");
        dropInfo.DropType = DragAndDropManager.DropType.Disallow;
        return;
      }

      foreach (IDragDropHandler dropHandler in _dropHandlers)
      {
        if (dropHandler.CanDrop(dropInfo, dragInfo))
        {
          dropHandler.Handle(dropInfo, dragInfo);
          dropInfo.Effect = dropInfo.Effect;
          dragInfo.CanDrag = dragInfo.CanDrag;
          dragInfo.ToolTip = dragInfo.ToolTip;
          return;
        }
      }

      // No rule accepted, so the drop is refused.
      dropInfo.DropType = DragAndDropManager.DropType.Disallow;
    }

    public bool DoDrop(DragAndDropManager.DropInfo dropInfo, DragAndDropManager.DragInfo dragInfo)
    {
      try
      {
        foreach (IDragDropHandler dropHandler in _dropHandlers)
        {
          // CanDrop is evaluated again against the drop type current at release, which Handle may
          // have changed.
          if (dropHandler.CanDrop(dropInfo, dragInfo))
          {
            return dropHandler.DoDrop(dropInfo, dragInfo);
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception from a rule, such as the ApplicationException for a non-group target, is
        // shown to the user with its message as the detail text instead of propagating.
        _editor.RayScreen.RayApplication.MessageBoxService.Show(new Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox.MessageBoxTextData("Couldn't perform the chosen action", MessageBoxImage.Hand, MessageBoxButton.OK) { More = ex.Message });
      }
        // True is returned even when no rule accepted or a rule threw.
        return true;
    }
  }
}

/*
 * Validates and carries out drops onto the checklist editor tree for two kinds of dragged source:
 * toolbox items, which create groups or elements, and plugin functions, which attach to an
 * element. A plugin dropped anywhere other than into an existing element first gets a new element
 * created for it. CanDrop admits the drag, and Handle runs while hovering, either keeping the
 * proposed DropType or setting it to Disallow with a tooltip. DoDrop then makes the change through
 * ChecklistService on the current checklist. Drop targets can arrive as tree nodes, so each step
 * reads the node's Tag in that case.
 */
using System;
using System.Linq;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using LorraVo.Presentation.Checklist.ViewModel;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using LorraVo.Presentation.Controls.tree;
using LorraVo.Presentation.Screen.Editor.ViewModel;
using LorraVo.Presentation.Screen.Editor.ViewModel.ToolBox;
using static Calsafen.RaySuite.Common.DragDrop.DragAndDropManager;
using Calsafen.RaySuite.Common.Localization.Localization;
using LorraVo.Plugins.Model;

namespace LorraVo.Presentation.Screen.Editor.ViewModel.DragDrop
{
    internal class ChecklistDropHandler : IDragDropHandler
    {
        /// <summary>
        /// The tooltip text is looked up once per handler instance and reused for every refused
        /// toolbox drop and every unknown source.
        /// </summary>
        private readonly string _unknownToolboxObjectTypeToolTip = LocalizationHelper.GetLocalizedString(EditorViewModel.RessourceName, "UNKNOWN_TOOLBOX_OBJECT_TYPE");

        private readonly EditorViewModel _editorViewModel;

        public ChecklistDropHandler(EditorViewModel editor)
        {
            _editorViewModel = editor;
        }
        
        /// <summary>
        /// Passes when any dragged object is a toolbox item or a function, even if it is not the
        /// first one, while Handle and DoDrop only look at the first.
        /// </summary>
        public bool CanDrop(DropInfo dropInfo, DragInfo dragInfo)
        {
            return dragInfo.DraggedObjects.Any(x => x is ToolBoxItem || x is IFunction);
        }


        /// <summary>
        /// Keeps DropType to accept a position and sets Disallow to refuse it. For drops on empty
        /// space it may also rewrite DropObject, which DoDrop later reads.
        /// </summary>
        public void Handle(DropInfo dropInfo, DragInfo dragInfo)
        {
            // Only the first dragged object decides the branch, so a drag whose first object is a
            // function takes the plugin branch below.
            var itemSource = dragInfo.DraggedObjects.Cast<object>().FirstOrDefault() as ToolBoxItem;
            if (itemSource != null)
            {
                var groupDropTarget = (dropInfo.DropObject is TreeNode ? ((TreeNode)dropInfo.DropObject).Tag : dropInfo.DropObject) as GroupViewModel;
                if (itemSource is GroupToolBoxItem)
                {
                    // A new group is allowed only on empty space (None) or directly before an
                    // existing group. For example, InsertInto a group, or After a group, is
                    // refused.
                    if (dropInfo.DropType != DropType.None && (groupDropTarget == null || dropInfo.DropType != DropType.Before))
                    {
                        dropInfo.DropType = DropType.Disallow;
                        dragInfo.ToolTip = LocalizationHelper.GetLocalizedString(EditorViewModel.RessourceName, "INVALID_TARGET_FOR_NEW_GROUP");
                    }
                    return;
                }

                // An element is accepted Before or After a tree item that is not a group, or
                // InsertInto a group. Before or After a group, or InsertInto an element, falls
                // through to the refusal below.
                if ((groupDropTarget == null && (dropInfo.DropType == DropType.Before || dropInfo.DropType == DropType.After)) || (groupDropTarget != null && dropInfo.DropType == DropType.InsertInto))
                {
                    return;
                }

                // A None drop on empty space targets the last group. It is refused when the
                // checklist has no groups.
                if (dropInfo.DropType == DropType.None && dropInfo.DropObject == null)
                {
                    // Because DropObject is rewritten here, DoDrop later sees the last group as
                    // its target and adds the new element to it.
                    dropInfo.DropObject = _editorViewModel.ChecklistViewModel.GroupViewModels.LastOrDefault();
                    if (dropInfo.DropObject != null)
                    {
                        return;
                    }
                }

                dropInfo.DropType = DropType.Disallow;
                dragInfo.ToolTip = _unknownToolboxObjectTypeToolTip;
            }
            else
            {
                var pluginSource = dragInfo.DraggedObjects.Cast<object>().FirstOrDefault() as IFunction;
                if (pluginSource == null)
                {
                    dropInfo.DropType = DropType.Disallow;
                    dragInfo.ToolTip = _unknownToolboxObjectTypeToolTip;
                }
                else
                {
                    // A plugin is refused only when it is inserted into an element whose type lies
                    // outside the plugin's AllowedElementType mask. Every other position keeps its
                    // DropType and is resolved in DoDrop.
                    if (dropInfo.DropType != DropType.None)
                    {
                        var itemDropTarget = (dropInfo.DropObject is TreeNode ? ((TreeNode)dropInfo.DropObject).Tag : dropInfo.DropObject) as BaseElementViewModel;
                        if (itemDropTarget != null && dropInfo.DropType == DropType.InsertInto && ((pluginSource.AllowedElementType & itemDropTarget.Type) != itemDropTarget.Type))
                        {
                            dragInfo.ToolTip = LocalizationHelper.GetLocalizedString(EditorViewModel.RessourceName, "INVALID_PLUGIN_FOR_TARGET_NAME");
                            dropInfo.DropType = DropType.Disallow;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Dispatches on the first dragged object and always returns true. A first object of
        /// neither kind raises ApplicationException.
        /// </summary>
        public bool DoDrop(DropInfo dropInfo, DragInfo dragInfo)
        {

            var sourceItem = dragInfo.DraggedObjects.Cast<object>().FirstOrDefault() as ToolBoxItem;
            if (sourceItem != null)
            {
                HandleDropWithToolBoxSource(sourceItem, dropInfo);
            }
            else
            {
                var sourcePlugIn = dragInfo.DraggedObjects.Cast<object>().FirstOrDefault() as IFunction;

                if (sourcePlugIn == null)
                {
                    throw new ApplicationException(LocalizationHelper.GetLocalizedString(EditorViewModel.RessourceName, "INVALID_DDSOURCE_ERROR_TEXT"));
                }
                HandleDropWithPlugInSource(sourcePlugIn, dropInfo);
            }
            return true;
        }

        /// <summary>
        /// Picks the group and element that receive the plugin, creating the element unless the
        /// drop goes into an existing one. It then attaches the plugin, asking first before
        /// replacing an existing one, and refreshes the group view model and the editor's bound
        /// properties.
        /// </summary>
        private void HandleDropWithPlugInSource(IFunction source, DropInfo dInfo)
        {
            Group targetGroup = null;
            BaseElement targetElement = null;

            var targetViewModel = (dInfo.DropObject is TreeNode ? ((TreeNode)dInfo.DropObject).Tag : dInfo.DropObject) as BaseElementViewModel;

            LorraVo.Data.Definition.Checklist checklist = ChecklistService.Instance.CurrentChecklist;

             // The new element gets the first type the mask allows, in the order MultiOption,
             // DataField, Information, and Checkpoint if none of them is allowed. For example, a
             // mask of DataField|Information gives DataField.
             ElementType type = ElementType.Checkpoint;
            if (source.AllowedElementType.HasFlag(ElementType.MultiOption))
                type = ElementType.MultiOption;
            else if (source.AllowedElementType.HasFlag(ElementType.DataField))
            {
                type = ElementType.DataField;
            }
            else if (source.AllowedElementType.HasFlag(ElementType.Information))
            {
                type = ElementType.Information;
            }

            if (dInfo.DropType == DropType.None)
            {
                // With no position, the element goes into the last group. An empty checklist first
                // gets a group at index 0 so the element has somewhere to go.
                targetGroup = checklist.Groups.LastOrDefault();
                if (targetGroup == null)
                {
                    ChecklistService.Instance.CreateGroupInCurrentChecklist(0);
                    targetGroup = checklist.Groups.LastOrDefault();
                }
                // The new element takes the function's Name as its InternalText, and the other
                // creating branches do the same.
                targetElement = ChecklistService.Instance.CreateElementInCurrentChecklist(targetGroup, type);
                targetElement.InternalText = source.Name;
            }
            else if (targetViewModel != null && (dInfo.DropType == DropType.After || dInfo.DropType == DropType.Before))
            {
                targetGroup = targetViewModel.GroupViewModel.Group;

                // Before inserts above the target element (MoveType.Insert), and After inserts below
                // it (MoveType.Append).
                targetElement = ChecklistService.Instance.CreateElementInCurrentChecklist(targetViewModel.BaseElement , dInfo.DropType == DropType.Before ? MoveType.Insert : MoveType.Append, type);
                targetElement.InternalText = source.Name;
            }
            else if (targetViewModel != null && dInfo.DropType == DropType.InsertInto)
            {
                // InsertInto reuses the existing element, so it may already carry a plugin, which
                // the prompt below offers to replace.
                targetGroup = targetViewModel.GroupViewModel.Group;
                targetElement = targetViewModel.BaseElement;
            }
            else if ((dInfo.DropObject is TreeNode ? ((TreeNode)dInfo.DropObject).Tag : dInfo.DropObject) is GroupViewModel targetGroupViewModel)
            {
                targetGroup = targetGroupViewModel.Group;

                if (dInfo.DropType == DropType.Before)
                {
                    var groupIndex = ChecklistService.Instance.CurrentChecklist.Groups.IndexOf(targetGroup);
                    if (groupIndex > 0)
                    {
                        groupIndex--;
                    }

                    targetGroup = ChecklistService.Instance.CurrentChecklist.Groups[groupIndex];
                }
                targetElement = ChecklistService.Instance.CreateElementInCurrentChecklist(targetGroup, type);
                targetElement.InternalText = source.Name;
            }
            else
            {
                // A drop that has a position but neither an element nor a group as its target
                // cannot be placed.
                throw new ApplicationException(LocalizationHelper.GetLocalizedString(EditorViewModel.RessourceName, "UNHANDLED_TOOLBOX_DROP_EXCEPTION"));
            }

            // Looks up the view models for the group and element chosen above. First throws if the
            // checklist view model has no entry for that group.
            var viewModel = _editorViewModel.ChecklistViewModel.GroupViewModels.First(g => g.Group == targetGroup);
            targetViewModel = viewModel.Items.FirstOrDefault(x => x.BaseElement == targetElement);

            // Replacing a plugin needs confirmation, and any answer other than Yes ends the drop
            // without changing the element's plugin.
            if (targetViewModel.HasPlugin)
            {
                var oldPluginName = targetViewModel.BaseElement.Function.PluginName;
                var oldPluginFunction = targetViewModel.BaseElement.Function.FunctionName;
                var oldPluginVersion = targetViewModel.BaseElement.Function.PluginVersion;

                var result = _editorViewModel.RayScreen.RayApplication.MessageBoxService.Show(new Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox.MessageBoxTextData(LocalizationHelper.GetLocalizedString(EditorViewModel.RessourceName, "MESSAGEBOX_CAPTION_USE_THIS_PLUGIN"), System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxButton.YesNoCancel)
                {
                    More = string.Format(LocalizationHelper.GetLocalizedString(EditorViewModel.RessourceName, "MESSAGEBOX_TEXT_PLUGIN_IS_ALREADY_USED"), oldPluginName, oldPluginVersion, oldPluginFunction),
                    YesCaption = LocalizationHelper.GetLocalizedString(EditorViewModel.RessourceName, "MESSAGEBOX_YES_DEFAULT"),
                    NoCaption = LocalizationHelper.GetLocalizedString(EditorViewModel.RessourceName, "MESSAGEBOX_NO_CANCEL")
                });

                if (result != System.Windows.MessageBoxResult.Yes)
                {
                    return;
                }
                // The old plugin is removed before the new one is added.
                targetViewModel.RemovePlugin();
            }

            targetViewModel.AddPlugIn(source);

            // Brings the group view model in line with the model so newly created elements show
            // up. The editor's header, title, function and inputs properties are then raised so
            // their bindings read them again.
            viewModel.SynchronizeViewModelToModel();
            _editorViewModel.RaisePropertyChanged(() => _editorViewModel.HeaderText);
            _editorViewModel.RaisePropertyChanged(() => _editorViewModel.Title);
            _editorViewModel.RaisePropertyChanged(() => _editorViewModel.Function);
            _editorViewModel.RaisePropertyChanged(() => _editorViewModel.Inputs);
            return;
        }

        /// <summary>
        /// Creates a group or element from a toolbox item. Positions that Handle refuses raise
        /// NotSupportedException here.
        /// </summary>
        private void HandleDropWithToolBoxSource(ToolBoxItem source, DropInfo dInfo)
        {
            if (source is GroupToolBoxItem)
            {
                var dropGroup = (dInfo.DropObject is TreeNode ? ((TreeNode)dInfo.DropObject).Tag : dInfo.DropObject) as GroupViewModel;
                if (dropGroup == null && dInfo.DropType == DropType.None)
                {
                    // A new group on empty space is added at the end: passing the group count as
                    // the index, for example 3 when there are three groups, puts it after the last
                    // one.
                    ChecklistService.Instance.CreateGroupInCurrentChecklist(_editorViewModel.ChecklistViewModel.GroupViewModels.Count);
                    return;
                }

                if (dropGroup != null && dInfo.DropType == DropType.Before)
                {
                    // The new group is created at the target group's own index, for example 1 for
                    // B among A, B and C.
                    var index = _editorViewModel.ChecklistViewModel.Model.Groups.IndexOf(dropGroup.Group);
                    ChecklistService.Instance.CreateGroupInCurrentChecklist(index);
                    return;
                }
                throw new NotSupportedException();
            }



            var createType = source.BaseElementType;
            var groupDropTarget = (dInfo.DropObject is TreeNode ? ((TreeNode)dInfo.DropObject).Tag : dInfo.DropObject) as GroupViewModel;
            // A group target wins over the drop type. The element is added to that group both for
            // InsertInto and for a None drop whose DropObject Handle rewrote to the last group.
            if (groupDropTarget != null)
            {
                ChecklistService.Instance.CreateElementInCurrentChecklist(groupDropTarget.Group, createType);
                return;
            }
            var itemDropTarget = (dInfo.DropObject is TreeNode ? ((TreeNode)dInfo.DropObject).Tag : dInfo.DropObject) as BaseElementViewModel;
            if (itemDropTarget == null) throw new NotSupportedException();

            MoveType moveType;

            // Beside an element, After maps to Append and Before maps to Insert. Dropping a
            // toolbox item into an element is not supported.
            if (dInfo.DropType == DropType.After)
            {
                moveType = MoveType.Append;
            }
            else if (dInfo.DropType == DropType.Before)
            {
                moveType = MoveType.Insert;
            }
            else
            {
                throw new NotSupportedException();
            }

            ChecklistService.Instance.CreateElementInCurrentChecklist(itemDropTarget.BaseElement, moveType, createType);
        }

    }
}

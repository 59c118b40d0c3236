/*
 * Backs the checklist editor screen: it holds the current selection and offers commands that view,
 * indent, copy, paste and delete groups and elements, manage the help, image and resource files
 * packaged with the checklist, and search the checklist's text. The ChecklistViewModel and the
 * viewer view model are taken from the viewer screen's data context when the editor screen opens
 * with an active checklist, so most commands only work after such an opening. The SelectedItem
 * setter is the hub: it re-raises change notifications for the side panels, whose getters build
 * their values from the selection on every read. A paste passes a condition-order check, copies
 * through ChecklistFactory and ends with ChecklistService.RefreshOrder. A file command changes the
 * package through FileHelper, releases the shadow copy of any removed file and then refreshes the
 * bound file lists.
 */
namespace LorraVo.Presentation.Screen.Editor.ViewModel
{
    #region using

    using Helpers;
    using log4net;
    using Microsoft.Win32;
    using Ookii.Dialogs.Wpf;
    using Calsafen.RaySuite.Common.Core.Services;
    using static Calsafen.RaySuite.Common.DragDrop.DragAndDropManager;
    using Calsafen.RaySuite.Common.PresentationFramework;
    using Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Input;
    using Calsafen.RaySuite.Common.Practises.Mvvm;
    using Calsafen.RaySuite.Common.Practises.EventAggregator;
    using ZetaLongPaths;
    using Calsafen.RaySuite.Common.Localization.Localization;
    using LorraVo.Core.Services.ChecklistManagement;
    using LorraVo.Core.Services;
    using Data.Definition;
    using Presentation.Checklist.ViewModel;
    using Presentation.Checklist.ViewModel.Items;
    using Screen.Settings.ViewModel;
    using LorraVo.Plugins.Services;
    using LorraVo.Presentation.Screen.Editor.ViewModel.DragDrop;
    using LorraVo.Presentation.Controls.tree;
    using LorraVo.Presentation.Screen.Editor.View;
    using LorraVo.Presentation.Screen.Editor.View.Columns.Elements;
    using LorraVo.Presentation.Controls;
    using LorraVo.Messaging;
    using LorraVo.Core;
    using LorraVo.Plugins;
    using LorraVo.Core.Helpers;
    using LorraVo.Plugins.Model;
    using LorraVo.Data.Definition.Plugin;
    using LorraVo.Presentation.Screen.Viewer.ViewModel;
    using LorraVo.Data.Definition.Element;
    using LorraVo.Data;
    using LorraVo.Data.Messaging;
    using LorraVo.Services;
    using LorraVo.Services.Dialogs;
    using Calsafen.RaySuite.Common.Helpers.KeyboardHandler;

    #endregion using

    public partial class EditorViewModel : RayViewModel
    {
        #region Delegates and Events

        /// <summary>
        /// Signature for the notification raised after a help or image file has been replaced; it
        /// passes this view model and the kind of supporting file that changed.
        /// </summary>
        public delegate void SupportingFileUpdatedEvent(EditorViewModel evm, SupportingFileType fileType);
        public event SupportingFileUpdatedEvent OnSupportingFileUpdatedEvent;
        /// <summary>
        /// The null check turns the raise into a no-op while nobody is subscribed, instead of
        /// throwing a NullReferenceException.
        /// </summary>
        private void RaiseSupportingFileUpdatedEvent(SupportingFileType fileType)
        {
            if (OnSupportingFileUpdatedEvent != null) OnSupportingFileUpdatedEvent(this, fileType);
        }


        #endregion Delegates and Events

        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(typeof(EditorViewModel));

        /// <summary>
        /// Singleton services captured once in the constructor and used for the rest of this view
        /// model's life.
        /// </summary>
        private readonly IChecklistService _checklistService;
        private readonly IPluginService pluginService;
        private readonly IShadowCopyService _shadowCopyService;

        /// <summary>
        /// The viewer screen's view model, assigned on the first screen opening that has an active
        /// checklist. The element view models built by the copy helpers receive it, and
        /// SelectedFoundItem publishes through it, so it is null until that opening.
        /// </summary>
        private ViewerViewModel _viewer;

        #endregion Fields

        #region Properties
        /// <summary>
        /// Fetches the singleton services, starts with the toolbox docked and an empty search
        /// phrase, and creates the drag and drop handlers, most of which receive this instance. It
        /// then maps list keys: Delete runs DeleteSelectedItem, Ctrl+Right runs IndentSelectedItem
        /// and Ctrl+Left runs UnindentSelectedItem. Reading those command properties here creates
        /// and caches the command objects, so the keyboard handler and any binding share the same
        /// instances.
        /// </summary>
        public EditorViewModel()
            : base()
        {
            _checklistService = ChecklistService.Instance;
            pluginService = PluginService.Instance;
            _shadowCopyService = ShadowCopyService.Instance;

            isToolboxDocked = true;

            // With an empty start, assigning an empty string to SearchPhrase later is treated as
            // no change and triggers no search.
            _searchPhrase = String.Empty;

            this.FlowDropHandler = new FlowDropHandler(this);
            this.FlowDragHandler = new FlowDragHandler();
            this.PluginDropHandler = new PluginDropHandler(this);

            this.ConditionDropHandler = new ConditionDropHandler(this);

            this.ListKeyboardHandler = new KeyboardHandler();
            // The registered actions are the command objects themselves, so their CanExecute
            // methods still guard them when they are invoked by key.
            ListKeyboardHandler.Register(Key.Delete, ModifierKeys.None, DeleteSelectedItem);
            ListKeyboardHandler.Register(Key.Right, ModifierKeys.Control, this.IndentSelectedItem);
            ListKeyboardHandler.Register(Key.Left, ModifierKeys.Control, this.UnindentSelectedItem);
        }

        /// <summary>
        /// Builds a new BasePluginsViewModel on every read, so no state is kept between two reads
        /// of this property.
        /// </summary>
        public BasePluginsViewModel PluginsViewModel
        {
            get
            {
                return new BasePluginsViewModel(Application, true);
            }
        }
        /// <summary>
        /// Hides the base Application member with the app-specific type by casting the screen's
        /// application; the cast throws if the running application is of another type.
        /// </summary>
        public new LorraVoApplication Application { get { return (LorraVoApplication)RayScreen.RayApplication; } }

        #endregion Properties

        #region PRESENTATION
        private ICommand openViewerCommand;
        public ICommand OpenViewerCommand
        {
            get 
            {
                // Like every command in this class, it is created on first read and cached in its
                // backing field, so all readers get one instance.
                return openViewerCommand ?? (openViewerCommand = new RelayCommand(OpenViewerHandler));
            }
        }

        private ICommand viewElementCommand;
        public ICommand ViewElementCommand
        {
            get
            {
                return viewElementCommand ?? (viewElementCommand = new RelayCommand(ViewElement, VIEWELEMENT_CanExecute));
            }
        }
        /// <summary>
        /// Publishes ShowViewerElementEvent with the selection so the viewer can show it. An
        /// element that is not visible instead gets a hint box and nothing is published. Selections
        /// that are not SelectableItem are ignored, and a SelectableItem that is not an element,
        /// such as a group, skips the visibility check.
        /// </summary>
        private void ViewElement(object obj)
        {
            var selectedIt = this.SelectedItem as SelectableItem;
            if (selectedIt == null)
            {
                return;
            }

            var be = selectedIt as BaseElementViewModel;
            if (be != null && !be.IsVisible)
            {
                Application.MessageBoxService.Show(new MessageBoxTextData(LocalizationHelper.GetLocalizedString("Common", "str_hint"),
                    MessageBoxImage.Asterisk, MessageBoxButton.OK));
                return;
            }
            RayScreen.RayApplication.EventAggregator.GetEvent<ShowViewerElementEvent>().Publish(
                new ShowViewerElementPayLoad(selectedIt));
        }

        /// <summary>
        /// Enabled for any non-null selection, even a type that ViewElement then ignores.
        /// </summary>
        bool VIEWELEMENT_CanExecute(object obj)
        {
            return SelectedItem != null;
        }

        private ICommand unindentSelectedItem;
        public ICommand UnindentSelectedItem
        {
            get
            {
                return unindentSelectedItem ?? (unindentSelectedItem = new RelayCommand(UnindentSelecetedItem_Executed, UnindentSelecetedItem_CanExecute));
            }
        }

        /// <summary>
        /// Deindents only an element that reports CanDecreaseIndent and whose own DeindentCommand
        /// can run. The test repeats the one in UnindentSelecetedItem_CanExecute, so the action is
        /// still guarded when it is invoked without a prior CanExecute call.
        /// </summary>
        void UnindentSelecetedItem_Executed(object obj)
        {
            var elementViewModel = SelectedItem as BaseElementViewModel;
            if (elementViewModel != null && elementViewModel.CanDecreaseIndent && elementViewModel.DeindentCommand.CanExecute(null))
            {
                elementViewModel.DeindentCommand.Execute(null);
            }
        }

        /// <summary>
        /// Same three conditions as the execute method, so the command's enabled state matches what
        /// Execute would do.
        /// </summary>
        bool UnindentSelecetedItem_CanExecute(object obj)
        {
            var elementViewModel = SelectedItem as BaseElementViewModel;
            return elementViewModel != null && elementViewModel.CanDecreaseIndent && elementViewModel.DeindentCommand.CanExecute(null);
        }

        private ICommand indentSelectedItem;
        public ICommand IndentSelectedItem
        {
            get
            {
                return indentSelectedItem ?? (indentSelectedItem = new RelayCommand(IndentSelectedItem_Executed, IndentSelectedItem_CanExceute));
            }
        }

        /// <summary>
        /// Indents only an element whose CanIncreaseIndent holds and whose IndentCommand can run;
        /// groups and other selections are ignored.
        /// </summary>
        void IndentSelectedItem_Executed(object obj)
        {
            var elementViewModel = SelectedItem as BaseElementViewModel;
            if (elementViewModel != null && elementViewModel.CanIncreaseIndent && elementViewModel.IndentCommand.CanExecute(null))
            {
                elementViewModel.IndentCommand.Execute(null);
            }
        }

        /// <summary>
        /// Same three conditions as IndentSelectedItem_Executed, so the enabled state and the
        /// action agree.
        /// </summary>
        bool IndentSelectedItem_CanExceute(object obj)
        {
            var elementViewModel = SelectedItem as BaseElementViewModel;
            return elementViewModel != null && elementViewModel.CanIncreaseIndent && elementViewModel.IndentCommand.CanExecute(null);
        }

        private ICommand copyElementCommand;
        public ICommand CopyElementCommand
        {
            get
            {
                return copyElementCommand ?? (copyElementCommand = new RelayCommand(CopyElementCommand_Executed, CopyElementCommand_CanExceute));
            }
        }
        /// <summary>
        /// Copying only records the selection in the shared clipboard slot; nothing is duplicated
        /// until a paste.
        /// </summary>
        void CopyElementCommand_Executed(object obj)
        {
            CopyChecklistElement(obj);
        }

        /// <summary>
        /// ExecuteCopyChecklistElement returns true, so copy stays enabled even with no selection;
        /// copying then stores null and paste becomes disabled.
        /// </summary>
        bool CopyElementCommand_CanExceute(object obj)
        {
            return ExecuteCopyChecklistElement(obj);
        }

        private ICommand pasteElementBelowCommand;
        public ICommand PasteElementBelowCommand
        {
            get
            {
                return pasteElementBelowCommand ?? (pasteElementBelowCommand = new RelayCommand(PasteElementBelowCommand_Executed, PasteElementBelowCommand_CanExceute));
            }
        }
        /// <summary>
        /// Paste below and paste above share one handler. The view's command parameter tells them
        /// apart: only the text KEY_ABOVE means above.
        /// </summary>
        void PasteElementBelowCommand_Executed(object obj)
        {
            PasteChecklistElement(obj);
        }
        bool PasteElementBelowCommand_CanExceute(object obj)
        {
            return ExecutePasteChecklistElement(obj);
        }

        private ICommand pasteElementAboveCommand;
        public ICommand PasteElementAboveCommand
        {
            get
            {
                return pasteElementAboveCommand ?? (pasteElementAboveCommand = new RelayCommand(PasteElementAboveCommand_Executed, PasteElementAboveCommand_CanExceute));
            }
        }
        /// <summary>
        /// Same path as paste below; the command parameter given by the binding selects the above
        /// placement.
        /// </summary>
        void PasteElementAboveCommand_Executed(object obj)
        {
            PasteChecklistElement(obj);
        }
        bool PasteElementAboveCommand_CanExceute(object obj)
        {
            return ExecutePasteChecklistElement(obj);
        }

        private ICommand collapseAllGroupsCommand;
        public ICommand CollapseAllGroupsCommand
        {
            get
            {
                return collapseAllGroupsCommand ?? (collapseAllGroupsCommand = new RelayCommand(CollapseAllGroupsCommand_Executed));
            }
        }

        /// <summary>
        /// Toggles all rows together: if every row is collapsed, all are expanded, otherwise all
        /// are collapsed. For example, rows [open, closed] give expand = false and both close; the
        /// next call finds all closed, gets expand = true and opens both. Nothing happens unless
        /// the parameter is a ListControl whose ListBox has at least one row.
        /// </summary>
        void CollapseAllGroupsCommand_Executed(object param)
        {
            var listControl = param as ListControl;
            if (listControl != null && listControl.ListBox != null && listControl.ListBox.Rows.Any())
            {
                var expand = listControl.ListBox.Rows.All(row => !row.IsExpanded);
                // ToList makes a List copy of the rows so that List.ForEach can set IsExpanded on
                // each one.
                listControl.ListBox.Rows.ToList().ForEach(row => row.IsExpanded = expand);
            }
        }

        /// <summary>
        /// Dispatches on the kinds of the selection and the clipboard item. A group pasted onto a
        /// group copies the whole group above or below it. An element pasted onto a group goes to
        /// the start of that group with its sub-items, whatever the parameter. An element pasted
        /// onto an element becomes its sibling above or below. A failed condition check returns
        /// early and keeps the clipboard; otherwise the clipboard is cleared at the end, so each
        /// copy can be pasted once.
        /// </summary>
        private void PasteChecklistElement(object parameter)
        {
            var selectedItem = this.SelectedItem;

            if (selectedItem is GroupViewModel gvm)
            {
                if (ChecklistViewModel.ClipboardSelectedItem is GroupViewModel sourceGroup)
                {
                    // Convert.ToString turns a null parameter into an empty string, so anything
                    // but the exact text KEY_ABOVE counts as below.
                    if (ConditionsAreBroken(gvm, sourceGroup, Convert.ToString(parameter) == "KEY_ABOVE")) { return; }
                    PasteChecklistElement(gvm, sourceGroup, Convert.ToString(parameter) == "KEY_ABOVE");
                }
                else
                {
                    var sourceElement = ChecklistViewModel.ClipboardSelectedItem as BaseElementViewModel; //Source

                    if (ConditionsAreBroken(gvm, sourceElement)) { return; }
                    // Index 0 puts the copied element and its collected sub-items at the top of
                    // the selected group.
                    PasteChecklistElement(gvm, sourceElement, 0);
                }
            }

            if (selectedItem is BaseElementViewModel bvm)
            {
                // ExecutePasteChecklistElement disables pasting a group onto an element, so this
                // branch expects an element on the clipboard.
                var sourceElement = ChecklistViewModel.ClipboardSelectedItem as BaseElementViewModel; //Source

                if (ConditionsAreBroken(bvm, sourceElement, Convert.ToString(parameter) == "KEY_ABOVE")) { return; }
                PasteChecklistElement(bvm, sourceElement, Convert.ToString(parameter) == "KEY_ABOVE");
            }

            //remove clipboard
            ChecklistViewModel.ClipboardSelectedItem = null;
        }

        /// <summary>
        /// Returns true, after showing a message, when pasting the source group at the chosen place
        /// would put it above a group that holds an element its conditions refer to. Only upward
        /// moves are checked (source index greater than insert index); downward moves and groups
        /// missing from GroupViewModels pass. Example with groups [A, B, C]: pasting C (index 2)
        /// above A (index 0) scans groups 0 and 1, and if B holds the element named by C's
        /// condition, the paste is refused.
        /// </summary>
        public bool ConditionsAreBroken(GroupViewModel targetItem, GroupViewModel sourceItem, bool above)
        {
            int indexOfSource = ChecklistViewModel.GroupViewModels.IndexOf(sourceItem);
            if (indexOfSource > -1)
            {
                int indexOfTarget = ChecklistViewModel.GroupViewModels.IndexOf(targetItem);
                if (indexOfTarget > -1)
                {
                    // A below-paste inserts after the target, so the scan starts one group later.
                    // For example, target 0 pasted below gives insert index 1, and group 0 is not
                    // scanned.
                    if (!above) indexOfTarget = indexOfTarget + 1;
                    if (indexOfSource > indexOfTarget)
                    {
                        var group = sourceItem.Group;

                        if (group.Condition != null)
                        {
                            // Only the first reference of a non-null condition, Condition[0][0],
                            // is checked, and the code expects that entry to exist.
                            var referencedElement = group.Condition[0][0].ElementId;
                            for (int i = indexOfTarget; i < indexOfSource; i++)
                            { 
                                // Each group between the insert position and the source is
                                // searched for an item whose ElementId equals the referenced id.
                                var element = ChecklistViewModel.GroupViewModels[i].Group.Items.FirstOrDefault(
                                   x => x.ElementId == referencedElement);
                                if (element != null)
                                {
                                    var msg = String.Format("Die Gruppe an dieser Stelle kann nicht verschoben werden, 'da sie ein Element in den Bedingungen enthält, welches sonst an einer höheren Position steht. (ID:'{0}')", element.ElementId);
                                    RayScreen.RayApplication.MessageBoxService.Show(new MessageBoxTextData(msg, MessageBoxImage.Exclamation, MessageBoxButton.OK));
                                    return true; 
                                }
                            }
                        }

                        // Each item's own condition is checked in the same way, since pasting the
                        // group moves those items up as well.
                        foreach (var item in group.Items)
                        {
                            if (item.Condition != null)
                            {
                                var referencedElement = item.Condition[0][0].ElementId;
                                for (int i = indexOfTarget; i < indexOfSource; i++)
                                {
                                    var element = ChecklistViewModel.GroupViewModels[i].Group.Items.FirstOrDefault(
                                      x => x.ElementId == referencedElement);
                                    if (element != null)
                                    {
                                        var msg = String.Format("Die Gruppe an dieser Stelle kann nicht verschoben werden, 'da sie ein Element in den Bedingungen enthält, welches sonst an einer höheren Position steht. (ID:'{0}')", element.ElementId);
                                        RayScreen.RayApplication.MessageBoxService.Show(new MessageBoxTextData(msg, MessageBoxImage.Exclamation, MessageBoxButton.OK));
                                        return true; 
                                    }
                                }
                            }
                        }

                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Check for an element pasted into a group, which always lands at index 0 of that group,
        /// so there is no above or below shift. It refuses only when the element's group lies below
        /// the target group and some group from the target group up to, but not including, the
        /// source group holds the element named by Condition[0][0]. Both elements in one group, or
        /// a target group below the source group, pass without a check.
        /// </summary>
        public bool ConditionsAreBroken(GroupViewModel targetItem, BaseElementViewModel sourceItem)
        {
            int indexOfSource = ChecklistViewModel.GroupViewModels.IndexOf(sourceItem.GroupViewModel);
            if (indexOfSource > -1)
            {
                int indexOfTarget = ChecklistViewModel.GroupViewModels.IndexOf(targetItem);
                if (indexOfTarget > -1)
                {
                    if (indexOfSource > indexOfTarget)
                    {
                        if (sourceItem.BaseElement.Condition != null)
                        {
                            var referencedElement = sourceItem.BaseElement.Condition[0][0].ElementId;

                            for (int i = indexOfTarget; i < indexOfSource; i++)
                            {
                                var element = ChecklistViewModel.GroupViewModels[i].Group.Items.FirstOrDefault(
                                    x => x.ElementId == referencedElement);
                                if ( element != null)
                                {
                                    var msg = String.Format("Das Element an dieser Stelle kann nicht verschoben werden, 'da es ein Element in den Bedingungen enthält, welches sonst an einer höheren Position steht.(ID:'{0}')", element.ElementId);
                                    RayScreen.RayApplication.MessageBoxService.Show(new MessageBoxTextData(msg, MessageBoxImage.Exclamation, MessageBoxButton.OK));
                                    return true; 
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Check for an element pasted next to another element, done at group level. It refuses
        /// when the source element's group lies below the target element's group and any group from
        /// the target group up to, but not including, the source group holds the element that the
        /// source's first condition entry names. Pastes within one group or downward return false
        /// at once.
        /// </summary>
        public bool ConditionsAreBroken(BaseElementViewModel targetItem, BaseElementViewModel sourceItem, bool above)
        {
            int indexOfSourceGroup = ChecklistViewModel.GroupViewModels.IndexOf(sourceItem.GroupViewModel);
            if (indexOfSourceGroup > -1)
            {
                int indexOfTargetGroup = ChecklistViewModel.GroupViewModels.IndexOf(targetItem.GroupViewModel);
                if (indexOfTargetGroup > -1)
                {
                    if (indexOfSourceGroup > indexOfTargetGroup)
                    {
                        int indexOfTargetElement = ChecklistViewModel.GroupViewModels[indexOfTargetGroup].Items.IndexOf(targetItem);
                        if (!above) indexOfTargetElement = indexOfTargetElement + 1;

                        if (sourceItem.BaseElement.Condition != null)
                        {
                            var referencedElement = sourceItem.BaseElement.Condition[0][0].ElementId;

                            for (int i = indexOfTargetGroup; i < indexOfSourceGroup; i++)
                            {
                                var element = ChecklistViewModel.GroupViewModels[i].Group.Items.FirstOrDefault(
                                   x => x.ElementId == referencedElement);
                                if (element != null)
                                {
                                    var msg = String.Format("Das Element an dieser Stelle kann nicht verschoben werden, 'da es ein Element in den Bedingungen enthält, welches sonst an einer höheren Position steht.(ID:'{0}')", element.ElementId);
                                    RayScreen.RayApplication.MessageBoxService.Show(new MessageBoxTextData(msg, MessageBoxImage.Exclamation, MessageBoxButton.OK));
                                    return true; 
                                }
                            }
                        }

                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Pastes an GroupViewModel with all items below the target Group or at the start of it's items list
        /// </summary>
        /// <param name="targetItem">TargetChecklistElement </param>
        /// <param name="sourceItem">Element to be pasted</param>
        /// <param name="above">true: Paste at the beginning of the targetItem-group; false: Paste as new groupviewmodel below the target Group</param>
        public void PasteChecklistElement(GroupViewModel targetItem, GroupViewModel sourceItem, bool above)
        {
            // A group paste always creates a new group through CopyGroupAfterSplit. Above inserts
            // it at the target's own index, which shifts the target down by one; below inserts it
            // at index + 1. If the target is not in the list, nothing is inserted, but
            // RefreshOrder still runs.
            int index = ChecklistViewModel.GroupViewModels.IndexOf(targetItem);
            if (index > -1)
            {
                if (above)
                {
                    //paste at the beginning of the targetItem-group
                    CopyGroupAfterSplit(sourceItem, index);
                }
                else
                {
                    //paste after the targetItem-group
                    CopyGroupAfterSplit(sourceItem, index + 1);
                }
            }
            // refreshes the visual and other lists
            ChecklistService.Instance.RefreshOrder();
        }
        /// <summary>
        /// Pastes an element with its sub items into the target group at the given index
        /// </summary>
        /// <param name="targetItem">TargetChecklistElement </param>
        /// <param name="sourceItem">Element to be pasted</param>
        /// <param name="indexOfTarget">Sorting index of target item</param>
        public void PasteChecklistElement(GroupViewModel targetItem, BaseElementViewModel sourceItem, int indexOfTarget)
        {
            // First collects the source's sub-items: the run of entries that follow it in its
            // group view model whose Index text begins with the source's Index, stopping at the
            // first that does not. Then it copies the source into the target group at
            // indexOfTarget and inserts each sub-item copy into the group view model right after
            // the previous one. If the source is not in its own group's Items, nothing is copied
            // and RefreshOrder is not called.
            var sourceGroup = sourceItem.GroupViewModel;
            var indexOfElement = sourceItem.GroupViewModel.Items.IndexOf(sourceItem);
            if (indexOfElement > -1)
            {
                // help list to copy subitems
                var subItems = new List<BaseElementViewModel>();
                for (var subItem = indexOfElement + 1; subItem < sourceGroup.Items.Count; subItem++)
                {
                    // Because this is a prefix test on the Index text, collection ends at the
                    // first entry whose Index does not start with the source's Index, even if
                    // later entries would match.
                    if (!sourceGroup.Items[subItem].BaseElement.Index.StartsWith(sourceItem.BaseElement.Index))
                        break;
                    subItems.Add(sourceGroup.Items[subItem]);
                }
                // copy and paste first checklist element
                var lastDuplicatedItem = CopyChecklistElement(sourceItem.ElementId, targetItem.Group, indexOfTarget);
                // The view model goes in at the same index that the factory used for the model
                // copy, so both lists keep the same order.
                targetItem.Items.Insert(indexOfTarget, lastDuplicatedItem);
                indexOfTarget = indexOfTarget + 1;
                // iterate over sub items and copy and paste them with indent-level
                foreach (var subItem in subItems)
                {
                    // Each sub-item is copied as a child of the previous copy, not of its original
                    // parent; the indent step below runs when the original's level is deeper than
                    // the copy's.
                    var newDuplicatedItem = CopyChecklistElement(subItem.ElementId, lastDuplicatedItem.BaseElement, indexOfTarget);
                    targetItem.Items.Insert(indexOfTarget, newDuplicatedItem);
                    indexOfTarget = indexOfTarget + 1;
                    // if indent-level needs to be increased
                    if (subItem.IndentionLevel > newDuplicatedItem.IndentionLevel && newDuplicatedItem != null &&
                        newDuplicatedItem.CanIncreaseIndent && newDuplicatedItem.IndentCommand.CanExecute(null))
                    {
                        newDuplicatedItem.IndentCommand.Execute(null);
                    }
                    // The next sub-item is copied under this copy, which chains the copies.
                    lastDuplicatedItem = newDuplicatedItem;
                }
                // refreshes the visual and other lists
                ChecklistService.Instance.RefreshOrder();
            }
        }
        /// <summary>
        /// Pastes an checklist element at the target location with respect of practical/theoretical places; doesn't paste child-elements
        /// </summary>
        /// <param name="targetItem">TargetChecklistElement </param>
        /// <param name="sourceItem">Element to be pasted</param>
        /// <param name="above">true: Paste above the target element (theoretical place); false: Paste below the target element (practical place)</param>
        public void PasteChecklistElement(BaseElementViewModel targetItem, BaseElementViewModel sourceItem, bool above)
        {
            // Inserts a deep copy of the source as a sibling of the target: into the group's Items
            // for a top-level target (one with no Parent), otherwise into the parent's Children.
            // Above uses the target's index and below uses index + 1; for example, a target at
            // index 2 in Children gives 2 for above and 3 for below. The _Alternative helpers copy
            // every child recursively, so the source's descendants come along.
            var sourceBaseElement = sourceItem.BaseElement;
            var targetBaseElement = targetItem.BaseElement;
            var targetParentBaseElement = targetBaseElement.Parent;
            if (targetParentBaseElement == null)
            {
                //1st level element
                var group = targetBaseElement.Group;
                var indexOfTarget = group.Items.IndexOf(targetBaseElement);
                CopyChecklistElement_Alternative(sourceBaseElement, group, above ? indexOfTarget : indexOfTarget + 1);
            }
            else
            {
                //more than 1st level element
                var indexOfTarget = targetParentBaseElement.Children.IndexOf(targetBaseElement);
                CopyChecklistElement_Alternative(sourceBaseElement, targetParentBaseElement, above ? indexOfTarget : indexOfTarget + 1);
            }
            // refreshes the visual and other lists
            ChecklistService.Instance.RefreshOrder();
        }

        /// <summary>
        /// Copies the element with the given id under a parent element at the given index through
        /// ChecklistFactory, then wraps the copy in the view model for its type, bound to _viewer.
        /// Any type besides the four listed throws, after the model copy has already been made.
        /// </summary>
        private BaseElementViewModel CopyChecklistElement(string selectedItemId, BaseElement parent, int index)
        {
            var newItem = ChecklistFactory.Instance.CopyChecklistElement(selectedItemId, parent, index);

            BaseElementViewModel newElementVM = null;

            switch (newItem.Type)
            {
                case ElementType.Checkpoint:
                    newElementVM = new CheckpointViewModel(newItem, _viewer);
                    break;
                case ElementType.Information:
                    newElementVM = new InformationViewModel(newItem, _viewer);
                    break;
                case ElementType.DataField:
                    newElementVM = new DataFieldViewModel(newItem, _viewer);
                    break;
                case ElementType.MultiOption:
                    newElementVM = new MultiOptionViewModel(newItem, _viewer);
                    break;
                default:
                    throw new Exception("Unexpected type: " + newItem.Type);
            }
            return newElementVM;
        }

        /// <summary>
        /// Same as the overload above, but the factory places the copy directly in a group instead
        /// of under a parent element.
        /// </summary>
        private BaseElementViewModel CopyChecklistElement(string selectedItemId, LorraVo.Data.Definition.Group group, int index)
        {
            var newItem = ChecklistFactory.Instance.CopyChecklistElement(selectedItemId, group, index);

            BaseElementViewModel newElementVM = null;

            switch (newItem.Type)
            {
                case ElementType.Checkpoint:
                    newElementVM = new CheckpointViewModel(newItem, _viewer);
                    break;
                case ElementType.Information:
                    newElementVM = new InformationViewModel(newItem, _viewer);
                    break;
                case ElementType.DataField:
                    newElementVM = new DataFieldViewModel(newItem, _viewer);
                    break;
                case ElementType.MultiOption:
                    newElementVM = new MultiOptionViewModel(newItem, _viewer);
                    break;
                default:
                    throw new Exception("Unexpected type: " + newItem.Type);
            }

            return newElementVM;
        }
        /// <summary>
        /// Copies itemToCopy under an element parent, then recurses over its children, putting each
        /// at its original position in the new copy, so the whole subtree is duplicated depth
        /// first. It creates no view models; the callers in this class follow up with RefreshOrder
        /// or by building a GroupViewModel.
        /// </summary>
        private BaseElement CopyChecklistElement_Alternative(BaseElement itemToCopy, BaseElement parent, int index)
        {
            var baseElement = ChecklistFactory.Instance.CopyChecklistElementAlternative(itemToCopy, parent, index);

            for (int i = 0; i < itemToCopy.Children.Count; i++)
            {
                var item = itemToCopy.Children[i];

                CopyChecklistElement_Alternative(item, baseElement, i);
            }
            return baseElement;
        }

        /// <summary>
        /// Entry point of the recursion at group level: the top element goes into the group through
        /// the factory's group overload, and its descendants go through the element overload above.
        /// </summary>
        private BaseElement CopyChecklistElement_Alternative(BaseElement itemToCopy, LorraVo.Data.Definition.Group parent, int index)
        {
            var baseElement = ChecklistFactory.Instance.CopyChecklistElement(itemToCopy, parent, index);

            for (int i = 0; i < itemToCopy.Children.Count; i++)
            {
                var item = itemToCopy.Children[i];

                CopyChecklistElement_Alternative(item, baseElement, i);
            }
            return baseElement;
        }

        /// <summary>
        /// Splits an group and inserts a copy of GroupViewModel at the desired position
        /// also copy of child elements
        /// </summary>
        /// <param name="selectedGroupViewModel">source group</param>
        /// <param name="index">insert-position</param>
        /// <returns>new inserted group</returns>
        private GroupViewModel CopyGroupAfterSplit(GroupViewModel selectedGroupViewModel, int index)
        {
            // Creates a new group at index in the current checklist and copies only Title,
            // InternalText and HelpFile from the source group. It then deep-copies each item in
            // order into the new group and wraps the result in a new GroupViewModel.
            var newGroup = ChecklistFactory.Instance.CreateChecklistGroup(_checklistService.CurrentChecklist, index, null);
            newGroup.Title = selectedGroupViewModel.Group.Title;
            newGroup.InternalText = selectedGroupViewModel.Group.InternalText;
            newGroup.HelpFile = selectedGroupViewModel.Group.HelpFile;

            for (int i = 0; i < selectedGroupViewModel.Group.Items.Count; i++)
            {
                var item = selectedGroupViewModel.Group.Items[i];
                CopyChecklistElement_Alternative(item, newGroup, i);
            }

            var newGroupViewModel = new GroupViewModel(newGroup, _viewer, true);

            // Uses the same index as the model group inserted by CreateChecklistGroup, so
            // GroupViewModels keeps the model's order.
            ChecklistViewModel.GroupViewModels.Insert(index, newGroupViewModel);

            return newGroupViewModel;
        }

        /// <summary>
        /// Determine can the selected items be pasted
        /// </summary>
        /// <param name="param"></param>
        /// <returns>True if the selected items can be pasted, False otherwise</returns>
        private bool ExecutePasteChecklistElement(object param)
        {
            // can't paste something above an group

            if (Convert.ToString(param) == "KEY_ABOVE" && SelectedItem is GroupViewModel && !(ChecklistViewModel.ClipboardSelectedItem is GroupViewModel)) return false;

            // Outcomes: an empty clipboard gives false; a group on the clipboard with an element
            // selected gives false; above, with a group selected and a non-group on the clipboard,
            // was already refused above. Every other case gives true, even when nothing is
            // selected.
            if (ChecklistViewModel.ClipboardSelectedItem != null)
            {
                if (ChecklistViewModel.ClipboardSelectedItem is GroupViewModel && SelectedItem is BaseElementViewModel) return false;

                return true;
            }
            return false;
        }
        /// <summary>
        /// Determine can the selected items be copied
        /// </summary>
        /// <param name="param"></param>
        /// <returns>True if the selected items can be copied, False otherwise</returns>
        private bool ExecuteCopyChecklistElement(object param)
        {
            // Returns true for any parameter and any selection.
            return true;
        }
        /// <summary>
        /// Copies the selected checklist element to the clipboard
        /// </summary>
        /// <param name="parameter">copy an group or an element</param>
        private void CopyChecklistElement(object parameter)
        {
            // Stores a reference, not a copy. A paste reads the source's current data, so edits
            // made to the source after Copy and before Paste appear in the pasted copy.
            ChecklistViewModel.ClipboardSelectedItem = SelectedItem; //Source
        }


        #region DELETE COMMAND

        private ICommand deleteSelectedItemCommand;
        public ICommand DeleteSelectedItem
        {
            get
            {
                return deleteSelectedItemCommand ?? (deleteSelectedItemCommand = new RelayCommand(DeleteSelectedItem_Executed, DeleteSelectedItem_CanExecute));
            }
        }
        /// <summary>
        /// Groups and elements follow the same sequence. First a structural check through
        /// StructureHelper runs, showing its error message and stopping on refusal. Then
        /// DeleteHelper asks the user to confirm. Last, ChecklistService removes the item.
        /// Declining or failing at either step leaves the checklist unchanged.
        /// </summary>
        void DeleteSelectedItem_Executed(object obj)
        {
            var groupViewModel = SelectedItem as GroupViewModel;
            if (groupViewModel != null)
            {
                string errorMessage;
                if (!StructureHelper.CanRemoveGroup(groupViewModel.Group, out errorMessage))
                {
                    RayScreen.RayApplication.MessageBoxService.Show(new MessageBoxTextData(errorMessage, MessageBoxImage.Exclamation, MessageBoxButton.OK));
                    return;
                }
                if (!DeleteHelper.CanDelete(RayScreen.RayApplication.MessageBoxService, LocalizationHelper.GetLocalizedString("Common", "str_delete_this"), null))
                {
                    return;
                }

                ChecklistService.Instance.RemoveGroup(groupViewModel.Group);
            }
            else
            {
                var elementViewModel = SelectedItem as BaseElementViewModel;
                if (elementViewModel != null)
                {
                    string errorMessage;
                    if (!StructureHelper.CanRemoveElement(elementViewModel.BaseElement, out errorMessage))
                    {
                        RayScreen.RayApplication.MessageBoxService.Show(new MessageBoxTextData(errorMessage, MessageBoxImage.Exclamation, MessageBoxButton.OK));
                        return;
                    }
                    // Lists each entry that Children.Traverse yields as "ID: " plus its Index and
                    // its InternalText cut to 60 characters, so the confirmation shows what is
                    // deleted along with the element.
                    var referencedItems = elementViewModel.BaseElement.Children.Traverse.Select(x => "ID: " + x.Index + " " + x.InternalText.Truncate(60)).ToList();
                    // With no entries the extra information is null and the plain confirmation
                    // text is shown; otherwise a localized heading, a blank line and one entry per
                    // line are shown.
                    var deleteInformation = referencedItems.Any() ? LocalizationHelper.GetLocalizedString("Common", "str_delete_referenced_childs") + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, referencedItems) : null;

                    if (!DeleteHelper.CanDelete(RayScreen.RayApplication.MessageBoxService, LocalizationHelper.GetLocalizedString("Common", "str_delete_element"), deleteInformation))
                    {
                        return;
                    }

                    ChecklistService.Instance.RemoveElement(elementViewModel.BaseElement);
                }
            }
        }
        /// <summary>
        /// Enabled only for groups and elements, so Delete does nothing when anything else is
        /// selected.
        /// </summary>
        bool DeleteSelectedItem_CanExecute(object param)
        {
            return this.SelectedItem is GroupViewModel || this.SelectedItem is BaseElementViewModel;
        }


        #endregion DELETE COMMAND

        /// <summary>
        /// Subscribed in OnReady; any operation other than Reset or New keeps the cached
        /// ChecklistViewModel.
        /// </summary>
        private void _checklistService_CurrentChecklistChangedEvent(object sender, ChecklistChangedEventArgs e)
        {
            // A cleared or newly loaded checklist drops the shared view model, so the next screen
            // opening fetches it again.
            if (e.Operation == ChecklistChangedEventArgs.ListOperation.Reset || e.Operation == ChecklistChangedEventArgs.ListOperation.New)
            {
                ChecklistViewModel = null;
            }
        }
        #endregion PRESENTATION

        #region NAVIGATION

        private void OpenViewerHandler(object obj)
        {
            // Switches to the viewer screen; the second argument is passed to GoTo unchanged.
            RayScreen.RayApplication.GoTo(LorraVo.Constants.Ids.Screen.View, true);
        }

        #endregion NAVIGATION

        #region NAVIGATION AND PRESENTATION

        #region SHOW / HIDE TOOLBOX

        private ICommand popOut;
        public ICommand PopOut { get { return popOut ?? (popOut = new RelayCommand(PopOutHandler)); } }

        /// <summary>
        /// True while the toolbox sits inside the editor; false while it lives in the separate
        /// ToolboxWindow created by PopOutHandler.
        /// </summary>
        private bool isToolboxDocked;

        public bool IsToolboxDocked
        {
            get { return isToolboxDocked; }
            // Raises PropertyChanged only on a real change, so setting the same value again causes
            // no update.
            set
            {
                if (isToolboxDocked == value)
                {
                    return;
                }

                isToolboxDocked = value;
                RaisePropertyChanged(() => IsToolboxDocked);
            }
        }

        /// <summary>
        /// Starts false and becomes true after the first screen opening subscribes to
        /// AppClosingEvent, so that subscription is made once.
        /// </summary>
        private bool _firstTime;

        /// <summary>
        /// Set only around the Hide call in RayScreenOnScreenClosed; while it is true, the Closed
        /// handler added by PopOutHandler leaves IsToolboxDocked and _window unchanged.
        /// </summary>
        private bool _canSetIsToolboxDockedToFalse;

        /// <summary>
        /// Once the view model is ready, attaches handlers for checklist changes, screen opening
        /// and closing, and plug-in changes.
        /// </summary>
        protected override void OnReady()
        {
            base.OnReady();

            this._checklistService.CurrentChecklistChangedEvent += _checklistService_CurrentChecklistChangedEvent;
            RayScreen.ScreenOpening += RayScreenOnScreenOpening;
            RayScreen.ScreenClosed += RayScreenOnScreenClosed;

            pluginService.PluginsChanged += pluginService_PluginsChanged;
            // Plug-ins read before the editor opened are listed too.
            pluginService_PluginsChanged(pluginService, EventArgs.Empty);
        }

        /// <summary>
        /// The floating toolbox window, kept after hiding so it can be shown again; cleared by its
        /// Closed handler when the user closes it.
        /// </summary>
        private Window _window;

        /// <summary>
        /// When the editor screen closes with the toolbox floating, the window is hidden, not
        /// closed, so RayScreenOnScreenOpening can show the same window again. A docked toolbox or
        /// a missing window needs nothing.
        /// </summary>
        private void RayScreenOnScreenClosed(object sender, ScreenClosedEventArgs screenClosedEventArgs)
        {
            if (IsToolboxDocked)
            {
                return;
            }

            if (_window == null)
            {
                return;
            }

            _canSetIsToolboxDockedToFalse = true;
            _window.Hide();
            _canSetIsToolboxDockedToFalse = false;
        }

        /// <summary>
        /// Runs on the UI thread because of the subscription option; closes a floating toolbox
        /// window so it does not stay open when the application ends.
        /// </summary>
        private void ApplicationOnAppClosing(AppClosingPayload obj)
        {
            if (_window != null && !IsToolboxDocked)
            {
                _window.Close();
            }
        }

        /// <summary>
        /// On each opening with an active checklist: if ChecklistViewModel is null (first opening,
        /// or after a Reset or New cleared it), it takes the shared ChecklistViewModel and the
        /// viewer view model from the viewer screen and notifies the dependent panels. Every
        /// opening then re-notifies the plug-in and file lists and shows a hidden floating toolbox
        /// again. The AppClosingEvent subscription happens on the first opening whether or not a
        /// checklist is active.
        /// </summary>
        private void RayScreenOnScreenOpening(object sender, ScreenOpeningEventArgs screenOpeningEventArgs)
        {
            if (_checklistService.HasActiveChecklist)
            {
                if (ChecklistViewModel == null)
                {
                    // The direct casts expect the viewer screen to be an IRayScreenMvvm whose
                    // presenter DataContext is a ViewerViewModel; any other type throws
                    // InvalidCastException.
                    ChecklistViewModel =
                        ((ViewerViewModel)((IRayScreenMvvm<RayScreenControl, RayViewModel>)LorraVoApplication.Instance.GetScreen(LorraVo.Constants.Ids.Screen.View)).Presenter.DataContext).ChecklistViewModel;
                    // _viewer is only refreshed together with ChecklistViewModel, so it keeps the
                    // earlier viewer view model until the next Reset or New.
                    _viewer = ((ViewerViewModel)((IRayScreenMvvm<RayScreenControl, RayViewModel>)LorraVoApplication.Instance.GetScreen(LorraVo.Constants.Ids.Screen.View)).Presenter.DataContext);
                    RaisePropertyChanged(() => ChecklistViewModel);
                    RaisePropertyChanged(() => ItemProperties);
                    RaisePropertyChanged(() => Function);
                    RaisePropertyChanged(() => Inputs);
                    RaisePropertyChanged(() => ConditionViewModel);
                }
                RaisePropertyChanged(() => PluginsAndFunctions);
                RaisePropertyChanged(() => ImageFiles);
                RaisePropertyChanged(() => ResourceFiles);
                if (_window != null)
                {
                    _window.Show();
                }
            }

            if (!_firstTime)
            {
                // ThreadOption.UIThread delivers the closing payload on the UI thread, which the
                // WPF window needs for Close.
                LorraVoApplication.Instance.EventAggregator.GetEvent<AppClosingEvent>().Subscribe(ApplicationOnAppClosing, ThreadOption.UIThread);
                _firstTime = !_firstTime;
            }
        }

        private ObservableCollection<PluginViewModel> pluginsAndFunctions;

        /// <summary>
        /// Rebuilds the plug-in list from pluginService.Plugins: one PluginViewModel for each
        /// plug-in, holding a FunctionViewModel for each of its functions. The collection object is
        /// created once and afterwards cleared and refilled instead of replaced, so a binding to
        /// the existing instance sees the changes through collection notifications.
        /// </summary>
        void pluginService_PluginsChanged(object sender, EventArgs e)
        {
            // PluginService raises this from the checklist load's background job, and the bound
            // collection must change on the UI thread.
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                // Dispatcher.Invoke is synchronous: the raising thread waits until the rebuild has
                // finished on the UI thread.
                System.Windows.Application.Current.Dispatcher.Invoke(() => pluginService_PluginsChanged(sender, e));
                return;
            }
            if (PluginsAndFunctions == null)
            {
                PluginsAndFunctions = new ObservableCollection<PluginViewModel>();
            }
            else
            {
                PluginsAndFunctions.Clear();
            }
            foreach (var item in pluginService.Plugins)
            {
                var pluginVM = new PluginViewModel(item);

                foreach (var function in item.Functions)
                {
                    pluginVM.Functions.Add(new FunctionViewModel(function));
                }

                PluginsAndFunctions.Add(pluginVM);
            }
        }

        /// <summary>
        /// Reuses the existing window or creates a ToolboxWindow, binds it to this view model,
        /// marks the toolbox undocked, shows the window and keeps it in _window. The Closed handler
        /// removes itself after one call and, unless _canSetIsToolboxDockedToFalse is set, docks
        /// the toolbox again and forgets the window.
        /// </summary>
        private void PopOutHandler(object obj)
        {
            var window = _window ?? new ToolboxWindow();

            // Declared as null first so that the lambda can refer to its own delegate when it
            // unsubscribes.
            EventHandler eventHandler = null;
            eventHandler = (sender, args) =>
            {
                if (!_canSetIsToolboxDockedToFalse)
                {
                    IsToolboxDocked = true;
                    _window = null;
                }
                window.Closed -= eventHandler;
            };
            window.DataContext = this;
            window.Closed += eventHandler;

            IsToolboxDocked = false;

            window.Show();

            _window = window;
        }


        #endregion SHOW / HIDE TOOLBOX

        #endregion NAVIGATION AND PRESENTATION

        #region VIEW-MODELS

        /// <summary>
        /// Shared with the viewer screen; null until the first opening with an active checklist and
        /// again after a Reset or New. It raises no notification of its own, so
        /// RayScreenOnScreenOpening raises PropertyChanged after assigning it.
        /// </summary>
        public ChecklistViewModel ChecklistViewModel { get; set; }

        /// <summary>
        /// Built new on every read. It is null without an active checklist, for selections that are
        /// neither element nor group, and when the selected element's or group's HasCondition is
        /// false. Otherwise it is a new ConditionViewModel that wraps the selection.
        /// </summary>
        public ConditionViewModel ConditionViewModel
        {
            get
            {
                if (!_checklistService.HasActiveChecklist)
                {
                    return null;
                }
                ConditionViewModel tmp = null;
                var baseElementViewModel = SelectedItem as BaseElementViewModel;
                if (baseElementViewModel != null)
                {
                    tmp = baseElementViewModel.BaseElement.HasCondition ? new ConditionViewModel(baseElementViewModel) : null;
                }
                var groupViewModel = SelectedItem as GroupViewModel;
                if (groupViewModel != null)
                {
                    tmp = groupViewModel.Group.HasCondition ? new ConditionViewModel(groupViewModel) : null;
                }
                return tmp;
            }
        }
        #endregion VIEW-MODELS

        #region LorraVoAdvanced

        #region Object.DataContext

        /// <summary>
        /// Returns the selection itself when it is a ChecklistViewModel, a GroupViewModel or one of
        /// the four element view model types, and null for anything else. It works as a type filter
        /// for the properties panel; since every branch returns the same object, the order of the
        /// checks does not change the result.
        /// </summary>
        public object ItemProperties
        {
            get
            {
                var selectedItem = this.SelectedItem;

                var checklistViewModel = selectedItem as ChecklistViewModel;

                if (checklistViewModel != null)
                {
                    return checklistViewModel;
                }

                var groupViewModel = selectedItem as GroupViewModel;

                if (groupViewModel != null)
                {
                    return groupViewModel;
                }

                var informationViewModel = selectedItem as InformationViewModel;

                if (informationViewModel != null)
                {
                    return informationViewModel;
                }

                var dataFieldViewModel = selectedItem as DataFieldViewModel;

                if (dataFieldViewModel != null)
                {
                    return dataFieldViewModel;
                }

                var checkpointViewModel = selectedItem as CheckpointViewModel;

                if (checkpointViewModel != null)
                {
                    return checkpointViewModel;
                }

                var multiOptionViewModel = selectedItem as MultiOptionViewModel;

                if (multiOptionViewModel != null)
                {
                    return multiOptionViewModel;
                }

                return null;
            }
        }

        #endregion Object.DataContext

        #region Plugins

        /// <summary>
        /// The available plugins and functions, repesented by a collection of observable plugins, where the plugins contain collections of functions
        /// When a plugin is removed from inside plugin manager, this collection will be recreated through the use of an observablecollection
        /// </summary>
        public ObservableCollection<PluginViewModel> PluginsAndFunctions
        {
            get
            {
                return pluginsAndFunctions;
            }
            // Private setter without notification; pluginService_PluginsChanged assigns it on its
            // first run and refills the same collection afterwards.
            private set
            {
                pluginsAndFunctions = value;
            }
        }

        /// <summary>
        /// The function, that is currently set for the selected element or null
        /// </summary>
        public FunctionCommunicationInfo Function
        {
            // Null when the selection is not an element view model or the element has no function
            // set.
            get
            {
                var be = this.SelectedItem as BaseElementViewModel;
                var element = be != null ? be.BaseElement : null;
                if (element != null && element.Function != null)
                {
                    return element.Function;
                }
                return null;
            }
        }

        private ICommand removeCurrentPlugin;

        /// <summary>
        /// The command used to remove the current plugin for the selected element
        /// </summary>
        public ICommand RemoveCurrentPlugin
        {
            get
            {
                return removeCurrentPlugin ?? (removeCurrentPlugin = new RelayCommand(DeleteCurrentPlugin));
            }
        }

        /// <summary>
        /// Asks Yes/No/Cancel, with Yes captioned as remove and No as keep; any answer other than
        /// Yes leaves the plug-in in place. Removal goes through the element view model, and then
        /// Inputs and Function are re-notified so the panel drops the parameters.
        /// </summary>
        private void DeleteCurrentPlugin(object obj)
        {
            var baseElement = SelectedItem as BaseElementViewModel;
            if (baseElement == null)
            {
                return;
            }

            var messageBoxData = new MessageBoxTextData(LocalizationHelper.GetLocalizedString(Constants.Table_Common, "str_remove_plugin_confirmation"),
                MessageBoxImage.Question, MessageBoxButton.YesNoCancel)
            {
                YesCaption = LocalizationHelper.GetLocalizedString(Constants.Table_Common, "str_remove"),
                NoCaption = LocalizationHelper.GetLocalizedString(Constants.Table_Common, "str_keep")
            };

            if (RayScreen.RayApplication.MessageBoxService.Show(messageBoxData) != MessageBoxResult.Yes)
            {
                return;
            }

            baseElement.RemovePlugin();
            RaisePropertyChanged(() => Inputs);
            RaisePropertyChanged(() => Function);
        }

        /// <summary>
        /// The plug-in panel appears for elements of any type other than Information; groups and
        /// other selections hide it.
        /// </summary>
        public bool IsPluginShown
        {
            get
            {
                var baseElement = SelectedItem as BaseElementViewModel;
                return baseElement != null && baseElement.Type != ElementType.Information;
            }
        }

        /// <summary>
        /// Returns true for every selection, so the condition panel is always shown.
        /// </summary>
        public bool IsConditionShown
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// Returns a new list on every read, with one FunctionParameterViewModel per parameter of
        /// the element's function, each given this view model. It is null for non-elements and for
        /// elements without a plug-in. Function is dereferenced directly once HasPlugin is true.
        /// </summary>
        public IList<FunctionParameterViewModel> Inputs
        {
            get
            {
                var baseElement = SelectedItem as BaseElementViewModel;


                if (baseElement == null || !baseElement.HasPlugin)
                {
                    return null;
                }

                return (baseElement.BaseElement.Function.Parameters).Select(c => new FunctionParameterViewModel(this, c)).ToList();
            }

        }



        #endregion Plugins


        #endregion LorraVoAdvanced

        #region ADDED FOR DRAG AND DROP

        public bool IsDragAndDrop { get; set; }

        /// <summary>
        /// The drop, drag and keyboard handlers are created once in the constructor; their setters
        /// are private.
        /// </summary>
        public IDropHandler FlowDropHandler { get; private set; }

        public IDragHandler FlowDragHandler { get; private set; }

        public IDropHandler PluginDropHandler { get; private set; }

        /// <summary>
        /// Holds the Delete, Ctrl+Right and Ctrl+Left registrations made in the constructor.
        /// </summary>
        public IKeyboardHandler ListKeyboardHandler { get; private set; }

        public IDropHandler ConditionDropHandler { get; private set; }

        #endregion ADDED FOR DRAG AND DROP

        #region SELCTED ITEM

        private object _selectedItem;

        /// <summary>
        /// A tree node is replaced by its Tag before storing, so the stored value is the underlying
        /// view model. Setting the same reference returns early without notifications. For an
        /// element or a group, ConditionChanged is first removed and then added, so reselecting an
        /// item never subscribes twice. The previous selection is not unsubscribed, so its
        /// condition changes also refresh ConditionViewModel. Then every property derived from the
        /// selection is re-notified.
        /// </summary>
        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (value is TreeNode treeNode)
                {
                    value = treeNode.Tag;
                }
                // Comparison of object references: a different instance with equal content still
                // counts as a change.
                if (_selectedItem == value)
                {
                    return;
                }

                _selectedItem = value;

                if (value is BaseElementViewModel baseElement)
                {
                    baseElement.ConditionChanged -= baseElement_ConditionChanged;
                    baseElement.ConditionChanged += baseElement_ConditionChanged;
                }
                else
                {
                    if (value is GroupViewModel groupViewModel)
                    {
                        groupViewModel.ConditionChanged -= baseElement_ConditionChanged;
                        groupViewModel.ConditionChanged += baseElement_ConditionChanged;
                    }
                }

                RaisePropertyChanged(() => SelectedItem);
                RaisePropertyChanged(()=>ItemProperties);
                RaisePropertyChanged(()=>Function);
                RaisePropertyChanged(()=>Inputs);
                RaisePropertyChanged(() => ConditionViewModel);
                RaisePropertyChanged(() => IsPluginShown);
                RaisePropertyChanged(() => IsConditionShown);
                RaisePropertyChanged(() => IsGroupSelected);
            }
        }

        /// <summary>
        /// Any subscribed element or group triggers a refresh; the getter rebuilds
        /// ConditionViewModel from whatever is selected now.
        /// </summary>
        void baseElement_ConditionChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => ConditionViewModel);
        }

        /// <summary>
        /// Recomputed on each read from the selection; the SelectedItem setter raises its change
        /// notification.
        /// </summary>
        public bool IsGroupSelected { get { return SelectedItem is GroupViewModel; } }

        #endregion SELCTED ITEM

        #region HELP TAB

        /// <summary>
        /// The raw selection of the help file list, with no change notification. Delete keeps only
        /// its string entries; replace casts entry 0 to string.
        /// </summary>
        public object[] SelectedHelpFiles
        {
            get { return _selectedHelpFiles; }
            set { _selectedHelpFiles = value; }
        }

        #region DELETE HELP FILE

        //delete help file

        private ICommand deleteHelpFile;
        public ICommand DeleteHelpFile
        {
            get
            {
                return deleteHelpFile ?? (deleteHelpFile = new RelayCommand(DeleteHelpFileHandler, DeleteHelpFileHandler_CanExecute));
            }
        }

        /// <summary>
        /// Finds each element whose HelpFile equals one of the selected names and asks for
        /// confirmation listing those elements only if any exist. On Yes it clears their HelpFile,
        /// removes each selected file from the package and releases its shadow copy. If removal
        /// fails after the references were cleared, they stay cleared and an error is shown. The
        /// help file list is refreshed in every case, including when the user declines.
        /// </summary>
        private void DeleteHelpFileHandler(object obj)
        {
            // IsNullOrEmpty also covers a null selection array, so nothing happens without a
            // selection.
            if (SelectedHelpFiles.IsNullOrEmpty())
            {
                return;
            }

            // OfType drops non-string entries, so only file names take part.
            var helpFilesToDelete = SelectedHelpFiles.OfType<string>().ToList();

            List<BaseElement> differentElements = new List<BaseElement>();
            foreach (var be in _checklistService.CurrentChecklist.AllElements)
            {
                foreach (var hf in helpFilesToDelete)
                {
                    if (be.HelpFile == hf)
                    {
                        differentElements.Add(be);
                        // The break stops at the first matching name, so each element is listed
                        // once even if several names were selected.
                        break;
                    }
                }
            }

            var requestedConfirmation = MessageBoxResult.None;

            if (differentElements.Any())
            {
                List<string> list = new List<string>();
                foreach (var item in differentElements)
                {
                    list.Add(String.Format("'{0}' - '{1}'", item.DisplayName, item.InternalText));
                }

                string concatenatedString = string.Join(", ", helpFilesToDelete);

                requestedConfirmation = DialogHelper.ShowConfirmationWithValidation(
                    RayScreen.RayApplication.MessageBoxService,
                    LocalizationHelper.GetLocalizedString(Constants.Table_Common,
                                                          Constants.Common_Confirm),
                    string.Format(LocalizationHelper.GetLocalizedString(Constants.Table_Common,
                                                                        Constants.Common_ConfirmationChangingFileForElement), concatenatedString),
                    list
                    );
            }
            else
            {
                requestedConfirmation = MessageBoxResult.Yes;
            }

            // Only Yes deletes. With no referencing elements the answer is preset to Yes, so the
            // files are deleted without asking.
            if (requestedConfirmation == MessageBoxResult.Yes)
            {
                try
                {
                    foreach (var item in differentElements)
                    {
                        item.HelpFile = String.Empty;
                    }

                    foreach (var item in helpFilesToDelete)
                    {
                        // RemoveHelpFile returns the internal file name, and that name is what
                        // ReleaseShadowCopy receives.
                        var internalHelpFilename = FileHelper.RemoveHelpFile(item); 
                        _shadowCopyService.ReleaseShadowCopy(internalHelpFilename);
                    }
                }
                catch (Exception exc)

                {
                    DialogHelper.ShowError(RayScreen.RayApplication.MessageBoxService, LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_Error), exc.Message);
                }
            }

            ChecklistViewModel.UpdateHelpFileList();
        }

        /// <summary>
        /// Enabled when at least one help file is selected.
        /// </summary>
        bool DeleteHelpFileHandler_CanExecute(object obj)
        {
            return !SelectedHelpFiles.IsNullOrEmpty();
        }

        #endregion DELETE HELP FILE

        #region REPLACE HELP FILE

        //replace help file

        private ICommand replaceHelpFile;
        public ICommand ReplaceHelpFile
        {
            get
            {
                return replaceHelpFile ?? (replaceHelpFile = new RelayCommand(ReplaceHelpFileHandler, ReplaceHelpFileHandler_CanExecute));
            }
        }

        /// <summary>
        /// Lets the user pick one file. If no packaged help file has its name,
        /// FileHelper.ReplaceHelpFile exchanges the selected file for it. If one exists, the user
        /// is asked to overwrite, and on Yes the packaged copy is removed and the picked file
        /// added. The finally block always publishes UpdateSupportingFileEvent with the old and the
        /// picked names, updates the help list through UpdateHelpFileListAfterReplaceHelpFile and
        /// raises OnSupportingFileUpdatedEvent, also after a refusal or an error. Cancelling the
        /// file dialog does nothing.
        /// </summary>
        private void ReplaceHelpFileHandler(object obj)
        {
            var filereader = new OpenFileDialog
            {
                Filter = "Hilfedateien (*.mp4;*.mov;*.db;*.xml)|*.mp4;*.mov;*.db;*.xml",
                Multiselect = false
            };
            bool? result = filereader.ShowDialog();

            if (result == true)
            {
                try
                {
                    // With a single picked file this list holds at most one entry, so the Count ==
                    // 1 texts below are the ones used.
                    List<string> filesWithSameName = null;

                    // Only the file name, without its folder, is compared with the packaged help
                    // files.
                    if (!FileHelper.HelpFileExists(ZlpPathHelper.GetFileNameFromFilePath(filereader.FileName)))
                    {
                        // ReplaceHelpFileHandler_CanExecute ensures that exactly one help file is
                        // selected, so entry 0 is the one being replaced.
                        FileHelper.ReplaceHelpFile((string)SelectedHelpFiles[0], filereader.FileName);
                    }
                    else
                    {
                        if (filesWithSameName == null)
                        {
                            filesWithSameName = new List<string>();
                        }

                        filesWithSameName.Add(filereader.FileName);
                    }

                    if (filesWithSameName != null && filesWithSameName.Count > 0)
                    {
                        string hint;
                        string confirm;

                        if (filesWithSameName.Count == 1)
                        {
                            hint = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_CopyExternalFileHint); ;
                            confirm = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_ConfirmationCopyExternalFile);
                        }
                        else
                        {
                            hint = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_MultipleCopyExternalFileHint);
                            confirm = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_ConfirmationMultipleCopyExternalFile);
                        }

                        if (DialogHelper.ShowConfirmation(RayScreen.RayApplication.MessageBoxService, hint, confirm) == MessageBoxResult.Yes)
                        {
                            // The packaged copy with the same name is removed before the picked
                            // file is added under that name.
                            filesWithSameName.ForEach(packageHelpFile => FileHelper.RemoveHelpFile(ZlpPathHelper.GetFileNameFromFilePath(packageHelpFile)));
                            filesWithSameName.ForEach(hf => FileHelper.AddHelpFile(hf));
                        }
                    }
                }
                catch (Exception exc)
                {
                    DialogHelper.ShowError(RayScreen.RayApplication.MessageBoxService, exc);
                    _log.Warn(LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_ImportExportFileFailed), exc);
                }
                finally
                {
                    // Release open handlers
                    var oldHelpFilename = (string)SelectedHelpFiles[0];
                    // The new name comes from the picked path even when the overwrite was refused
                    // or failed.
                    var newHelpFilename = ZlpPathHelper.GetFileNameFromFilePath(filereader.FileName);
                    Application.EventAggregator.GetEvent<UpdateSupportingFileEvent>().Publish(
                        new UpdateSupportingFileArg
                        {
                            FileType = SupportingFileType.Help,
                            UpdtatedFileName = newHelpFilename,
                            OldFileName = oldHelpFilename
                        });
                    ChecklistViewModel.UpdateHelpFileListAfterReplaceHelpFile(oldHelpFilename, newHelpFilename);
                    RaiseSupportingFileUpdatedEvent(SupportingFileType.Help);
                }
            }
        }

        /// <summary>
        /// Replace needs exactly one selected help file.
        /// </summary>
        bool ReplaceHelpFileHandler_CanExecute(object obj)
        {
            return !SelectedHelpFiles.IsNullOrEmpty() && SelectedHelpFiles.Length == 1;
        }

        #endregion REPLACE HELP FILE

        #region ADD HELP FILE

        //add help file

        private ICommand addHelpFile;

        public ICommand AddHelpFile
        {
            get
            {
                return addHelpFile ??
                       (addHelpFile = new RelayCommand(AddHelpFileHandler));
            }
        }

        /// <summary>
        /// Supports several files: each picked file whose name is not yet packaged is added at
        /// once. Files whose names already exist are collected and confirmed in one dialog, with
        /// single or plural texts chosen by count; on Yes their packaged copies are removed and the
        /// new ones added. For example, picking a.mp4 (new) and b.mp4 (already packaged) adds a.mp4
        /// at once and then asks only about b.mp4. Refusing skips only the duplicates, and files
        /// already added stay. The help list is refreshed in finally, also after an error.
        /// </summary>
        private void AddHelpFileHandler(object obj)
        {
            var filereader = new OpenFileDialog
            {
                Filter = "Hilfedateien (*.mp4;*.mov;*.db;*.xml)|*.mp4;*.mov;*.db;*.xml",
                Multiselect = true
            };
            bool? result = filereader.ShowDialog();

            if (result == true)
            {
                try
                {
                    List<string> filesWithSameName = null;

                    foreach (var file in filereader.FileNames)
                    {
                        if (!FileHelper.HelpFileExists(ZlpPathHelper.GetFileNameFromFilePath(file)))
                        {
                            FileHelper.AddHelpFile(file);
                        }
                        else
                        {
                            if (filesWithSameName == null)
                            {
                                filesWithSameName = new List<string>();
                            }

                            filesWithSameName.Add(file);
                        }
                    }

                    if (filesWithSameName != null && filesWithSameName.Count > 0)
                    {
                        string hint;
                        string confirm;

                        if (filesWithSameName.Count == 1)
                        {
                            hint = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_CopyExternalFileHint); ;
                            confirm = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_ConfirmationCopyExternalFile);
                        }
                        else
                        {
                            hint = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_MultipleCopyExternalFileHint);
                            confirm = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_ConfirmationMultipleCopyExternalFile);
                        }

                        if (DialogHelper.ShowConfirmation(RayScreen.RayApplication.MessageBoxService, hint, confirm) == MessageBoxResult.Yes)
                        {
                            // All duplicates are removed by file name first, and only then are all
                            // of them added again.
                            filesWithSameName.ForEach(packageHelpFile => FileHelper.RemoveHelpFile(ZlpPathHelper.GetFileNameFromFilePath(packageHelpFile)));
                            filesWithSameName.ForEach(hf => FileHelper.AddHelpFile(hf));
                        }
                    }
                }
                catch (Exception exc)
                {
                    DialogHelper.ShowError(RayScreen.RayApplication.MessageBoxService, exc);
                    _log.Warn(LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_ImportExportFileFailed), exc);
                }
                finally
                {
                    ChecklistViewModel.UpdateHelpFileList();
                }
            }
        }

        #endregion ADD HELP FILE

        /// <summary>
        /// Backing field of SelectedHelpFiles.
        /// </summary>
        private object[] _selectedHelpFiles;

        #endregion HELP TAB


        #region IMAGE TAB

        private string _selectedResourceFile;

        private string _selectedImageFile;

        /// <summary>
        /// Notifies only on a real change. Each image and resource command's CanExecute tests the
        /// matching selection for null.
        /// </summary>
        public string SelectedResourceFile
        {
            get { return _selectedResourceFile; }
            set
            {
                if (_selectedResourceFile == value)
                {
                    return;
                }

                _selectedResourceFile = value;
                RaisePropertyChanged(() => SelectedResourceFile);
            }
        }

        public string SelectedImageFile
        {
            get { return _selectedImageFile; }
            set
            {
                if (_selectedImageFile == value)
                {
                    return;
                }

                _selectedImageFile = value;
                RaisePropertyChanged(() => SelectedImageFile);
            }
        }

        /// <summary>
        /// Builds a new list on every read: empty without an active checklist, otherwise
        /// FileHelper's current image files. Raising PropertyChanged is therefore enough to refresh
        /// any binding.
        /// </summary>
        public List<string> ImageFiles
        {
            get
            {
                if (!_checklistService.HasActiveChecklist)
                {
                    return new List<string>();
                }

                return FileHelper.GetImageFiles();
            }
        }

        #region DELETE IMAGE FILE

        //delete image file

        private ICommand deleteImageFile;

        public ICommand DeleteImageFile
        {
            get
            {
                return deleteImageFile ??
                       (deleteImageFile = new RelayCommand(DeleteImageFileHandler,
                                                           DeleteImageFileHandler_CanExecute));
            }
        }

        /// <summary>
        /// Builds a pattern that matches whole img tags whose double-quoted src equals the selected
        /// name, and collects every element whose InternalText contains such a tag. When any are
        /// found it asks for confirmation listing them; otherwise it proceeds without asking. On
        /// Yes it strips those tags, removes the file and releases its shadow copy. The image list
        /// of ChecklistViewModel is updated even after a refusal.
        /// </summary>
        private void DeleteImageFileHandler(object obj)
        {
            // Escaping makes dots and other regex characters in the file name match literally; for
            // example, the dot in "a.png" matches only a dot.
            string pattern = Regex.Escape(_selectedImageFile);
            // Before src the tag may contain only whitespace, word characters, quotes, equals
            // signs, dots, semicolons, colons and hyphens, and after it the same plus slashes. For
            // example, style="width:50%" placed before src contains a percent sign, so that tag
            // does not match and is neither counted nor removed.
            string imageTagPattern = string.Format(@"<img[\s\w""='.;:-]*src=""{0}""[\s\w""='.;:/-]*>", pattern);

            List<BaseElement> effectedElements = new List<BaseElement>();

            foreach (var item in _checklistService.CurrentChecklist.AllElements)
            {
                if (Regex.Matches(item.InternalText, imageTagPattern).Count > 0)
                {
                    effectedElements.Add(item);
                }
            }

            var requestedConfirmation = MessageBoxResult.None;

            if (effectedElements.Any())
            {
                List<string> list = new List<string>();

                foreach (var item in effectedElements)
                {
                    list.Add(String.Format("'{0}' - '{1}'", item.DisplayName, item.InternalText));
                }

                requestedConfirmation = DialogHelper.ShowConfirmationWithValidation(
                    RayScreen.RayApplication.MessageBoxService,
                    LocalizationHelper.GetLocalizedString(Constants.Table_Common,
                                                          Constants.Common_Confirm),
                    string.Format(
                                  LocalizationHelper.GetLocalizedString(Constants.Table_Common,
                                                                        Constants.Common_ConfirmationChangingFileForElement), SelectedImageFile),
                    list
                    );

                //es wird etwas verändert
            }
            else
            {
                requestedConfirmation = MessageBoxResult.Yes;
            }

            if (requestedConfirmation == MessageBoxResult.Yes)
            {
                try
                {
                    // The same pattern, compiled once, replaces every matching tag with nothing in
                    // each affected element.
                    Regex r = new Regex(imageTagPattern);
                    foreach (var item in effectedElements)
                    {
                        item.InternalText = r.Replace(item.InternalText, string.Empty);
                    }

                    // Remove the file
                    var internalImageFilename = FileHelper.RemoveImageFile(SelectedImageFile);
                    // The internal name returned by RemoveImageFile is the one handed to
                    // ReleaseShadowCopy.
                    _shadowCopyService.ReleaseShadowCopy(internalImageFilename);

                }
                catch (Exception exc)
                {
                    _log.Error(LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_DeleteImageFileFailed), exc);
                    DialogHelper.ShowError(RayScreen.RayApplication.MessageBoxService, LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_Error), LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_DeleteImageFileFailed));
                }

                // ImageFiles is re-notified only on the confirmed path, including after an error
                // inside it.
                RaisePropertyChanged(() => ImageFiles);
            }

            ChecklistViewModel.UpdateImageFileList();
        }

        bool DeleteImageFileHandler_CanExecute(object obj)
        {
            // Enabled once an image file is selected.
            return SelectedImageFile != null;
        }

        #endregion DELETE IMAGE FILE

        #region REPLACE IMAGE FILE

        //replace image file

        private ICommand replaceImageFile;

        public ICommand ReplaceImageFile
        {
            get
            {
                return replaceImageFile ??
                       (replaceImageFile = new RelayCommand(ReplaceImageFileHandler,
                                                            ReplaceImageFileHandler_CanExecute));
            }
        }

        /// <summary>
        /// Lets the user pick one image. A name not yet packaged is added. An existing name needs
        /// confirmation, and refusing returns, though finally still re-notifies ImageFiles. Then
        /// every element's text has the old src reference switched to the new name. The old file is
        /// removed only if the picked name was new; if the name already existed, the old file
        /// stays, which also keeps a same-named pick from being deleted right after it was added.
        /// </summary>
        private void ReplaceImageFileHandler(object obj)
        {
            var filereader = new OpenFileDialog
            {
                Filter = "Bilddateien (*.png;*.jpg;*.gif)|*.png;*.jpg;*.gif",
                Multiselect = false
            };

            bool? result = filereader.ShowDialog();

            if (result == true)
            {
                try
                {
                    var fileExists = FileHelper.ImageFileExists(ZlpPathHelper.GetFileNameFromFilePath(filereader.FileName));

                    if (!fileExists)
                    {
                        FileHelper.AddImageFile(filereader.FileName);
                    }
                    else
                    {
                        var hint = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_CopyExternalFileHint);
                        var confirm = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_ConfirmationCopyExternalFile);

                        if (DialogHelper.ShowConfirmation(RayScreen.RayApplication.MessageBoxService, hint, confirm) == MessageBoxResult.Yes)
                        {
                            FileHelper.RemoveImageFile(ZlpPathHelper.GetFileNameFromFilePath(filereader.FileName));
                            FileHelper.AddImageFile(filereader.FileName);
                        }
                        else
                        {
                            return;
                        }
                    }

                    // The swap is a literal substring replacement of the double-quoted src text.
                    // For example, src="a.png" becomes src="b.png", while single-quoted or
                    // differently spaced references stay unchanged.
                    var oldImageSource = string.Format("src=\"{0}\"", SelectedImageFile);
                    var newImageSource = string.Format("src=\"{0}\"", ZlpPathHelper.GetFileNameFromFilePath(filereader.FileName));

                    foreach (var item in _checklistService.CurrentChecklist.AllElements)
                    {
                        item.InternalText = item.InternalText.Replace(oldImageSource, newImageSource);
                    }

                    // fileExists still holds its value from before the add, so it reflects whether
                    // the picked name was new.
                    if (!fileExists)
                    {
                        // Remove the file
                        var internalImageFilename = FileHelper.RemoveImageFile(SelectedImageFile);
                        _shadowCopyService.ReleaseShadowCopy(internalImageFilename);
                    }

                    ChecklistViewModel.UpdateImageFileList();
                    // The list update and the notification happen inside try, so an error skips
                    // both.
                    RaiseSupportingFileUpdatedEvent(SupportingFileType.Image);
                }
                catch (Exception exc)
                {
                    _log.Warn(LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_ImportExportFileFailed), exc);
                    DialogHelper.ShowError(RayScreen.RayApplication.MessageBoxService, exc);
                }
                finally
                {
                    RaisePropertyChanged(() => ImageFiles);
                }
            }
        }

        bool ReplaceImageFileHandler_CanExecute(object obj)
        {
            return SelectedImageFile != null;
        }

        #endregion REPLACE IMAGE FILE

        #region ADD IMAGE FILE

        //add image file

        private ICommand addImageFile;

        public ICommand AddImageFile
        {
            get
            {
                return addImageFile ??
                       (addImageFile = new RelayCommand(AddImageFileHandler));
            }
        }

        /// <summary>
        /// Same flow as adding help files, but with image files and FileHelper's image methods. The
        /// image list of ChecklistViewModel is updated inside try, so an error skips it, while
        /// ImageFiles is re-notified in finally in every case.
        /// </summary>
        private void AddImageFileHandler(object obj)
        {
            var filereader = new OpenFileDialog
            {
                Filter = "Bilddateien (*.png;*.jpg;*.gif)|*.png;*.jpg;*.gif",
                Multiselect = true
            };

            bool? result = filereader.ShowDialog();

            if (result == true)
            {
                try
                {
                    List<string> filesWithSameName = null;

                    foreach (var file in filereader.FileNames)
                    {
                        if (!FileHelper.ImageFileExists(ZlpPathHelper.GetFileNameFromFilePath(file)))
                        {
                            FileHelper.AddImageFile(file);
                        }
                        else
                        {
                            if (filesWithSameName == null)
                            {
                                filesWithSameName = new List<string>();
                            }

                            filesWithSameName.Add(file);
                        }
                    }

                    if (filesWithSameName != null && filesWithSameName.Count > 0)
                    {
                        string hint;
                        string confirm;

                        if (filesWithSameName.Count == 1)
                        {
                            hint = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_CopyExternalFileHint); ;
                            confirm = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_ConfirmationCopyExternalFile);
                        }
                        else
                        {
                            hint = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_MultipleCopyExternalFileHint);
                            confirm = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_ConfirmationMultipleCopyExternalFile);
                        }

                        if (DialogHelper.ShowConfirmation(RayScreen.RayApplication.MessageBoxService, hint, confirm) == MessageBoxResult.Yes)
                        {
                            // Existing packaged images with the same names are all removed before
                            // the picked files are added.
                            filesWithSameName.ForEach(packageHelpFile => FileHelper.RemoveImageFile(ZlpPathHelper.GetFileNameFromFilePath(packageHelpFile)));
                            filesWithSameName.ForEach(hf => FileHelper.AddImageFile(hf));
                        }
                    }

                    ChecklistViewModel.UpdateImageFileList();
                }
                catch (Exception exc)
                {
                    _log.Warn(LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_ImportExportFileFailed), exc);
                    DialogHelper.ShowError(RayScreen.RayApplication.MessageBoxService, exc);
                }
                finally
                {
                    RaisePropertyChanged(() => ImageFiles);
                }
            }
        }

        #endregion ADD IMAGE FILE


        #region DELETE RESOURCE FILE

        //delete resource file

        private ICommand deleteResourceFile;

        public ICommand DeleteResourceFile
        {
            get
            {
                return deleteResourceFile ??
                       (deleteResourceFile = new RelayCommand(DeleteResourceFileHandler,
                                                              DeleteResourceFileHandler_CanExecute));
            }
        }

        /// <summary>
        /// An element counts as a reference when its plug-in function is named ExtException and one
        /// of its parameters has an Input equal to the selected file. Every plug-in of type Global
        /// is also listed, whether or not it uses the file. If anything is listed, the user must
        /// confirm; otherwise it proceeds. On Yes, matching parameters get Input and Default
        /// cleared, the file is removed, its shadow copy is released and the resource list is
        /// refreshed.
        /// </summary>
        private void DeleteResourceFileHandler(object obj)
        {
            List<BaseElement> referencedElements = new List<BaseElement>();
            foreach (var be in _checklistService.CurrentChecklist.AllElements)
            {
                // HasPlugin is tested first, so Function is only read for elements that have a
                // plug-in.
                if (be.HasPlugin && be.Function.FunctionName == "ExtException")
                {
                    foreach (var param in be.Function.Parameters)
                    {
                        if (this._selectedResourceFile == param.Input)
                        {
                            referencedElements.Add(be);
                            break;
                        }
                    }
                }
            }

            List<PluginViewModel> referencedPlugins = new List<PluginViewModel>();
            foreach (var plugin in PluginsAndFunctions)
            {
                if (plugin.Plugin.Type == PluginType.Global)
                {
                    referencedPlugins.Add(plugin);
                }
            }

            var requestedConfirmation = MessageBoxResult.None;

            if (referencedElements.Any() || referencedPlugins.Any())
            {
                List<string> list = new List<string>();

                foreach (var be in referencedElements)
                {
                    list.Add(String.Format("'{0}' - '{1}'", be.DisplayName, be.InternalText));
                }

                if (referencedPlugins.Any())
                {
                    // A localized plug-in settings heading followed by a colon separates the
                    // plug-in names from the element entries in the confirmation list.
                    list.Add(String.Format("{0}:", LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_PluginSettings)));

                    foreach (PluginViewModel pvm in referencedPlugins)
                    {
                        list.Add(String.Format("'{0}'", pvm.DisplayName));
                    }
                }

                requestedConfirmation = DialogHelper.ShowConfirmationWithValidation(
                    RayScreen.RayApplication.MessageBoxService,
                    LocalizationHelper.GetLocalizedString(Constants.Table_Common,
                                                          Constants.Common_Confirm),
                    string.Format(
                                  LocalizationHelper.GetLocalizedString(Constants.Table_Common,
                                                                        Constants.Common_ConfirmationChangingFileForElement), this._selectedResourceFile),
                    list
                    );

                //es wird etwas verändert
            }
            else
            {
                requestedConfirmation = MessageBoxResult.Yes;
            }

            if (requestedConfirmation == MessageBoxResult.Yes)
            {
                try
                {
                    foreach (var be in referencedElements)
                    {
                        foreach (var param in be.Function.Parameters)
                        {
                            if (param.Input == this._selectedResourceFile)
                            {
                                // Both Input and Default are emptied, so neither value keeps the
                                // removed name.
                                param.Input = String.Empty;
                                param.Default = String.Empty;
                            }
                        }
                    }

                    // Remove the file
                    var internalResourceFilename = FileHelper.RemoveResourceFile(this._selectedResourceFile);
                    _shadowCopyService.ReleaseShadowCopy(internalResourceFilename);

                    UpdateResourceFileList();
                    RaisePropertyChanged(() => ResourceFiles);

                }
                catch (Exception exc)
                {
                    DialogHelper.ShowError(RayScreen.RayApplication.MessageBoxService, LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_Error), exc.Message);
                }
            }
        }

        /// <summary>
        /// Enabled once a resource file is selected.
        /// </summary>
        bool DeleteResourceFileHandler_CanExecute(object obj)
        {
            return SelectedResourceFile != null;
        }

        #endregion DELETE RESOURCE FILE

        #region REPLACE RESOURCE FILE

        //replace resource file

        private ICommand replaceResourcesFile;

        public ICommand ReplaceResourcesFile
        {
            get
            {
                return replaceResourcesFile ??
                       (replaceResourcesFile = new RelayCommand(ReplaceResourcesFileHandler,
                                                             ReplaceResourcesFileHandler_CanExecute));
            }
        }

        /// <summary>
        /// Captures the selected name before anything changes; it is published as OldFileName in
        /// finally. The picked file is added if its name is new; otherwise the user must confirm
        /// overwriting it, and refusing returns. The old file is removed only when the picked name
        /// differs from it, ignoring case. Finally always refreshes the list, re-notifies
        /// ResourceFiles and publishes UpdateSupportingFileEvent, also after a refusal or an error.
        /// </summary>
        private void ReplaceResourcesFileHandler(object obj)
        {
            var oldFile = SelectedResourceFile;
            var filereader = new OpenFileDialog
            {
                Filter = "Resourcen Dateien (*.xml)|*.xml",
                Multiselect = false
            };

            bool? result = filereader.ShowDialog();

            if (result == true)
            {
                try
                {
                    List<string> filesWithSameName = null;

                    if (!FileHelper.ResourceFileExists(ZlpPathHelper.GetFileNameFromFilePath(filereader.FileName)))
                    {
                        FileHelper.AddResourceFile(filereader.FileName);
                    }
                    else
                    {
                        if (filesWithSameName == null)
                        {
                            filesWithSameName = new List<string>();
                        }

                        filesWithSameName.Add(filereader.FileName);
                    }

                    if (filesWithSameName != null && filesWithSameName.Count > 0)
                    {
                        string hint;
                        string confirm;

                        if (filesWithSameName.Count == 1)
                        {
                            hint = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_CopyExternalFileHint); ;
                            confirm = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_ConfirmationCopyExternalFile);
                        }
                        else
                        {
                            hint = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_MultipleCopyExternalFileHint);
                            confirm = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_ConfirmationMultipleCopyExternalFile);
                        }

                        if (DialogHelper.ShowConfirmation(RayScreen.RayApplication.MessageBoxService, hint, confirm) == MessageBoxResult.Yes)
                        {
                            // The packaged resource with the same name is removed before the
                            // picked file is added.
                            filesWithSameName.ForEach(packageResourceFile => FileHelper.RemoveResourceFile(ZlpPathHelper.GetFileNameFromFilePath(packageResourceFile)));
                            filesWithSameName.ForEach(hf => FileHelper.AddResourceFile(hf));
                        }
                        else
                        {
                            // Declining keeps the selected file, as nothing replaced it.
                            return;
                        }
                    }
                    // Remove the file
                    if (!string.Equals(ZlpPathHelper.GetFileNameFromFilePath(filereader.FileName), SelectedResourceFile, StringComparison.OrdinalIgnoreCase))
                    {
                        // Reached only when the names differ ignoring case. For example, selected
                        // "Res.xml" and picked "C:\x\res.XML" count as equal, so the file that was
                        // just added is not removed.
                        var internalResourceFilename = FileHelper.RemoveResourceFile(this._selectedResourceFile);
                        _shadowCopyService.ReleaseShadowCopy(internalResourceFilename);
                    }
                }
                catch (Exception exc)
                {
                    _log.Warn(LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_ImportExportFileFailed), exc);
                    DialogHelper.ShowError(RayScreen.RayApplication.MessageBoxService, exc);
                }
                finally
                {
                    UpdateResourceFileList();
                    RaisePropertyChanged(() => ResourceFiles);
                    // UpdatedFileName is always the picked file's name, whether or not the
                    // replacement succeeded.
                    Application.EventAggregator.GetEvent<UpdateSupportingFileEvent>().Publish(
                    new UpdateSupportingFileArg
                    {
                        FileType = SupportingFileType.Resource,
                        UpdtatedFileName = ZlpPathHelper.GetFileNameFromFilePath(filereader.FileName),
                        OldFileName = oldFile
                    });
                }
            }
        }

        /// <summary>
        /// Enabled once a resource file is selected.
        /// </summary>
        bool ReplaceResourcesFileHandler_CanExecute(object obj)
        {
            return SelectedResourceFile != null;
        }
        #endregion REPLACE RESOURCE FILE

        #region ADD RESOURCE FILE

        //addresource file

        private ICommand addResourceFile;

        public ICommand AddResourceFile
        {
            get
            {
                return addResourceFile ??
                       (addResourceFile = new RelayCommand(AddResourceFileHandler));
            }
        }

        /// <summary>
        /// Same flow as adding help and image files, for resource files. Names not yet packaged are
        /// added at once, duplicates are confirmed in one dialog and then replaced, and the list is
        /// refreshed and re-notified in finally.
        /// </summary>
        private void AddResourceFileHandler(object obj)
        {
            var filereader = new OpenFileDialog
            {
                Filter = "Resourcen Dateien (*.xml)|*.xml",
                Multiselect = true
            };

            bool? result = filereader.ShowDialog();

            if (result == true)
            {
                try
                {
                    List<string> filesWithSameName = null;

                    foreach (var file in filereader.FileNames)
                    {
                        if (!FileHelper.ResourceFileExists(ZlpPathHelper.GetFileNameFromFilePath(file)))
                        {
                            FileHelper.AddResourceFile(file);
                        }
                        else
                        {
                            if (filesWithSameName == null)
                            {
                                filesWithSameName = new List<string>();
                            }

                            filesWithSameName.Add(file);
                        }
                    }

                    if (filesWithSameName != null && filesWithSameName.Count > 0)
                    {
                        string hint;
                        string confirm;

                        if (filesWithSameName.Count == 1)
                        {
                            hint = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_CopyExternalFileHint); ;
                            confirm = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_ConfirmationCopyExternalFile);
                        }
                        else
                        {
                            hint = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_MultipleCopyExternalFileHint);
                            confirm = LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_ConfirmationMultipleCopyExternalFile);
                        }

                        if (DialogHelper.ShowConfirmation(RayScreen.RayApplication.MessageBoxService, hint, confirm) == MessageBoxResult.Yes)
                        {
                            filesWithSameName.ForEach(packageResourceFile => FileHelper.RemoveResourceFile(ZlpPathHelper.GetFileNameFromFilePath(packageResourceFile)));
                            filesWithSameName.ForEach(hf => FileHelper.AddResourceFile(hf));
                        }
                    }
                }
                catch (Exception exc)
                {
                    _log.Warn(LocalizationHelper.GetLocalizedString(Constants.Table_Common, Constants.Common_ImportExportFileFailed), exc);
                    DialogHelper.ShowError(RayScreen.RayApplication.MessageBoxService, exc);
                }
                finally
                {
                    UpdateResourceFileList();
                    RaisePropertyChanged(() => ResourceFiles);
                }

            }
        }

        #endregion ADD RESOURCE FILE

        /// <summary>
        /// Built new on every read: empty without an active checklist, otherwise FileHelper's
        /// current resource files.
        /// </summary>
        public List<string> ResourceFiles
        {
            get
            {
                if (!_checklistService.HasActiveChecklist)
                {
                    return new List<string>();
                }

                return FileHelper.GetResourceFiles();
            }
        }

        #endregion IMAGE TAB

        #region SEARCH TAB

        private List<SearchResult> _foundItems;
        private SearchResult _selectedFoundItems;
        private string _searchPhrase;
        #region public

        /// <summary>
        /// Each change reruns the search and replaces FoundItems; SearchPhrase itself raises no
        /// notification, and an equal value skips the search.
        /// </summary>
        public string SearchPhrase
        {
            get { return _searchPhrase; }
            set
            {
                if (_searchPhrase == value)
                {
                    return;
                }
                _searchPhrase = value;
                FoundItems = GetFoundItemsFromString(_searchPhrase);
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the same list is assigned again.
        /// </summary>
        public List<SearchResult> FoundItems
        {
            get { return _foundItems; }
            set
            {
                _foundItems = value;
                RaisePropertyChanged(() => FoundItems);
            }
        }

        /// <summary>
        /// Stores the pick and publishes ShowEditorElementEvent with its element, or with its group
        /// when there is no element. A null pick is stored without publishing. Publishing goes
        /// through _viewer, so a screen opening must have set it first.
        /// </summary>
        public SearchResult SelectedFoundItem
        {
            get { return _selectedFoundItems; }
            set
            {
                _selectedFoundItems = value;

                if (_selectedFoundItems == null)
                {
                    return;
                }

                if (_selectedFoundItems.Element != null)
                {
                    _viewer.RayScreen.RayApplication.EventAggregator.GetEvent<ShowEditorElementEvent>().Publish(
                    new ShowEditorElementPayLoad(
                        _selectedFoundItems.Element)
                    );
                }
                else
                {
                    _viewer.RayScreen.RayApplication.EventAggregator.GetEvent<ShowEditorElementEvent>().Publish(
                    new ShowEditorElementPayLoad(
                        _selectedFoundItems.Group)
                    );
                }
            }
        }
        #endregion public

        /// <summary>
        /// Case-insensitive substring search that walks the groups in order. A group matches on
        /// InternalText, then Title, then GroupId and is added at most once. Then each element of
        /// AllElementViewModels that belongs to that group matches on InternalText, ElementId or
        /// its plug-in function name and is added at most once. A blank or whitespace phrase
        /// returns an empty list. For example, "ab" finds a group titled "Lab" followed by its
        /// element with id "AB1".
        /// </summary>
        private List<SearchResult> GetFoundItemsFromString(string searchString)
        {
            List<SearchResult> foundItems = new List<SearchResult>();

            if (string.IsNullOrWhiteSpace(searchString))
            {
                return foundItems;
            }

            // Results are grouped: each group's matches come right after the group's own entry, if
            // it has one.
            foreach (var group in ChecklistViewModel.GroupViewModels)
            {
                if (group.Group.InternalText != null && group.Group.InternalText.Contains(searchString, StringComparison.OrdinalIgnoreCase))
                {
                    foundItems.Add(new SearchResult { Group = group });
                }
                else
                {
                    if (group.Group.Title != null && group.Group.Title.Contains(searchString, StringComparison.OrdinalIgnoreCase))
                    {
                        foundItems.Add(new SearchResult { Group = group });
                    }
                    else
                    {
                        if (group.Group.GroupId != null && group.Group.GroupId.Contains(searchString, StringComparison.OrdinalIgnoreCase))
                        {
                            foundItems.Add(new SearchResult { Group = group });
                        }
                    }
                }

                // The whole element dictionary is scanned once per group, so the work grows with
                // groups times elements.
                foreach (var item in ChecklistViewModel.AllElementViewModels)
                {
                    if (item.Value.GroupViewModel == group)
                    {
                        if (item.Value.BaseElement.InternalText != null && item.Value.BaseElement.InternalText.Contains(searchString, StringComparison.OrdinalIgnoreCase))
                        {
                            foundItems.Add(new SearchResult { Element = item.Value });
                        }
                        else
                        {
                            if (item.Value.BaseElement.ElementId != null && item.Value.BaseElement.ElementId.Contains(searchString, StringComparison.OrdinalIgnoreCase))
                            {
                                foundItems.Add(new SearchResult { Element = item.Value });
                            }
                            else
                            {
                                // HasPlugin being true is taken to mean that Function and its
                                // FunctionName are set, since both are read directly.
                                if (item.Value.BaseElement.HasPlugin && item.Value.BaseElement.Function.FunctionName.Contains(searchString, StringComparison.OrdinalIgnoreCase))
                                {
                                    foundItems.Add(new SearchResult { Element = item.Value });
                                }
                            }
                        }
                    }
                }
            }
            return foundItems;
        }

        #endregion SEARCH TAB
    }
}

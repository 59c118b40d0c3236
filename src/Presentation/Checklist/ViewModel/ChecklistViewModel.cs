/*
 * Mirrors the active checklist held by the checklist service into a tree of group and element view
 * models for the viewer, and keeps that tree, the status counters and the commands in step with
 * the model. Changes arrive through CurrentChecklistChangedEvent, and OnCurrentChecklistChanged
 * handles them by operation: New builds the tree, and the other operations patch or refresh parts
 * of it. Most branches end with UpdateStatus, which recomputes the summary and the first offending
 * elements that the select commands use. The class also offers bypass editing through a modal
 * dialog, clipboard copy and paste of groups and elements as XML, and access to the post-process
 * action configuration. Run All executes every plug-in element, either on a running virtual
 * machine or locally, and may then export the checklist.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using log4net;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Core.Services.Configuration;
using LorraVo.Core.Services.Licensing;
using LorraVo.Core.Services.PostProcessAction;
using LorraVo.Core.Services.RayFlow;
using LorraVo.Core.Services.Status;
using LorraVo.Core.Services.Xml;
using LorraVo.Data;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using LorraVo.Data.Definition.Plugin;
using LorraVo.Data.VirtualMachine;
using LorraVo.Messaging;
using LorraVo.Plugins.Services;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using LorraVo.Presentation.Screen.Editor.Helpers;
using LorraVo.Presentation.Screen.Editor.ViewModel;
using LorraVo.Presentation.Screen.Viewer.View;
using LorraVo.Presentation.Screen.Viewer.ViewModel;
using LorraVo.Services;
using LorraVo.Services.CommandLine;
using LorraVo.Services.Dialogs;
using Calsafen.RaySuite.Common.Core.Services;
using Calsafen.RaySuite.Common.Localization.Localization;
using Calsafen.RaySuite.Common.Practises.Mvvm;
using Calsafen.RaySuite.Common.PresentationFramework;
using Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox;
using Calsafen.RaySuite.Common.RayFlow;
using Calsafen.RaySuite.Common.RayFlow.Ui.Services;
using Calsafen.RaySuite.Common.VirtualMachines.Domain;
using ZetaLongPaths;

namespace LorraVo.Presentation.Checklist.ViewModel
{
    public class ChecklistViewModel : RayViewModel
    {
        #region Constants
        private static readonly ILog Log = LogManager.GetLogger(typeof (ChecklistViewModel));

        /// <summary>
        /// Confirmation that InternalRunAll shows when at least one plug-in element reports that
        /// its function has already started; the run goes on only if the answer is Yes.
        /// </summary>
        internal static readonly MessageBoxTextData runConfirmData = new MessageBoxTextData(
            LocalizationHelper.GetLocalizedString("QualityChecklist", "viewer_messagebox_gotochecklist"),
            MessageBoxImage.Exclamation,
            MessageBoxButton.YesNo
        )
        {
            YesCaption = LocalizationHelper.GetLocalizedString("QualityChecklist", "button_yes"),
            NoCaption = LocalizationHelper.GetLocalizedString("QualityChecklist", "button_no")
        };

        /// <summary>
        /// Three-way prompt for runs that contain plug-ins needing user interaction: Yes runs them,
        /// No runs the rest and skips them, Cancel stops the run. It is one shared static instance,
        /// so its More text is overwritten on every run with the current list of those plug-ins.
        /// </summary>
        internal static readonly MessageBoxTextData trailingInteractionData = new MessageBoxTextData(
            LocalizationHelper.GetLocalizedString("QualityChecklist", "viewer_messagebox_gotoexportchecklist"),
            MessageBoxImage.Exclamation,
            MessageBoxButton.YesNoCancel
            )
        {
            YesCaption = LocalizationHelper.GetLocalizedString("QualityChecklist", "button_yes"),
            NoCaption = LocalizationHelper.GetLocalizedString("QualityChecklist", "button_no"),
            CancelCaption = LocalizationHelper.GetLocalizedString("QualityChecklist", "button_cancel"),
            IsMoreExpandedByDefault = true
        };

        /// <summary>
        /// Compared with PlugInExecutionHelper.GetExpectedRuntime, in whatever unit that returns. A
        /// larger estimate runs the plug-ins inside a modal, cancellable background job, and
        /// anything up to this value runs them inline on the calling thread.
        /// </summary>
        internal const int TimeoutSingleItemJob = 500;
        #endregion Constants

        #region Members
        /// <summary>
        /// The services come from their singleton instances, so every view model of this type
        /// shares the same checklist, post-process and connector state.
        /// </summary>
        private readonly IChecklistService m_ChecklistService;
        private readonly IPostProcessActionService m_PostProcessActionService;
        private readonly IRayFlowConnectorService m_RayFlowConnectorService;
        /// <summary>
        /// The owning viewer supplies the application services, the screen name, the selected
        /// element, the element clipboard and the event aggregator.
        /// </summary>
        private readonly ViewerViewModel m_ViewerViewModel;

        private ICommand m_AssignPackageCommand;
        /// <summary>
        /// Together with m_LastClipboardContent, this caches the last clipboard text and the view
        /// model built from it, so repeated reads of ClipboardSelectedItem parse only when the text
        /// has changed.
        /// </summary>
        private object m_ClipboardSelectedItem;
        private ObservableCollection<GroupViewModel> m_GroupViewModels;
        private string m_LastClipboardContent;
        private Data.Definition.Checklist m_Model;
        private ICommand m_ResetChecklistCommand;

        private ICommand m_RunFlowCommand;
        private ChecklistStatus m_Status;
        private ChecklistLoadedDelegate m_ChecklistLoadedDelegate;
        /// <summary>
        /// Bypass state saved when the dialog opens and written back by CommandBypassCancel.
        /// </summary>
        private string m_PreviousBypassReason;
        private bool m_PreviousBypassed;
        private ICommand m_BypassStatusCommand;
        private ICommand m_BypassOkCommand;
        private ICommand m_BypassCancelCommand;
        private ICommand m_CommandFirstVoidCheckpoint;
        private ICommand m_CommandFirstVoidUserComment;
        private ICommand m_CommandFirstVoidMultiOption;
        private ICommand m_CommandFirstFailureCommentORExceptReason;
        private ICommand m_CommandFirstFailedElement;
        /// <summary>
        /// The first offending elements from the last UpdateStatus. Each one backs one select
        /// command and its CanExecute test, and they keep their old values while no checklist is
        /// active.
        /// </summary>
        private BaseElement m_FirstFailedElement;
        private BaseElement m_FirstVoidCheckpoint;
        private BaseElement m_FirstVoidMultiOption;
        private BaseElement m_FirstVoidDatafield;
        private BaseElement m_FirstMissingExceptReasonOrFailureComment;
        private string m_StatusToolTip;
        private string m_UnprocessedEntries;
        private string m_UnfilledUserComments;
        private string m_UnfilledMultiOption;
        private string m_MissingExceptReasonOrFailureComment;
        private ICommand m_RunAllCommand;
        private ChecklistRootElement m_RootModel;
        /// <summary>
        /// Backs IsBusy, which blocks a second Run All while one is still running.
        /// </summary>
        private bool m_Busy;
        #endregion Members

        #region Constructors
        /// <summary>
        /// The service event is subscribed before the catch-up call below, so the view model
        /// follows later changes as well as the checklist that is already open.
        /// </summary>
        public ChecklistViewModel(ViewerViewModel viewerViewModel)
        {
            m_ChecklistService = ChecklistService.Instance;
            m_PostProcessActionService = PostProcessActionService.Instance;
            m_RayFlowConnectorService = RayFlowConnectorService.Instance;
            m_ViewerViewModel = viewerViewModel;
            // Stays Void until the first UpdateStatus with an active checklist replaces it.
            Status = ChecklistStatus.Void;

            AllElementViewModels = new Dictionary<string, BaseElementViewModel>();
            m_ChecklistService.CurrentChecklistChangedEvent += OnCurrentChecklistChanged;

            // Renamed supporting files reach the element view models through this subscription;
            // only help files are handled.
            viewerViewModel.RayScreen.RayApplication.EventAggregator.GetEvent<UpdateSupportingFileEvent>().Subscribe(OnUpdateSupportingFileSubscribe);

            // A checklist opened before the viewer was first shown is mirrored now.
            if (m_ChecklistService.HasActiveChecklist)
            {
                // A New operation is passed so that the whole build path runs, as if the service
                // had just loaded the checklist.
                OnCurrentChecklistChanged(m_ChecklistService, new ChecklistChangedEventArgs(ChecklistChangedEventArgs.ListOperation.New));
            }
        }

       
        #endregion Constructors

        #region Events

        /// <summary>
        /// Handler type for Loaded, which is raised with no arguments once the New operation has
        /// built the view models and refreshed the status.
        /// </summary>
        public delegate void ChecklistLoadedDelegate();

        public event ChecklistLoadedDelegate Loaded
        {
            // Handlers are combined without a lock. The current delegate is read, a combined copy
            // is swapped in only if the field still holds what was read, and the loop retries if
            // another thread changed the field in between.
            add
            {
                ChecklistLoadedDelegate initialHandler = null;
                ChecklistLoadedDelegate comparedHandler = m_ChecklistLoadedDelegate;
                do
                {
                    initialHandler = comparedHandler;
                    comparedHandler = Interlocked.CompareExchange(ref m_ChecklistLoadedDelegate, (ChecklistLoadedDelegate)Delegate.Combine(initialHandler, value), initialHandler);
                }
                while ((object)comparedHandler != (object)initialHandler);
            }
            // Uses the same compare-and-swap loop as add, with Delegate.Remove; removing a handler
            // that was never added leaves the delegate as it is.
            remove
            {
                ChecklistLoadedDelegate initialHandler = null;
                ChecklistLoadedDelegate comparedHandler = m_ChecklistLoadedDelegate;
                do
                {
                    initialHandler = comparedHandler;
                    comparedHandler = Interlocked.CompareExchange(ref m_ChecklistLoadedDelegate, (ChecklistLoadedDelegate)Delegate.Remove(initialHandler, value), initialHandler);
                }
                while ((object)comparedHandler != (object)initialHandler);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Built anew from GroupViewModels on every read and keyed by ElementId, so it always
        /// matches the current groups and each read returns a new dictionary. It is null while no
        /// groups exist, and ToDictionary throws ArgumentException if two items share an ElementId.
        /// </summary>
        public Dictionary<string, BaseElementViewModel> AllElementViewModels
        {
            get
            {
                if( GroupViewModels == null )
                {
                    return null;
                }

                return GroupViewModels.SelectMany( x => x.Items ).ToDictionary( x => x.ElementId, x => x );
            }
            private set
            {
            }
        }

        /// <summary>
        /// Created on first read and reused afterwards; it is enabled only while the connector
        /// service is authenticated.
        /// </summary>
        public ICommand BrowseRayFlowPackage
        {
            get
            {
                return m_AssignPackageCommand ??
                       ( m_AssignPackageCommand = new RelayCommand( BeginAssignPackageCommand, CanAssignPackageCommand ) );
            }
        }

        /// <summary>
        /// Reading the clipboard can throw COMException while another process holds it. That case
        /// is logged and returns null without touching the cache.
        /// </summary>
        public object ClipboardSelectedItem
        {
            get
            {
                string clipboardText = null;

                try
                {
                    clipboardText = Clipboard.GetText();
                }
                catch (COMException e)
                {
                    Log.Warn(e);
                    return null;
                }

                // If the text is the same as last time, the cached result is returned, including a
                // cached null.
                if (m_LastClipboardContent == clipboardText)
                {
                    return m_ClipboardSelectedItem;
                }
                
                // The text is recorded before parsing. Text that fails to deserialise is therefore
                // not parsed again until the clipboard changes, and no item is returned.
                m_LastClipboardContent = clipboardText;

                // Only text that starts with <Element is treated as a serialised item; anything
                // else clears the cached item.
                if (clipboardText.IsNullOrEmpty() || !clipboardText.StartsWith("<Element"))
                {
                    m_ClipboardSelectedItem = null;
                    return null;
                }

                try
                {
                    // The type of the parsed object picks the view model. Any other type, and any
                    // exception thrown while parsing or building the view model, leaves null.
                    object parsedObject = XmlChecklistDeserializer.DeserializeXmlItem(clipboardText);

                    if (parsedObject is Group group)
                    {
                        m_ClipboardSelectedItem = new GroupViewModel(group, m_ViewerViewModel, true);
                    }
                    else if (parsedObject is CheckpointElement)
                    {
                        m_ClipboardSelectedItem = new CheckpointViewModel(parsedObject as BaseElement,
                            m_ViewerViewModel);
                    }
                    else if (parsedObject is DataFieldElement)
                    {
                        m_ClipboardSelectedItem = new DataFieldViewModel(parsedObject as BaseElement, m_ViewerViewModel);
                    }
                    else if (parsedObject is InformationElement)
                    {
                        m_ClipboardSelectedItem = new InformationViewModel(parsedObject as BaseElement,
                            m_ViewerViewModel);
                    }
                    else if (parsedObject is MultiOptionElement)
                    {
                        m_ClipboardSelectedItem = new MultiOptionViewModel(parsedObject as BaseElement,
                            m_ViewerViewModel);
                    }
                    else
                    {
                        m_ClipboardSelectedItem = null;
                    }
                }
                catch
                {
                    m_ClipboardSelectedItem = null;
                }

                return m_ClipboardSelectedItem;
            }
            // The item's XML is written to the clipboard before the change check, so copying the
            // same item again still refreshes the clipboard. A value that is neither a group nor
            // an element view model only updates the cached selection.
            set
            {
                if (value is GroupViewModel groupViewModel)
                {
                    Clipboard.SetText(XmlChecklistSerializer.GetXmlStringFromGroup(groupViewModel.Group));
                }

                if (value is BaseElementViewModel elementViewModel)
                {
                    Clipboard.SetText(XmlChecklistSerializer.GetXmlStringFromElement(elementViewModel.BaseElement));
                }

                if( m_ClipboardSelectedItem == value )
                {
                    return;
                }

                m_ClipboardSelectedItem = value;
                RaisePropertyChanged( "ClipboardSelectedItem" );
            }
        }

        /// <summary>
        /// The collection is replaced as a whole on New; the other operations change it in place.
        /// </summary>
        public ObservableCollection<GroupViewModel> GroupViewModels
        {
            get
            {
                return m_GroupViewModels;
            }
            set
            {
                m_GroupViewModels = value;
                RaisePropertyChanged( "GroupViewModels" );
            }
        }

        /// <summary>
        /// HelpFiles and ImageFiles return null rather than an empty list while no checklist is
        /// loaded.
        /// </summary>
        public List<string> HelpFiles
        {
            get
            {
                if (m_Model == null)
                {
                    return null;
                }

                return m_Model.HelpFiles;
            }
        }

        public List<string> ImageFiles
        {
            get
            {
                if (m_Model == null)
                {
                    return null;
                }

                return m_Model.ImageFiles;
            }
        }

        /// <summary>
        /// The getter allows a missing model, but the setter needs one.
        /// </summary>
        public string InternalText
        {
            get
            {
                if( m_Model == null )
                {
                    return string.Empty;
                }

                return m_Model.InternalText;
            }
            set
            {
                m_Model.InternalText = value;
                RaisePropertyChanged( "InternalText" );
            }
        }

        /// <summary>
        /// True only while a checklist is active and the service marks its structure as read-only.
        /// </summary>
        public bool IsReadonly
        {
            get
            {
                return m_ChecklistService.HasActiveChecklist
                       && m_ChecklistService.IsStructureReadOnly;
            }
        }

        public Data.Definition.Checklist Model
        {
            get
            {
                return m_Model;
            }
            set
            {
                if( m_Model == value )
                {
                    return;
                }

                m_Model = value;
                RaisePropertyChanged( "Model" );
            }
        }

        /// <summary>
        /// Each read returns a new list with the same four fixed entries.
        /// </summary>
        public List<string> RayFlowFieldsData
        {
            get
            {
                return new List<string>()
                {
                    "Sample Field1",
                    "Camera Serial",
                    "Battery Serial",
                    "Sample Field2"
                };
            }
        }

        /// <summary>
        /// Stored in the post-process action configuration, not in this view model. It is set only
        /// after a package has been chosen in BeginAssignPackageCommand.
        /// </summary>
        public string RayFlowPackageId
        {
            get
            {
                return m_PostProcessActionService.Configuration.RayFlowPackageId;
            }
            private set
            {
                m_PostProcessActionService.Configuration.RayFlowPackageId = value;
                RaisePropertyChanged( "RayFlowPackageId" );
            }
        }

        public string ReportFileFormat
        {
            get
            {
                if( m_Model == null )
                {
                    return string.Empty;
                }

                return m_Model.ReportFileFormat;
            }
            set
            {
                m_Model.ReportFileFormat = value;
                RaisePropertyChanged( "ReportFileFormat" );
            }
        }

        public ICommand ResetChecklistCommand
        {
            get
            {
                return m_ResetChecklistCommand ??
                       ( m_ResetChecklistCommand = new RelayCommand( ResetChecklist, CanResetChecklist ) );
            }
        }

        public ChecklistRootElement RootModel
        {
            get
            {
                return m_RootModel;
            }
            set
            {
                if (m_RootModel != value)
                {
                    m_RootModel = value;
                    RaisePropertyChanged("RootModel");
                }
            }
        }

        /// <summary>
        /// Exposed as RunPostProcessActionsCommand but held in m_RunFlowCommand; it is enabled when
        /// the post-process action service accepts the current Status.
        /// </summary>
        public ICommand RunPostProcessActionsCommand
        {
            get
            {
                return m_RunFlowCommand ??
                       ( m_RunFlowCommand = new RelayCommand( CommandExportChecklist, CanCommandExportChecklist ) );
            }
        }

        /// <summary>
        /// Set by UpdateStatus from the summary; the export and bypass commands test it in their
        /// CanExecute.
        /// </summary>
        public ChecklistStatus Status
        {
            get
            {
                return m_Status;
            }
            set
            {
                if( m_Status == value )
                {
                    return;
                }

                m_Status = value;
                RaisePropertyChanged( "Status" );
            }
        }

        /// <summary>
        /// The setter raises a change notification every time, even when the value is unchanged.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return m_Busy;
            }
            set
            {
                m_Busy = value;
                RaisePropertyChanged( "IsBusy" );
            }
        }

        public string Title
        {
            get
            {
                if( m_Model == null )
                {
                    return string.Empty;
                }

                return m_Model.Title;
            }
            // The title is set through the checklist service rather than on the model directly,
            // while the getter reads it from the model.
            set
            {
                m_ChecklistService.SetTitle( value );
            }
        }
        #endregion Properties

        #region Public Methods

        /// <summary>
        /// The empty actions are invoked synchronously at DataBind priority and then at Render
        /// priority, so the caller waits until the dispatcher has processed the queued work ahead
        /// of them, including pending bindings and rendering.
        /// </summary>
        public void Refresh()
        {
            Application.Current.Dispatcher.Invoke( DispatcherPriority.DataBind, new Action( () => {} ) );
            Application.Current.Dispatcher.Invoke( DispatcherPriority.Render, new Action( () => {} ) );
        }

        /// <summary>
        /// Needs a loaded model; the list is reloaded from FileHelper and the view is notified.
        /// </summary>
        public void UpdateHelpFileList()
        {
            Model.HelpFiles = FileHelper.GetHelpFiles();
            RaisePropertyChanged( "HelpFiles" );
        }

        /// <summary>
        /// Every group and element in the service's current checklist that refers to the old help
        /// file name is pointed at the new one, using ordinal string equality, and the file list is
        /// then reloaded.
        /// </summary>
        public void UpdateHelpFileListAfterReplaceHelpFile( string oldHelpFileName, string newHelpFileName )
        {
            foreach (Group group in m_ChecklistService.CurrentChecklist.Groups)
            {
                if (group.HelpFile == oldHelpFileName)
                {
                    group.HelpFile = newHelpFileName;
                }
            }

            foreach (BaseElement element in m_ChecklistService.CurrentChecklist.AllElements)
            {
                if (element.HelpFile == oldHelpFileName)
                {
                    element.HelpFile = newHelpFileName;
                }
            }

            Model.HelpFiles = FileHelper.GetHelpFiles();
            RaisePropertyChanged("HelpFiles");
        }
        
        public void UpdateImageFileList()
        {
            Model.ImageFiles = FileHelper.GetImageFiles();
            RaisePropertyChanged( "ImageFiles" );
        }

        /// <summary>
        /// Update the hide and show of the element with the condition defined 
        /// </summary>
        public void UpdateVisbility(BaseElement baseElement)
        {
            // Every group raises IsVisible, Items and IsExpanderAvailable, and every element
            // raises IsVisible, so the conditions are re-evaluated across the whole checklist.
            // GroupViewModels must already be set.
            foreach (var groupViewModel in GroupViewModels)
            {
                groupViewModel.RaisePropertyChanged("IsVisible");
                groupViewModel.RaisePropertyChanged("Items");
                groupViewModel.RaisePropertyChanged("IsExpanderAvailable");
            }

            foreach (var elementViewModel in AllElementViewModels.Values)
            {
                elementViewModel.RaisePropertyChanged("IsVisible");
            }
        }
        #endregion Public Methods

        #region Methods

        /// <summary>
        /// Aligns GroupViewModels with m_Model.Groups through StructureHelper, creating a
        /// GroupViewModel for any model group that has none.
        /// </summary>
        internal void SynchronizeGroupsToModel()
        {
            StructureHelper.SynchronizeViewModelToModel( GroupViewModels, m_Model.Groups,
                                                         group => new GroupViewModel( group, m_ViewerViewModel, true ) );
        }

        /// <summary>
        /// Handles every checklist change reported by the service. The model is read again first,
        /// so every branch works on the current checklist.
        /// </summary>
        private void OnCurrentChecklistChanged( object sender, ChecklistChangedEventArgs args )
        {
            Model = m_ChecklistService.CurrentChecklist;

            // Reset tears the tree down: internal text and element activity are switched off
            // before the groups are cleared. The second test excludes Reset, so nothing more
            // happens and the tree stays empty until a New operation arrives.
            if (!GroupViewModels.IsNullOrEmpty() && args.Operation == ChecklistChangedEventArgs.ListOperation.Reset)
            {
                foreach (GroupViewModel group in GroupViewModels)
                {
                    group.DeactivateInternalText();
                }
                foreach (BaseElementViewModel baseElementViewModel in AllElementViewModels.Values)
                {
                    baseElementViewModel.Active = false;
                }
                GroupViewModels.Clear();
            }

            // While there is no current checklist, only the Reset handling above applies.
            if( Model != null && args.Operation != ChecklistChangedEventArgs.ListOperation.Reset )
            {
                switch( args.Operation )
                {
                    // ElementChanged needs no work on the view models here.
                    case ChecklistChangedEventArgs.ListOperation.ElementChanged:
                        break;
                    case ChecklistChangedEventArgs.ListOperation.ValueChanged:
                        // The values changed in the model: every element view model re-reads them,
                        // then visibility and the status are recomputed once for all of them.
                        foreach( BaseElementViewModel baseElementViewModel in GroupViewModels.SelectMany( x => x.Items ) )
                        {
                            baseElementViewModel.RaiseAllPropertiesChanged();
                        }
                        UpdateVisbility( null );
                        UpdateStatus();

                        Log.Debug( LocalizationHelper.GetLocalizedString( "QualityChecklist", "viewer_log_forced_reset" ) );
                        break;
                    case ChecklistChangedEventArgs.ListOperation.New:
                        // The empty collection is published first so that bindings attach to it.
                        // Groups are then added one by one on the dispatcher at ContextIdle
                        // priority, which lets rendering run between groups, and each group loads
                        // its children only after it is in the collection.
                        var newGroupCollection = new ObservableCollection<GroupViewModel>();
                        GroupViewModels = newGroupCollection;

                        foreach( Group group in Model.Groups )
                        {
                            var newGroup = new GroupViewModel(group, m_ViewerViewModel, false);
                            Application.Current.Dispatcher.Invoke( () => newGroupCollection.Add( newGroup ), DispatcherPriority.ContextIdle );
                            newGroup.LoadChildren();
                        }

                        // Assigning the collection again after all groups are added raises
                        // GroupViewModels once more for bindings that read it while loading was
                        // still in progress.
                        GroupViewModels = newGroupCollection;

                        RootModel = new ChecklistRootElement(GroupViewModels);
                        
                        m_ViewerViewModel.RayScreen.Name = m_ChecklistService.CurrentChecklist.Title;
                        // A new checklist discards any element copied inside the viewer.
                        m_ViewerViewModel.ElementClipboard = null;

                        // make sure the GUI gets updated immediately 
                        RaisePropertyChanged("GroupViewModels");
                        RaisePropertyChanged("InternalText");
                        RaisePropertyChanged("ReportFileFormat");
                        RaisePropertyChanged("AllElementViewModels");
                        RaisePropertyChanged("ExecuteOnSuccess");
                        RaisePropertyChanged("ExecuteOnUnfinished");
                        RaisePropertyChanged("ExecuteOnFail");
                        RaisePropertyChanged("Bypassed");
                        RaisePropertyChanged("BypassReason");

                        // The status is computed before the Loaded handlers run, so they see
                        // current counters.
                        UpdateStatus();

                        Log.Info( LocalizationHelper.GetLocalizedString( "QualityChecklist", "viewer_log_checklist_loaded" ) );
                        
                        GenerateContextMenu();

                        m_ViewerViewModel.HandleAutoReport();

                        Log.Info("EnvironmentVariables:");

                        // Loaded is raised only for New, after the auto report has been handled.
                        if( m_ChecklistLoadedDelegate != null )
                        {
                            m_ChecklistLoadedDelegate();
                        }

                        // Element values given on the command line are applied to the model after
                        // loading, and only the view models with matching element ids are
                        // refreshed. Nothing happens when no values were given.
                        var commandLineElements = CommandLineService.Instance.GetElementParameters();

                        if( m_ChecklistService != null && commandLineElements.Any() )
                        {
                            m_ChecklistService.CurrentChecklist.ApplyElementsValues( commandLineElements );

                            foreach( var elementViewModel in AllElementViewModels.Where( e => commandLineElements.ContainsKey( e.Key ) ) )
                            {
                                elementViewModel.Value.RaiseAllPropertiesChanged();
                            }
                        }

                        break;
                    // Only the screen name and InternalText are refreshed here.
                    case ChecklistChangedEventArgs.ListOperation.TitleChanged:
                        m_ViewerViewModel.RayScreen.Name = m_ChecklistService.CurrentChecklist.Title;
                        RaisePropertyChanged( "InternalText" );
                        break;
                    case ChecklistChangedEventArgs.ListOperation.GroupChanged:
                        {
                        // The group list is aligned with the model before the element map and the
                        // group properties are refreshed.
                        SynchronizeGroupsToModel();
                        GenerateContextMenu();

                        foreach (var group in GroupViewModels)
                        {
                            group.RaisePropertyChangesFromModel();
                        }

                        UpdateStatus();
                        Log.Debug(LocalizationHelper.GetLocalizedString("QualityChecklist", "viewer_log_group_state_changed"));
                        break;
                        }
                    case ChecklistChangedEventArgs.ListOperation.GroupInserted:
                        // The new group is inserted at args.Index when that is zero or more, and
                        // the editor is then asked to show it.
                        var newGroupViewModel = new GroupViewModel(
                            args.Group, m_ViewerViewModel, true);

                        // Index = -1 => no index specified => add after all current checks
                        if (args.Index < 0)
                        {
                            GroupViewModels.Add(newGroupViewModel);
                        }
                        else
                        {
                            GroupViewModels.Insert(args.Index, newGroupViewModel);
                        }

                        GenerateContextMenu();

                        foreach (var group in GroupViewModels)
                        {
                            group.RaisePropertyChangesFromModel();
                        }

                        UpdateStatus();

                        Log.Debug(LocalizationHelper.GetLocalizedString("QualityChecklist", "viewer_log_group_inserted"));

                        m_ViewerViewModel.RayScreen.RayApplication.EventAggregator.GetEvent<ShowEditorElementEvent>().Publish(new ShowEditorElementPayLoad(newGroupViewModel));

                        break;
                    case ChecklistChangedEventArgs.ListOperation.GroupRemoved:
                        // Group view models whose group is no longer in the model are removed.
                        // ToList takes a snapshot first, so the collection is not changed while it
                        // is being enumerated.
                        foreach (var group in GroupViewModels.Where(c => !Model.Groups.Contains(c.Group)).ToList())
                        {
                            GroupViewModels.Remove(group);
                        }

                        GenerateContextMenu();

                        foreach (var group in GroupViewModels)
                        {
                            group.RaisePropertyChangesFromModel();
                        }

                        UpdateStatus();

                        Log.Debug(LocalizationHelper.GetLocalizedString("QualityChecklist", "viewer_log_group_deleted"));

                        break;
                    case ChecklistChangedEventArgs.ListOperation.PostProcessActionsFinished:
                        foreach (var groupViewModel in GroupViewModels)
                        {
                            // After post-process actions, each group aligns its items with the
                            // model before every item reads its properties again, so items added
                            // to or removed from the model show up before the values are
                            // refreshed.
                            groupViewModel.SynchronizeViewModelToModel();

                            foreach( BaseElementViewModel item in groupViewModel.Items )
                            {
                                item.RaisePropertyChangesFromModel();
                            }
                        }

                        GenerateContextMenu();

                        UpdateStatus();

                        Log.Debug(LocalizationHelper.GetLocalizedString("QualityChecklist", "viewer_log_postprocess_actions_finished"));
                        break;
                    case ChecklistChangedEventArgs.ListOperation.AutoReportFinished:
                        // After an auto report, groups and items read their model values again
                        // without aligning their structure.
                        foreach (var groupViewModel in GroupViewModels)
                        {
                            groupViewModel.RaisePropertyChangesFromModel();
                            foreach( BaseElementViewModel item in groupViewModel.Items )
                            {
                                item.RaisePropertyChangesFromModel();
                            }
                        }

                        UpdateStatus();

                        Log.Debug(LocalizationHelper.GetLocalizedString("QualityChecklist", "viewer_log_autoreport_finished"));
                        break;
                    case ChecklistChangedEventArgs.ListOperation.ResultChanged:
                    case ChecklistChangedEventArgs.ListOperation.ExceptReasonChanged:
                        // Only the items in the changed element's group are refreshed. First
                        // throws InvalidOperationException if no group view model holds that
                        // group.
                        foreach( BaseElementViewModel item in GroupViewModels.First( x => x.Group == args.Element.Group ).Items )
                        {
                            item.RaisePropertyChangesFromModel();
                        }
                        break;
                    case ChecklistChangedEventArgs.ListOperation.ResultReset:
                    case ChecklistChangedEventArgs.ListOperation.ElementReset:
                        // The affected group is re-synchronised before its items are refreshed; an
                        // emptied group comes without an element. First throws if no group view
                        // model matches the group.
                        GroupViewModel affectedGroup = GroupViewModels.First( x => x.Group == args.Group );

                        affectedGroup.SynchronizeViewModelToModel();

                        GenerateContextMenu();

                        foreach( BaseElementViewModel item in affectedGroup.Items )
                        {
                            item.RaisePropertyChangesFromModel();
                        }

                        // An element reset can affect other groups, so every group reads its state
                        // again.
                        if (args.Operation == ChecklistChangedEventArgs.ListOperation.ElementReset)
                        {
                            foreach (GroupViewModel groupViewModel in GroupViewModels)
                            {
                                groupViewModel.RaisePropertyChangesFromModel();
                            }
                        }

                        UpdateVisbility(args.Element);

                        UpdateStatus();

                        if( args.Operation == ChecklistChangedEventArgs.ListOperation.ElementReset )
                        {
                            // ElementReset may arrive without an element, hence the
                            // null-conditional operator; the ResultReset branch reads args.Element
                            // directly and needs it.
                            Log.Debug( LocalizationHelper.GetLocalizedString( "QualityChecklist", "viewer_log_element_reset" ) + args.Element?.DisplayName );
                        }
                        else
                        {
                            Log.Debug( LocalizationHelper.GetLocalizedString( "QualityChecklist", "viewer_log_result_reset" ) +
                                       args.Element.DisplayName );
                        }

                        // After a result reset, the editor is pointed at the item whose
                        // ElementIndex matches the element's Index; nothing is published if no
                        // item matches.
                        if (args.Operation == ChecklistChangedEventArgs.ListOperation.ResultReset)
                        {
                            var showEditorElementEvent = m_ViewerViewModel.RayScreen.RayApplication.EventAggregator.GetEvent<ShowEditorElementEvent>();
                            var editorBaseElementViewModel = affectedGroup.Items.FirstOrDefault( x => x.ElementIndex == args.Element.Index);
                            if (editorBaseElementViewModel != null)
                            {
                                showEditorElementEvent.Publish(new ShowEditorElementPayLoad(editorBaseElementViewModel));
                            }                            
                        }

                        break;
                    default:
                        // Any operation not listed above throws ArgumentOutOfRangeException, with
                        // the operation appended to the localised message.
                        throw new ArgumentOutOfRangeException(LocalizationHelper.GetLocalizedString("QualityChecklist", "viewer_exception_wrong_checklist_changed_arg_enum") + args.Operation);
                }
            }
        }

        /// <summary>
        /// Starts the export as a silent background job that runs ExportChecklistJob. If the job
        /// cannot be created or started, the failure is logged and shown in an error dialog.
        /// </summary>
        private void BeginExportChecklist()
        {
            IMessageBoxService messageBoxService = m_ViewerViewModel.Application.MessageBoxService;

            try
            {
                m_ViewerViewModel.Application.BackgroundWorkService.NewJob( ExportChecklistJob ).Start( JobOptions.Silent );
            }
            catch( Exception ex )
            {
                Log.Error( LocalizationHelper.GetLocalizedString( "QualityChecklist", "viewer_error_exporting_checklist" ), ex );
                DialogHelper.ShowError( messageBoxService, ex, false );
            }
        }

        /// <summary>
        /// Only help-file renames are applied: element view models whose HelpFile equals the old
        /// name take the new one, and other file types are ignored.
        /// </summary>
        private void OnUpdateSupportingFileSubscribe(UpdateSupportingFileArg payLoad)
        {
            if (payLoad.FileType == SupportingFileType.Help)
            {
                foreach (var baseEle in AllElementViewModels.Values)
                {
                    if (baseEle.HelpFile == payLoad.OldFileName)
                    {
                        baseEle.HelpFile = payLoad.UpdtatedFileName;
                    }
                }
            }
        }

        private void GenerateContextMenu()
        {
            if (GroupViewModels != null)
            {
                                AllElementViewModels = GroupViewModels.SelectMany(x => x.Items)
                                    .ToDictionary(x => x.ElementId, x => x);
            }
            else
            {
                AllElementViewModels = null;
            }
        }
    
        /// <summary>
        /// Writes the given package id into the RayFlow_Package_Id parameter of every element whose
        /// function uses the BuiltIn_RayFlow plug-in; both names are compared case-insensitively.
        /// Elements without a function or without that parameter are skipped, and an empty string
        /// is passed when execution is switched off.
        /// </summary>
        private void UpdatePathFunctionParameter(string path)
        {
            foreach( var elementViewModel in AllElementViewModels )
            {
                if (elementViewModel.Value==null)
                {
                    continue;
                }
                if (elementViewModel.Value.BaseElement.Function==null)
                {
                    continue;
                }
                if( elementViewModel.Value.BaseElement.Function.PluginName.Equals( "BuiltIn_RayFlow", StringComparison.OrdinalIgnoreCase ) )
                {
                    var functionParameter =
                        elementViewModel.Value.BaseElement.Function.Parameters.FirstOrDefault(
                            p => p.Name.Equals("RayFlow_Package_Id", StringComparison.OrdinalIgnoreCase));
                    if (functionParameter!=null)
                    {
                        functionParameter.Input = path;
                        elementViewModel.Value.RaiseAllPropertiesChanged();
                    }
                }
            }
        }

        #region Element: Bypass
        /// <summary>
        /// Returns false while no checklist is loaded, but the setter needs a model. A change also
        /// notifies ExecuteOnSuccess and ExecuteOnUnfinished, so views bound to them read them
        /// again.
        /// </summary>
        public bool BypassAllowed
        {
            get
            {
                return m_Model != null && m_Model.BypassAllowed;
            }
            set
            {
                if( m_Model.BypassAllowed == value )
                {
                    return;
                }

                m_Model.BypassAllowed = value;
                RaisePropertyChanged( "BypassAllowed" );
                RaisePropertyChanged( "ExecuteOnSuccess" );
                RaisePropertyChanged( "ExecuteOnUnfinished" );
            }
        }

        public string BypassAdvice
        {
            get
            {
                if( m_Model == null )
                {
                    return string.Empty;
                }

                return m_Model.BypassAdvice;
            }
            set
            {
                if( m_Model.BypassAdvice == value )
                {
                    return;
                }

                m_Model.BypassAdvice = value;
                RaisePropertyChanged( "BypassAdvice" );
            }
        }

        /// <summary>
        /// Bypassed and BypassReason always raise change notifications, even for an unchanged
        /// value, together with ExecuteOnSuccess and ExecuteOnUnfinished.
        /// </summary>
        public bool Bypassed
        {
            get
            {
                return m_Model != null && m_Model.Bypassed;
            }
            set
            {
                m_Model.Bypassed = value;
                RaisePropertyChanged( "Bypassed" );
                RaisePropertyChanged( "ExecuteOnSuccess" );
                RaisePropertyChanged( "ExecuteOnUnfinished" );
            }
        }

        public string BypassReason
        {
            get
            {
                if( m_Model == null )
                {
                    return string.Empty;
                }

                return m_Model.BypassReason;
            }
            set
            {
                m_Model.BypassReason = value;
                RaisePropertyChanged( "BypassReason" );
                RaisePropertyChanged( "ExecuteOnSuccess" );
                RaisePropertyChanged( "ExecuteOnUnfinished" );
            }
        }

        public ICommand BypassStatusCommand
        {
            get
            {
                return m_BypassStatusCommand ??
                       ( m_BypassStatusCommand = new RelayCommand( CommandBypassChecklist, CanCommandBypassChecklist ) );
            }
        }

        /// <summary>
        /// Opens the modal bypass dialog with this view model as its DataContext, so edits made
        /// there go to these bypass properties. The current values are saved first so that
        /// BypassCancelCommand can restore them, and any exception while building or showing the
        /// dialog is logged and shown.
        /// </summary>
        private void CommandBypassChecklist( object obj )
        {
            var MessageBoxService = m_ViewerViewModel.Application.MessageBoxService;

            try
            {
                var inputView = new ChecklistBypassInputView
                {
                    DataContext = this
                };

                // store original bypass values so they can be restored on cancel
                m_PreviousBypassed = Bypassed;
                m_PreviousBypassReason = BypassReason;

                // show bypass dialog
                inputView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                inputView.ShowDialog();
            }
            catch( Exception ex )
            {
                Log.Error( LocalizationHelper.GetLocalizedString( "QualityChecklist","viewer_error_bypass_checklist") + "", ex );
                DialogHelper.ShowError( MessageBoxService, LocalizationHelper.GetLocalizedString( "QualityChecklist", "viewer_error" ), LocalizationHelper.GetLocalizedString( "QualityChecklist","viewer_error_bypass_checklist") + "" + ex.Message );
            }
        }

        private bool CanCommandBypassChecklist( object obj )
        {
            // Bypass is offered only when the checklist allows it and its status is not Void.
            return BypassAllowed && Status != ChecklistStatus.Void;
        }

        public ICommand BypassOkCommand
        {
            get { return m_BypassOkCommand ?? ( m_BypassOkCommand = new RelayCommand( CommandBypassOK ) ); }
        }

        private void CommandBypassOK( object obj )
        {
            UpdateStatus();
        }

        public ICommand BypassCancelCommand
        {
            get
            {
                return m_BypassCancelCommand ??
                       ( m_BypassCancelCommand = new RelayCommand( CommandBypassCancel ) );
            }
        }

        private void CommandBypassCancel( object obj )
        {
            // PopUp close: restore the bypass information from before the dialog was opened
            Bypassed = m_PreviousBypassed;
            BypassReason = m_PreviousBypassReason;
        }
        #endregion Element: Bypass

        /// <summary>
        /// Recomputes the summary from the model and copies it into the counters, the tool tip, the
        /// status and the first offending elements. Counts are formatted with the invariant
        /// culture, and the missing count adds failure comments and except reasons: 2 missing
        /// comments and 1 missing reason show "3". Without an active checklist nothing changes.
        /// </summary>
        public void UpdateStatus()
        {
            // Plug-in runs report from worker threads; the commands' CanExecuteChanged must reach
            // the UI thread.
            if( !Application.Current.Dispatcher.CheckAccess() )
            {
                Application.Current.Dispatcher.Invoke( UpdateStatus );
                return;
            }

            if( m_ChecklistService.HasActiveChecklist )
            {
                var mStatus = ChecklistStatusHelper.GetChecklistSummary( Model );
                UnprocessedEntries = mStatus.VoidCheckpoints.ToString( CultureInfo.InvariantCulture );
                UnfilledUserComments = mStatus.VoidDatafields.ToString( CultureInfo.InvariantCulture );
                UnfilledMultiOption = mStatus.VoidMultiOptions.ToString( CultureInfo.InvariantCulture );
                MissingExceptReasonOrFailureComment = ( mStatus.MissingFailureComments + mStatus.MissingExceptReasons ).ToString( CultureInfo.InvariantCulture );
                m_FirstMissingExceptReasonOrFailureComment = mStatus.FirstMissingExceptReasonOrFailureComment;
                m_FirstVoidCheckpoint = mStatus.FirstVoidCheckpoint;
                m_FirstVoidMultiOption = mStatus.FirstVoidMultiOption;
                m_FirstVoidDatafield = mStatus.FirstVoidDatafield;
                m_FirstFailedElement = mStatus.FirstFailedElement;
                StatusToolTip = mStatus.ToolTip;
                Status = mStatus.ChecklistStatus;
                // Notified last, so the select commands see the first offending elements just
                // stored.
                UpdateContextMenuCommandCanExecute();
                Log.DebugFormat( LocalizationHelper.GetLocalizedString( "QualityChecklist","viewer_log_reset_status" ), Status );
            }
        }
        #region Status: Context Menu

        public string StatusToolTip
        {
            get
            {
                return m_StatusToolTip;
            }
            set
            {
                if( m_StatusToolTip == value )
                {
                    return;
                }

                m_StatusToolTip = value;
                RaisePropertyChanged( "StatusToolTip" );
            }
        }

        /// <summary>
        /// Each select command is created on first use and enabled while its matching first element
        /// is set; UpdateContextMenuCommandCanExecute notifies them after each status update.
        /// </summary>
        public ICommand SelectFirstVoidCheckpointCommmand
        {
            get
            {
                return m_CommandFirstVoidCheckpoint ??
                       ( m_CommandFirstVoidCheckpoint = new RelayCommand( CommandSelectFirstVoidCheckpoint, CanCommandSelectFirstVoidCheckpoint ) );
            }
        }

        public ICommand SelectFirstVoidUserCommentCommand
        {
            get
            {
                return m_CommandFirstVoidUserComment ??
                       ( m_CommandFirstVoidUserComment = new RelayCommand( CommandSelectFirstVoidUserComment, CanCommandSelectFirstVoidUserComment ) );
            }
        }

        public ICommand SelectFirstVoidMultiOptionCommand
        {
            get
            {
                return m_CommandFirstVoidMultiOption ??
                       ( m_CommandFirstVoidMultiOption = new RelayCommand( CommandSelectFirstVoidMultiOption, CanCommandSelectFirstVoidMultiOption ) );
            }
        }

        public ICommand SelectFirstFailureCommentOrExceptReasonCommand
        {
            get
            {
                return m_CommandFirstFailureCommentORExceptReason ??
                       ( m_CommandFirstFailureCommentORExceptReason = new RelayCommand( CommandSelectFirstFailureCommentORExceptReason,
                                                                                        CanCommandSelectFirstFailureCommentORExceptReason ) );
            }
        }

        /// <summary>
        /// This command has no CanExecute test, so it stays enabled; when there is no failed
        /// element, FocusElement simply returns.
        /// </summary>
        public ICommand SelectFirstFailedElement
        {
            get
            {
                return m_CommandFirstFailedElement ??
                       ( m_CommandFirstFailedElement = new RelayCommand( CommandSelectFirstFailedElement ) );
            }
        }

        /// <summary>
        /// Looks up the element's view model by ElementId and makes it the viewer's selection. An
        /// id without a view model sets the selection to null and stops there; otherwise the group
        /// is expanded before navigating, so the target can be shown.
        /// </summary>
        private void FocusElement(BaseElement element)
        {
            if (element == null)
            {
                return;
            }
            
            BaseElementViewModel vm = null;
            AllElementViewModels.TryGetValue( element.ElementId, out vm );
            m_ViewerViewModel.SelectedElement = vm;
            BaseElementViewModel selectedElementViewModel = m_ViewerViewModel.SelectedElement;
            if( selectedElementViewModel == null )
            {
                return;
            }

            selectedElementViewModel.GroupViewModel.IsExpanded = true;
            GoToTabHelper.GoToElementCommand.Execute( selectedElementViewModel );
        }
        /// <summary>
        /// The counter properties hold the formatted counts that UpdateStatus writes, and they
        /// notify only on a real change.
        /// </summary>
        public string UnprocessedEntries
        {
            get
            {
                return m_UnprocessedEntries;
            }
            set
            {
                if( m_UnprocessedEntries == value )
                {
                    return;
                }

                m_UnprocessedEntries = value;
                RaisePropertyChanged( "UnprocessedEntries" );
            }
        }

        public string UnfilledUserComments
        {
            get
            {
                return m_UnfilledUserComments;
            }
            set
            {
                if( m_UnfilledUserComments == value )
                {
                    return;
                }

                m_UnfilledUserComments = value;
                RaisePropertyChanged( "UnfilledUserComments" );
            }
        }

        public string UnfilledMultiOption
        {
            get
            {
                return m_UnfilledMultiOption;
            }
            set
            {
                if( m_UnfilledMultiOption == value )
                {
                    return;
                }

                m_UnfilledMultiOption = value;
                RaisePropertyChanged( "UnfilledMultiOption" );
            }
        }

        public string MissingExceptReasonOrFailureComment
        {
            get
            {
                return m_MissingExceptReasonOrFailureComment;
            }
            set
            {
                if( m_MissingExceptReasonOrFailureComment == value )
                {
                    return;
                }

                m_MissingExceptReasonOrFailureComment = value;
                RaisePropertyChanged( "MissingExceptReasonOrFailureComment" );
            }
        }

        /// <summary>
        /// Each cast relies on the getter having created a RelayCommand, and reading a getter here
        /// also creates its command if it does not exist yet.
        /// </summary>
        private void UpdateContextMenuCommandCanExecute()
        {
            ( SelectFirstFailureCommentOrExceptReasonCommand as RelayCommand ).RaiseCanExecuteChanged();
            ( SelectFirstVoidUserCommentCommand as RelayCommand ).RaiseCanExecuteChanged();
            ( SelectFirstVoidMultiOptionCommand as RelayCommand ).RaiseCanExecuteChanged();
            ( SelectFirstVoidCheckpointCommmand as RelayCommand ).RaiseCanExecuteChanged();
        }
        #endregion Status: Context Menu

        #region RaiseFlow: Command + Properties (RuType)

        /// <summary>
        /// The licence flag is read on every access; ExecuteEnabled and its setter both depend on
        /// it.
        /// </summary>
        public bool RayFlowLicensed
        {
            get { return LicenseHelper.RayFlowConnectivityEnabled; }
        }

        /// <summary>
        /// True only when a configuration exists, it is enabled and RayFlow connectivity is
        /// licensed.
        /// </summary>
        public bool ExecuteEnabled
        {
            get
            {
                return m_PostProcessActionService.HasConfiguration &&
                       m_PostProcessActionService.Configuration.Enabled &&
                       RayFlowLicensed;
            }
            // Without a licence the setter does nothing. Switching off also clears the current
            // package and blanks the package id parameter in every RayFlow element before the flag
            // is stored.
            set
            {
                if( !RayFlowLicensed )
                    return;

                if( !value )
                {
                    m_RayFlowConnectorService.CurrentPackage = null;
                    UpdatePathFunctionParameter(string.Empty );
                }

                m_PostProcessActionService.Configuration.Enabled = value;
                RaisePropertyChanged( "ExecuteEnabled" );
            }
        }

        /// <summary>
        /// These setters write straight to the configuration without change notifications; the
        /// bypass setters and the New handler raise ExecuteOnSuccess and ExecuteOnUnfinished by
        /// name.
        /// </summary>
        public bool ExecuteOnSuccess
        {
            get { return m_PostProcessActionService.Configuration.ExecuteOnSuccess; }
            set
            {
                m_PostProcessActionService.Configuration.ExecuteOnSuccess = value;
            }
        }

        public bool ExecuteOnFail
        {
            get { return m_PostProcessActionService.Configuration.ExecuteOnFail; }
            set
            {
                m_PostProcessActionService.Configuration.ExecuteOnFail = value;
            }
        }

        public bool ExecuteOnUnfinished
        {
            get { return m_PostProcessActionService.Configuration.ExecuteOnUnfinished; }
            set
            {
                m_PostProcessActionService.Configuration.ExecuteOnUnfinished = value;
            }
        }

        public bool UploadReportToRayfLow
        {
            get { return m_PostProcessActionService.Configuration.UploadReportToRayFlow; }
            set
            {
                m_PostProcessActionService.Configuration.UploadReportToRayFlow = value;
            }
        }

        /// <summary>
        /// Fields 1 to 4 map to RayFlowFields indices 0 to 3, so the configuration must hold at
        /// least four entries or these accessors throw.
        /// </summary>
        public string RayFlowField1
        {
            get { return m_PostProcessActionService.Configuration.RayFlowFields[0].Key; }
            set
            {
                m_PostProcessActionService.Configuration.RayFlowFields[0].Key = value;
            }
        }

        public string RayFlowField1Data
        {
            get { return m_PostProcessActionService.Configuration.RayFlowFields[0].Value; }
            set
            {
                m_PostProcessActionService.Configuration.RayFlowFields[0].Value = value;
            }
        }

        public string RayFlowField2
        {
            get { return m_PostProcessActionService.Configuration.RayFlowFields[1].Key; }
            set
            {
                m_PostProcessActionService.Configuration.RayFlowFields[1].Key = value;
            }
        }

        public string RayFlowField2Data
        {
            get { return m_PostProcessActionService.Configuration.RayFlowFields[1].Value; }
            set
            {
                m_PostProcessActionService.Configuration.RayFlowFields[1].Value = value;
            }
        }

        public string RayFlowField3
        {
            get { return m_PostProcessActionService.Configuration.RayFlowFields[2].Key; }
            set
            {
                m_PostProcessActionService.Configuration.RayFlowFields[2].Key = value;
            }
        }

        public string RayFlowField3Data
        {
            get { return m_PostProcessActionService.Configuration.RayFlowFields[2].Value; }
            set
            {
                m_PostProcessActionService.Configuration.RayFlowFields[2].Value = value;
            }
        }

        public string RayFlowField4
        {
            get { return m_PostProcessActionService.Configuration.RayFlowFields[3].Key; }
            set
            {
                m_PostProcessActionService.Configuration.RayFlowFields[3].Key = value;
            }
        }

        public string RayFlowField4Data
        {
            get { return m_PostProcessActionService.Configuration.RayFlowFields[3].Value; }
            set
            {
                m_PostProcessActionService.Configuration.RayFlowFields[3].Value = value;
            }
        }

        /// <summary>
        /// Created on first use; it is enabled while no run is in progress and
        /// PlugInExecutionHelper.CanRunAll accepts the model.
        /// </summary>
        public ICommand RunAllCommand
        {
            get
            {
                return m_RunAllCommand ??
                       ( m_RunAllCommand = new RelayCommand( CommandRunAll, CanCommandRunAll ) );
            }
        }
        #endregion RaiseFlow: Command + Properties (Run, Filter)

        #region Methods
        /// <summary>
        /// Opens the task selector starting from the preferred project. If a task is selected, its
        /// id becomes the package id, the task becomes the current package and every RayFlow
        /// element receives the id; if the selection is declined, nothing changes.
        /// </summary>
        private void BeginAssignPackageCommand( object parameter )
        {
            RayFlowTaskInfo modelTask = null;
            RayFlowOverlaySelectorService service =
                new RayFlowOverlaySelectorService((FrameworkElement)null);

            if (service.SelectTask(m_RayFlowConnectorService.PreferredProject, ref modelTask))
            {
                RayFlowPackageId = modelTask.Id.ToString();
                m_RayFlowConnectorService.CurrentPackage = modelTask;
                UpdatePathFunctionParameter(RayFlowPackageId);
            }
        }

        private bool CanAssignPackageCommand( object parameter )
        {
            return m_RayFlowConnectorService != null && m_RayFlowConnectorService.IsAuthenticated;
        }

        /// <summary>
        /// Resets the model through the service, then resets each element view model with
        /// ElementReset(false). It then recomputes the status and notifies the checklist-level
        /// properties that the reset can change.
        /// </summary>
        private void ResetChecklist( object parameter )
        {
            m_ChecklistService.ResetCurrentChecklist();

            foreach( BaseElementViewModel vm in GroupViewModels.SelectMany( x => x.Items ) )
            {
                vm.ElementReset( false );
            }

            UpdateStatus();
            Log.Debug( "viewer_log_element_result_forcefully_reset" );

            RaisePropertyChanged( "Title" );
            RaisePropertyChanged( "InternalText" );
            RaisePropertyChanged( "Bypassed" );
            RaisePropertyChanged( "BypassReason" );
        }

        private bool CanResetChecklist( object parameter )
        {
            // Enabled when at least one element has left its default state; false when there is no
            // model or no element.
            return m_Model != null && m_Model.AllElements.Any( e => !e.IsDefaultState );
        }

        private void CommandExportChecklist( object parameter )
        {
            BeginExportChecklist();
        }

        private bool CanCommandExportChecklist( object parameter )
        {
            // The service decides from the current Status whether the export may run.
            return m_PostProcessActionService.CanExecute( Status );
        }

        private void ExportChecklistJob( IJob job )
        {
            // Runs inside the background job; the message and zero progress are set before the
            // service executes its actions.
            job.Message = LocalizationHelper.GetLocalizedString("QualityChecklist", "viewer_log_start_export");
            job.Progress = 0;
            m_PostProcessActionService.Execute();
        }

        private void CommandSelectFirstVoidCheckpoint(object param)
        {
            FocusElement(m_FirstVoidCheckpoint);
        }

        private bool CanCommandSelectFirstVoidCheckpoint(object param)
        {
            return m_FirstVoidCheckpoint != null;
        }

        private void CommandSelectFirstVoidUserComment(object param)
        {
            FocusElement(m_FirstVoidDatafield);
        }

        private bool CanCommandSelectFirstVoidUserComment(object param)
        {
            return m_FirstVoidDatafield != null;
        }

        private void CommandSelectFirstVoidMultiOption(object param)
        {
            FocusElement(m_FirstVoidMultiOption);
        }

        private bool CanCommandSelectFirstVoidMultiOption(object param)
        {
            return m_FirstVoidMultiOption != null;
        }

        private void CommandSelectFirstFailureCommentORExceptReason(object param)
        {
            FocusElement(m_FirstMissingExceptReasonOrFailureComment);
        }

        private bool CanCommandSelectFirstFailureCommentORExceptReason(object param)
        {
            return m_FirstMissingExceptReasonOrFailureComment != null;
        }

        private void CommandSelectFirstFailedElement(object param)
        {
            FocusElement(m_FirstFailedElement);
        }
        #endregion Methods
        private async void CommandRunAll(object parameter)
        {
            // IsBusy is set before the run starts, so CanCommandRunAll blocks a second start.
            IsBusy = true;

            // InternalRunAll runs on a thread-pool thread. The code after the await resumes on the
            // UI context, so IsBusy and the command refresh happen on the dispatcher thread. An
            // exception thrown inside the run is rethrown here and shown, so the run still ends.
            try
            {
                await Task.Run(() => InternalRunAll());
            }
            catch( Exception ex )
            {
                DialogHelper.ShowError( m_ViewerViewModel.Application.MessageBoxService, ex, false );
            }

            // CanExecuteChanged is raised so that the command is enabled again now that IsBusy is
            // false.
            IsBusy = false;
            ( RunAllCommand as RelayCommand ).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Runs off the UI thread, in this order: optional warnings about missing manual entries
        /// and about plug-ins that have already started, a choice about interactive plug-ins, then
        /// either a run on the virtual machine in use or a local run, and finally the export if
        /// post-process actions are enabled. Returning early at any step skips everything after it.
        /// </summary>
        private void InternalRunAll()
        {
            string error = null;
            var messageBoxService = m_ViewerViewModel.Application.MessageBoxService;
            var backgroundWorkService = m_ViewerViewModel.Application.BackgroundWorkService;

            var elementViewModels = AllElementViewModels.Values;
            // Captured before any plug-in runs, so the confirmation reflects the state at the
            // moment Run All was chosen.
            bool anyPlugInAlreadyStarted = elementViewModels.Any(x => x.HasPlugin && x.BaseElement.Function.AlreadyStarted);

            if (!ConfigurationService.Instance.SuppressMessages)
            {
                // Elements without a plug-in, apart from information elements, are checked for
                // user entries that the run cannot fill.
                var pluginlessElements = elementViewModels.Where(x => !x.HasPlugin && x.Type != ElementType.Information).ToList();

                if (pluginlessElements.Any())
                {
                    // elements without plug-in that still lack a user entry
                    var missingEntries = new List<BaseElementViewModel>();
                    // Counted as missing: data fields with empty Data unless NoRestraint is set,
                    // checkpoints still Void unless DontEvaluate is set, and multi-options with no
                    // selected label that do not use the default.
                    missingEntries.AddRange(pluginlessElements.OfType<DataFieldViewModel>().Where(x => string.IsNullOrEmpty(x.Data) && !x.NoRestraint));
                    missingEntries.AddRange(pluginlessElements.OfType<CheckpointViewModel>().Where(x => x.CheckpointState == CheckpointState.Void && !x.DontEvaluate));
                    missingEntries.AddRange(pluginlessElements.OfType<MultiOptionViewModel>().Where(x => !x.IsDefaultUsed && x.SelectedOptionLabel == null));

                    if (missingEntries.Any())
                    {
                        // Each missing entry is listed in More. For example, the element with
                        // ElementIndex 3 and Title Seal in the group with Index 2 appears as
                        // "Group: 2 Item: 3 Seal". Any answer other than Yes stops the run.
                        var result =
                            messageBoxService.Show(
                                new MessageBoxTextData(
                                    LocalizationHelper.GetLocalizedString("QualityChecklist",
                                        "viewer_messagebox_disallowed_elements"),
                                    MessageBoxImage.Exclamation,
                                    MessageBoxButton.YesNoCancel)
                                {
                                    More =
                                        string.Join(Environment.NewLine,
                                            missingEntries.Select(
                                                x =>
                                                    string.Format("Group: {0} Item: {1} {2}", x.GroupViewModel.Index,
                                                        x.ElementIndex, x.Title)))
                                });

                        if (result != MessageBoxResult.Yes)
                        {
                            return;
                        }
                    }
                }
            }

            if (anyPlugInAlreadyStarted && !ConfigurationService.Instance.SuppressMessages)
            {
                if (messageBoxService.Show(runConfirmData) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // Each plug-in element is paired with a deferred call to its own
            // ExecuteFunctionFromRunAll, and nothing runs until PlugInExecutionHelper invokes
            // these functions.
            var allItems = elementViewModels.Where(x => x.HasPlugin).Select(x => new KeyValuePair<BaseElement, Func<string>>(x.BaseElement, () => x.ExecuteFunctionFromRunAll())).ToList();
            var mustSkipInteractivePlugIns = false;

            //consider plugins that need user interaction always running last
            if (PlugInExecutionHelper.RunNeedsTrailingInteraction(allItems))
            {
                var userInteractionNeeded = new List<string>();
                foreach (var pluginsThatNeedUserInteraction in allItems)
                {
                    if (PlugInExecutionHelper.NeedsUserInterAction(pluginsThatNeedUserInteraction))
                    {
                        userInteractionNeeded.Add(String.Format("{0}: {1}",
                            pluginsThatNeedUserInteraction.Key.DisplayName,
                            pluginsThatNeedUserInteraction.Key.InternalText));
                    }
                }
                // The list shows the DisplayName and InternalText of each plug-in that needs
                // interaction, one per line, separated by a colon.
                trailingInteractionData.More = string.Join(Environment.NewLine, userInteractionNeeded);

                var result =
                    messageBoxService.Show(trailingInteractionData);
                if (result == MessageBoxResult.Cancel)
                    return;
                // No keeps the run going but skips the interactive plug-ins; Yes runs them as
                // well.
                mustSkipInteractivePlugIns = result == MessageBoxResult.No;
            }

            var app = LorraVoApplication.Instance;
            var virtualMachine = app.VirtualMachineService.GetVirtualMachineInUse();

            // With a running virtual machine, the whole checklist runs there instead of locally,
            // and this path returns before the post-process export at the end.
            if (virtualMachine != null && virtualMachine.IsRunning)
            {
                // The checklist is saved to a temporary path with the .checklist extension for the
                // virtual machine service to run, and the finally block deletes that file whatever
                // the outcome.
                var tmpPath = ZlpPathHelper.GetTempFilePath() + ".checklist";

                try
                {
                    List<ElementResult> result = null;

                    // The modal job stacks two steps, save and then run, each given the range 0 to
                    // 100 of the job; the second step fills result.
                    backgroundWorkService.NewJob(token =>
                    {
                        token.Message = LocalizationHelper.GetLocalizedString("QualityChecklist", "viewer_virtualmachine_runchecklist_message");
                        token.StartStacked(saveJob => m_ChecklistService.SaveAs(tmpPath, true, false, null), 0, 100);
                        token.Message = LocalizationHelper.GetLocalizedString("QualityChecklist", "viewer_virtualmachine_runchecklist_message");
                        token.StartStacked(checklistJob => result = app.VirtualMachineService.RunCheckList(tmpPath, null, checklistJob), 0, 100);
                        token.Progress = 100;
                    }).Start(JobOptions.ModalWithCancel);

                    // Results are mapped back by ElementId. The dictionary indexer throws
                    // KeyNotFoundException for an id that has no view model, and the catch turns
                    // that into the warning. The group of each restored element reads its model
                    // again.
                    foreach( var item in result )
                    {
                        var itemViewModel = AllElementViewModels[item.ElementId];
                        itemViewModel.BaseElement.RestoreValues( item.Values );
                        itemViewModel.GroupViewModel.RaisePropertyChangesFromModel();
                    }
                }
                catch( Exception ex )
                {
                    // The inner exception's message is used when there is one, otherwise the
                    // exception's own message.
                    error = ex.InnerException != null
                        ? ex.InnerException.Message
                        : ex.Message;
                    DialogHelper.ShowWarning(messageBoxService, LocalizationHelper.GetLocalizedString("QualityChecklist", "viewer_virtualmachine_run_error"),
                        LocalizationHelper.GetLocalizedString("QualityChecklist", "viewer_virtualmachine_run_failurereason") + error);
                    return;
                }
                finally
                {
                    if (ZlpIOHelper.FileExists(tmpPath))
                    {
                        ZlpIOHelper.DeleteFile(tmpPath);
                    }
                }

                // After a successful run on the virtual machine, every element is refreshed,
                // followed by the status and the visibility, before returning.
                foreach (var elementViewModel in AllElementViewModels.Values)
                {
                    elementViewModel.RaiseAllPropertiesChanged();
                }

                UpdateStatus();
                UpdateVisbility(null);
                return;
            }

            Log.Info(LocalizationHelper.GetLocalizedString("QualityChecklist", "viewer_virtualmachine_run_normally"));

            // Long runs go into a modal, cancellable job that reports progress through its token,
            // while short ones run directly with a null token. In both cases RunList returns an
            // error text.
            if (PlugInExecutionHelper.GetExpectedRuntime(allItems) > TimeoutSingleItemJob)
            {
                backgroundWorkService.NewJob(token =>
                {
                    token.Message = LocalizationHelper.GetLocalizedString("QualityChecklist", "viewer_virtualmachine_runchecklist_message");
                    token.Progress = 0;
                    error = PlugInExecutionHelper.RunList(allItems, mustSkipInteractivePlugIns, token);

                }).Start(JobOptions.ModalWithCancel);
            }
            else
            {
                error = PlugInExecutionHelper.RunList(allItems, mustSkipInteractivePlugIns, null);
            }

            // A non-empty error text is shown as a warning and stops the run before the export.
            if (!String.IsNullOrEmpty(error))
            {
                DialogHelper.ShowWarning(messageBoxService, LocalizationHelper.GetLocalizedString("QualityChecklist", "viewer_virtualmachine_run_error"),
                    LocalizationHelper.GetLocalizedString("QualityChecklist", "viewer_virtualmachine_run_failurereason") + error);
                return;
            }

            // The export runs only when post-process actions are enabled and the local run
            // returned no error.
            if (m_PostProcessActionService.Configuration.Enabled)
            {
                CommandExportChecklist(null);
            }
        }

        private bool CanCommandRunAll(object parameter)
        {
            // Stays disabled while a run is in progress, through IsBusy.
            return !IsBusy && PlugInExecutionHelper.CanRunAll(Model);
        }
        #endregion Methods
    }
}

/*
 * View model for one checklist group that wraps a Group model, builds one child view model per
 * element in the group's traversal order, and passes its properties through to the model while
 * raising change notifications. The constructor checks its arguments, optionally loads the
 * children, and subscribes to supporting-file rename events so a renamed help file stays linked.
 * Commands open the help file, reset elements, copy the group id, open the editor, and run the
 * group's plug-in functions. Running functions either sends a temporary saved checklist to a
 * running virtual machine or runs the collected plug-in list locally, inline or as a background
 * job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using log4net;
using LorraVo.Core;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Data;
using LorraVo.Data.Definition;
using Element = LorraVo.Data.Definition.Element;
using LorraVo.Data.VirtualMachine;
using LorraVo.Messaging;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using LorraVo.Presentation.Screen.Viewer.ViewModel;
using LorraVo.Services;
using LorraVo.Services.Dialogs;
using Calsafen.RaySuite.Common.Core.Services;
using Calsafen.RaySuite.Common.Localization.Localization;
using Calsafen.RaySuite.Common.Practises.Mvvm;
using Calsafen.RaySuite.Common.VirtualMachines.Domain;
using ZetaLongPaths;

namespace LorraVo.Presentation.Checklist.ViewModel
{
    /// <summary>
    /// Selectable checklist group shown in the viewer; most state lives in the wrapped Group, and
    /// this class adds selection, expansion, hiding of internal text and the commands.
    /// </summary>
    public class GroupViewModel : SelectableItem
    {
        #region Fields

        private readonly ViewerViewModel _viewerViewModel;
        private bool _hideText;
        private readonly string _noHelpFileFound;
        private readonly string _helpFileFound;
        /// <summary>
        /// Shared by all instances; used only to log failures when opening help.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(BaseElementViewModel));
        /// <summary>
        /// Help files are opened from the copy this service returns, not from the combined
        /// help-directory path itself.
        /// </summary>
        private readonly IShadowCopyService _shadowCopy = ShadowCopyService.Instance;
        private readonly IMessageBoxService _messageBoxService;
        /// <summary>
        /// No-op queued on the UI dispatcher so pending render work can run during a long child
        /// load.
        /// </summary>
        private static Action _emptyDelegate = delegate { };
        private bool _isExpanded = true;

        /// <summary>
        /// Public delegate field; RaiseConditionChanged is what invokes it.
        /// </summary>
        public EventHandler<EventArgs> ConditionChanged;

        private ThreadSafeObservableCollection<BaseElementViewModel> _items;
        private BaseElementViewModel _selectedBaseElement;
        private RelayCommand _runHelp;
        private ICommand _resetGroupCommand;
        private ICommand _resetElementCommand;
        private ICommand _copyElementIDCommand;
        private ICommand _editElementCommand;
        private ICommand _runGroupFunctionsCommand;
        private bool _enableConditions;
        private ICommand _enableConditionsCommand;

        #endregion

        /// <summary>
        /// The localized tooltip and warning texts are read before the argument checks. Passing
        /// loadChildren as false leaves Items empty until LoadChildren or
        /// SynchronizeViewModelToModel fills it.
        /// </summary>
        public GroupViewModel(Group group, ViewerViewModel viewerViewModel, bool loadChildren = true)
        {
            _noHelpFileFound = LocalizationHelper.GetLocalizedString("Dialogs.Warnings", "Warning.NoHelpFileFound");
            _helpFileFound = LocalizationHelper.GetLocalizedString("Dialogs.Warnings", "Tooltip.HelpFileFound");
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            if (viewerViewModel == null)
            {
                throw new ArgumentNullException("viewerViewModel");
            }
            // Used by the help command's error and warning dialogs; the run-functions command gets
            // its own service through _viewerViewModel.Application instead.
            _messageBoxService = viewerViewModel.RayScreen.RayApplication.MessageBoxService;
            Group = group;
            _viewerViewModel = viewerViewModel;

            // adapt HelpFile on group
            Group.HelpFile = group.HelpFile;

            // Items must exist before LoadChildren, which clears it and adds to it.
            Items = new ThreadSafeObservableCollection<BaseElementViewModel>();
            if (loadChildren)
            {
                LoadChildren();
            }
            // The subscription lets FileRenamed update HelpFile when the referenced help file is
            // renamed elsewhere.
            viewerViewModel.RayScreen.RayApplication.EventAggregator.GetEvent<UpdateSupportingFileEvent>().Subscribe(FileRenamed);
        }

        #region Public methods

        /// <summary>
        /// Rebuilds Items from scratch in Group.Items.Traverse order, so calling it again drops any
        /// earlier view models and any selection state held by them.
        /// </summary>
        public void LoadChildren()
        {
            DateTime lastUpdate = DateTime.Now;
            // start traverse
            Items.Clear();
            foreach (var item in Group.Items.Traverse)
            {
                Items.Add(CreateElementViewModel(item));
                // Roughly every 50 ms of work, a synchronous Render-priority call on the UI
                // dispatcher lets queued operations of that priority or higher run. For example, a
                // load that takes 300 ms pumps the dispatcher about six times, so the window keeps
                // drawing.
                if ((DateTime.Now - lastUpdate) > TimeSpan.FromMilliseconds(50))
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, _emptyDelegate);
                    lastUpdate = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Invoked via Prism when a filechanged event is raised.
        /// </summary>
        private void FileRenamed(UpdateSupportingFileArg c)
        {
            // Only help-file renames matter to a group; image and resource renames fall through
            // without a change.
            switch (c.FileType)
            {
                case SupportingFileType.Help:
                    // Plain string equality, so the stored name must match the old name exactly,
                    // including case and any path part.
                    if (HelpFile == c.OldFileName)
                    {
                        // Going through the property rather than the model also refreshes
                        // HasHelpFile and HelpTooltip in the view.
                        HelpFile = c.UpdtatedFileName;
                    }
                    break;
                case SupportingFileType.Image:
                case SupportingFileType.Resource:
                    break;
                default:
                    break;
            }
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    RaisePropertyChanged("IsExpanded");
                }
            }
        }

        public bool HasCondition { get { return Group.HasCondition; } }

        public ChecklistViewModel GetChecklistViewModel()
        {
            if (_viewerViewModel != null)
            {
                return _viewerViewModel.ChecklistViewModel;
            }
            return null;
        }

        /// <summary>
        /// Call after the model changed underneath, for example after a structure edit. It re-reads
        /// visibility, expander availability, condition state and indices, and each child re-reads
        /// its element index.
        /// </summary>
        public void RaisePropertyChangesFromModel()
        {
            RaisePropertyChanged("IsVisible");
            RaisePropertyChanged("IsExpanderAvailable");
            RaisePropertyChanged("HasCondition");
            // A structure change renumbers the group and the elements in it.
            RaisePropertyChanged("Index");
            foreach (var item in Items)
            {
                item.RaisePropertyChanged(nameof(BaseElementViewModel.ElementIndex));
            }
        }

        public void RaiseConditionChanged()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            var handler = ConditionChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Factory used by LoadChildren and by SynchronizeViewModelToModel; each of the four known
        /// element types gets its own view model. Any other type throws
        /// ArgumentOutOfRangeException, so a new element type needs a case here.
        /// </summary>
        internal BaseElementViewModel CreateElementViewModel(BaseElement baseElement)
        {
            switch (baseElement.Type)
            {
                case Element.ElementType.Checkpoint:
                    return new CheckpointViewModel(baseElement, _viewerViewModel);
                case Element.ElementType.Information:
                    return new InformationViewModel(baseElement, _viewerViewModel);
                case Element.ElementType.DataField:
                    return new DataFieldViewModel(baseElement, _viewerViewModel);
                case Element.ElementType.MultiOption:
                    return new MultiOptionViewModel(baseElement, _viewerViewModel);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        #region Public properties

        public Group Group { get; private set; }

        public ThreadSafeObservableCollection<BaseElementViewModel> Items
        {
            get { return _items; }
            set
            {
                // Notifies only when a different collection instance is assigned; changes inside
                // the collection are not reported through this property.
                if (_items == value)
                {
                    return;
                }

                _items = value;

                RaisePropertyChanged("Items");
            }
        }

        public BaseElementViewModel SelectedBaseElement
        {
            get { return _selectedBaseElement; }
            set
            {
                // Reference comparison; reselecting the same element raises nothing.
                if (_selectedBaseElement == value)
                {
                    return;
                }

                _selectedBaseElement = value;

                RaisePropertyChanged("SelectedBaseElement");
            }
        }

        public void SynchronizeViewModelToModel()
        {
            // Reconciles Items with the model's current traversal, and CreateElementViewModel
            // serves as the factory for entries that need a new view model.
            StructureHelper.SynchronizeViewModelToModel(Items, Group.Items.Traverse, CreateElementViewModel);
        }

        public static GridLength IndentWidth
        {
            get
            {
                // Built on each get from the shared constant, so all groups indent alike.
                return new GridLength(Constants.IndentWidth);
            }
        }

        public String Index { get { return Group.Index; } }

        #endregion

        // Internal text

        public void DeactivateInternalText()
        {
            // One-way switch: nothing in this class sets _hideText back, so after this call the
            // getter returns null for the rest of the instance's life.
            _hideText = true;
            RaisePropertyChanged("InternalText");
        }
        public string InternalText
        {
            get
            {
                return _hideText ? null : Group.InternalText;
            }
            set
            {
                // Compares against the getter, so while text is hidden, setting null is ignored,
                // but another value is still written to the model.
                if (value == InternalText) return;
                Group.InternalText = value;
                RaisePropertyChanged("InternalText");
            }
        }

        public ChecklistViewModel ChecklistViewModel { get { return _viewerViewModel.ChecklistViewModel; } }

        public string HelpFile
        {
            get
            {
                return Group.HelpFile;
            }
            set
            {
                // A value that IsNullOrEmpty accepts is stored as string.Empty, so the model keeps
                // an empty string rather than null.
                Group.HelpFile = value.IsNullOrEmpty() ? string.Empty : value;

                RaisePropertyChanged("HelpFile");
                RaisePropertyChanged("HasHelpFile");
                RaisePropertyChanged("HelpTooltip");
            }
        }

        public bool HasHelpFile { get { return !HelpFile.IsNullOrEmpty(); } }

        public string HelpTooltip
        {
            get
            {
                // The tooltip shows the "found" text when HelpFile is either a valid URL or an
                // existing help file, and shows the "no help file" text only when both checks
                // fail.
                bool valid = FileHelper.IsValidUrl(HelpFile);
                bool exists = FileHelper.HelpFileExists(HelpFile);
                return (!valid && !exists) ? _noHelpFileFound : _helpFileFound;
            }
        }

        public RelayCommand RunHelp
        {
            get
            {
                // Created on first access and reused. It can execute only while HasHelpFile is
                // true. The file is tried as a PDF, then as RTF, then as a URL, and the first kind
                // that matches stops the later checks.
                return _runHelp ?? (_runHelp = new RelayCommand(
                 delegate
                 {
                     bool found = false;
                     // The name is resolved against the help directory; for example "guide.pdf"
                     // becomes the help directory path joined with "guide.pdf".
                     string pathHelpFile = ZlpPathHelper.Combine(DirectoryHelper.HelpDirectory, HelpFile);
                     if (FileHelper.IsPdfHeader(pathHelpFile))
                     {
                         // found is set before the launch, so a PDF that fails to open shows the
                         // error dialog and is not retried as RTF or URL.
                         found = true;
                         try
                         {
                             // The shell opens the shadow copy with its registered PDF handler.
                             System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(_shadowCopy.GetShadowCopy(pathHelpFile)) { WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal, UseShellExecute = true });
                         }
                         catch (Exception ex)
                         {
                             Log.Warn(String.Format(LocalizationHelper.GetLocalizedString("Exceptions.Warnings", "Warning.HelpFileOpenError"),
                                 /*value */ HelpFile), exception: ex);
                             DialogHelper.ShowError(_messageBoxService,
                                 LocalizationHelper.GetLocalizedString("Dialogs.Errors", "Error.Error"),
                                 LocalizationHelper.GetLocalizedString("Exceptions.Errors", "Error.HelpFileOpenError"));
                         }
                     }
                     // At this point try to determine if a file is possibly an rtf file

                     if (!found && (FileHelper.IsRtfHeader(pathHelpFile)))
                     {
                         found = true;
                         try
                         {
                             // RTF content is shown in the in-app viewer window, again from the
                             // shadow copy.
                             var viewer = new RTFViewer(_shadowCopy.GetShadowCopy(pathHelpFile));
                             viewer.Show();
                         }
                         catch (Exception ex)
                         {
                             Log.Warn(String.Format(LocalizationHelper.GetLocalizedString("Exceptions.Warnings", "Warning.HelpFileOpenError"),
                                 /*value */ HelpFile), exception: ex);
                             DialogHelper.ShowError(_messageBoxService,
                                 LocalizationHelper.GetLocalizedString("Dialogs.Errors", "Error.Error"),
                                 LocalizationHelper.GetLocalizedString("Exceptions.Errors", "Error.HelpFileOpenError"));
                         }
                     }
                     // The URL branch uses the raw HelpFile value, not the help-directory path.
                     if (!found && (FileHelper.IsValidUrl(HelpFile)))
                     {
                         found = true;
                         var info = new System.Diagnostics.ProcessStartInfo(HelpFile) { WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal, UseShellExecute = true };
                         try
                         {
                             System.Diagnostics.Process.Start(info);
                         }
                         catch (Exception ex)
                         {
                             Log.Warn(String.Format(LocalizationHelper.GetLocalizedString("Exceptions.Warnings", "Warning.HelpSiteOpenError"),
                                 /*value */ HelpFile), exception: ex);
                             DialogHelper.ShowError(_messageBoxService,
                                 LocalizationHelper.GetLocalizedString("Dialogs.Errors", "Error.Error"),
                                 LocalizationHelper.GetLocalizedString("Exceptions.Errors", "Error.HelpSiteOpenInBrowserError"));
                         }
                     }
                     // Reached when the file is neither a recognized PDF or RTF file nor a valid
                     // URL.
                     if (!found)
                     {
                         // No url so must be a help named help file
                         DialogHelper.ShowWarning(_messageBoxService,
                             LocalizationHelper.GetLocalizedString("Dialogs.Warnings", "Warning.NoHelpFileShadowCopy"),
                             LocalizationHelper.GetLocalizedString("Exceptions.Warnings", "Warning.HelpFileNotFound"));
                     }
                 },
                 o => HasHelpFile));
            }
        }

        public override string Title
        {
            get
            {
                return Group.Title;
            }
            set
            {
                // An unchanged title is not written back to the model and raises no notification.
                if (value == Title) return;
                Group.Title = value;
                RaisePropertyChanged("Title");
            }
        }

        public ICommand ResetGroupCommand
        {
            get
            {
                // Can execute while at least one element is not in its default state.
                return _resetGroupCommand ??
                       (_resetGroupCommand = new RelayCommand(
                           delegate
                           {
                               // Only items whose own reset command can execute are reset; each
                               // reset recomputes the checklist status.
                               foreach (var item in from item in Items where item.ResetElementCommand.CanExecute(null) select item)
                               {
                                   item.ResetElementCommand.Execute(null);
                               }
                           },
                           o => Items.Any(item => !item.BaseElement.IsDefaultState)));
            }
        }

        public ICommand ResetElementCommand
        {
            get
            {
                return _resetElementCommand ??
                       (_resetElementCommand = new RelayCommand(
                           delegate
                           {
                               // Relies on the guard below: Execute assumes SelectedBaseElement is
                               // not null.
                               if (SelectedBaseElement.ResetElementCommand.CanExecute(null))
                               {
                                   SelectedBaseElement.ResetElementCommand.Execute(null);
                               }
                           },
                           o => SelectedBaseElement != null && !SelectedBaseElement.BaseElement.IsDefaultState));
            }
        }

        public ICommand CopyElementIDCommand
        {
            get
            {
                // Copies the group's own id, not the id of a selected element.
                return _copyElementIDCommand ??
                       (_copyElementIDCommand = new RelayCommand(
                           o => Clipboard.SetText(Group.GroupId)));
            }
        }

        public ICommand EditElementCommand
        {
            // Publishes this group view model as the payload, so the editor receives the group
            // rather than a single element.
            get { return _editElementCommand ?? (_editElementCommand = new RelayCommand((o) => _viewerViewModel.RayScreen.RayApplication.EventAggregator.GetEvent<ShowEditorElementEvent>().Publish(new ShowEditorElementPayLoad(this)))); }
        }

        /// <summary>
        /// Runs on a background job. It does nothing and returns null unless the virtual machine in
        /// use exists and is running. Otherwise it saves the whole checklist to a temporary file,
        /// runs that file on the machine for this group's id, and copies the returned values into
        /// the plug-in elements. Any exception becomes the returned message instead of being
        /// thrown.
        /// </summary>
        private string RunAllFunction(IJob job)
        {
            string error = null;
            LorraVoApplication application = LorraVoApplication.Instance;
            // Check if at least one virtual machine is running
            VirtualMachineEntry vm = application.VirtualMachineService.GetVirtualMachineInUse();
            if (vm != null && vm.IsRunning)
            {
                // The .rayqcx extension is appended to a fresh temporary path; the finally block
                // deletes the file whether or not the run succeeded.
                string fileName = ZlpPathHelper.GetTempFilePath() + ".rayqcx";
                try
                {
                    ChecklistService.Instance.SaveAs(fileName, true, false, null);

                    List<ElementResult> results = application.VirtualMachineService.RunCheckList(fileName, Group.GroupId, job);

                    foreach (var element in Items.Where(x => x.HasPlugin))
                    {
                        // Results are matched by element id, and only the first result per id is
                        // used. Elements without a result keep their values but still refresh
                        // their bindings.
                        ElementResult result = results.FirstOrDefault(x => x.ElementId == element.ElementId);
                        if (result != null)
                        {
                            element.BaseElement.RestoreValues(result.Values);
                        }
                        element.RaiseAllPropertiesChanged();
                    }

                    // Status and visibility are recomputed once, after every plug-in element has
                    // its values.
                    ChecklistViewModel.UpdateStatus();
                    ChecklistViewModel.UpdateVisbility(null);
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
                finally
                {
                    if (ZlpIOHelper.FileExists(fileName))
                    {
                        ZlpIOHelper.DeleteFile(fileName);
                    }
                }
            }
            return error;
        }

        public ICommand RunGroupFunctionsCommand
        {
            get
            {
                // Can execute when at least one visible element has a plug-in. On execute, it
                // confirms, collects the plug-in elements, asks about interactive ones, and then
                // picks the virtual machine, background or inline path.
                return _runGroupFunctionsCommand ??
                       (_runGroupFunctionsCommand = new RelayCommand(
                           delegate
                           {
                               IMessageBoxService messageBoxService = _viewerViewModel.Application.MessageBoxService;
                               IBackgroundWorkService backgroundWorkService = _viewerViewModel.Application.BackgroundWorkService;

                               // The confirmation appears only if some plug-in function already
                               // started; otherwise the short-circuit skips the dialog and the run
                               // proceeds.
                               if (!Items.Any(item => item.HasPlugin && item.BaseElement.Function.AlreadyStarted) ||
                                   messageBoxService.Show(ChecklistViewModel.runConfirmData) == MessageBoxResult.Yes)
                               {
                                   // Pairs each plug-in element, in Items order, with the delegate
                                   // that runs its function and returns an error text.
                                   var list = (from item in Items
                                               where item.HasPlugin
                                               select new KeyValuePair<BaseElement, Func<string>>(item.BaseElement,
                                                   item.ExecuteFunctionFromRunAll)).ToList();

                                   bool mayRun = true;
                                   bool skipInteractive = false;
                                   // Answer handling: Cancel aborts the run, No runs but skips
                                   // interactive plug-ins, and any other answer runs them all.
                                   // Each run overwrites the More text of the shared dialog data.
                                   if (PlugInExecutionHelper.RunNeedsTrailingInteraction(list))
                                   {
                                       // The shared message lists this group's interactive plug-ins.
                                       ChecklistViewModel.trailingInteractionData.More = string.Join(Environment.NewLine,
                                           list.Where(PlugInExecutionHelper.NeedsUserInterAction).Select(x => x.Key.DisplayName + ": " + x.Key.InternalText));
                                       MessageBoxResult result = messageBoxService.Show(ChecklistViewModel.trailingInteractionData);
                                       mayRun = (result != MessageBoxResult.Cancel);
                                       skipInteractive = (result == MessageBoxResult.No);
                                   }

                                   if (mayRun)
                                   {
                                       string error = null;
                                       // Check if at least one virtual machine is running
                                       VirtualMachineEntry vm = LorraVoApplication.Instance.VirtualMachineService.GetVirtualMachineInUse();
                                       // On this path RunAllFunction sends the group to the
                                       // virtual machine by group id; the collected list and the
                                       // skipInteractive choice are not passed to it.
                                       if (vm != null && vm.IsRunning)
                                       {
                                           backgroundWorkService.NewJob(delegate (IJob token)
                                           {
                                               token.Message = LocalizationHelper.GetLocalizedString("Plugins.Method", "Headline.FunctionRuns");
                                               token.Progress = 0;

                                               error = RunAllFunction(token);
                                               token.Progress = 100;
                                           }).Start(JobOptions.WaitForCompletion);
                                       }
                                       else
                                       {
                                           // Locally, a background job with progress is used only
                                           // when the expected runtime exceeds the single-item
                                           // timeout; shorter runs happen inline on the calling
                                           // thread with no job.
                                           if (PlugInExecutionHelper.GetExpectedRuntime(list) > ChecklistViewModel.TimeoutSingleItemJob)
                                           {
                                               backgroundWorkService.NewJob(delegate (IJob token)
                                               {
                                                   token.Message = LocalizationHelper.GetLocalizedString("Plugins.Method", "Headline.FunctionRuns");
                                                   token.Progress = 0;
                                                   error = PlugInExecutionHelper.RunList(list, skipInteractive, token);
                                               }).Start(JobOptions.WaitForCompletion);
                                           }
                                           else
                                           {
                                               error = PlugInExecutionHelper.RunList(list, skipInteractive, null);
                                           }
                                       }

                                       // The jobs above are waited for, so their error is known
                                       // here. A non-empty error is appended directly after the
                                       // localized prefix, with no separator.
                                       if (!error.IsNullOrEmpty())
                                       {
                                           DialogHelper.ShowWarning(messageBoxService,
                                               LocalizationHelper.GetLocalizedString("Dialogs.Warnings", "Warning.Warning"),
                                               LocalizationHelper.GetLocalizedString("Exceptions.Warnings", "Warning.RunFailed") + error);
                                       }
                                   }
                               }
                           },
                           o => !Items.IsNullOrEmpty() && Items.Any(item => item.HasPlugin && item.IsVisible)));
            }
        }

        public bool EnableConditions
        {
            get
            {
                return _enableConditions;
            }
            set
            {
                // Setting the same value raises no notification.
                if (_enableConditions == value)
                    return;
                _enableConditions = value;
                RaisePropertyChanged("EnableConditions");
            }
        }

        public ICommand EnableConditionsCommand
        {
            get
            {
                return _enableConditionsCommand ??
                       (_enableConditionsCommand = new RelayCommand(
                           o => { },
                           o => true));
            }
        }

        #region Additional checklist methods
        public bool IsVisible
        {
            // Reads the model on each get; RaisePropertyChangesFromModel is what tells the view to
            // re-read it.
            get { return Group.IsVisible; }
        }

        public bool IsExpanderAvailable
        {
            get
            {
                // True only when the group is visible and has a non-null item list with at least
                // one visible item; a visible group whose items are all hidden shows no expander.
                return (Group.IsVisible && Group.Items != null && Group.Items.Any(item => item.IsVisible));
            }
        }

        #endregion

        public override string ToString()
        {
            // Index and title joined by a colon, for example "2.1: Safety checks".
            return string.Format("{0}: {1}", Group.Index, Group.Title);
        }
    }
}

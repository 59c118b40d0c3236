/*
 * Wraps one checklist element (BaseElement) as a WPF view model. It exposes the element's text,
 * ID, indentation, help file and plugin function to bindings, and turns user actions into
 * RelayCommands that are created on first use. Most commands pass the work to the model or to
 * singleton services (checklist, factory, plugin, configuration, shadow copy), then raise property
 * notifications so bound views refresh. Running a plugin goes from RunCommand through
 * ExecuteFunction. That method sends the work to a running virtual machine when one is in use and
 * otherwise runs the function in-process, and either path then asks the owning ChecklistViewModel
 * to recompute status and visibility. Once Active is set to false it cannot become true again, and
 * many commands and properties check it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management.Automation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using log4net;
using Calsafen.RaySuite.Common.Core.Services;
using Calsafen.RaySuite.Common.Localization.Localization;
using Calsafen.RaySuite.Common.Practises.Mvvm;
using Calsafen.RaySuite.Common.PresentationFramework.Services;
using Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox;
using LorraVo.Core;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Core.Services.Configuration;
using LorraVo.Data;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using LorraVo.Data.Definition.Plugin;
using LorraVo.Data.VirtualMachine;
using LorraVo.Messaging;
using LorraVo.Plugins.Internal;
using LorraVo.Plugins.Model;
using LorraVo.Plugins.PowerShell;
using LorraVo.Plugins.Services;
using LorraVo.Presentation.Controls.PowerShellOutputWindow;
using LorraVo.Presentation.Screen.Viewer.ViewModel;
using LorraVo.Services;
using LorraVo.Services.Dialogs;
using ZetaLongPaths;

namespace LorraVo.Presentation.Checklist.ViewModel.Items
{
    /// <summary>
    /// Abstract base for element view models; derived types supply ElementReset, which the reset
    /// commands call after the model itself is reset. Equality follows the wrapped BaseElement, so
    /// two wrappers of the same element compare equal.
    /// </summary>
    public abstract class BaseElementViewModel : SelectableItem
    {
        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(typeof(BaseElementViewModel));

        /// <summary>
        /// Raised by RaiseConditionChanged with this instance as sender. It is a public delegate
        /// field rather than an event, so code holding the view model can also assign or invoke it
        /// directly.
        /// </summary>
        public EventHandler<EventArgs> ConditionChanged;

        private readonly BaseElement _baseElement;
        /// <summary>
        /// The service fields read their singleton instances once, when the view model is built,
        /// and keep those references for its lifetime.
        /// </summary>
        private readonly IChecklistFactory _checklistFactory = ChecklistFactory.Instance;
        private readonly IChecklistService _checklistService = ChecklistService.Instance;
        private readonly IConfigurationService _configurationService = ConfigurationService.Instance;
        /// <summary>
        /// The Yes/No/Cancel warning that RunCommandExec shows before re-running a function that
        /// has already started; only Yes lets the run go ahead.
        /// </summary>
        private readonly MessageBoxTextData _messageBoxResetAll;
        private readonly IMessageBoxService _messageBoxService;
        /// <summary>
        /// HelpTooltip picks between this text and _messageHelpUrl, depending on whether the help
        /// file resolves to a URL or an existing file.
        /// </summary>
        private readonly string _messageHelp;
        private readonly string _messageHelpUrl;
        private readonly IPluginService _pluginService = PluginService.Instance;
        private readonly IShadowCopyService _shadowCopyService = ShadowCopyService.Instance;
        /// <summary>
        /// Owning viewer; the source of ChecklistViewModel, the internal ElementClipboard, the
        /// selected element and the application services used for dialogs, events and background
        /// jobs.
        /// </summary>
        private readonly ViewerViewModel _viewerViewModel;
        /// <summary>
        /// Starts true; the Active setter only allows it to move to false.
        /// </summary>
        private bool _active = true;
        /// <summary>
        /// Each command field stays null until its property getter first runs, then holds that one
        /// RelayCommand so every binding gets the same instance.
        /// </summary>
        private ICommand _copyElementCommand;
        private ICommand _copyElementIDToClipboard;
        private ICommand _decreaseIndent;
        private string _elementId;
        private ICommand _editElementCommand;
        private ICommand _increaseIndent;
        private ICommand _jumpToElement;
        private ICommand _pasteElementCommand;
        private ICommand _resetElement;
        private ICommand _resetGroup;
        private ICommand _runCommand;
        private RelayCommand _runHelp;

        /// <summary>
        /// Flipped by ShowElementIdCommand; the view reads it to decide whether the element ID is
        /// displayed.
        /// </summary>
        private bool _showElementId;

        private ICommand _showElementIdCommand;

        /// <summary>
        /// Set from outside; this class only stores the value and raises a notification when it
        /// changes.
        /// </summary>
        private bool parentGroupCollapsed;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="BaseElementViewModel" /> class.
        /// </summary>
        /// <param name="baseElement">The base element to wrap.</param>
        /// <param name="viewerViewModel">The element viewer view model.</param>
        /// <exception cref="System.ArgumentNullException">
        ///     <paramref name="baseElement" /> or <paramref name="viewerViewModel" /> is <c>null</c>.
        /// </exception>
        protected BaseElementViewModel(BaseElement baseElement, ViewerViewModel viewerViewModel)
        {
            // Both arguments are required: the element is what every property reads, and the
            // viewer supplies the services used below.
            if (baseElement == null)
            {
                throw new ArgumentNullException(nameof(baseElement));
            }
            if (viewerViewModel == null)
            {
                throw new ArgumentNullException(nameof(viewerViewModel));
            }

            _baseElement = baseElement;
            _viewerViewModel = viewerViewModel;
            // Resolved once here and reused by every dialog and error message this view model
            // shows.
            _messageBoxService = viewerViewModel.RayScreen.RayApplication.MessageBoxService;
            // Goes through the ElementId setter. Since _elementId starts null, a non-null model ID
            // is written back to the model with SetElementId and a notification is raised.
            ElementId = BaseElement.ElementId;
            // Reads the model's help file and writes it back through the setter, so a null model
            // value is stored as an empty string and HasHelpFile and HelpTooltip notifications
            // fire.
            HelpFile = HelpFile;
            // These two subscriptions keep IsReadOnly in step with configuration changes and Title
            // in step with edits made directly on the model.
            _configurationService.ConfigurationChangedEvent += ConfigurationChanged;
            BaseElement.PropertyChanged += BaseElementPropertyChanged;
            _messageBoxResetAll = new MessageBoxTextData(LocalizationHelper.GetResource("ResetAllQuestion"),
                                                         MessageBoxImage.Warning, MessageBoxButton.YesNoCancel);
            _messageHelpUrl = LocalizationHelper.GetResource("HelpUrl");
            _messageHelp = LocalizationHelper.GetResource("Help");
        }

        /// <summary>
        /// Any model property change, whatever its name, is reported as a change of BaseElement and
        /// Title, so bindings that go through BaseElement re-read their values.
        /// </summary>
        private void BaseElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(BaseElement));
            RaisePropertyChanged(nameof(Title));
        }

        #endregion

        #region Properties

        /// <summary>
        /// One-way switch: an element can be deactivated but never reactivated through this view
        /// model.
        /// </summary>
        public bool Active
        {
            get { return _active; }
            set
            {
                // Example: false to true throws InvalidOperationException with the
                // NoActiveInvertable text; true to true, true to false and false to false are
                // accepted and still raise a notification.
                if (value && !_active)
                {
                    throw new InvalidOperationException(LocalizationHelper.GetResource("NoActiveInvertable"));
                }
                _active = value;
                RaisePropertyChanged(nameof(Active));
            }
        }

        public BaseElement BaseElement
        {
            get { return _baseElement; }
        }

        /// <summary>
        ///     Gets the can decrease indent.
        /// </summary>
        /// <value>
        ///     The can decrease indent.
        /// </value>
        public bool CanDecreaseIndent
        {
            // Both indent gates combine Active with the model's own rule, so an inactive element
            // can never be re-indented.
            get { return Active && BaseElement.CanDecreaseIndention; }
        }

        /// <summary>
        ///     Gets the can increase indent.
        /// </summary>
        /// <value>
        ///     The can increase indent.
        /// </value>
        public bool CanIncreaseIndent
        {
            get { return Active && BaseElement.CanIncreaseIndention; }
        }

        /// <summary>
        /// Read through the viewer on each access rather than cached.
        /// </summary>
        public ChecklistViewModel ChecklistViewModel
        {
            get { return _viewerViewModel.ChecklistViewModel; }
        }

        public ICommand CopyElementCommand
        {
            // Copy is only enabled while the element is active.
            get { return _copyElementCommand ?? (_copyElementCommand = new RelayCommand(ExecuteCopyElement, CanExecuteCopyElement)); }
        }

        public ICommand CopyElementIDToClipboard
        {
            // Unlike CopyElementCommand, which fills the viewer's internal element clipboard, this
            // command puts the element ID on the system clipboard.
            get { return _copyElementIDToClipboard ?? (_copyElementIDToClipboard = new RelayCommand(ExecuteCopyElementIDToClipboard)); }
        }

        public ICommand EditElementCommand
        {
            get { return _editElementCommand ?? (_editElementCommand = new RelayCommand(ExecuteEditElement, CanExecuteEditElement)); }
        }

        private void ExecuteEditElement(object parameter)
        {
            // Opening the editor is left to subscribers of ShowEditorElementEvent; the payload
            // carries this view model.
            _viewerViewModel.RayScreen.RayApplication.EventAggregator.GetEvent<ShowEditorElementEvent>().Publish(new ShowEditorElementPayLoad(this));    
        }

        /// <summary>
        ///     Gets or sets the deindent command.
        /// </summary>
        /// <value>
        ///     The deindent command.
        /// </value>
        public ICommand DeindentCommand
        {
            get { return _decreaseIndent ?? (_decreaseIndent = new RelayCommand(ExecuteDeindent, CanExecuteDeindent)); }
        }

        /// <summary>
        /// Kept in a local field and mirrored into the model with SetElementId on every real
        /// change.
        /// </summary>
        public string ElementId
        {
            get { return _elementId; }
            set
            {
                // The equality check stops redundant SetElementId calls and notifications when the
                // same ID is assigned again.
                if (_elementId == value) return;
                _elementId = value;
                BaseElement.SetElementId(value);
                RaisePropertyChanged(nameof(ElementId));
            }
        }

        /// <summary>
        ///     Gets the index of the element.
        /// </summary>
        /// <value>
        ///     The index of the element.
        /// </value>
        public string ElementIndex
        {
            get { return BaseElement.Index; }
        }

        public string Error
        {
            get { return string.Empty; }
        }

        /// <summary>
        ///     Gets the group view model.
        /// </summary>
        /// <value>
        ///     The group view model. If it dont exist, returns <c>null</c>.
        /// </value>
        public GroupViewModel GroupViewModel
        {
            // A linear search over the checklist's group view models on every read; returns null
            // when none wraps the element's group.
            get { return ViewerViewModel.ChecklistViewModel.GroupViewModels.FirstOrDefault(c => c.Group.Equals(BaseElement.Group)); }
        }

        public bool HasCondition
        {
            get { return BaseElement.HasCondition; }
        }

        /// <summary>
        ///     Gets a value indicating whether this instance has help.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance has help; otherwise, <c>false</c>.
        /// </value>
        public bool HasHelpFile
        {
            get { return !string.IsNullOrEmpty(BaseElement.HelpFile); }
        }

        /// <summary>
        ///     Gets a value indicating whether this instance has a plugin.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance has a plugin; otherwise, <c>false</c>.
        /// </value>
        public bool HasPlugin
        {
            // Reports false for an inactive element even when the model has a function.
            // IsReadOnly, ExecuteFunction and AddPlugIn all depend on this combined value.
            get { return Active && BaseElement.HasPlugin; }
        }

        /// <summary>
        ///     Gets or sets the help file.
        /// </summary>
        /// <value>
        ///     The help file.
        /// </value>
        public string HelpFile
        {
            get { return BaseElement.HelpFile; }
            set
            {
                // Null and empty are both stored as an empty string, so HasHelpFile only has to
                // check IsNullOrEmpty.
                BaseElement.HelpFile = string.IsNullOrEmpty(value) ? string.Empty : value;

                RaisePropertyChanged(nameof(HelpFile));
                RaisePropertyChanged(nameof(HasHelpFile));
                RaisePropertyChanged(nameof(HelpTooltip));
            }
        }

        /// <summary>
        ///     Gets the help tooltip.
        /// </summary>
        /// <value>
        ///     The help tooltip.
        /// </value>
        public string HelpTooltip
        {
            // A valid URL or an existing help file gets the HelpUrl text; anything else, including
            // an empty value, gets the plain Help text.
            get { return FileHelper.IsValidUrl(HelpFile) || FileHelper.HelpFileExists(HelpFile) ? _messageHelpUrl : _messageHelp; }
        }

        /// <summary>
        ///     Gets or sets the indent command.
        /// </summary>
        /// <value>
        ///     The indent command.
        /// </value>
        public ICommand IndentCommand
        {
            get { return _increaseIndent ?? (_increaseIndent = new RelayCommand(ExecuteIndent, CanExecuteIndent)); }
        }

        /// <summary>
        ///     Gets the indention level.
        /// </summary>
        /// <value>
        ///     The indention level.
        /// </value>
        public int IndentionLevel
        {
            get { return BaseElement.IndentionLevel; }
        }

        /// <summary>
        ///     Gets or sets the name of the internal.
        /// </summary>
        /// <value>
        ///     The name of the internal.
        /// </value>
        public string InternalText
        {
            // Returns null while inactive, and Title inherits this through its getter.
            get { return Active ? BaseElement.InternalText : null; }
            set
            {
                // The comparison uses the getter, so on an inactive element (getter null) any
                // non-null value is written to the model.
                if (value == InternalText) return;

                BaseElement.InternalText = value;

                // Title is raised as well because it is an alias for InternalText.
                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged(nameof(InternalText));
            }
        }

        public bool IsReadOnly
        {
            // Elements with a plugin become read-only when the configuration flag
            // PlugInElementsReadonly is set; ConfigurationChanged refreshes this when settings
            // change.
            get { return HasPlugin && _configurationService.PlugInElementsReadonly; }
        }

        public bool IsVisible
        {
            get { return BaseElement.IsVisible; }
        }

        public ICommand JumpToElementCommand
        {
            get { return _jumpToElement ?? (_jumpToElement = new RelayCommand(ExecuteJumpToElement, CanExecuteJumpToElement)); }
        }

        public ICommand PasteElementCommand
        {
            get { return _pasteElementCommand ?? (_pasteElementCommand = new RelayCommand(ExecutePasteElement, CanExecutePasteElement)); }
        }

        public ICommand ResetElementCommand
        {
            get { return _resetElement ?? (_resetElement = new RelayCommand(ExecuteResetElement, CanExecuteResetElement)); }
        }

        public ICommand ResetGroupCommand
        {
            get { return _resetGroup ?? (_resetGroup = new RelayCommand(ExecuteResetGroup, CanResetGroup)); }
        }

        /// <summary>
        ///     Gets or sets the run command.
        /// </summary>
        /// <value>
        ///     The run command.
        /// </value>
        public ICommand RunCommand
        {
            // Runs the element's plugin function; see RunCommandExec for the threading and
            // confirmation flow.
            get { return _runCommand ?? (_runCommand = new RelayCommand(RunCommandExec, RunCommandCanExec)); }
        }

        public RelayCommand RunHelp
        {
            get { return _runHelp ?? (_runHelp = new RelayCommand(HelpCommandExec, HelpCommandCanExec)); }
        }

        public bool ShowElementId
        {
            get { return _showElementId; }
            set
            {
                if (_showElementId == value) return;

                _showElementId = value;
                RaisePropertyChanged(nameof(ShowElementId));
            }
        }

        public ICommand ShowElementIdCommand
        {
            get { return _showElementIdCommand ?? (_showElementIdCommand = new RelayCommand(ExecuteShowElementId, CanExecuteShowElementId)); }
        }

        /// <summary>
        /// Title maps straight onto InternalText in both directions, so it carries the same
        /// null-when-inactive behaviour.
        /// </summary>
        public override string Title
        {
            get { return InternalText; }
            set { InternalText = value; }
        }

        public ElementType Type
        {
            get { return BaseElement.Type; }
        }

        /// <summary>
        ///     Gets the element viewer view model.
        /// </summary>
        /// <value>
        ///     The <c>ViewerViewModel</c> view model.
        /// </value>
        public ViewerViewModel ViewerViewModel
        {
            get { return _viewerViewModel; }
        }


        /// <summary>
        /// Gets or sets a value indicating whether this instance [parent group collapsed].
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance [parent group collapsed]; otherwise, <c>false</c>.
        /// </value>
        public bool IsParentGroupCollapsed
        {
            get { return parentGroupCollapsed; }
            set
            {
                // Unchanged values return early so bindings see no notification.
                if (parentGroupCollapsed == value)
                    return;

                parentGroupCollapsed = value;
                RaisePropertyChanged(nameof(IsParentGroupCollapsed));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Copies this instance.
        /// </summary>
        /// <returns>Always <c>null</c>.</returns>
        public BaseElementViewModel Copy()
        {
            return null;
        }

        /// <summary>
        ///     Adds the plug in.
        /// </summary>
        /// <param name="function">The function.</param>
        /// <exception cref="System.ArgumentNullException">function</exception>
        public void AddPlugIn(IFunction function)
        {
            // The function is required; validation happens before anything in the model changes.
            if (function == null)
            {
                throw new ArgumentNullException(nameof(function));
            }

            // HasPlugin includes Active, so this check only throws for an active element that
            // already has a function.
            if (HasPlugin)
            {
                throw new InvalidOperationException(string.Format(LocalizationHelper.GetResource("HasAlreadyPlugin"), BaseElement.DisplayName));
            }

            string pluginName = null;
            string pluginVersion = null;

            // Plugin name and version come from the owning plugin of PowerShell or internal
            // functions; any other IFunction type leaves both null when the communication info is
            // generated.
            if (function is PowerShellFunction powerShellFunction)
            {
                pluginName = powerShellFunction.PlugIn.Name;
                pluginVersion = powerShellFunction.PlugIn.Version;
            }
            if (function is InternalFunction internalFunction)
            {
                pluginName = internalFunction.PlugIn.Name;
                pluginVersion = internalFunction.PlugIn.Version;
            }

            // Replaces the model's Function with communication info generated by the plugin
            // service from the element and the plugin and function names.
            BaseElement.Function = _pluginService.GeneratePluginCommunicationInfo(BaseElement, pluginName, pluginVersion, function.Name);

            RaisePropertyChanged(nameof(HasPlugin));
        }

        /// <summary>
        ///     Executes the function.
        /// </summary>
        /// <param name="isRunAll">The is run all.</param>
        /// <param name="isPsDebugging">The is run debugging.</param>
        /// <returns></returns>
        public string ExecuteFunction(bool isRunAll = false, bool isPsDebugging = false)
        {
            // Returns null when there is nothing to run or when the run succeeded; otherwise it
            // returns error text for the caller to display.
            if (!HasPlugin) return null;

            string errorMessage = null;

            // The choice is made again on each call: a running virtual machine in use sends the
            // work there, otherwise it runs locally.
            if (CanBeRemotelyExecuted)
            {
                errorMessage = ExecuteFunctionRemote();
            }
            else
            {
                errorMessage = ExecuteFunctionLocal(isPsDebugging);
            }
            // Every property is re-raised after either path, because the function can change the
            // element's values, state and visibility.
            RaiseAllPropertiesChanged();
            return errorMessage;
        }

        /// <summary>
        /// True only when a virtual machine is in use and currently running; the state is queried
        /// from the service on every read.
        /// </summary>
        public bool CanBeRemotelyExecuted
        {
            get
            {
                var vm = LorraVoApplication.Instance.VirtualMachineService.GetVirtualMachineInUse();
                if (vm != null)
                {
                    if (vm.IsRunning)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        ///     Executes the function.
        /// </summary>
        /// <param name="isPsDebugging">The is psDebugging.</param>
        /// <returns></returns>
        public string ExecuteFunction(bool isPsDebugging)
        {
            // A single bool argument binds to this overload and not to the one with optional
            // parameters, because C# prefers the candidate that needs no default arguments. So
            // ExecuteFunction(x) treats x as the debugging flag.
            return ExecuteFunction(false, isPsDebugging);
        }

        /// <summary>
        ///     Executes the function from run all.
        /// </summary>
        /// <returns></returns>
        public string ExecuteFunctionFromRunAll()
        {
            // Same as ExecuteFunction(true, false): the run-all flag is set and debugging output
            // is off.
            return ExecuteFunction(true, false);
        }

        /// <summary>
        ///     Raises the condition changed event.
        /// </summary>
        public void RaiseConditionChanged()
        {
            // Creates a new EventArgs for each raise; does nothing when no handler is assigned.
            ConditionChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        ///     Raises the property changest when the model changes.
        /// </summary>
        public void RaisePropertyChangesFromModel()
        {
            // For callers that change the model elsewhere and need the view to re-read the
            // model-derived properties.
            RaisePropertyChanged(nameof(Title));
            RaisePropertyChanged(nameof(ShowElementId));
            RaisePropertyChanged(nameof(HasCondition));
            RaisePropertyChanged(nameof(HasPlugin));
            RaisePropertyChanged(nameof(ElementIndex));
            RaisePropertyChanged(nameof(IndentionLevel));
        }

        /// <summary>
        ///     Elements the reset.
        /// </summary>
        /// <param name="updateStatus">
        ///     if set to <c>true</c> [update status].
        /// </param>
        public abstract void ElementReset(bool updateStatus = true);

        /// <summary>
        ///     Removes the plugin.
        /// </summary>
        public void RemovePlugin()
        {
            // Clearing Function removes the plugin from the model; HasPlugin then reports false.
            BaseElement.Function = null;
            RaisePropertyChanged(nameof(HasPlugin));
        }

        /// <summary>
        ///     Determines whether [is valid element identifier] [the specified error message].
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="value">The value.</param>
        /// <returns>
        ///     <c>true</c> if [is valid element identifier] [the specified error message]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsValidElementId(out string errorMessage, string value)
        {
            // Returns true only if no error message was produced. Example: a value of only spaces
            // sets the EmptyValueForElementId message; if it also differs from the current ID and
            // the duplicate lookup throws, that exception's message replaces it.
            errorMessage = null;

            if (string.IsNullOrWhiteSpace(value))
            {
                errorMessage = string.Format(LocalizationHelper.GetResource("EmptyValueForElementId"), BaseElement.DisplayName);
            }
            // An unchanged ID skips the duplicate lookup. Any exception thrown by FindDuplicatedId
            // becomes the error message, and null skips the lookup entirely.
            if ((value != null) && !value.Equals(ElementId, StringComparison.InvariantCulture))
            {
                try
                {
                    BaseElement.Checklist.FindDuplicatedId(value);
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                }
            }

            return string.IsNullOrEmpty(errorMessage);
        }

        private void ConfigurationChanged(object sender, ConfigChangedEventArgs e)
        {
            // The read-only rule depends on a configuration flag, so any configuration change
            // re-raises it.
            RaisePropertyChanged(nameof(IsReadOnly));
        }

        private void ExecuteCopyElement(object parameter)
        {
            // Stores only the element ID; paste later resolves that ID through the checklist
            // factory.
            ViewerViewModel.ElementClipboard = BaseElement.ElementId;
        }

        private bool CanExecuteCopyElement(object parameter)
        {
            return (Active && ViewerViewModel != null);
        }

        private void ExecuteCopyElementIDToClipboard(object parameter)
        {
            // The null guard matters because ElementId mirrors the model, and the model's ID may
            // be null.
            if (_elementId == null) return;
            Clipboard.SetText(_elementId);
        }

        private bool CanExecuteEditElement(object parameter)
        {
            // Editing is blocked whenever the whole checklist is read-only, whether or not the
            // element is active.
            return !ChecklistViewModel.IsReadonly;
        }

        /// <summary>
        ///     Determines whether this instance can decrease indentation.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        ///     <c>true</c> if this instance can decrease indentation; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteDeindent(object parameter)
        {
            return CanDecreaseIndent;
        }

        /// <summary>
        ///     Determines whether this instance can increase indentation.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        ///     <c>true</c> if this instance can increase indentation; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteIndent(object parameter)
        {
            return CanIncreaseIndent;
        }

        private bool CanExecuteJumpToElement(object parameter)
        {
            return Active;
        }

        private bool CanExecutePasteElement(object parameter)
        {
            // Paste needs an active element and a non-empty ID previously stored by
            // ExecuteCopyElement.
            return Active && ViewerViewModel != null && !string.IsNullOrEmpty(ViewerViewModel.ElementClipboard);
        }

        /// <summary>
        ///     Determines whether this instance can reset element.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        ///     <c>true</c> if this instance can reset element; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteResetElement(object parameter)
        {
            // Reset is offered only when the model reports a state different from its default.
            return Active && !BaseElement.IsDefaultState;
        }

        /// <summary>
        ///     Determines whether this instance can reset group.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        ///     <c>true</c> if this instance can reset group; otherwise, <c>false</c>.
        /// </returns>
        private bool CanResetGroup(object parameter)
        {
            if (!Active) return false;
            // Traverse walks every item of the element's group; one non-default item is enough to
            // enable the group reset.
            return BaseElement.Group.Items.Traverse.Any(x => !x.IsDefaultState);
        }

        /// <summary>
        ///     Executes the deindent.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void ExecuteDeindent(object parameter)
        {
            // The model changes first, then BaseElement is raised so indentation bindings re-read
            // through it.
            _checklistService.DecreaseIndention(BaseElement);
            RaisePropertyChanged(nameof(BaseElement));
        }

        /// <summary>
        ///     Executes the indent.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void ExecuteIndent(object parameter)
        {
            // The same pattern as ExecuteDeindent, in the other direction.
            _checklistService.IncreaseIndention(BaseElement);
            RaisePropertyChanged(nameof(BaseElement));
        }

        private void ExecuteJumpToElement(object parameter)
        {
            // Jumping is done by making this view model the viewer's selected element.
            ViewerViewModel.SelectedElement = this;
        }

        private void ExecutePasteElement(object parameter)
        {
            try
            {
                // The clipboard ID, this element as target and -1 are handed to the factory. Any
                // failure is logged and reported with the PasteError text instead of propagating.
                _checklistFactory.CopyChecklistElement(ViewerViewModel.ElementClipboard, BaseElement, -1);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                _messageBoxService.ShowErrorMessage(LocalizationHelper.GetResource("PasteError"));
            }
        }

        private void ExecuteResetElement(object parameter)
        {
            // The model is reset before the view model state, which recomputes the status.
            BaseElement.Reset();
            // Called with its default of true, so the derived reset also updates the checklist
            // status.
            ElementReset();
        }

        /// <summary>
        ///     Executes the reset group.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void ExecuteResetGroup(object parameter)
        {
            // Without a matching group view model, the reset does nothing at all, not even on the
            // model.
            GroupViewModel group = GroupViewModel;
            if (group == null) return;

            BaseElement.Group.Reset();

            // Each item is reset with false so the status is not recomputed once per element; the
            // single UpdateStatus below does it once for the whole group.
            foreach (BaseElementViewModel item in group.Items)
            {
                item.ElementReset(false);
            }
            ChecklistViewModel.UpdateStatus();
        }

        /// <summary>
        /// async void command handler. The plugin work runs on a thread-pool task, and the lines
        /// after the await run only once that task ends.
        /// </summary>
        private async void RunCommandExec(object parameter)
        {
            // Set before the work starts; RunCommandCanExec reads it, so the command reports
            // itself unavailable while a run is in progress.
            ChecklistViewModel.IsBusy = true;
            await Task.Run(() =>
            {
                // The command parameter is taken as a show-output flag: only a boxed true gives
                // true, and null or any other value gives false.
                var parameterValue = (parameter != null) && (parameter is bool showOutput) && showOutput;

                // A function that has not started runs at once. One that has already started asks
                // the reset-all question, shown from the worker thread, and runs only on Yes.
                if (!BaseElement.Function.AlreadyStarted || (_messageBoxService.Show(_messageBoxResetAll) == MessageBoxResult.Yes))
                {
                    string message = null;
                    // Short, Long and Indefinite runtimes run inside a background job that holds
                    // the status bar and dialogs exclusively and asks to wait for completion. The
                    // job writes its result into the captured message variable.
                    if ((BaseElement.Function.ExpectedRuntime == ExpectedRuntime.Short) ||
                        (BaseElement.Function.ExpectedRuntime == ExpectedRuntime.Long) ||
                        (BaseElement.Function.ExpectedRuntime == ExpectedRuntime.Indefinite))
                    {
                        _viewerViewModel.RayScreen.RayApplication.BackgroundWorkService.NewJob(token =>
                        {
                            token.Message = LocalizationHelper.GetResource("ElementBusy");
                            token.Progress = 0;
                            message = ExecuteFunction(false, parameterValue);
                        }).Start(JobOptions.StatusBarExclusive | JobOptions.DialogExclusive | JobOptions.WaitForCompletion);
                    }
                    else if (BaseElement.Function.ExpectedRuntime == ExpectedRuntime.RemoteBlockingAll)
                    {
                        // RemoteBlockingAll skips the job and runs directly on the worker task.
                        message = ExecuteFunction(false, parameterValue);
                    }
                    else
                    {
                        // The single-bool overload resolves to ExecuteFunction(false,
                        // parameterValue), the same call as in the other branches.
                        message = ExecuteFunction(parameterValue);
                    }
                    // Any returned error text is shown as a warning under the Error title.
                    if (message != null)
                    {
                        DialogHelper.ShowWarning(_messageBoxService, LocalizationHelper.GetResource("Error"), message);
                    }
                }
            });
            
            // Runs after the task finishes. Clearing IsBusy and raising CanExecuteChanged lets the
            // run command become available again.
            ChecklistViewModel.IsBusy = false;
            ((RelayCommand)RunCommand).RaiseCanExecuteChanged();
        }

        private bool RunCommandCanExec(object parameter)
        {
           
            // Blocked while the checklist is busy or the element is inactive; otherwise
            // PlugInExecutionHelper decides from the element.
            return (!ChecklistViewModel.IsBusy) && Active && PlugInExecutionHelper.CanRunFunction(BaseElement);
        }

        /// <summary>
        ///     Executes the help all.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void HelpCommandExec(object parameter)
        {
            bool success = false;
            // Relative help names resolve against the help directory; the URL branch below uses
            // HelpFile as it stands instead.
            var filePath = ZlpPathHelper.Combine(DirectoryHelper.HelpDirectory, HelpFile);

            // The format is recognised from the file header rather than its name. A PDF is opened
            // through the shell from its shadow copy.
            if (FileHelper.IsPdfHeader(filePath))
            {
                // success is set before the attempt, so a failed launch shows its own error and
                // does not fall through to the RTF, URL or cannot-open handling.
                success = true;
                try
                {
                    var processStartInfo = new ProcessStartInfo(_shadowCopyService.GetShadowCopy(filePath))
                    {
                        WindowStyle = ProcessWindowStyle.Normal,
                        UseShellExecute = true
                    };
                    Process.Start(processStartInfo);
                }
                catch (Exception ex)
                {
                    Logger.Warn(string.Format(LocalizationHelper.GetResource("FailedToOpenFile"), HelpFile), ex);
                    DialogHelper.ShowError(_messageBoxService, LocalizationHelper.GetResource("Error"), LocalizationHelper.GetResource("OpenHelpFailed"));
                }
            }

            // Tried only when the file is not a PDF; RTF files open from their shadow copy in the
            // in-app RTFViewer window.
            if (!success && FileHelper.IsRtfHeader(filePath))
            {
                success = true;
                try
                {
                    var rtfViewer = new RTFViewer(_shadowCopyService.GetShadowCopy(filePath));
                    rtfViewer.Show();
                }
                catch (Exception ex)
                {
                    Logger.Warn(string.Format(LocalizationHelper.GetResource("FailedToOpenFile"), HelpFile), ex);
                    DialogHelper.ShowError(_messageBoxService, LocalizationHelper.GetResource("Error"), LocalizationHelper.GetResource("OpenHelpRtfFailed"));
                }
            }

            // Only when neither header matched is HelpFile treated as a URL and handed to the
            // shell.
            if (!success && FileHelper.IsValidUrl(HelpFile))
            {
                success = true;
                var processStartInfo = new ProcessStartInfo(HelpFile) {WindowStyle = ProcessWindowStyle.Normal, UseShellExecute = true};
                try
                {
                    Process.Start(processStartInfo);
                }
                catch (Exception ex)
                {
                    Logger.Warn(string.Format(LocalizationHelper.GetResource("FailedToOpenFile"), HelpFile), ex);
                    DialogHelper.ShowError(_messageBoxService, LocalizationHelper.GetResource("Error"), LocalizationHelper.GetResource("OpenHelpUrlFailed"));
                }
            }

            // Reached when no format matched, for example a missing file whose name is not a valid
            // URL.
            if (!success)
            {
                DialogHelper.ShowWarning(_messageBoxService, LocalizationHelper.GetResource("CannotOpenHelpTitle"), LocalizationHelper.GetResource("CannotOpenHelp"));
            }
        }

        private bool HelpCommandCanExec(object parameter)
        {
            return HasHelpFile;
        }

        /// <summary>
        ///     Determines whether this instance [can execute show element identifier] the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        ///     <c>true</c> if this instance [can execute show element identifier] the specified parameter; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteShowElementId(object parameter)
        {
            return Active;
        }

        /// <summary>
        ///     Executes the show element identifier.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void ExecuteShowElementId(object parameter)
        {
            // Each execution flips the flag; the setter raises the notification.
            ShowElementId = !ShowElementId;
        }

        /// <summary>
        ///     Executes the function locally.
        /// </summary>
        /// <param name="isPsDebugging">The is run debugging.</param>
        /// <returns>
        ///     Returns an error string if the the plugin has not run successfully. <br />
        ///     Otherwise the returned string is <c>null</c>.
        /// </returns>
        private string ExecuteFunctionLocal(bool isPsDebugging)
        {
            // no plugin?
            if (!HasPlugin) return null;

            // Stays null on success, so callers can treat null as success.
            string messageBoxText = null;

            try
            {
                // The function info is captured once and then used for the run and for the
                // PowerShell lookup.
                FunctionCommunicationInfo currentFunction = BaseElement.Function;

                // try to execute the plugin function
                if (_pluginService.RunFunction(currentFunction) && !BaseElement.Function.HasError)
                {
                    //Check for PowerShell

                    if (isPsDebugging && BaseElement.Function.PluginType == PluginType.PowerShell)
                    {
                        // Debug output is collected only for PowerShell functions run with
                        // debugging. The plugin is found by name and version, and the function by
                        // a case-insensitive name match.
                        var plugin = _pluginService.Plugins.FindByNameAndVersion(currentFunction.PluginName, currentFunction.PluginVersion);
                        if (plugin != null)
                        {
                            IFunction function = plugin.Functions.FirstOrDefault(func => func.Name.Equals(currentFunction.FunctionName, StringComparison.OrdinalIgnoreCase));
                            if (function != null)
                            {
                                 if (function is PowerShellFunction psFunction)
                                {
                                    // Stream records captured by the PowerShell function are shown
                                    // in a separate output window.
                                    List<InformationalRecord> streamOutput = psFunction.StreamRecords;
                                    ShowPowerShellDebugOutput(streamOutput);
                                }
                              
                            }
                        }
                    }
                    // Status is recomputed first, then visibility, because the run may have
                    // changed the values other elements depend on.
                    ViewerViewModel.ChecklistViewModel.UpdateStatus();

                    ViewerViewModel.ChecklistViewModel.UpdateVisbility(BaseElement);
                }
                else
                {
                    // Example: display name "Step 3" and error text "timeout" give the RuleElement
                    // resource text followed by "Step 3: timeout".
                    messageBoxText = LocalizationHelper.GetResource("RuleElement") + 
                                     BaseElement.DisplayName + 
                                     ": " + 
                                     BaseElement.Function.ErrorMessage;

                    // When the function also captured an exception, its message is added on a new
                    // line and the exception is logged.
                    if (BaseElement.Function.HasException)
                    {
                        messageBoxText += Environment.NewLine + LocalizationHelper.GetResource("ExceptionWithColon") + BaseElement.Function.Exception.Message;
                        Logger.Error(LocalizationHelper.GetResource("FunctionFailed"), BaseElement.Function.Exception);
                    }

                    // Returns at once on the failure branch, so status and visibility are not
                    // updated after a failed run.
                    return messageBoxText;
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown while running are logged and turned into the same
                // element-prefixed error text instead of propagating.
                Logger.Error(LocalizationHelper.GetResource("FunctionFailed"), ex);
                messageBoxText = LocalizationHelper.GetResource("RuleElement") + BaseElement.DisplayName + ": " + ex.Message;
            }

            return messageBoxText;
        }

        private void ShowPowerShellDebugOutput(List<InformationalRecord> streamOutput)
        {
            if (streamOutput == null)
            {
                return;
            }
            // WPF windows must be created on the UI thread, and this method can run on the worker
            // task started by RunCommandExec. Invoke blocks until the window has been shown.
            Application.Current.Dispatcher.Invoke(new Action(() =>
                                                             {
                                                                 var psOutputWindow = new PowerShellOutputWindowView(streamOutput);
                                                                 psOutputWindow.Show();
                                                             }));
        }

        /// <summary>
        ///     Executes the function remote.
        /// </summary>
        /// <returns></returns>
        private string ExecuteFunctionRemote()
        {
            // Mirrors ExecuteFunctionLocal but runs the element on the virtual machine in use; the
            // VM check is repeated here because its state may have changed since
            // CanBeRemotelyExecuted was read.
            if (!HasPlugin) return null;

            string messageBoxText = null;

            LorraVoApplication application = LorraVoApplication.Instance;
            var vm = application.VirtualMachineService.GetVirtualMachineInUse();
            if (vm != null)
            {
                if (vm.IsRunning)
                {
                    // A temporary path with a .cqc extension receives a saved copy of the whole
                    // checklist for the remote run.
                    string temporaryChecklistFile = ZlpPathHelper.GetTempFilePath() + ".cqc";
                    try
                    {
                        // The checklist is saved first so the virtual machine works on its current
                        // state.
                        _checklistService.SaveAs(temporaryChecklistFile, true, false, null);
                        // Only this element's ID is requested, and the first result is used. If
                        // the sequence is empty, First throws and the catch below turns that into
                        // the returned message.
                        ElementResult result = application.VirtualMachineService.RunCheckList(temporaryChecklistFile, ElementId, null).First();
                        // Values from the remote run are copied back into the local model before
                        // status and visibility are recomputed.
                        BaseElement.RestoreValues(result.Values);
                        ViewerViewModel.ChecklistViewModel.UpdateStatus();
                        ViewerViewModel.ChecklistViewModel.UpdateVisbility(BaseElement);
                    }
                    catch (Exception ex)
                    {
                        // Remote failures return only the exception message, without the element
                        // prefix used by the local path.
                        messageBoxText = ex.Message;
                    }
                    finally
                    {
                        // The temporary file is removed whatever happened. A failed delete is
                        // ignored so it cannot replace the run's own result or error.
                        if (ZlpIOHelper.FileExists(temporaryChecklistFile))
                        {
                            try
                            {
                                ZlpIOHelper.DeleteFile(temporaryChecklistFile);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            // Also null when no virtual machine is in use or it is not running, which the caller
            // cannot tell apart from success.
            return messageBoxText;
        }

        public override bool Equals(object obj)
        {
            // Two view models are equal when they wrap equal BaseElements, whatever their other
            // state.
            return obj is BaseElementViewModel other && other.BaseElement.Equals(BaseElement);
        }

        /// <summary>
        ///     Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        ///     A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Example: group index 2 titled "Setup", element index 2.1 with text "Check disk" and
            // ID "e7" give g="2 Setup", e="2.1 Check disk"; ID="e7".
            return $"g=\"{BaseElement.Group.Index} {BaseElement.Group.Title}\", e=\"{BaseElement.Index} {BaseElement.InternalText}\"; ID=\"{BaseElement.ElementId}\"";
        }

        #endregion
    }
}

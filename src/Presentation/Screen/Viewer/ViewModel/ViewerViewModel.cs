#region

using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using log4net;
using Calsafen.RaySuite.Common.Controls.Specialized.VirtualMachines.ViewModel;
using Calsafen.RaySuite.Common.Core.Services;
using Calsafen.RaySuite.Common.Localization;
using Calsafen.RaySuite.Common.Localization.Localization;
using Calsafen.RaySuite.Common.PresentationFramework;
using Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox;
using Calsafen.RaySuite.Common.Practises.EventAggregator;
using Calsafen.RaySuite.Common.Practises.Mvvm;
using Calsafen.RaySuite.Common.VirtualMachines.Events;
using Calsafen.RaySuite.Common.VirtualMachines.Services;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Core.Services.Licensing;
using LorraVo.Core.Services.RayFlow;
using LorraVo.Core.Services.Validation;
using LorraVo.Presentation.Checklist.ViewModel;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using LorraVo.Services.CommandLine;
using LorraVo.Services.Dialogs;
using LorraVo.Plugins.Services;

#endregion

namespace LorraVo.Presentation.Screen.Viewer.ViewModel
{
	/// <summary>
	/// class to manage viewer on the element 
	/// </summary>
	public class ViewerViewModel : RayViewModel
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ViewerViewModel));

		#region private fields

		private bool _isMachineRunning;
		private Action<VirtualMachinesOverlayViewModel> _onVirtualMachineHandler;
		private ICommand _runOnVMCommand;

		private readonly IChecklistService _checklistService;
		private readonly ICommandLineService _commandLineService;
		private readonly IChecklistValidator _conditionValidator;

		private readonly IRayFlowConnectorService _rayFlowConnector;
		private BaseElementViewModel _selectedElement;
		private string _elementClipboard;
		private ChecklistViewModel _checklistViewModel;

		private ICommand _validateConditionsCommand;
		private ICommand _validatePlugInParameters;
		private ICommand _openEditorCommand;
		private ICommand _collapseAllGroupsCommand;


		#endregion

		#region public Properties

		/// <summary>
		/// The application. [readonly]
		/// </summary>
		public LorraVoApplication Application
		{
			get;
			private set;
		}

		#endregion

		protected override void OnReady()
		{
			base.OnReady();

			_checklistViewModel = new ChecklistViewModel(this);
			// The Loaded handler is attached right after the checklist view model is created,
			// before any screen event can arrive.
			_checklistViewModel.Loaded += ChecklistViewModelLoaded;
			// The cast throws if the screen's application is not a LorraVoApplication. RunOnVM,
			// SaveCommand and OpenEditorCommand all go through Application.
			Application = (LorraVoApplication)RayScreen.RayApplication;
			RayScreen.RayApplication.EventAggregator.GetEvent<CurrentVirtualMachineChangedEvent>().Subscribe(VirtualMachineChanged);

			RayScreen.ScreenOpening += RayScreenOnScreenOpening;
			// The view was bound before this view model had its checklist view model and application.
			RaiseAllPropertiesChanged();
		}

		private void VirtualMachineChanged(CurrentVirtualMachineChangedEventPayLoad c)
		{
			// A null current machine means no machine is running.
			IsMachineRunning = c.CurrentMachine != null;
		}

		/// <summary>
		/// Indicates if a machine is running.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is running; otherwise, <c>false</c>.
		/// </value>
		public bool IsMachineRunning
		{
			get { return _isMachineRunning; }
			set
			{
				// Notifies only on a real change, so repeated machine events with the same state
				// do not refresh bindings.
				if (_isMachineRunning == value)
				{
					return;
				}

				_isMachineRunning = value;
				RaisePropertyChanged("IsMachineRunning");
			}
		}

		/// <summary>
		/// Executes the command on virtual machine action.
		/// </summary>
		public Action<VirtualMachinesOverlayViewModel> VirtualMachinesHandler
		{
			get { return _onVirtualMachineHandler; }
			set { _onVirtualMachineHandler = value; }
		}

		/// <summary>
		/// Runs the on vm.
		/// </summary>
		public ICommand RunOnVM
		{
			get
			{
				// The command is created on first access, and that same instance is returned from
				// then on.
				return _runOnVMCommand ??
						(_runOnVMCommand = new RelayCommand(delegate (object o)
						{
							var overlayVm = new VirtualMachinesOverlayViewModel(Application.VirtualMachineService, Application.MessageBoxService, true);
							overlayVm.Initialize();
							// VirtualMachinesHandler must be assigned before this command runs.
							// Invoking a null delegate throws NullReferenceException.
							VirtualMachinesHandler(overlayVm);
						}));
			}
		}

		/// <summary>
		/// Indicates whether the VirtualMachineExtension is loaded.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if VirtualMachineExtension is loaded; otherwise, <c>false</c>.
		/// </value>
		public bool IsMachineAvailable
		{
			get { return LicenseHelper.VirtualMachinesEnabled; }
		}

		private void RayScreenOnScreenOpening(object sender, ScreenOpeningEventArgs e)
		{
			// Status is refreshed every time the screen opens. The property is then raised so that
			// bindings read the updated view model.
			ChecklistViewModel.UpdateStatus();
			RaisePropertyChanged("ChecklistViewModel");
		}

		/// <summary>
		/// Indicates if the checklist is read only
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is read only; otherwise, <c>false</c>.
		/// </value>
		public bool IsChecklistReadOnly
		{
			get
			{
				// Without a checklist this returns false, which leaves the editor command enabled.
				if (ChecklistViewModel == null)
				{
					return false;
				}

				return ChecklistViewModel.IsReadonly;
			}
		}

		public void HandleAutoReport()
		{
			try
			{
				if (_commandLineService.DiskReport)
				{
					// Command-line element values are applied before the job is created, so the
					// disk report is built from the checklist with those values already set.
					_checklistService.CurrentChecklist.ApplyElementsValues(_commandLineService.GetElementParameters());

					var job = RayScreen.RayApplication.BackgroundWorkService.NewJob(DiskReport);
					job.CancellingMode = CancellingMode.Cancel;
					job.Start(JobOptions.Silent | JobOptions.WaitForCompletion);

					Logger.Debug(LocalizationHelper.GetLocalizedString(LocalizationConstants.ViewerLocalizationKey, "msgCmdLineDiskAsyncStarted"));

					// in case of autoreport we want to quit application
					// so we close the application when we have written out report
					if (!_commandLineService.AutoReport)
					{
						// When only a disk report is requested, the process ends here with code 0
						// once the disk job has ended, and the service-report steps below never run.
						Environment.Exit(0);
					}
				}

				if (!_commandLineService.AutoReport)
				{
					return;
				}

				// A null connector is treated the same as an unauthenticated one.
				if (_rayFlowConnector == null || !_rayFlowConnector.IsAuthenticated)
				{
					var msg = LocalizationHelper.GetLocalizedString(LocalizationConstants.ViewerLocalizationKey, "msgCmdLineAuthenticationNecessary");
					Logger.Warn(msg);
					Console.Error.WriteLine(msg);

					// Exit code 3 means a service report was asked for without an authenticated
					// connector. The report job is never started in that case.
					Environment.Exit(3);
				}

				Logger.Debug(LocalizationHelper.GetLocalizedString(LocalizationConstants.ViewerLocalizationKey, "msgCmdLineAsyncStarted"));

				var autoreportJob = RayScreen.RayApplication.BackgroundWorkService.NewJob(AutoReport);
				autoreportJob.CancellingMode = CancellingMode.Cancel;
				autoreportJob.Start(JobOptions.Silent | JobOptions.WaitForCompletion);

				Logger.Debug(LocalizationHelper.GetLocalizedString(LocalizationConstants.ViewerLocalizationKey, "msgCmdLineDiskAsyncStarted"));

				// in case of autoreport we want to quit application
				// so we close the application when we have written out report
				Environment.Exit(0);
			}
			catch (Exception ex)
			{
				var errorMsg = string.Format(LocalizationHelper.GetLocalizedString(LocalizationConstants.ViewerLocalizationKey, "msgCmdLineAutoreportError"),
											  ChecklistViewModel.Model.ChecklistFile);
				Console.Error.WriteLine(errorMsg + " Message: " + ex.Message);
				Logger.Error(errorMsg + ". Stacktrace: ", ex);
				// Exit code 4 covers any exception in this method, including failures while
				// applying the command-line element values. It is reported on standard error as
				// well as in the log.
				Environment.Exit(4);
			}
		}

		private void DiskReport(IJob job)
		{
			job.Message = LocalizationHelper.GetLocalizedString(LocalizationConstants.ViewerLocalizationKey, "msgCmdLineReportJobRunning");
			_commandLineService.AutoReportToDiskMethod(_checklistViewModel, RayScreen.RayApplication.MessageBoxService);
		}

		private void AutoReport(IJob job)
		{
			job.Message = LocalizationHelper.GetLocalizedString(LocalizationConstants.ViewerLocalizationKey, "msgCmdLineReportJobRunning");
			_commandLineService.AutoReportMethod(_checklistViewModel, RayScreen.RayApplication.MessageBoxService);
		}

		/// <summary>
		/// Gets or sets the selected element.
		/// </summary>
		/// <value>
		/// The selected element.
		/// </value>
		public BaseElementViewModel SelectedElement
		{
			get { return _selectedElement; }
			set
			{
				// Raises the change notification on every assignment, even when the value is the
				// same.
				_selectedElement = value;
				RaisePropertyChanged("SelectedElement");
			}
		}

		/// <summary>
		/// Clipboard backing string for copy and paste operations.
		/// </summary>
		public string ElementClipboard
		{
			get { return _elementClipboard; }
			// No change notification is raised, so bindings do not see updates to this value.
			set { _elementClipboard = value; }
		}

		/// <summary>
		/// Gets or sets the checklist view model.
		/// </summary>
		/// <value>
		/// The checklist view model.
		/// </value>
		public ChecklistViewModel ChecklistViewModel
		{
			get { return _checklistViewModel; }
			set
			{
				if (_checklistViewModel == value)
				{
					return;
				}

				_checklistViewModel = value;
				RaisePropertyChanged("ChecklistViewModel");
			}
		}

		/// <summary>
		/// Command to check if condition rules are fullfilled.
		/// </summary>
		public ICommand ValidateConditionsCommand
		{
			get
			{
				return _validateConditionsCommand ??
						(_validateConditionsCommand = new RelayCommand(delegate (object o)
						{
							IMessageBoxService service = RayScreen.RayApplication.MessageBoxService;
							IChecklistValidator checklistValidator = _conditionValidator;

							if (!checklistValidator.ValidateConditions(ChecklistViewModel.Model))
							{
								DialogHelper.ShowValidationWarnings(service, LocalizationHelper.GetLocalizedString(LocalizationConstants.ViewerLocalizationKey, "lblConditionValidationResults"),
																	 checklistValidator.Errors.Select(x => x.Message));
							}
							else
							{
								service.Show(new MessageBoxTextData(LocalizationHelper.GetLocalizedString(LocalizationConstants.ViewerLocalizationKey, "lblConditionValidation"),
																	 MessageBoxImage.Information, MessageBoxButton.OK));
							}
						}, delegate (object o)
						{
							// Enabled only when an active checklist has at least one element or
							// group with a condition.
							if (_checklistService.HasActiveChecklist)
							{
								return _checklistService.CurrentChecklist.AllElements.Any(x => x.HasCondition) || _checklistService.CurrentChecklist.Groups.Any(x => x.HasCondition);
							}
							return false;
						}));
			}
		}

		/// <summary>
		/// Command to validate PlugIn parameter.
		/// </summary>
		public ICommand ValidatePlugInParameters
		{
			get
			{
				return _validatePlugInParameters ??
						(_validatePlugInParameters = new RelayCommand(delegate (object o)
						{
							IMessageBoxService service = RayScreen.RayApplication.MessageBoxService;
							IChecklistValidator checklistValidator = _conditionValidator;
							if (!checklistValidator.ValidatePlugins(ChecklistViewModel.Model))
							{
								DialogHelper.ShowValidationWarnings(service, LocalizationHelper.GetLocalizedString(LocalizationConstants.ViewerLocalizationKey, "lblPluginValidationResults"),
																	 checklistValidator.Errors.Select(x => x.Message));
							}
							else
							{
								service.Show(new MessageBoxTextData(LocalizationHelper.GetLocalizedString(LocalizationConstants.ViewerLocalizationKey, "lblConditionValidation"),
																	 MessageBoxImage.Information, MessageBoxButton.OK));
							}
						}, delegate (object o)
						{
							// Enabled only when an active checklist has at least one element with
							// a plugin.
							if (_checklistService.HasActiveChecklist)
							{
								return _checklistService.CurrentChecklist.AllElements.Any(x => x.HasPlugin);
							}
							return false;
						}));
			}
		}

		/// <summary>
		/// command to save the checklist
		/// </summary>
		public ICommand SaveCommand
		{
			// This is the application's own command instance. Its enabled state and behaviour come
			// from the application.
			get { return Application.SaveCommand; }
		}

		/// <summary>
		/// Command to save the checklist.
		/// </summary>
		public ICommand SaveAsCommand
		{
			get { return Application.SaveAsCommand; }
		}

		/// <summary>
		/// Command to open editor screen.
		/// </summary>
		public ICommand OpenEditorCommand
		{
			get
			{
				return _openEditorCommand ??
						(_openEditorCommand = new RelayCommand(delegate(object o) { Application.GoTo(Constants.Ids.Screen.Editor, true); }
								, delegate(object o) { return !IsChecklistReadOnly; }));
			}
		}

		/// <summary>
		/// Command to fold and unfold all groups.
		/// </summary>
		public ICommand CollapseAllGroupsCommand
		{
			get
			{
				return _collapseAllGroupsCommand ??
						(_collapseAllGroupsCommand = new RelayCommand(delegate (object o)
						{
							// ShouldCollapseAll is true only when every group is collapsed, so
							// assigning it to IsExpanded makes the command a toggle. With three
							// groups all collapsed it is true and all three expand. If any group
							// is expanded it is false and all of them collapse.
							bool newState = ShouldCollapseAll;
							foreach (var gvm in ChecklistViewModel.GroupViewModels)
							{
								gvm.IsExpanded = newState;
							}

							// ShouldCollapseAll is computed from the group states, so it is raised
							// by hand once they have all been changed.
							RaisePropertyChanged("ShouldCollapseAll");
						}));
			}
		}

		/// <summary>
		/// Indicates if all groups should be collapsed.
		/// </summary>
		/// <returns></returns>
		public bool ShouldCollapseAll
		{
			// A null or empty group list gives false. The command then has nothing to collapse.
			get { return ChecklistViewModel != null && ChecklistViewModel.GroupViewModels != null && ChecklistViewModel.GroupViewModels.Any() && ChecklistViewModel.GroupViewModels.All(group => !group.IsExpanded); }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ViewerViewModel"/> class.
		/// </summary>
		public ViewerViewModel()
		{
			// services
			_checklistService = ChecklistService.Instance;
			// All services are process-wide instances, so state such as the current checklist is
			// shared with other screens.
			_commandLineService = CommandLineService.Instance;
			_conditionValidator = ChecklistValidator.Instance;
			_rayFlowConnector = RayFlowConnectorService.Instance;
		}

		private void ChecklistViewModelLoaded()
		{
			if (_checklistService.HasActiveChecklist)
			{
				// Navigates only when the viewer is not already the current screen. A null current
				// screen counts as not being on the viewer.
				if (Application.CurrentScreen == null || Application.CurrentScreen.Id != Constants.Ids.Screen.View)
				{
					RayScreen.GoTo(Constants.Ids.Screen.View, false);
				}
			}
		}
	}
}

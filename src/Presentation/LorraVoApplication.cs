/*
 * Runs a WPF checklist application: the constructor takes its services from singletons, registers
 * five screens, subscribes to checklist-change and RayFlow events, and can log in with
 * command-line credentials before any window is shown. Lazily created RelayCommands give the UI
 * create, open, save, save-as, close, viewer/editor switching, certificate display and report
 * export with upload. A backstage control is built on its first opening and is then refreshed by
 * UpdateBackStage whenever the checklist service reports a new, renamed or reset checklist. State
 * is shared through the static Instance, the checklist service's current checklist and the RayFlow
 * connector singleton. That connector is initialized again after a login event, a configuration
 * change, or an authenticated refresh of the entity service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using log4net;


using Calsafen.RaySuite.Common.Controls.BackStage;
using Calsafen.RaySuite.Common.Controls.BackStage.Bits;
using Calsafen.RaySuite.Common.Controls.BackStage.Items;
using Calsafen.RaySuite.Common.Core.Services;
using Calsafen.RaySuite.Common.Domain.Events;
using Calsafen.RaySuite.Common.Localization;
using Calsafen.RaySuite.Common.Localization.Localization;
using Calsafen.RaySuite.Common.Messaging;
using Calsafen.RaySuite.Common.Practises.Mvvm;
using Calsafen.RaySuite.Common.PresentationFramework;
using Calsafen.RaySuite.Common.PresentationFramework.Settings;
using Calsafen.RaySuite.Common.RayFlow;
using Calsafen.RaySuite.Common.RayFlow.Exceptions;
using Calsafen.RaySuite.Common.RayFlow.Helpers;
using Calsafen.RaySuite.Common.RayFlow.Services;
using Calsafen.RaySuite.Common.RayFlow.Ui.Services;
using Calsafen.RaySuite.Common.VirtualMachines.Domain;
using Calsafen.RaySuite.Common.VirtualMachines.Services;

using LorraVo.Core.Helpers;
using LorraVo.Core.Services;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Core.Services.Configuration;
using LorraVo.Core.Services.Licensing;
using LorraVo.Core.Services.PostProcessAction;
using LorraVo.Core.Services.RayFlow;
using LorraVo.Core.Services.Report;
using LorraVo.Core.Services.Security;
using LorraVo.Data;
using LorraVo.Data.Definition;
using LorraVo.Messaging;
using LorraVo.Plugins.Services;
using LorraVo.Presentation.Screen;
using LorraVo.Presentation.Screen.About;
using LorraVo.Presentation.Screen.Backstage;
using LorraVo.Presentation.Screen.Backstage.View;
using LorraVo.Presentation.Screen.Editor;
using LorraVo.Presentation.Screen.Home;
using LorraVo.Presentation.Screen.Settings;
using LorraVo.Presentation.Screen.Settings.ViewModel;
using LorraVo.Presentation.Screen.Viewer;
using LorraVo.RayFlow;
using LorraVo.Report;
using LorraVo.Services;
using LorraVo.Services.CommandLine;
using LorraVo.Services.Dialogs;
using LorraVo.Services.RecentFile;

using ZetaLongPaths;
// ReSharper disable UseIsOperator

namespace LorraVo.Presentation
{

    /// <summary>
    /// Manages the application.
    /// </summary>
    public sealed class LorraVoApplication : RayApplication
    {
        #region Fields

        /// <summary>
        /// The log4net logger is shared by the class and its nested login worker, which writes its
        /// login failures here.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LorraVoApplication));

        /// <summary>
        /// This field backs the static Instance property. The constructor assigns it, so the most
        /// recently constructed application is the one that Instance returns.
        /// </summary>
        private static LorraVoApplication instance;

        /// <summary>
        /// These seven readonly service fields are copies of the services' singleton Instance
        /// properties, taken once in the constructor, and are never reassigned afterwards.
        /// </summary>
        private readonly IChecklistService checklistManager;

        private readonly ILoadSaveService loadSaveService;

        private readonly IReportSettingsService reportSettingsService;

        private readonly IPostProcessActionService postProcessActionService;

        private readonly IShadowCopyService shadowCopyService;

        private readonly ICryptoService cryptoService;

        private readonly IRayFlowConnectorService rayFlowConnectorService;

        /// <summary>
        /// This stays null until VirtualMachinesConfigurationService is first read, which then
        /// creates the service and keeps it.
        /// </summary>
        private VirtualMachinesConfigurationService virtualMachineConfigurationService;

        /// <summary>
        /// This is created lazily by VirtualMachineService, which first makes sure the
        /// configuration service exists so that it can pass that service in.
        /// </summary>
        private LorraVoVirtualMachineService virtualMachineService;

        /// <summary>
        /// Each command field from here down stays null until its property is first read. That
        /// property then creates one RelayCommand and returns the same instance on every later
        /// read.
        /// </summary>
        private ICommand backStage;

        private ICommand showHelpOrToc;

        /// <summary>
        /// The BackStage command passes the backstage control to this action, so the action has to
        /// be assigned before that command executes.
        /// </summary>
        private Action<BackStageControl> backStageHandler;

        /// <summary>
        /// NewBackStage creates this control on its first call and reuses it afterwards; while it
        /// is null, UpdateBackStage does nothing.
        /// </summary>
        private BackStageControl backStageControl;

        private ICommand createNew;

        private ICommand saveAsCommand;

        private ICommand saveAsChecklistCommand;

        private ICommand saveAsProjectCommand;

        private ICommand saveAsReadonlyCommand;

        private ICommand saveCommand;

        private ICommand loginRayFlow;

        private ICommand showOptions;

        private ICommand closeCommand;

        private ICommand switchViewerEditor;

        private ICommand openCommand;

        private ICommand openChecklistCommand;

        private ICommand openProjectCommand;

        private ICommand updateRayFlowDataFieldsCommand;

        private ICommand showCertificateCommand;

        private ICommand createAndUploadReportCommand;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the application: its services, screens and subscriptions, and the command-line RayFlow login.
        /// </summary>
        public LorraVoApplication(IMessageBoxService messageBoxService, IBackgroundWorkService backgroundWorkService)
            : base(messageBoxService, backgroundWorkService)
        {
            // Instance is assigned before any screen, service or subscription is created, so code
            // that runs later in this constructor can already reach the application through the
            // static property.
            Instance = this;
            // The services are read from their singletons once and kept in the readonly fields for
            // the lifetime of the application.
            this.checklistManager = ChecklistService.Instance;
            this.loadSaveService = LoadSaveService.Instance;
            this.reportSettingsService = ReportSettingsService.Instance;
            this.postProcessActionService = PostProcessActionService.Instance;
            this.shadowCopyService = ShadowCopyService.Instance;
            this.cryptoService = CryptoService.Instance;
            this.rayFlowConnectorService = RayFlowConnectorService.Instance;

            // The settings and about screens ask CanClose themselves; the viewer and editor are joined here.
            var viewer = new ViewerScreen();
            // The viewer and the editor are kept in locals because their ScreenClosing events are
            // hooked below, and the editor's Presenter is forced later in this constructor.
            var editor = new EditorHelpScreen();
            // Both handlers forward to CanClose, which only acts when the navigation target is the
            // Start screen.
            viewer.ScreenClosing += (s, e) => this.CanClose(e);
            editor.ScreenClosing += (s, e) => this.CanClose(e);
            // Each screen is registered under its id from Constants.Ids.Screen with a localized
            // display name; the Title property later falls back to these names.
            this.RegisterScreen(Constants.Ids.Screen.Start, LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "Home"), new HomeScreen());
            this.RegisterScreen(Constants.Ids.Screen.View, LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "Viewer"), viewer);
            this.RegisterScreen(Constants.Ids.Screen.Editor, LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "Editor"), editor);
            // The settings screen is kept in a local so that its Presenter can be forced once all
            // registrations and subscriptions are in place.
            var settings = new SettingsScreen();
            this.RegisterScreen(Constants.Ids.Screen.Settings, LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "Settings"), settings);
            this.RegisterScreen(Constants.Ids.Screen.About, LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "About"), new AboutScreen());

            // Checklist changes drive the refresh of the backstage and of the OpenedFile, Title
            // and certificate bindings, which OnChecklistChanged performs.
            this.checklistManager.CurrentChecklistChangedEvent += this.OnChecklistChanged;
            // A login event initializes the connector, a configuration event builds a new entity
            // service, and an authentication event stores the encrypted password on the connector.
            this.EventAggregator.GetEvent<RayFlowLoginEvent>().Subscribe(this.LoginCompleted);
            this.EventAggregator.GetEvent<RayFlowConfigurationEvent>().Subscribe(this.ConfigurationChanged);
            this.EventAggregator.GetEvent<RayFlowAuthenticatedEvent>().Subscribe(this.RayFlowAuthenticated);
            // Changes of CurrentScreen are turned into a Title change notification by
            // OnApplicationPropertyChanged.
            this.PropertyChanged += this.OnApplicationPropertyChanged;
            // This handler is attached before RayFlowEntityService is first assigned below, so if
            // that assignment raises PropertyChanged, the first service is hooked as well.
            this.PropertyChanged += (s, e) =>
            {
                // Each entity service that becomes the application's is listened to once.
                if (e.PropertyName == nameof(this.RayFlowEntityService) && this.RayFlowEntityService != null)
                {
                    // Removing the handler before adding it keeps exactly one subscription when
                    // the same service object is announced more than once; removing a handler that
                    // is not attached does nothing.
                    this.RayFlowEntityService.PropertyChanged -= this.OnRayFlowEntityServicePropertyChanged;
                    this.RayFlowEntityService.PropertyChanged += this.OnRayFlowEntityServicePropertyChanged;
                }
            };
            // GoToRayFlowSettings is passed in so the entity service can open the RayFlow tab of
            // the settings screen.
            this.RayFlowEntityService = new LorraVoRayFlowEntityService(this, this.GoToRayFlowSettings);
            // The nested SettingsProvider only maps the AnimationDisabled key to the configuration
            // service; every other key reads as false.
            base.SettingsProvider = new SettingsProvider();
            this.HelpProvider = new HelpProvider();

            // The command-line login is attempted only when both the user and the password are
            // non-empty; if either is missing, the application starts without a login.
            if (!string.IsNullOrEmpty(CommandLineService.Instance.RayFlowUser) && !string.IsNullOrEmpty(CommandLineService.Instance.RayFlowPassword))
            {
                // The login ends before the main window shows, so the window's login check sees its result.
                var worker = new RayFlowLoginWorker { rayFlowService = new LorraVoRayFlowEntityService(this, this.GoToRayFlowSettings), app = this };
                // Login runs on a thread-pool thread while the constructor's thread blocks in
                // Wait. Login catches its own exceptions, so Wait returns normally even when the
                // login fails.
                var login = Task.Run(worker.Login);
                login.Wait();
                // The result is applied on the constructor's thread once the task has finished;
                // OnLoginCompleted decides by IsAuthenticated, not by the status of the task.
                worker.OnLoginCompleted(login);
            }

            // The settings view model is made at once, so that GoToSettingsEvent reaches it before the first visit.
            _ = settings.Presenter;
            // The editor's view too, so that the viewer's Edit (ShowEditorElementEvent) reaches its list before the first visit.
            _ = editor.Presenter;

            // A checklist named on the command line opens in the viewer (MainWindow goes to Start otherwise).
            if (CommandLineService.Instance.ValidChecklist)
            {
                // This navigation runs after the login above, so a checklist opened from the
                // command line already sees the connector state that the login set up.
                this.GoTo(Constants.Ids.Screen.View);
            }
        }
        #endregion

        /// <summary>
        /// Triggered if rayflow is <c>authenticated.</c>
        /// </summary>
        /// <param name="c"><c>Rayflow</c> credentials triggering the event.</param>
        private void RayFlowAuthenticated(RayFlowAuthenticatedPayLoad c)
        {
            // The encrypted password from the payload is stored on the connector singleton,
            // replacing any password set earlier, such as the command-line one.
            RayFlowConnectorService.Instance.Password = c.EncryptedPassword;
        }

        #region Properties
        /// <summary>
        /// Gets the <c>applications</c> <see cref="Instance"/> instance.
        /// </summary>
        public static LorraVoApplication Instance
        {
            // This returns null until the first LorraVoApplication has been constructed.
            get => LorraVoApplication.instance;
            private set => LorraVoApplication.instance = value;
        }

        /// <summary>
        /// Gets the <c>virtual machine</c> <see cref="VirtualMachinesConfigurationService">service</see> used by <c>virtual machine</c> management.
        /// </summary>
        public VirtualMachinesConfigurationService VirtualMachinesConfigurationService
        {
            // The configuration service is created on the first read and the same object is
            // returned afterwards.
            get => this.virtualMachineConfigurationService ?? (this.virtualMachineConfigurationService = new VirtualMachinesConfigurationService());
        }

        /// <summary>
        /// Gets the <c>virtual machine</c> <see cref="LorraVoVirtualMachineService"> service</see>  used by <c>virtual machine</c> management.
        /// </summary>
        public LorraVoVirtualMachineService VirtualMachineService
        {
            // The first read of this property also creates the configuration service, if needed,
            // and passes it together with the application's EventAggregator.
            get { return this.virtualMachineService ?? (this.virtualMachineService = new LorraVoVirtualMachineService(this.VirtualMachinesConfigurationService, this.EventAggregator)); }
        }

        /// <summary>
        /// Updates the <c>backstage</c> view.
        /// </summary>
        public void UpdateBackStage()
        {
            // Before NewBackStage has built the control, this method returns without doing
            // anything.
            if (this.BackStageControl != null)
            {
                // Dispatcher.Invoke runs the update synchronously on the UI thread, so the method
                // can be called from any thread and returns only after the states are set.
                Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The Open page is checked only while no checklist is loaded, and Info and
                        // SaveAs are checked and enabled only while one is loaded. For example,
                        // after a reset Open is checked and both other pages are unchecked and
                        // disabled.
                        var openCommand = this.BackStageControl.Items.FirstOrDefault(x => x is ApplicationBackstagePage<Open>);
                        if (openCommand != null)
                        {
                            openCommand.IsChecked = !this.IsProjectOpened;
                        }

                        // Pages that are not in Items are skipped through the null checks, so the
                        // method copes with a backstage that lacks any of the three pages.
                        var info = this.BackStageControl.Items.OfType<ApplicationBackstagePage<Info>>().FirstOrDefault();
                        if (info != null)
                        {
                            info.IsChecked = this.IsProjectOpened;
                            info.IsEnabled = this.IsProjectOpened;
                        }

                        var saveAs = this.BackStageControl.Items.OfType<ApplicationBackstagePage<SaveAs>>().FirstOrDefault();
                        if (saveAs != null)
                        {
                            saveAs.IsChecked = this.IsProjectOpened;
                            saveAs.IsEnabled = this.IsProjectOpened;
                        }
                    });
            }
        }

        /// <summary>
        /// Gets the opened <c>file</c>.
        /// </summary>
        public IFileInfo OpenedFile
        {
            get
            {
                // Building the file info from the current checklist's file can throw; any
                // exception is swallowed and the getter falls through to null.
                try
                {
                    if (this.IsProjectOpened)
                    {
                        // IsProjectOpened has already ensured that CurrentChecklist is not null,
                        // so only ChecklistFile or the SimpleFileInfo constructor can throw here.
                        return new SimpleFileInfo(this.checklistManager.CurrentChecklist.ChecklistFile, true);
                    }
                }
                catch
                {
                    // no valid case
                }

                // The result is null both when no checklist is loaded and when building the file
                // info failed.
                return null;
            }
        }

        /// <summary>
        /// Gets the <c>title</c>.
        /// </summary>
        public string Title
        {
            get
            {
                // The viewer and the editor show the loaded checklist's title and fall back to the
                // screen name when nothing is loaded. Every other screen shows its name, and the
                // result is null when no screen is current.
                if (this.CurrentScreen is EditorHelpScreen || this.CurrentScreen is ViewerScreen)
                {
                    if (this.checklistManager!=null && this.checklistManager.CurrentChecklist != null)
                    {
                        return this.checklistManager.CurrentChecklist.Title;
                    }

                    return this.CurrentScreen.Name;
                }

                if (this.CurrentScreen == null)
                {
                    return null;
                }

                return this.CurrentScreen.Name;
            }
        }

        /// <summary>
        /// Gets if a project is opened.
        /// </summary>
        public bool IsProjectOpened
        {
            // This is true exactly when the checklist service exists and holds a current
            // checklist; UpdateBackStage, OpenedFile and Title depend on it.
            get => this.checklistManager != null && this.checklistManager.CurrentChecklist != null;
        }

        /// <summary>
        /// Switches to the rayflow settings.
        /// </summary>
        private void GoToRayFlowSettings()
        {
            // The payload selects the RayFlow tab. The constructor creates the settings presenter
            // early, so a subscriber to GoToSettingsEvent exists before the settings screen is
            // first visited.
            GoToSettingsPayLoad payload=new GoToSettingsPayLoad(GoToSettingsPayLoad.SettingsTab.RayFlow);
            this.EventAggregator.GetEvent<GoToSettingsEvent>().Publish(payload);
        }

        /// <summary>
        /// Decrypts the current stored <c>rayflow</c> credentials.
        /// </summary>
        /// <returns></returns>
        private SecureString DecryptRayFlowLogin()
        {
            string unsecuredString;
            try
            {
                // The command-line password is first decrypted with LegacyPasswordHelper. If
                // decryption throws, the text is used as it stands, so both encrypted and plain
                // passwords are accepted.
                unsecuredString = LegacyPasswordHelper.Decrypt(CommandLineService.Instance.RayFlowPassword, "<PASSWORD_DECRYPTION_KEY>");
            }
            catch (Exception)
            {
                unsecuredString = CommandLineService.Instance.RayFlowPassword;
            }

            // The characters are appended one by one to a new SecureString, which Login in the
            // worker receives.
            SecureString securePwd = new SecureString();
            foreach (var ch in unsecuredString)
            {
                securePwd.AppendChar(ch);
            }

            return securePwd;
        }

        /// <summary>
        /// Triggered if the <c>rayflow</c> login is completed.
        /// </summary>
        /// <param name="c"></param>
        private void LoginCompleted(RayFlowLoginPayLoad c)
        {
            // The connector is initialized from the entity service's Info and PreferredProject
            // before the user name is copied; the payload itself is not read.
            this.rayFlowConnectorService.Initialize(this.RayFlowEntityService.Info, this.RayFlowEntityService.PreferredProject);
            this.rayFlowConnectorService.UserName = this.RayFlowEntityService.UserName;
        }

        /// <summary>
        /// Triggered if the <c>rayflow</c> configuration was changed.
        /// </summary>
        /// <param name="c">New configuration.</param>
        private void ConfigurationChanged(RayFlowConfigurationPayLoad c)
        {
            // A new entity service replaces the old one, so the login state that follows is the
            // new service's.
            this.RayFlowEntityService = new LorraVoRayFlowEntityService(this, this.GoToRayFlowSettings);
            // The connector is initialized from the new service straight away, before the property
            // change is announced.
            this.rayFlowConnectorService.Initialize(this.RayFlowEntityService.Info, this.RayFlowEntityService.PreferredProject);
            this.rayFlowConnectorService.UserName = this.RayFlowEntityService.UserName;
            // The explicit notification makes the constructor's PropertyChanged lambda attach
            // OnRayFlowEntityServicePropertyChanged to the new service.
            this.RaisePropertyChanged(() => this.RayFlowEntityService);
        }

        /// <summary>
        /// Determines if the most recent document can be closed.
        /// </summary>
        public void CanClose(ScreenClosingEventArgs args)
        {
            // Only navigation towards Start is guarded; for example, switching from the viewer to
            // the editor passes without a prompt.
            if (args.NewScreenId != Constants.Ids.Screen.Start)
            {
                return;
            }

            // CanCloseCurrentChecklist may show dialogs. When it returns false, the navigation is
            // cancelled and the current screen stays.
            args.Cancel = !this.loadSaveService.CanCloseCurrentChecklist(this.MessageBoxService, this.BackgroundWorkService);
        }
        #endregion

        #region AppId
        /// <inheritdoc />
        public override string AppId
        {
            // This returns a fixed identifier string that the base class can use to identify the
            // application.
            get => "de.calsafen.rayluminatus";
        }
        #endregion

        /// <summary>
        /// Gets the command to open the <c>backstage</c>.
        /// </summary>
        public ICommand BackStage
        {
            // Each execution calls NewBackStage, which builds the control once and refreshes its
            // title, and then hands the control to BackStageHandler.
            get => this.backStage ?? (this.backStage = new RelayCommand(c => this.BackStageHandler.Invoke(this.NewBackStage())));
        }

        /// <summary>
        /// Gets the command to show the <c>help table of contents</c>, or, if present, the <c>screens help command</c>.
        /// </summary>
        public ICommand ShowHelpOrToc
        {
            // Help specific to the current screen takes precedence over the table of contents, as
            // long as the screen's ShowHelp command can execute.
            get => this.showHelpOrToc ?? (this.showHelpOrToc = new RelayCommand(c =>
                {
                    // With no current screen, or a ShowHelp that cannot execute, the table of
                    // contents is tried; if that cannot execute either, nothing happens.
                    if (this.CurrentScreen != null && this.CurrentScreen.ShowHelp.CanExecute(c))
                    {
                        this.CurrentScreen.ShowHelp.Execute(c);
                        return;
                    }

                    if (this.ShowHelpToc.CanExecute(c))
                    {
                        this.ShowHelpToc.Execute(c);
                    }
                }));
        }

        /// <summary>
        /// Gets or sets the action to trigger for the <c>backstage</c>.
        /// </summary>
        public Action<BackStageControl> BackStageHandler
        {
            get => this.backStageHandler;
            set => this.backStageHandler = value;
        }

        /// <summary>
        /// Gets the <c>backstage</c> instance.
        /// </summary>
        public BackStageControl BackStageControl
        {
            get => this.backStageControl;
            private set => this.backStageControl = value;
        }

        /// <summary>
        /// Initializes the <c>backstage</c>.
        /// </summary>
        private BackStageControl NewBackStage()
        {
            // When the backstage is opened from the settings screen, pending settings are saved
            // first.
            if (this.CurrentScreen is SettingsScreen settingsScreen)
            {
                var model = settingsScreen.Presenter.DataContext as SettingsViewModel;
                if (model != null)
                {
                    // Note: Ensures latest set button appearance and settings transfer to options
                    model.SaveChangesOnChangingScreen();
                }
            }

            // The control and its items are built only once; the order of the Add calls is the
            // order of Items.
            if (this.BackStageControl == null)
            {
                this.BackStageControl = new BackStageControl();
                // The pages receive the application itself, so they read its commands and state
                // directly.
                this.BackStageControl.Items.Add(new ApplicationBackstagePage<Info>(LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "Info"), this));
                // Each button wraps an application command in a BackStageCommand bound to this
                // control. Reading CreateNew here also creates that command if it does not exist
                // yet.
                this.BackStageControl.Items.Add(new BackStageButton(LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "CreateNew"), new BackStageControl.BackStageCommand(this.BackStageControl, CreateNew)));
                this.BackStageControl.Items.Add(new ApplicationBackstagePage<Open>(LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "Open"), this));
                this.BackStageControl.Items.Add(new BackStageButton(LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "Save"), new BackStageControl.BackStageCommand(this.BackStageControl, SaveCommand)));
                this.BackStageControl.Items.Add(new ApplicationBackstagePage<SaveAs>(LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "SaveAs"), this));
                this.BackStageControl.Items.Add(new BackStageSeparator());
                this.BackStageControl.Items.Add(new ReportSaveBackstagePage<CreateReport>(LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "Export"), new ReportSaveViewModel(this)));
                // This page is constructed with the RayFlow screen id instead of a localized
                // string.
                this.BackStageControl.Items.Add(new ApplicationBackstagePage<LorraVo.Presentation.Screen.Backstage.View.RayFlow>(Constants.Ids.Screen.RayFlow, this));
                this.BackStageControl.Items.Add(new BackStageSeparator());
                this.BackStageControl.Items.Add(new BackStageButton(LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "Options"), new BackStageControl.BackStageCommand(this.BackStageControl, ShowOptions)));
                this.BackStageControl.Items.Add(new BackStageButton(LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "About"), new BackStageControl.BackStageCommand(this.BackStageControl, new RelayCommand(c => this.GoTo(Constants.Ids.Screen.About)))));
                this.BackStageControl.Items.Add(new BackStageButton(LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "Close"), new BackStageControl.BackStageCommand(this.BackStageControl, CloseCommand)));
                this.BackStageControl.Items.Add(new BackStageSeparator());
                // The control supplies its own close button, which is added last.
                this.BackStageControl.Items.Add(this.BackStageControl.GetCloseButton());
                // Checklist events that arrived before the control existed found it null and were
                // skipped, so the page states are set here right after the first build.
                this.UpdateBackStage();
            }

            // The title is refreshed on every opening: it shows the checklist file when a
            // checklist is active and an empty string otherwise.
            this.BackStageControl.Title = this.checklistManager.HasActiveChecklist ? this.checklistManager.CurrentChecklist.ChecklistFile : string.Empty;
            return this.BackStageControl;
        }

        #region Commands
        /// <summary>
        /// Gets the command to create new.
        /// </summary>
        public ICommand CreateNew
        {
            get => this.createNew ?? (this.createNew = new RelayCommand(c =>
                {
                    // Unsaved work is handled before the creation dialog opens. If the user
                    // cancels either step, the current screen stays.
                    if (this.loadSaveService.CanCloseCurrentChecklist(this.MessageBoxService, this.BackgroundWorkService))
                    {
                        if (this.loadSaveService.CreateChecklistDialog(this.MessageBoxService, this.BackgroundWorkService))
                        {
                            // The viewer is shown only when CreateChecklistDialog reports success.
                            this.GoTo(Constants.Ids.Screen.View);
                        }
                    }
                }));
        }

        /// <summary>
        /// Gets the command to save as.
        /// </summary>
        public ICommand SaveAsCommand
        {
            // Save As is enabled whenever a checklist is active; the dialog itself decides the
            // format.
            get => this.saveAsCommand ?? (this.saveAsCommand = new RelayCommand(c => this.loadSaveService.SaveAsDialog(this.MessageBoxService, this.BackgroundWorkService), x => this.checklistManager.HasActiveChecklist));
        }

        /// <summary>
        /// Gets the command to save as checklist.
        /// </summary>
        public ICommand SaveAsChecklistCommand
        {
            // Saving as a checklist passes false and is disabled while the checklist structure is
            // read-only.
            get =>
                this.saveAsChecklistCommand ?? (this.saveAsChecklistCommand =

                new RelayCommand(c => this.loadSaveService.SaveAsChecklistDialog(this.MessageBoxService, this.BackgroundWorkService, false), x => this.checklistManager.HasActiveChecklist && !this.checklistManager.IsStructureReadOnly)); // ReSharper disable once WrongIndentSize
        }

        /// <summary>
        /// Gets the command to save as project.
        /// </summary>
        public ICommand SaveAsProjectCommand
        {
            get =>
                this.saveAsProjectCommand ?? (this.saveAsProjectCommand =

                new RelayCommand(c => this.loadSaveService.SaveAsProjectDialog(this.MessageBoxService, this.BackgroundWorkService), x => this.checklistManager.HasActiveChecklist)); // ReSharper disable once WrongIndentSize
        }

        /// <summary>
        /// Gets the command to save as read-only.
        /// </summary>
        public ICommand SaveAsReadonlyCommand
        {
            // Saving read-only uses the same dialog with true and is disabled under the same
            // condition as SaveAsChecklistCommand.
            get =>
                this.saveAsReadonlyCommand ?? (this.saveAsReadonlyCommand =

                new RelayCommand(c => this.loadSaveService.SaveAsChecklistDialog(this.MessageBoxService, this.BackgroundWorkService, true),
                    x => this.checklistManager.HasActiveChecklist && !this.checklistManager.IsStructureReadOnly)); // ReSharper disable once WrongIndentSize
        }

        /// <summary>
        /// Gets the command to save.
        /// </summary>
        public ICommand SaveCommand
        {
            // The command is enabled only while a checklist is active and dirty. It validates
            // element ids first, then picks a save mode from the project and state flags.
            get => this.saveCommand ?? (this.saveCommand = new RelayCommand(c =>
                {
                    // The dirty-data text is appended to both prompt texts, so each prompt ends
                    // with the same sentence.
                    string dataDirtyText = LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "DataDirty");
                    string noSavedText = LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "NoSavedText") + dataDirtyText;
                    string unsavedChangeText = LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "UnsavedChangesInStructureOrState") + dataDirtyText;
                    // Duplicated ids stop the save, and only the first offending element is named.
                    // For example, two elements sharing id A give a message that names A.
                    var elements = this.checklistManager.CurrentChecklist.GetElementsWithDuplicatedID();
                    if (elements.Count > 0)
                    {
                        var errorText = string.Format(LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "DuplicatedIDText"), elements[0].ElementId);
                        DialogHelper.ShowError(this.MessageBoxService, LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "SaveText"), errorText);
                        return;
                    }

                    // Empty ids are checked only after the duplicate check has passed, and the
                    // message names the first element by its display name.
                    var emptyElements = this.checklistManager.CurrentChecklist.GetElementsWithEmptyID();
                    if (emptyElements.Count > 0)
                    {
                        var errorText = string.Format(LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "EmptyIDText"), emptyElements[0].DisplayName);
                        DialogHelper.ShowError(this.MessageBoxService, LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "SaveText"), errorText);
                        return;
                    }

                    // A project is saved with true without asking the user.
                    if (this.checklistManager.IsProject)
                    {
                        this.loadSaveService.Save(this.MessageBoxService, this.BackgroundWorkService, true);
                    }
                    else if (!this.checklistManager.HasStateInformation)
                    {
                        // A checklist without state information is saved with false without asking
                        // the user.
                        this.loadSaveService.Save(this.MessageBoxService, this.BackgroundWorkService, false);
                    }
                    else
                    {
                        // In this branch HasStateInformation is already true, so a checklist whose
                        // state is not dirty always gets the no-saved-state prompt.
                        var result = MessageBoxResult.OK;
                        if (this.checklistManager.IsStateDirty)
                        {
                            result = DialogHelper.GetSaveType(this.MessageBoxService, unsavedChangeText);
                        }
                        else if (this.checklistManager.HasStateInformation)
                        {
                            result = DialogHelper.GetSaveType(this.MessageBoxService, noSavedText);
                        }

                        // Cancel stops the save. Yes passes true, and any other answer, such as
                        // No, passes false to Save.
                        if (result == MessageBoxResult.Cancel)
                        {
                            return; // Note: No save needed
                        }

                        this.loadSaveService.Save(this.MessageBoxService, this.BackgroundWorkService, result == MessageBoxResult.Yes);
                    }
                }, x => this.checklistManager.HasActiveChecklist && this.checklistManager.IsDirty)); // ReSharper disable once WrongIndentSize
        }

        /// <summary>
        /// Gets the command to login to rayflow.
        /// </summary>
        public ICommand LoginRayFlow
        {
            get => this.loginRayFlow ?? (this.loginRayFlow = new RelayCommand(c =>
                {
                    // Login fills projectInfo by reference, and the filled value travels in the
                    // login event.
                    RayFlowProjectInfo projectInfo = default(RayFlowProjectInfo);
                    this.RayFlowEntityService.Login(this.MessageBoxService, ref projectInfo);
                    // The event is published only after a successful login; its subscriber
                    // LoginCompleted then initializes the connector.
                    if (this.RayFlowEntityService.IsAuthenticated)
                    {
                        this.EventAggregator.GetEvent<RayFlowLoginEvent>().Publish(new RayFlowLoginPayLoad(this.RayFlowEntityService.Info, projectInfo));
                    }
                }));
        }

        /// <summary>
        /// Updates the <see cref="SaveCommand"/> view.
        /// </summary>
        public void DirtyFlagChanged()
        {
            ((RelayCommand)this.SaveCommand)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Navigates to the settings screen.
        /// </summary>
        public ICommand ShowOptions
        {
            get => this.showOptions ?? (this.showOptions = new RelayCommand(c =>
                {
                    // Navigating to Settings goes through GoTo like every other screen change.
                    this.GoTo(Constants.Ids.Screen.Settings);
                }));
        }

        /// <summary>
        /// Close the open checklist.
        /// </summary>
        public ICommand CloseCommand
        {
            get =>
                this.closeCommand ?? (this.closeCommand =

                new RelayCommand(c =>
                {
                    // Going to Start triggers CanClose through the viewer's or editor's
                    // ScreenClosing event, which can cancel the navigation.
                    this.GoTo(Constants.Ids.Screen.Start);
                    // The log entry is written after GoTo returns, whether or not the navigation
                    // was cancelled.
                    Logger.Info(LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "LogData"));
                }, x => this.checklistManager.HasActiveChecklist)); // ReSharper disable once WrongIndentSize
        }

        /// <summary>
        /// Switches between <c>viewer</c> and <c>editor</c>.
        /// </summary>
        public ICommand SwitchViewerEditor
        {
            get =>
                this.switchViewerEditor?? (this.switchViewerEditor =

                new RelayCommand(c =>
                {
                    // The source id is read once before either GoTo, so the second check still
                    // sees the old screen. Reading CurrentScreen.Id again there would send View to
                    // Editor and then straight back to View.
                    var source = this.CurrentScreen.Id;
                    if (source == Constants.Ids.Screen.View)
                    {
                        this.GoTo(Constants.Ids.Screen.Editor);
                    }

                    if (source == Constants.Ids.Screen.Editor)
                    {
                        this.GoTo(Constants.Ids.Screen.View);
                    }
                }, x => this.CurrentScreen.Id == Constants.Ids.Screen.View || this.CurrentScreen.Id == Constants.Ids.Screen.Editor)); // ReSharper disable once WrongIndentSize
        }

        /// <summary>
        /// Navigates to the open screen.
        /// </summary>
        public ICommand OpenCommand
        {
            // Open first resolves unsaved changes and then shows the load dialog filtered to all
            // known file extensions.
            get => this.openCommand ?? (this.openCommand = new RelayCommand(c =>
                {
                    if (!this.loadSaveService.CanCloseCurrentChecklist(this.MessageBoxService, this.BackgroundWorkService))
                    {
                        return;
                    }

                    // LoadDialog returns true when a file was loaded; a cancelled dialog returns
                    // false.
                    var result = this.loadSaveService.LoadDialog(this.MessageBoxService, this.BackgroundWorkService, Constants.FileExtension.All, LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "FileExt"));
                    // The backstage is closed whatever the dialog returned, and only if it has
                    // been built.
                    if (this.BackStageControl != null)
                    {
                        this.BackStageControl.Close();
                    }

                    // The viewer is shown only when the load succeeded and the checklist service
                    // reports an active checklist.
                    if (this.checklistManager.HasActiveChecklist && result)
                    {
                        this.GoTo(Constants.Ids.Screen.View);
                    }
                }));
        }

        /// <summary>
        /// Navigates to the open checklist screen for checklists.
        /// </summary>
        public ICommand OpenChecklistCommand
        {
            // This follows the same flow as OpenCommand, but the dialog is restricted to the
            // Report file extension.
            get => this.openChecklistCommand ?? (this.openChecklistCommand = new RelayCommand(c =>
                {
                    if (!this.loadSaveService.CanCloseCurrentChecklist(this.MessageBoxService, this.BackgroundWorkService))
                    {
                        return;
                    }

                    var result = this.loadSaveService.LoadDialog(this.MessageBoxService, this.BackgroundWorkService, Constants.FileExtension.Report, LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "FileExt"));
                    if (this.BackStageControl != null)
                    {
                        this.BackStageControl.Close();
                    }

                    if (this.checklistManager.HasActiveChecklist && result)
                    {
                        this.GoTo(Constants.Ids.Screen.View);
                    }
                }));
        }

        /// <summary>
        /// Navigates to the open screen for projects.
        /// </summary>
        public ICommand OpenProjectCommand
        {
            // This follows the same flow, with the Project extension and the project file-type
            // label.
            get => this.openProjectCommand ?? (this.openProjectCommand = new RelayCommand(c =>
                {
                    if (!this.loadSaveService.CanCloseCurrentChecklist(this.MessageBoxService, this.BackgroundWorkService))
                    {
                        return;
                    }

                    var result = this.loadSaveService.LoadDialog(this.MessageBoxService, this.BackgroundWorkService, Constants.FileExtension.Project, LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "ProjectFileExt"));
                    if (this.BackStageControl != null)
                    {
                        this.BackStageControl.Close();
                    }

                    if (this.checklistManager.HasActiveChecklist && result)
                    {
                        this.GoTo(Constants.Ids.Screen.View);
                    }
                }));
        }

        /// <summary>
        /// Gets the command to update the <c>rayflow fields.</c>
        /// </summary>
        public ICommand UpdateRayFlowDataFieldsCommand
        {
            // The command is enabled only with an authenticated entity service, an enabled
            // post-process configuration holding at least one non-empty RayFlow field key, and
            // RayFlow connectivity enabled by the license.
            get =>
                this.updateRayFlowDataFieldsCommand ?? (this.updateRayFlowDataFieldsCommand =

                new RelayCommand(c =>
                    {
                        // The backstage is closed before the job starts, so the job's progress is
                        // not hidden behind it.
                        this.BackStageControl.Close();
                        try
                        {
                            // The job is started Silent without WaitForCompletion. The try block
                            // covers creating and starting the job.
                            this.BackgroundWorkService.NewJob(token =>
                            {
                                token.Message = LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "LoadDatafields");
                                // Progress is set to 0 before ExecuteDatafieldUpdates runs and is
                                // not advanced afterwards.
                                token.Progress = 0;
                                this.postProcessActionService.ExecuteDatafieldUpdates();
                            }).Start(JobOptions.Silent);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "UpdateDatafields"), ex);
                            DialogHelper.ShowError(this.MessageBoxService, ex, false);
                        }
                    },
                    c => this.RayFlowEntityService != null && this.RayFlowEntityService.IsAuthenticated && this.postProcessActionService.HasConfiguration && this.postProcessActionService.Configuration.Enabled && this.postProcessActionService.Configuration.RayFlowFields.Any(x=>!x.Key.IsNullOrEmpty()) && LorraVo.Core.Services.Licensing.LicenseHelper.RayFlowConnectivityEnabled)); // ReSharper disable once WrongIndentSize
        }
        #endregion

        /// <summary>
        /// Gets if a certificate exists.
        /// </summary>
        public bool HasCertificate => this.checklistManager.HasActiveChecklist && this.checklistManager.HasCertificate;

        /// <summary>
        /// Gets the certificate <c>image</c>.
        /// </summary>
        public ImageSource CertificateImage
        {
            get
            {
                ImageSource result;
                // Three images are possible: none when there is no active checklist certificate,
                // Certificate when the chain of DirectoryHelper.CertificateFile is valid, and
                // Warning otherwise.
                if (this.HasCertificate)
                {
                    if (this.cryptoService.HasCertificateValidChain(DirectoryHelper.CertificateFile))
                    {
                        // FindResource throws when a key is missing from the application
                        // resources, so these three image keys must exist there.
                        result = (ImageSource)Application.Current.FindResource("Certificate.Certificate.Image");
                    }
                    else
                    {
                        result = (ImageSource)Application.Current.FindResource("Certificate.Warning.Image");
                    }
                }
                else
                {
                    result = (ImageSource)Application.Current.FindResource("Certificate.NoCertificate.Image");
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the <c>command</c> to display the certificate.
        /// </summary>
        public ICommand ShowCertificateCommand
        {
            get =>
                this.showCertificateCommand ?? (this.showCertificateCommand =

                new RelayCommand(c =>
                {
                    // HasCertificate is checked again on execution in addition to the canExecute
                    // predicate.
                    if (!this.HasCertificate)
                    {
                        return;
                    }

                    var certificateFile = DirectoryHelper.CertificateFile;
                    try
                    {
                        // The certificate is shown from a shadow copy returned for the file, not
                        // from the file itself.
                        var tmpCertificateFile = this.shadowCopyService.GetShadowCopy(certificateFile);
                        this.cryptoService.ShowCertificate(tmpCertificateFile);
                    }
                    catch (Exception ex)
                    {
                        // The log entry names the original certificate path, while the user sees a
                        // generic unreadable-certificate message.
                        Logger.Warn(string.Format(LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "CertificateUnableToShow"), certificateFile), ex);
                        DialogHelper.ShowError(this.MessageBoxService, LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "Error"), LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "CertificateUnreadable"));
                    }
                    finally
                    {
                        // The shadow copy is released by the original path in every case,
                        // including when GetShadowCopy itself threw.
                        this.shadowCopyService.ReleaseShadowCopy(certificateFile);
                    }
                }, x => this.HasCertificate)); // ReSharper disable once WrongIndentSize
        }

        /// <summary>
        /// Gets the instance of the <see cref="RecentFileService" />.
        /// </summary>
        public IRecentFileService RecentFileManager => RecentFileService.Instance;

        #region Report settings

        /// <summary>
        /// Gets the command to export the report.
        /// </summary>
        public ICommand CreateAndUploadReportCommand
        {
            // The command needs an active checklist and an authenticated entity service. The
            // backstage is closed only after ExportReport returns, and ExportReport waits for its
            // jobs.
            get =>
                this.createAndUploadReportCommand ?? (this.createAndUploadReportCommand =

                new RelayCommand(c =>
                {
                    this.ExportReport();
                    this.BackStageControl.Close();
                }, x => this.checklistManager.HasActiveChecklist && this.RayFlowEntityService != null && this.RayFlowEntityService.IsAuthenticated)); // ReSharper disable once WrongIndentSize
        }

        /// <summary>
        /// Exports the <c>report</c> and uploads it to the selected <c>rayflow</c> package.
        /// </summary>
        public void ExportReport()
        {
            // The suggested name comes from ReportFilenameHelper. The validator accepts any button
            // except OK, and it accepts OK only with non-empty text.
            var file = ReportFilenameHelper.GetReportFilename(this.checklistManager.CurrentChecklist);
            var reportFileName = DialogHelper.GetTextInput(this.MessageBoxService, LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "CreateReportText"), LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "CreateReportMessage"), file, (button,text) => button != MessageBoxResult.OK || !string.IsNullOrEmpty(text));
            // A null or empty result means the user cancelled, and nothing is generated.
            if (reportFileName.IsNullOrEmpty())
            {
                return;
            }

            // The extension comes from the current report profile. For example, the name Audit
            // with an extension pdf gives Audit.pdf.
            reportFileName = reportFileName + "." + ReportFilenameHelper.GetExtension(this.reportSettingsService.CurrentReportProfile);
            // The report is written into the temporary directory and removed again once the upload
            // step ends.
            var filename = ZlpPathHelper.Combine(DirectoryHelper.TempDirectory, reportFileName);
            try
            {
                // The generation job runs with WaitForCompletion, so the upload below starts only
                // after the report has been written.
                var reportJob = this.BackgroundWorkService.NewJob(token =>
                {
                    token.Message = LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "LoadReport");
                    ReportService.GenerateReport(this.checklistManager.CurrentChecklist, filename, this.reportSettingsService.CurrentReportProfile);
                });

                // The job updates its UI without offering a cancel button.
                reportJob.CancellingMode = CancellingMode.UpdateUiWithoutCancellButton;
                reportJob.Start(JobOptions.Silent | JobOptions.WaitForCompletion);
            }
            catch (Exception ex)
            {
                Logger.Error(LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "CreateReport"), ex);
                DialogHelper.ShowError(this.MessageBoxService, LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "Error"), LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "CreateReport") + Constants.SentencePart + ex.Message);
                // No report was generated, so there is nothing to upload.
                return;
            }

            try
            {
                // The depot is filled only by the selector. When the connector already holds a
                // package, for example one set at the command-line login, the depot stays null.
                RayFlowTaskInfo selectedPackage = null;
                RayFlowDepotInfo depot = null;
                if (this.rayFlowConnectorService.CurrentPackage == null)
                {
                    // The selector is started from the preferred project and fills the package and
                    // the depot by reference. When the user picks no package, it leaves the
                    // package null.
                    new RayFlowOverlaySelectorService(null).SelectTask(this.RayFlowEntityService.PreferredProject, ref selectedPackage, ref depot);
                }
                else
                {
                    selectedPackage = this.rayFlowConnectorService.CurrentPackage;
                }

                // With no package selected, nothing is uploaded, and the finally block still
                // removes the temporary file.
                if (selectedPackage != null)
                {
                    var rayflowJob = this.BackgroundWorkService.NewJob(token =>
                    {
                        token.Message = LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "Init RayFlow");
                        this.rayFlowConnectorService.PushFileToRayflow(filename, selectedPackage, depot);
                        // The file is removed inside the job after the push, and the finally block
                        // calls RemoveFile again.
                        DirectoryHelper.RemoveFile(filename);
                    });

                    rayflowJob.CancellingMode = CancellingMode.UpdateUiWithoutCancellButton;
                    rayflowJob.Start(JobOptions.Silent | JobOptions.WaitForCompletion);
                }
            }
            catch (Exception ex)
            {
                // Errors from selecting a package or from the upload job are logged and reported
                // together with the exception message.
                Logger.Error(LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "Init RayFlow"), ex);
                DialogHelper.ShowError(this.MessageBoxService, Constants.Error, LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "Init RayFlow") + Constants.SentencePart + ex.Message);
            }
            finally
            {
                try
                {
                    // A failure while removing the file is swallowed and only written to the debug
                    // log.
                    DirectoryHelper.RemoveFile(filename);
                }
                catch
                {
                    Logger.Debug(LocalizationHelper.GetLocalizedString(Constants.LocalizationCategory, "RemoveReportFile"));
                }
            }
        }
        #endregion

        /// <summary>
        /// Initializes the <c>rayflow</c> connector after the entity service has been refreshed.
        /// </summary>
        private void OnRayFlowEntityServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a notification with an empty property name from an authenticated service
            // triggers a new initialization of the connector.
            if (string.IsNullOrEmpty(e.PropertyName) && this.RayFlowEntityService != null && this.RayFlowEntityService.IsAuthenticated)
            {
                this.rayFlowConnectorService.Initialize(this.RayFlowEntityService.Info, this.RayFlowEntityService.PreferredProject);
                this.rayFlowConnectorService.UserName = this.RayFlowEntityService.UserName;
            }
        }

        /// <summary>
        /// Updates the <see cref="Title"/> if the current screen changed.
        /// </summary>
        private void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Title depends on CurrentScreen, so every screen change is forwarded as a Title
            // change.
            if (e.PropertyName == nameof(this.CurrentScreen))
            {
                this.RaisePropertyChanged(nameof(this.Title));
            }
        }

        /// <summary>
        /// Updates the <c>backstage</c> and dependent properties if the checklist changed.
        /// </summary>
        private void OnChecklistChanged(object sender, ChecklistChangedEventArgs e)
        {
            // New and TitleChanged also refresh the certificate properties, because the certificate
            // belongs to the loaded checklist.
            if (e.Operation == ChecklistChangedEventArgs.ListOperation.New || e.Operation == ChecklistChangedEventArgs.ListOperation.TitleChanged)
            {
                // New and TitleChanged refresh the backstage and the OpenedFile, certificate and
                // Title bindings, because all of them depend on the loaded checklist.
                this.UpdateBackStage();
                this.RaisePropertyChanged(nameof(this.OpenedFile));
                this.RaisePropertyChanged(nameof(this.HasCertificate));
                this.RaisePropertyChanged(nameof(this.CertificateImage));
                this.RaisePropertyChanged(nameof(this.Title));
            }

            // A reset refreshes the backstage and the file and title bindings, but not the
            // certificate properties.
            if (e.Operation == ChecklistChangedEventArgs.ListOperation.Reset)
            {
                this.UpdateBackStage();
                // After a reset the command-line ReportPath is emptied, so later reads see no
                // report path.
                if (!string.IsNullOrEmpty(CommandLineService.Instance.ReportPath))
                {
                    CommandLineService.Instance.ReportPath = string.Empty;
                }

                this.RaisePropertyChanged(nameof(this.OpenedFile));
                this.RaisePropertyChanged(nameof(this.Title));
            }
        }

        /// <summary>
        /// Manages settings of type <c>bool</c>.
        /// </summary>
        private class SettingsProvider : ISettingsProvider
        {
            #region Fields

            /// <summary>
            /// The configuration service providing settings.
            /// </summary>
            private readonly IConfigurationService manager;
            #endregion

            /// <summary>
            /// Gets the <paramref name="key" /> value for specified <paramref name="category" />.
            /// </summary>
            public T GetSetting<T>(string category, string key)
            {
                // Only the AnimationDisabled key is handled, whatever the category, and it returns
                // the inverse of AnimationsEnabled. Every other key returns false, so T must be
                // bool, or the cast throws InvalidCastException.
                if (key == "AnimationDisabled")
                {
                    return (T)(object)!this.manager.AnimationsEnabled;
                }

                return (T)(object)false;
            }

            /// <summary>
            /// Save specified <paramref name="value" /> for <paramref name="key" /> in specified <paramref name="category" />.
            /// </summary>
            public bool SaveSetting<T>(string category, string key, T value)
            {
                // The value is boxed to object so it can be unboxed as bool. For other keys
                // nothing is stored, yet true is still returned.
                object valueObject = value;
                if (key == "AnimationDisabled")
                {
                    this.manager.AnimationsEnabled = !(bool)valueObject;
                }

                return true;
            }

            /// <summary>
            /// Initializes new instance of the <see cref="SettingsProvider" /> class.
            /// </summary>
            public SettingsProvider()
            {
                // The provider reads and writes the configuration service singleton through this
                // field.
                this.manager = ConfigurationService.Instance;
            }
        }

        /// <summary>
        /// Logs in to <c>rayflow</c> with the credentials given on the command line.
        /// </summary>
        private sealed class RayFlowLoginWorker
        {
            /// <summary>
            /// Both fields are set through the object initializer in the application's constructor
            /// before Login runs.
            /// </summary>
            public LorraVoRayFlowEntityService rayFlowService;

            public LorraVoApplication app;

            /// <summary>
            /// Performs the login and selects the preferred project and package.
            /// </summary>
            internal void Login()
            {
                try
                {
                    // The user name comes from the command line as given, while the password is
                    // the SecureString returned by DecryptRayFlowLogin; the third argument is
                    // false.
                    this.rayFlowService.Login(CommandLineService.Instance.RayFlowUser, this.app.DecryptRayFlowLogin(), false);
                    if (this.rayFlowService.IsAuthenticated)
                    {
                        // The connector stores the command-line password exactly as it was given,
                        // without decryption.
                        RayFlowConnectorService.Instance.Password = CommandLineService.Instance.RayFlowPassword;
                        // The project is looked up by the command-line project id. A package is
                        // loaded only when a package id was given and that project was found.
                        this.rayFlowService.PreferredProject = this.rayFlowService.Info.GetProject(CommandLineService.Instance.RayFlowProjectId);
                        if (!string.IsNullOrEmpty(CommandLineService.Instance.RayFlowPackageId) && this.rayFlowService.PreferredProject != null)
                        {
                            // RunSync blocks this thread-pool thread until the package task
                            // completes, and its result becomes the connector's current package.
                            this.app.rayFlowConnectorService.CurrentPackage = AsyncHelper.RunSync<RayFlowTaskInfo>(this.GetPreferredPackageTask);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends the login attempt. OnLoginCompleted then finds the
                    // service unauthenticated, and the application keeps its own entity service.
                    Logger.Error("RayFlow login failed.", ex);
                }
            }

            /// <summary>
            /// Gets the task loading the package given on the command line.
            /// </summary>
            internal Task<RayFlowTaskInfo> GetPreferredPackageTask()
            {
                // The task receives the default CancellationToken, so it cannot be cancelled.
                return this.rayFlowService.PreferredProject.GetTaskAsync(CommandLineService.Instance.RayFlowPackageId, default(CancellationToken));
            }

            /// <summary>
            /// Applies the login result to the application.
            /// </summary>
            internal void OnLoginCompleted(Task task)
            {
                // The task parameter is not read; success is decided only by IsAuthenticated.
                if (this.rayFlowService.IsAuthenticated)
                {
                    // The worker's service becomes the application's entity service, which may
                    // attach the property-change handler through the constructor's lambda.
                    this.app.RayFlowEntityService = this.rayFlowService;
                    // LoginCompleted is called directly instead of through the event, so the
                    // connector is initialized from this service's Info and PreferredProject.
                    this.app.LoginCompleted(new RayFlowLoginPayLoad(this.rayFlowService.Info, this.rayFlowService.PreferredProject));
                    // If the connector still has no Info after that call, it is initialized once
                    // more with the same values and user name.
                    if (this.app.rayFlowConnectorService != null && this.app.rayFlowConnectorService.Info == null)
                    {
                        this.app.rayFlowConnectorService.Initialize(this.rayFlowService.Info, this.rayFlowService.PreferredProject);
                        this.app.rayFlowConnectorService.UserName = this.rayFlowService.UserName;
                    }
                }
            }
        }
    }
}

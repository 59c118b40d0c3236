/*
 * Builds the application's main window. The constructor creates the application object with
 * message box and background-work services bound to this window, and connects the plugin service
 * to the RayFlow connector. It also registers one-shot Loaded and Activated handlers and a Closing
 * handler. Loaded sets the data context, advances splash progress, and ends the process when the
 * plugin license check fails or command-line parsing returns a message. Activated warns about a
 * failed RayFlow login and checks the PowerShell version. Closing publishes an app-closing event,
 * then may cancel shutdown when the checklist or the configuration has unsaved changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Threading;
using log4net;
using Calsafen.RaySuite.Common.Core.Services;
using Calsafen.RaySuite.Common.Localization.Localization;
using Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox;
using Calsafen.RaySuite.Common.Services.BackgroundWork;
using LorraVo.Core.Services.Configuration;
using LorraVo.Core.Services.Licensing;
using LorraVo.Core.Services.RayFlow;
using LorraVo.Data.Messaging;
using LorraVo.Utils;
using LorraVo.Services.CommandLine;

namespace LorraVo.Presentation
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region Fields

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(MainWindow));

        /// <summary>
        /// Serves as the window's data context and supplies the message box and background-work
        /// services that every dialog in this window goes through.
        /// </summary>
        private readonly LorraVoApplication _LorraVoApplication;
        private readonly Core.Services.ChecklistManagement.IChecklistService _ChecklistService;
        private readonly ICommandLineService _CommandLineService;
        private readonly Services.Dialogs.ILoadSaveService _LoaderSaverService;
        #endregion

        /// <summary>
        /// commandLine is not parsed here; the Loaded handler captures it and parses it only after
        /// the data context is set and the license check has passed.
        /// </summary>
        public MainWindow(IEnumerable<string> commandLine)
        {
            InitializeComponent();

            // Both services receive this window, so their message boxes and background work are
            // tied to it; BackStageHandler sends backstage requests to ShowBackStageControl.
            _LorraVoApplication = new LorraVoApplication(
                new MessageBoxServiceImpl(this),
                new BackgroundWorkService(this))
            {
                BackStageHandler = ShowBackStageControl
            };
            
            Plugins.Services.PluginService.Instance.RayFlowConnectorService = RayFlowConnectorService.Instance;

            _ChecklistService = Core.Services.ChecklistManagement.ChecklistService.Instance;
            _CommandLineService = CommandLineService.Instance;
            _LoaderSaverService = LorraVo.Services.Dialogs.LoadSaveService.Instance;

            // Each handler variable is declared as null first so its lambda can refer to it and
            // detach itself on the first call, which makes Loaded and Activated run only once.
            EventHandler activatedEventHandler = null;

            RoutedEventHandler loadedEventHandler = null;

            loadedEventHandler = (s, o) =>
            {
                Loaded -= loadedEventHandler;
                DataContext = _LorraVoApplication;
                SplashScreenHelper.SetProgress(LocalizationHelper.GetLocalizedString("App.Title", "App.Title"), 92);

                // An invalid plugin license shows an error and ends the process with exit code 1
                // before the command line is looked at.
                if (LicenseHelper.IsPluginLicenseValid == false)
                {
                    LorraVo.Services.Dialogs.DialogHelper.ShowError(_LorraVoApplication.MessageBoxService, LocalizationHelper.GetLocalizedString("App.Title", "App.Title"), LocalizationHelper.GetLocalizedString("App.Title", "Message.Error.ProductKeyInvalid"));
                    Environment.Exit(1);
                }
                SplashScreenHelper.SetProgress(LocalizationHelper.GetLocalizedString("App.Title", "App.Title"), 93);
                // A non-null Result after parsing is shown to the user and the process ends with
                // exit code 2, so the window never becomes usable in that case.
                _CommandLineService.Parse(commandLine);
                if (_CommandLineService.Result != null)
                {
                    _LorraVoApplication.MessageBoxService.Show(_CommandLineService.Result);
                    Environment.Exit(2);
                }

                SplashScreenHelper.SetProgress(LocalizationHelper.GetLocalizedString("App.Title", "App.Title"), 96);
                SplashScreenHelper.SetProgress(LocalizationHelper.GetLocalizedString("App.Title", "App.Title"), 100);
            };
            activatedEventHandler = (s, o) =>
            {
                Activated -= activatedEventHandler;

                // The warning appears only when URL, user and password are all non-empty and the
                // connector still reports that it is not authenticated.
                if (string.IsNullOrEmpty(CommandLineService.Instance.RayFlowUrl) == false
                    && string.IsNullOrEmpty(CommandLineService.Instance.RayFlowUser) == false
                    && string.IsNullOrEmpty(CommandLineService.Instance.RayFlowPassword) == false
                    && RayFlowConnectorService.Instance.IsAuthenticated == false)
                {
                    LorraVo.Services.Dialogs.DialogHelper.ShowWarning(_LorraVoApplication.MessageBoxService, LocalizationHelper.GetLocalizedString("App.Title", "MainWindow.Message.Title.LoginFailed"), LocalizationHelper.GetLocalizedString("App.Title", "MainWindow.Message.LoginFailed"));
                }

                CheckViewerInstallation();
            };

            Loaded += loadedEventHandler;

            // ClosingEvent
            Closing += (s, o) =>
            {
                // The closing event is published before any unsaved-changes prompt, so subscribers
                // are notified even when the close is cancelled afterwards.
                LorraVoApplication.Instance.EventAggregator.GetEvent<AppClosingEvent>().Publish(new AppClosingPayload());

                if (_ChecklistService.IsDirty == true)
                {
                    // Cancel takes the checklist service's answer; the configuration prompt below
                    // can later set it to true but never back to false.
                    o.Cancel = !_LoaderSaverService.CanCloseCurrentChecklist(_LorraVoApplication.MessageBoxService, _LorraVoApplication.BackgroundWorkService);
                }

                // config content changed?
                if (ConfigurationService.Instance.IsDirty)
                {
                    var dia = new MessageBoxTextData(LocalizationHelper.GetLocalizedString("App.Title", "Dialogs.SaveChangesBeforeClosing"), MessageBoxImage.Question, MessageBoxButton.YesNoCancel);
                    // Yes saves the configuration and lets the window close, No closes without
                    // saving, and Cancel keeps the window open.
                    MessageBoxResult result = _LorraVoApplication.MessageBoxService.Show(dia);

                    if (result == MessageBoxResult.Cancel)
                    {
                        o.Cancel = true;
                    }
                    if (result == MessageBoxResult.Yes)
                    {
                        ConfigurationService.Instance.SaveConfigFile();
                    }
                }
            };

            this.Activated += activatedEventHandler;

            // Progress runs through 90 and 91 here in the constructor, then through 92, 93, 96 and
            // 100 in the Loaded handler.
            SplashScreenHelper.SetProgress(LocalizationHelper.GetLocalizedString("App.Title", "App.Title"), 90);
            // The window goes to the start screen only when the command-line service's
            // ValidChecklist is false.
            if (CommandLineService.Instance.ValidChecklist == false)
            {
                _LorraVoApplication.GoTo(Constants.Ids.Screen.Start, true);
            }
            SplashScreenHelper.SetProgress(LocalizationHelper.GetLocalizedString("App.Title", "App.Title"), 91);
        }

        /// <summary>
        /// Shows a warning when the major version is below 3: for example, 2.0 warns and 5.1 does
        /// not. A different warning appears when no version can be found at all.
        /// </summary>
        private void CheckViewerInstallation()
        {
            Version psVersion = new Version();
            if (TryToGetPowerShellVersion(ref psVersion))
            {
                if (psVersion.Major < 3)
                {
                    _LorraVoApplication.MessageBoxService.Show(new MessageBoxTextData(
                       String.Format(LocalizationHelper.GetLocalizedString("App.Title", "Message.Warning.OldPowerShell"), psVersion, Environment.NewLine)
                       , MessageBoxImage.Exclamation, MessageBoxButton.OK));
                }
            }
            else
            {
                _LorraVoApplication.MessageBoxService.Show(new MessageBoxTextData(
                        LocalizationHelper.GetLocalizedString("App.Title", "Message.Warning.PowerShell")
                        , MessageBoxImage.Exclamation, MessageBoxButton.OK));
            }
        }

        /// <summary>
        /// Asks the plugin PowerShell service first. If that throws, the exception is logged at
        /// debug level and the version is read from the PowerShell 3 engine registry value instead.
        /// The method returns false when that read throws or yields nothing parsable.
        /// </summary>
        private bool TryToGetPowerShellVersion(ref Version psVersion)
        {
            try
            {
                psVersion = LorraVo.Plugins.Services.PowerShellService.Instance.GetPowerShellVersion();
                return true;
            }
            catch (Exception ex)
            {
                _Logger.Debug(ex);

                try
                {
                    // Registry.GetValue returns null for an absent key, and Version.TryParse
                    // returns false for null, so a missing engine entry gives false without
                    // throwing.
                    return Version.TryParse(Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\PowerShell\3\PowerShellEngine", "PowerShellVersion", null) as string, out psVersion);
                }
                catch { }
                return false;
            }
        }

        /// <summary>
        /// Shows the backstage control with this window passed to its Show method.
        /// </summary>
        private void ShowBackStageControl(Calsafen.RaySuite.Common.Controls.BackStage.BackStageControl backstage)
        {
            backstage.Show(this);
        }
    }
}

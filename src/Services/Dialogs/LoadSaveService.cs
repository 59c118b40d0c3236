using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using System.Windows;
using System.Security;
using log4net;
using Microsoft.Win32;
using Calsafen.RaySuite.Common.Core.Services;
using Calsafen.RaySuite.Common.Localization.Localization;
using Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox;
using LorraVo.Core;
using LorraVo.Core.Services;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Core.Services.Configuration;
using LorraVo.Core.Services.Validation;
using LorraVo.Messaging;
using LorraVo.Plugins;
using LorraVo.Plugins.PowerShell;
using LorraVo.Plugins.Services;
using LorraVo.Presentation;
using LorraVo.Services.RecentFile;
using ZetaLongPaths;

namespace LorraVo.Services.Dialogs
{
    /// <summary>
    /// Load Save Service.
    /// </summary>
    public partial class LoadSaveService : ILoadSaveService
    {
        #region private fields

        /// <summary>
        /// All collaborators are fetched once from their singletons in the constructor, so every
        /// call works against the same checklist, recent-file, configuration, plugin and PowerShell
        /// services.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(LoadSaveService));
        private readonly IChecklistService _checklistService;
        private readonly IChecklistFactory _checklistFactory;
        private readonly IRecentFileService _recentFileService;
        private readonly IConfigurationService _configurationService;
        private readonly IPluginService _pluginService;
        private readonly IPowerShellService _powerShellService;

        #endregion

        #region lifecycle

        /// <summary>
        /// The instance.
        /// </summary>
        private static readonly ILoadSaveService instance = new LoadSaveService();

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static ILoadSaveService Instance
        {
            // The single instance is created when the type is initialized. The private constructor
            // means this property is the only way to obtain it.
            get { return instance; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadSaveService"/> class.
        /// </summary>
        private LoadSaveService()
        {
            // Injected
            _checklistService = ChecklistService.Instance;
            _checklistFactory = ChecklistFactory.Instance;
            _recentFileService = RecentFileService.Instance;
            _configurationService = ConfigurationService.Instance;
            _pluginService = PluginService.Instance;
            _powerShellService = PowerShellService.Instance;
        }

        #endregion

        #region public members

        /// <summary>
        /// Shows the load dialog and loads the selected file.
        /// </summary>
        /// <param name="messageBoxService">The message box service.</param>
        /// <param name="backgroundWorkService">The background work service.</param>
        /// <param name="filter">The file dialog filter.</param>
        /// <param name="title">The title of the open file dialog.</param>
        /// <returns>
        /// True, if the user confirmed the file dialog. Otherwise false.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// messageBoxService
        /// or
        /// backgroundWorkService
        /// </exception>
        public bool LoadDialog(IMessageBoxService messageBoxService, IBackgroundWorkService backgroundWorkService,
            string filter, string title)
        {
            // Both services are checked before any dialog is shown.
            if (messageBoxService == null) throw new ArgumentNullException("messageBoxService");
            if (backgroundWorkService == null) throw new ArgumentNullException("backgroundWorkService");

            // Show selection dialog
            OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Filter = filter ?? Constants.DefaultLoadFilter,
                    FilterIndex = 1,
                    Multiselect = false,
                    Title = title,
                    InitialDirectory = GetWorkingLoadSaveDirectory()
                };

            bool? result = openFileDialog.ShowDialog();
            if (result == true)
            {
                // A file that no longer exists is logged and reported without starting the job,
                // and the method still returns true.
                if (!ZlpIOHelper.FileExists(openFileDialog.FileName))
                {
                    FileNotFoundException fnf = new FileNotFoundException(openFileDialog.FileName);
                    Log.Error(fnf);
                    messageBoxService.ShowErrorMessage(fnf);
                }
                else
                {
                    IJob backgroundJob = backgroundWorkService.NewJob(token =>
                    {
                        #region background load job
                        // Update display
                        token.Message = LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "MainWindow.Service.Loading");
                        // Adds a fixed 400 ms delay before every dialog load; Load() has no such
                        // delay.
                        Thread.Sleep(400);

                        // Load checklist
                        _checklistService.Load(openFileDialog.FileName);
                        #endregion
                    });

                    // The job cannot be cancelled. The steps after Start read CurrentChecklist, so
                    // they rely on the load having run to completion first.
                    backgroundJob.CancellingMode = CancellingMode.None;

                    try
                    {
                        // Load the file
                        backgroundJob.Start(JobOptions.WaitForCompletion);

                        // Order matters here. The certificate warning comes first, and the
                        // recent-file entry needs CurrentChecklist.Title. A throw in any of these
                        // steps lands in the catch, which cleans the recent-file list.
                        CheckChecklistVersion(messageBoxService);
                        
                        // Add to recent files list.
                        _recentFileService.AddRecentFile(openFileDialog.FileName, _checklistService.CurrentChecklist.Title);
                        
                        // Validate plugin conditions
                        IChecklistValidator checklistValidator = ChecklistValidator.Instance;
                        // Condition failures are shown as warnings only; the checklist stays
                        // loaded.
                        if (!checklistValidator.ValidateConditions(_checklistService.CurrentChecklist))
                        {
                            DialogHelper.ShowValidationWarnings(
                                messageBoxService, 
                                LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "Dialog.ChecklistValidation"), 
                                checklistValidator.Errors.Select(x => x.Message));
                        }

                        CheckPowerShellVersion(messageBoxService);
                    }
                    catch(Exception e)
                    {
                        // If the caught exception carries a ChecklistLoadException as its inner
                        // exception, that one is logged and shown; otherwise the caught exception
                        // itself is used.
                        Exception ex = e.InnerException as ChecklistLoadException ?? e;
                        Log.Error(ex);
                        
                        // Clean up recent file list.
                        _recentFileService.CleanUpRecentFileList();

                        DialogHelper.ShowError(
                                messageBoxService, 
                                ex,
                                false);
                    }
                }
            }
            else
            {
                Log.Debug(LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "OnOpen.UserCancel"));
            }
            // True whenever the user confirmed the dialog, even if the file was missing or loading
            // failed.
            return (result == true);
        }

        /// <summary>
        /// Loads the specified file.
        /// </summary>
        /// <param name="messageBoxService">The message box service.</param>
        /// <param name="backgroundWorkService">The background work service.</param>
        /// <param name="filename">The filename.</param>
        public void Load(IMessageBoxService messageBoxService, IBackgroundWorkService backgroundWorkService,
            string filename)
        {
            IJob backgroundJob = backgroundWorkService.NewJob(token =>
                {
                    #region background load job
                    // Update display
                    token.Message = LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "MainWindow.Service.Loading");

                    // Load checklist
                    _checklistService.Load(filename);
                    // Set only after Load returns without throwing.
                    token.Progress = 100;
                    #endregion
                });

            // Cancelling is disabled so a load cannot stop halfway while the steps after Start
            // still read CurrentChecklist.
            backgroundJob.CancellingMode = CancellingMode.None;
            try
            {
                // Load the file
                backgroundJob.Start(JobOptions.WaitForCompletion);

                CheckChecklistVersion(messageBoxService);

                // Add to recent files list.
                _recentFileService.AddRecentFile(filename, _checklistService.CurrentChecklist.Title);

                // Validate plugin conditions
                IChecklistValidator checklistValidator = ChecklistValidator.Instance;
                if (!checklistValidator.ValidateConditions(_checklistService.CurrentChecklist))
                {
                    DialogHelper.ShowValidationWarnings(
                        messageBoxService, 
                        LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "Dialog.ChecklistValidation"), 
                        checklistValidator.Errors.Select(x => x.Message));
                }

                CheckPowerShellVersion(messageBoxService);
            }
            catch (Exception ex)
            {
                // The job is cancelled after any failure of the load or of the checks that follow
                // it.
                backgroundJob.Cancel();

                // Clean up recent file list.
                _recentFileService.CleanUpRecentFileList();
                
                // A duplicate plugin gets its own dialog. The initializer replaces the
                // constructor's OK button and asterisk image with OK/Cancel and Hand, and OK is
                // captioned to open the plugin settings.
                if (ex.InnerException is DuplicatePluginException)
                {
                    var msgbox = new MessageBoxTextData(
                        LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "OnOpen.DuplicatePlugin"),
                        MessageBoxImage.Asterisk,
                        MessageBoxButton.OK)
                    {
                        Buttons = MessageBoxButton.OKCancel,
                        Title = LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "DefaultDialogTitle"),
                        Type = MessageBoxImage.Hand,
                        More = ex.InnerException.Message,
                        OkCaption = LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "OnOpen.GotoPluginSettings")
                    };

                    var result = messageBoxService.Show(msgbox);

                    // Only OK navigates to the plugin tab; Cancel just closes the message.
                    if (result == MessageBoxResult.OK)
                    {
                        // Open settings and switch to plugin tab.
                        GoToSettingsPayLoad goToSettingsPayLoad = new GoToSettingsPayLoad(GoToSettingsPayLoad.SettingsTab.Plugins);
                        LorraVoApplication.Instance.EventAggregator.GetEvent<GoToSettingsEvent>().Publish(goToSettingsPayLoad);
                    }
                }
                else
                {
                    // The inner ChecklistLoadException, if present, is what gets logged; the
                    // caught exception is what gets passed to the error dialog.
                    Exception exception = ex.InnerException as ChecklistLoadException ?? ex;
                    Log.Error(exception);
                    DialogHelper.ShowError(
                        messageBoxService, 
                        ex,
                        true);
                }
            }
        }

        /// <summary>
        /// Manages how the 'current' checklist is handled before it is closed. 
        /// </summary>
        /// <param name="messageBoxService">The message box service.</param>
        /// <param name="backgroundWorkService">The background work service.</param>
        /// <returns>
        /// True if OK to continue closing the checklist. Otherwise false.
        /// </returns>
        private bool CanCloseCurrentChecklistDialog(IMessageBoxService messageBoxService, IBackgroundWorkService backgroundWorkService)
        {
            // If there's no current checklist, or the current checklist has not been changed, we can simply close it.
            if (!_checklistService.IsDirty)
            {
                return true;
            }

            bool hasStateItems = _checklistService.HasStateInformation;

            // Set info message depending on whether the checklist has state items and state property has been changed.
            string message = LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "Dialog.CloseChecklist.SaveChanges");
            // The state-changes message replaces the generic save prompt only when the checklist
            // has state items and those items changed.
            if (hasStateItems && _checklistService.IsStateDirty)
            {
                message = LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "Dialog.CloseChecklist.NotSaveStateChanges");
            }

            MessageBoxTextData msgbox = new MessageBoxTextData(message, MessageBoxImage.Exclamation, MessageBoxButton.YesNoCancel);
            MessageBoxResult result = messageBoxService.Show(msgbox);

            bool success = false;
            if (result == MessageBoxResult.Yes)
            {
                // Only a written file counts as a successful save (not Error, nor Cancelled from the
                // signing password). hasStateItems is forwarded so the save can treat state
                // information accordingly.
                SavingResult saved = Save(messageBoxService, backgroundWorkService, hasStateItems);
                success = saved == SavingResult.Checklist || saved == SavingResult.Project;
            }

            // Closing is allowed after Yes with a successful save, or after No. Cancel, a closed
            // box or a failed save keeps the checklist open.
            return (success || result == MessageBoxResult.No);
        }

        /// <summary>
        /// Shows the create checklist dialog.
        /// </summary>
        /// <param name="messageBoxService">The message box service.</param>
        /// <param name="backgroundWorkService">The background work service.</param>
        /// <returns>
        /// True if a checklist was created. False if the user cancelled the dialog.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// messageBoxService
        /// or
        /// backgroundWorkService
        /// </exception>
        public bool CreateChecklistDialog(IMessageBoxService messageBoxService, IBackgroundWorkService backgroundWorkService)
        {
            // Both services are checked before the save dialog is shown.
            if (messageBoxService == null) throw new ArgumentNullException("messageBoxService");
            if (backgroundWorkService == null) throw new ArgumentNullException("backgroundWorkService");

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = Constants.DefaultCreateFilter,
                FilterIndex = 1,
                Title = LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "LoadSaveService.CreateChecklistDialog.Title"),
                InitialDirectory = GetWorkingLoadSaveDirectory()
            };

            bool? result = saveFileDialog.ShowDialog();
            bool success = false;

            if (result == true)
            {
                IJob backgroundJob = backgroundWorkService.NewJob(token =>
                {
                    #region background load job
                    // Update display
                    token.Message = LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "MainWindow.Service.Creating");

                    // With RejectUnsignedChecklist on, creation goes through the checklist
                    // service. Otherwise a template file is written by the factory and then loaded
                    // like any other checklist.
                    if (_configurationService.RejectUnsignedChecklist)
                    {
                        // Create new checklist through the checklist service.
                        _checklistService.CreateNew(saveFileDialog.FileName);
                    }
                    else
                    {
                        // Create new checklist from template.
                        _checklistFactory.CreateNewChecklist(saveFileDialog.FileName);
                        // Load newly created checklist.
                        _checklistService.Load(saveFileDialog.FileName);
                    }


                    // Reached only if creation and loading did not throw. The flag is captured by
                    // the closure and read after Start on the calling thread.
                    success = true;
                    #endregion
                });

                // The job cannot be cancelled, so success is decided only by whether creation and
                // loading throw.
                backgroundJob.CancellingMode = CancellingMode.None;

                try
                {
                    backgroundJob.Start(JobOptions.WaitForCompletion);

                    // Add to recent files list.
                    if (success)
                    {
                        // Skipped when the job did not reach the end, so a failed creation never
                        // enters the recent-file list.
                        _recentFileService.AddRecentFile(saveFileDialog.FileName, _checklistService.CurrentChecklist.Title);
                    }
                }
                catch (Exception e)
                {
                    // The English text is passed as the localization key.
                    const string msg = "Unable to create new checklist";
                    Log.Error(LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, msg), e);

                    // Clean up recent file list.
                    _recentFileService.CleanUpRecentFileList();

                    // The first line is the caught exception's message. The second is the inner
                    // ChecklistLoadException message, or empty, since string.Format renders a null
                    // argument as an empty string. For example, "Access denied" with no load
                    // exception gives "Access denied\n".
                    string error = string.Format("{0}\n{1}", e.Message, e.InnerException is ChecklistLoadException ? e.InnerException.Message : null);
                    DialogHelper.ShowError(
                        messageBoxService,
                        LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "LoadSaveService.CreateChecklistDialog.UnableToLoadFile.Title"),
                        error);
                }
            }
            else
            {
                Log.Debug(LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "Dialog.New"));
            }

            // False when the dialog was cancelled or creation failed.
            return success;
        }

        /// <summary>
        /// Determines whether is ok to close the current checklist. 
        /// </summary>
        /// <param name="messageBoxService">The message box service.</param>
        /// <param name="backgroundWorkService">The background work service.</param>
        /// <returns>
        /// 	<c>true</c> if this instance can close current checklist dialog; otherwise, <c>false</c>.
        /// </returns>
        public bool CanCloseCurrentChecklist(IMessageBoxService messageBoxService, IBackgroundWorkService backgroundWorkService)
        {
            // Public entry point for the close check. Returns true immediately when the checklist
            // has no unsaved changes.
            return (CanCloseCurrentChecklistDialog(
                messageBoxService, backgroundWorkService));
        }

        #endregion

        #region private members

        /// <summary>
        /// Checks the PowerShell version.
        /// </summary>
        /// <param name="messageBoxService">The message box service.</param>
        /// <exception cref="System.ArgumentNullException">messageBoxService</exception>
        private void CheckPowerShellVersion(IMessageBoxService messageBoxService)
        {
            if (messageBoxService == null) throw new ArgumentNullException("messageBoxService");

            // Without a PowerShell plugin the version is never queried and no warning can appear.
            if (!_pluginService.Plugins.OfType<PowerShellPlugin>().Any())
            {
                //No PowerShell plugins
                return;
            }

            int minVersion = PluginService.Instance.MinPowerShellVersion;
            List<string> messages = null;
            // A result of 0 or less is treated as "not installed". When the version is below the
            // minimum, both branches below replace the messages list.
            int powerShellVersion = _powerShellService.ExecutionCheck(ref messages);
            // At or above the minimum version, nothing is shown.
            if (minVersion > powerShellVersion)
            {
                //Required version not available
                if (powerShellVersion > 0)
                {
                    //Incorrect Version
                    var invalidPlugins = _pluginService.GetPluginsInvalidForPowerShellVersion(powerShellVersion);
                    // For example, with minimum 3 and found 2, this header is followed by one line
                    // per plugin, each giving its name and its required version.
                    messages = new List<string>
                    {
                        string.Format(LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "LoadSaveService.PSVersion"), minVersion, powerShellVersion)
                    };
                    messages.AddRange(invalidPlugins.Select(item => string.Format(LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "LoadSaveService.PSVersionPlugin"),
                       item.Name, item.PowerShellVersion)));
                }
                else
                {
                    //Not Installed
                    messages = new List<string> { LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "LoadSaveService.PSMissing") };
                }
                // The warning uses the same checklist-validation title as the plugin condition
                // warnings.
                DialogHelper.ShowValidationWarnings(
                        messageBoxService,
                        LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "Dialog.ChecklistValidation"),
                        messages);
            }
        }

        /// <summary>
        /// Checks the checklist version.
        /// </summary>
        /// <param name="messageBoxService">The message box service.</param>
        private void CheckChecklistVersion(IMessageBoxService messageBoxService)
        {
            // Certificate checks only apply to an active checklist that has a certificate.
            if (_checklistService.HasActiveChecklist && _checklistService.HasCertificate)
            {
                bool hasErrors = false;
                try
                {
                    // check if current certificate is valid
                    hasErrors = !RayCryptLib.Signing.CertificateHelper.ValidateCertificateChain(
                                           new System.Security.Cryptography.X509Certificates.X509Certificate2(LorraVo.Core.ExtensionMethods.RelativeToWorkingDirectory("signing.cer")));
                }
                catch(Exception e)
                {
                    // If validation throws, the warning is shown here. hasErrors stays false so
                    // the same warning is not shown a second time below.
                    hasErrors = false;
                    Log.Debug(LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "LoadSaveService.VerifyCert") + e.Message);

                    DialogHelper.ShowWarning(
                        messageBoxService,
                        LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "LoadSaveService.Version.Error"),
                        LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "LoadSaveService.CertificateInvalid"));
                }

                if (hasErrors)
                {
                    DialogHelper.ShowWarning(
                        messageBoxService,
                        LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "LoadSaveService.Version.Error"),
                        LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "LoadSaveService.CertificateInvalid"));
                }
            }
        }

        /// <summary>
        /// Asks whether the checklist should be signed on save.
        /// </summary>
        /// <param name="messageBoxService">The message box service.</param>
        /// <returns>
        /// True if signing of checklist on save; Otherwise false.
        /// </returns>
        private bool ShowSigningChecklistOnSaveDialog(IMessageBoxService messageBoxService)
        {
            // No prompt and no signing request without an active checklist with a certificate.
            if (!_checklistService.HasActiveChecklist || !_checklistService.HasCertificate) return false;

            // Any override value suppresses the prompt and returns false.
            if (_configurationService.OverrideSignChecklistOnSaving != null) return false;

            bool result = false;

            // The user is asked only when SignChecklistOnSaving is off. When it is on, this method
            // returns false. True results only from a Yes answer.
            if (!_configurationService.SignChecklistOnSaving)
            {
                // The initializer replaces the constructor's OK button with Yes/No and sets
                // explicit captions.
                MessageBoxTextData msgbox = new MessageBoxTextData(
                    LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "Dialog.SaveChecklist.SignChecksheetOnSaving"),
                    MessageBoxImage.Asterisk,
                    MessageBoxButton.OK)
                    {
                        Buttons = MessageBoxButton.YesNo,
                        Title = LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "DefaultDialogTitle"),
                        Type = MessageBoxImage.Asterisk,
                        More = null,
                        YesCaption = LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "Yes"),
                        NoCaption = LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "No")
                    };

                result = (messageBoxService.Show(msgbox) == MessageBoxResult.Yes);
            }

            return result;
        }

        /// <summary>
        /// Gets the load save directory.
        /// </summary>
        /// <returns>The last open folder if it exists; otherwise an empty string.</returns>
        private string GetWorkingLoadSaveDirectory()
        {
            // Falls back to an empty string when LastOpenFolder does not exist.
            string result = string.Empty;
            if (ZlpIOHelper.DirectoryExists(_configurationService.LastOpenFolder))
                result = _configurationService.LastOpenFolder;

            return (result);
        }

        #endregion
    }
}

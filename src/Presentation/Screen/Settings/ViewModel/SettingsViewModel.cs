/*
 * Binds the settings screen to a set of shared services: configuration, signing key pairs,
 * cryptography, report profiles and the checklist service. Most property setters write straight
 * into those services, and the services track their own dirty state, so the view model mainly
 * forwards values and raises change notifications for the properties that depend on them. Pending
 * edits are saved as one background job when the user accepts or agrees on leaving the screen.
 * They are discarded through each service's DiscardChanges when the user cancels or declines.
 * OnReady must run before most members are used, because it sets the application reference and
 * loads the virtual machine editor. Accepting a new language can restart the process, and license
 * checks decide whether a tab request shows the license dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using LorraVo.Core;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Core.Services.Configuration;
using LorraVo.Core.Services.Languages;
using LorraVo.Core.Services.Licensing;
using LorraVo.Core.Services.Report;
using LorraVo.Core.Services.Report.Enums;
using LorraVo.Core.Services.Security;
using LorraVo.Data;
using LorraVo.Languages;
using LorraVo.License;
using LorraVo.Messaging;
using LorraVo.Plugins;
using LorraVo.Presentation.Controls.LicenseDetailsControl;
using LorraVo.Presentation.Screen.Settings.View;
using LorraVo.Services.Dialogs;
using LorraVo.Services.RecentFile;
using Calsafen.RaySuite.Common.Controls.ModalWindow;
using Calsafen.RaySuite.Common.Controls.Specialized.VirtualMachines.ViewModel;
using Calsafen.RaySuite.Common.Core.Services;
using Calsafen.RaySuite.Common.License.Controls;
using Calsafen.RaySuite.Common.License.Enums;
using Calsafen.RaySuite.Common.Practises.Mvvm;
using Calsafen.RaySuite.Common.PresentationFramework;
using Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox;
using log4net;
using ZetaLongPaths;
using ExtensionMethods = LorraVo.License.ExtensionMethods;

namespace LorraVo.Presentation.Screen.Settings.ViewModel
{
    // ReSharper disable ClassNeverInstantiated.Global
    public class SettingsViewModel : RayViewModel
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (ReportSettingsService));

        /// <summary>
        /// The flags are combined into a single job mode. The existing note in SaveSettings relies
        /// on WaitForCompletion: it makes the job finish before Start returns.
        /// </summary>
        private const JobOptions SaveJobOptions = JobOptions.StatusBarExclusive | JobOptions.DialogExclusive | JobOptions.WaitForCompletion;

        private readonly IConfigurationService _configurationService;
        private readonly IKeyPairService _keyPairService;
        private readonly ICryptoService _cryptoService;
        private readonly IReportSettingsService _reportSettingsService;
        private readonly IChecklistService _checklistService;

        /// <summary>
        /// Filled once in the constructor from the available languages. Language objects are later
        /// compared by reference, so a selected Language must be an item of this collection.
        /// </summary>
        private readonly ObservableCollection<Language> _languages;

        /// <summary>
        /// Holds the RayFlow URL last taken as accepted, first read from configuration in OnReady.
        /// SaveSettingsJob compares against it to decide whether a URL check is needed.
        /// CheckRayFlowUrl falls back to it when the user rejects an unreachable URL.
        /// </summary>
        private string _backupRayFlowUrl;
        /// <summary>
        /// Stays null until OnReady sets it. Commands and handlers that use it must not run before
        /// the screen is ready.
        /// </summary>
        private LorraVoApplication _objApp;
        /// <summary>
        /// Baseline language as last saved. AcceptCommand compares it with _language to detect a
        /// language change and renews it after each save.
        /// </summary>
        private Language _selectedLanguage;
        /// <summary>
        /// Tab index, kept as an int so it can be compared with the SettingsTab enum values after a
        /// cast.
        /// </summary>
        private int _selectedTab;

        private VirtualMachinesEditorViewModel _virtualMachines;
        /// <summary>
        /// The language chosen in the UI but not yet accepted. Null until the Language getter or
        /// setter fills it.
        /// </summary>
        private Language _language;

        /// <summary>
        /// Each command field is created on first read of its property and reused afterwards, so
        /// bindings always receive the same command instance.
        /// </summary>
        private ICommand _createKeyPairProfile;
        private ICommand _deleteKeyPairProfile;
        private ICommand _setKeyPairPrivateKey;
        private ICommand _setKeyPairCertificate;
        private ICommand _testKeyPair;
        private ICommand _createReportProfile;
        private ICommand _deleteReportProfile;
        private ICommand _setReportProfileLogoPath;
        private ICommand _setupReportElementFilter;
        private ICommand _setupReportSignees;
        private ICommand _setupReportPageFilter;
        private ICommand _cancelCommand;
        private ICommand _acceptCommand;
        private ICommand _goToUrl;


        #region Command related Stuff

        /// <summary>
        ///     View is now ready
        /// </summary>
        protected override async void OnReady()
        {
            // Calls the base first. Every later line expects the screen to be fully set up.
            base.OnReady();

            // The hosting application must be a LorraVoApplication, because later uses of _objApp do
            // not check for null.
            _objApp = RayScreen.RayApplication as LorraVoApplication;

            // Closing the screen routes to SaveChangesOnChangingScreen, which prompts about
            // unsaved edits. Opening the screen refreshes every binding.
            RayScreen.ScreenClosing += RayScreen_ScreenClosing;
            RayScreen.ScreenOpening += RayScreen_ScreenOpening;

            // If the user already picked a language, it stays the baseline. Otherwise the baseline
            // is the collection item whose name matches the configured name, or null when none
            // matches.
            _selectedLanguage = _language ?? Languages.FirstOrDefault(MatchSelectedLanguage);

            _backupRayFlowUrl = _configurationService.RayFlowUrl;

            // Other parts of the application publish GoToSettingsEvent to open this screen on a
            // chosen tab.
            _objApp.EventAggregator
                .GetEvent<GoToSettingsEvent>()
                .Subscribe(GoToSettingsHandler);

            // Built here rather than in the constructor because it needs the application's message
            // box service, which is only reachable through the ready screen.
            VirtualMachines = new VirtualMachinesEditorViewModel(RayScreen.RayApplication.MessageBoxService);


            // Because OnReady is async void, its caller continues once this await starts.
            // IsMachineAvailable is raised only after the machine list has been loaded.
            await
                VirtualMachines.Load(_objApp.VirtualMachinesConfigurationService);

            RaisePropertyChanged(() => IsMachineAvailable);
        }

        private bool MatchSelectedLanguage(Language language)
        {
            // Matches on the language name stored in configuration.
            return language.LanguageName == _configurationService.SelectedLanguage;
        }

        private void GoToSettingsHandler(GoToSettingsPayLoad payload)
        {
            // The tab index is set before navigating, so the screen opens on the requested tab.
            // The ScreenOpening handler may still redirect the index away from the Plugins tab.
            SelectedTab = payload.SettingsTabIndex;
            _objApp.GoTo(Constants.Ids.Screen.Settings, true);
        }

        public bool IsMachineAvailable
        {
            get { return LicenseHelper.VirtualMachinesEnabled; }
        }

        public int SelectedTab
        {
            get { return _selectedTab; }
            set
            {
                _selectedTab = value;
                RaisePropertyChanged(() => SelectedTab);
            }
        }

        public BasePluginsViewModel PluginsViewModel
        {
            // A new plugins view model is built on every read, so nothing held in it survives
            // between two reads of this property.
            get { return new BasePluginsViewModel(_objApp, false); }
        }

        public bool AllowPluginManagement
        {
            get
            {
                // Plugins can be managed only while no checklist is active.
                return !_checklistService.HasActiveChecklist;
            }
        }

        private void RayScreen_ScreenOpening(Object sender, ScreenOpeningEventArgs e)
        {
            // The Plugins tab cannot stay selected while a checklist is active, so the selection
            // falls back to the Interface tab.
            if (!AllowPluginManagement && SelectedTab == (int)GoToSettingsPayLoad.SettingsTab.Plugins)
            {
                SelectedTab = (int)GoToSettingsPayLoad.SettingsTab.Interface;
            }
            // Every binding is refreshed on each opening, because services and license state may
            // have changed while another screen was shown.
            RaiseAllPropertiesChanged();
        }

        private void RayScreen_ScreenClosing(Object sender, ScreenClosingEventArgs e)
        {
            SaveChangesOnChangingScreen();
        }


        private bool HasAnyConfigurationChanged()
        {
            // Enables the Accept and Cancel commands. The virtual machine editor counts only once
            // it exists, which is from OnReady on.
            return _configurationService.IsDirty
                   || _keyPairService.IsDirty
                   || _reportSettingsService.IsDirty
                   || (VirtualMachines != null && VirtualMachines.IsChanged);
        }

        /// <summary>
        ///     Property to access _languages
        /// </summary>
        public ObservableCollection<Language> Languages
        {
            get { return _languages; }
        }

        /// <summary>
        ///     Property to access VirtualMachines
        /// </summary>
        public VirtualMachinesEditorViewModel VirtualMachines
        {
            get { return _virtualMachines; }
            private set
            {
                _virtualMachines = value;
            }
        }


        /// <summary>
        ///     classic LorraVo Settings things
        /// </summary>
        #region LorraVo Settings

        public Language Language
        {
            // On first read the pending language is set from the baseline. The two then refer to
            // the same object and compare equal in AcceptCommand until the user picks another one.
            get { return _language ?? (_language = _selectedLanguage); }
            set
            {
                _language = value;
                // The name is written into configuration at once, which makes the configuration
                // service dirty. A null value throws here when LanguageName is read.
                _configurationService.SelectedLanguage = _language.LanguageName;
                RaisePropertyChanged(() => Language);
            }
        }

        public string RayFlowUrl
        {
            get { return _configurationService.RayFlowUrl; }
            set
            {
                // Setters of this kind only forward to the configuration service. Saving or
                // discarding happens later as a whole.
                _configurationService.RayFlowUrl = value;
                RaisePropertyChanged(() => RayFlowUrl);
            }
        }

        public bool SuppressMessages
        {
            get { return _configurationService.SuppressMessages; }
            set
            {
                _configurationService.SuppressMessages = value;
                RaisePropertyChanged(() => SuppressMessages);
            }
        }

        public bool ChecklistSigningLicensed
        {
            get { return LicenseHelper.SigningEnabled; }
        }

        public bool IsPluginReadOnlyOverridden
        {
            // A non-null override value in configuration means the setting is fixed from outside.
            // The view uses these flags to show that the value is overridden.
            get { return _configurationService.OverridePlugInElementsReadonly != null; }
        }

        public bool IsRejectUnsignedChecklistOverridden
        {
            get { return _configurationService.OverrideRejectUnsignedChecklist != null; }
        }

        public bool IsRejectUntrustedCertificateOverridden
        {
            get { return _configurationService.OverrideRejectUntrustedCertificates != null; }
        }

        public bool AnimationSwitch
        {
            get { return _configurationService.AnimationsEnabled; }
            set
            {
                _configurationService.AnimationsEnabled = value;
                RaisePropertyChanged(() => AnimationSwitch);
            }
        }

        public bool RecentSwitch
        {
            get { return _configurationService.RecentVisible; }
            set
            {
                _configurationService.RecentVisible = value;
                RaisePropertyChanged(() => RecentSwitch);
            }
        }

        public bool PluginReadonly
        {
            get { return _configurationService.PlugInElementsReadonly; }
            set
            {
                _configurationService.PlugInElementsReadonly = value;
                RaisePropertyChanged(() => PluginReadonly);
            }
        }

        public bool SignChecklistOnSaving
        {
            get { return _configurationService.SignChecklistOnSaving; }
            set
            {
                _configurationService.SignChecklistOnSaving = value;
                RaisePropertyChanged(() => SignChecklistOnSaving);
            }
        }

        public bool IsSignChecklistOnSavingEnabled
        {
            // Signing on save can only be switched on when a key pair profile is loaded.
            get { return _keyPairService.CurrentProfile != null; }
        }

        public bool RejectUnsignedChecklist
        {
            get { return _configurationService.RejectUnsignedChecklist; }
            set
            {
                _configurationService.RejectUnsignedChecklist = value;
                RaisePropertyChanged(() => RejectUnsignedChecklist);
            }
        }

        public bool IsRejectUnsignedChecklistEnabled
        {
            // Always true, so the checkbox for this setting is always enabled, and the same holds
            // for the certificate setting below.
            get { return true; }
        }

        public bool RejectUntrustedCertificates
        {
            get { return _configurationService.RejectUntrustedCertificates; }
            set
            {
                _configurationService.RejectUntrustedCertificates = value;
                RaisePropertyChanged(() => RejectUntrustedCertificates);
            }
        }

        public bool IsRejectUntrustedCertificatesEnabled
        {
            get { return true; }
        }

        private void UpdateSigningSettingsViewProperties()
        {
            // Raised together after any change of profile, key file or certificate file, because
            // all these values are read from the current profile.
            RaisePropertyChanged(() => KeyPairProfile);
            RaisePropertyChanged(() => KeyPairDescription);
            RaisePropertyChanged(() => CertificateDn);
            RaisePropertyChanged(() => IsSignChecklistOnSavingEnabled);
            RaisePropertyChanged(() => SignChecklistOnSaving);
            RaisePropertyChanged(() => HasPrivateKey);
            RaisePropertyChanged(() => HasCertificateValidChain);
        }

        #endregion

        #region Signing Settings

        public List<string> KeyPairProfiles
        {
            get { return _keyPairService.ProfileNames; }
        }


        //shows the current profile
        public string KeyPairProfile
        {
            get { return _keyPairService.CurrentProfileName; }
            set
            {
                try
                {
                    // Null and the name already loaded are ignored, so rebinding the same value
                    // does not reload the profile.
                    if (value != KeyPairProfile && value != null)
                    {
                        _keyPairService.LoadProfile(value);
                    }
                }
                catch (Exception ex)
                {
                    // A load failure is reported with the exception message appended to the
                    // localized text. The previous profile remains whatever the service kept.
                    DialogHelper.ShowError(_objApp.MessageBoxService,
                        Localization.Localization.Message_Error,
                        Localization.Localization.Settings_SigningSettings_SigningProfileCannotLoad + ex.Message);
                }
                // The signing properties are refreshed even after a failed load, so the view shows
                // the service's real state.
                UpdateSigningSettingsViewProperties();
            }
        }


        public string KeyPairDescription
        {
            get { return _keyPairService.Description; }
            set
            {
                // Returns early when the value is unchanged, so no needless change notification is
                // raised.
                if (_keyPairService.Description == value) { return;}
                _keyPairService.Description = value;
                RaisePropertyChanged(() => KeyPairDescription);

            }
        }

        public string CertificateDn
        {
            get
            {
                // Without a certificate file on disk, a hint text is shown in place of a subject
                // name.
                if (!HasCertificate)
                {
                    return Localization.Localization.Settings_SigningSettings_CertificateHint;
                }
                try
                {
                    // The certificate is loaded from the file path of the current profile, and its
                    // subject distinguished name is shown.
                    var certificateInfo = new X509Certificate2(_keyPairService.CurrentProfile.CertificateFullName());
                    return certificateInfo.SubjectName.Name;
                }
                catch(Exception ex)
                {
                    // Any load failure is only logged at debug level, and the view shows the
                    // invalid-path hint.
                    Logger.Debug(Localization.Localization.Settings_SigningSettings_CertificateCannotLoad + ex.Message);
                    return Localization.Localization.Settings_SigningHintInvalidPath;
                }
            }
        }

        public bool HasCertificateValidChain
        {
            get
            {
                // The crypto service is asked about the chain only when the certificate file
                // exists, because the && stops at a missing file.
                return HasCertificate && _cryptoService.HasCertificateValidChain(_keyPairService.CurrentProfile.CertificateFullName());
            }
        }

        /// <summary>
        /// True only when the private key file named by the current profile exists on disk.
        /// </summary>
        public bool HasPrivateKey { get { return ZlpIOHelper.FileExists(_keyPairService.CurrentProfile.PrivateKeyFullName()); } }

        private bool HasCertificate { get { return ZlpIOHelper.FileExists(_keyPairService.CurrentProfile.CertificateFullName()); } }


        public ICommand CreateKeyPairProfile
        {
            get
            {
                return _createKeyPairProfile ??
                       (_createKeyPairProfile =
                           new RelayCommand((o) =>
                           {
                               // The validator accepts any non-OK answer, so Cancel still works.
                               // With OK it requires non-empty text, so an empty name cannot be
                               // confirmed.
                               var name =
                                   DialogHelper.GetTextInput(
                                       _objApp.MessageBoxService,
                                       Localization.Localization.Message_Title_SigningProfile,
                                       Localization.Localization.Message_SigningProfileHint,
                                       string.Empty,
                                       (r, s) => r != MessageBoxResult.OK || !string.IsNullOrEmpty(s));

                               // A null or empty name means the dialog was cancelled, and nothing
                               // is created.
                               if (!name.IsNullOrEmpty())
                               {
                                    try
                                    {
                                        _keyPairService.CreateProfile(name);
                                        // The list is raised first, so the combo box holds the new
                                        // name when the KeyPairProfile setter selects and loads it.
                                        RaisePropertyChanged(() => KeyPairProfiles);
                                        KeyPairProfile = name;
                                        UpdateSigningSettingsViewProperties();
                                    }
                                    catch(Exception ex)
                                    {
                                        // Any exception from creating or loading the new profile
                                        // is shown with its message, and the list of profiles is
                                        // left as the service holds it.
                                        DialogHelper.ShowError(
                                            _objApp.MessageBoxService,
                                            Localization.Localization.Message_Error,
                                            ex.Message);
                                    }
                               }
                           }));
            }
        }

        public ICommand DeleteKeyPairProfile
        {
            get
            {
                // Enabled only while a profile is loaded. Unlike deleting a report profile, no
                // confirmation is asked first.
                return _deleteKeyPairProfile ??
                       (_deleteKeyPairProfile =
                           new RelayCommand((o) =>
                           {
                               // Removes the profile that is loaded now.
                               _keyPairService.RemoveProfile(KeyPairProfile);
                               // When profiles remain, the first one is selected through the
                               // setter, which also loads it. When none remain, the selection is
                               // whatever the service reports after removal.
                               if (!_keyPairService.ProfileNames.IsNullOrEmpty())
                               {
                                   KeyPairProfile = _keyPairService.ProfileNames.First();
                               }
                               RaisePropertyChanged(() => KeyPairProfiles);
                               UpdateSigningSettingsViewProperties();
                           },
                               x => !KeyPairProfile.IsNullOrEmpty()));
            }
        }

        public ICommand SetKeyPairPrivateKey
        {
            get
            {
                return _setKeyPairPrivateKey ??
                       (_setKeyPairPrivateKey =
                           new RelayCommand((o) =>
                           {
                               // FilterIndex is one-based in this dialog, so 1 preselects the
                               // first filter. Only one file can be chosen.
                               var openFileDialog = new OpenFileDialog()
                               {
                                   Filter = Localization.Localization.Message_FilterPrivateKey,
                                   FilterIndex = 1,
                                   Multiselect = false,
                                   Title = Localization.Localization.Message_Title_ChoosePrivateKeyFile
                               };
                               // ShowDialog returns a nullable bool, and only true means the user
                               // confirmed a file.
                               if (openFileDialog.ShowDialog() == true)
                               {
                                   try
                                   {
                                        // The service may reject the chosen file by throwing. The
                                        // error is then shown, and the signing properties are not
                                        // refreshed.
                                        _keyPairService.PrivateKeyPath = openFileDialog.FileName;
                                        UpdateSigningSettingsViewProperties();
                                   }
                                   catch (Exception ex)
                                   {
                                       DialogHelper.ShowError(_objApp.MessageBoxService,
                                           Localization.Localization.Message_Error,
                                           ex.Message);
                                   }

                               }
                           },
                               x => !KeyPairProfile.IsNullOrEmpty()));
            }
        }

        public ICommand SetKeyPairCertificate
        {
            get
            {
                return _setKeyPairCertificate ??
                       (_setKeyPairCertificate =
                           new RelayCommand((o) =>
                           {
                               var openFileDialog = new OpenFileDialog()
                               {
                                   Filter = Localization.Localization.Message_FilterCertificate,
                                   FilterIndex = 1,
                                   Multiselect = false,
                                   Title = Localization.Localization.Message_Title_ChooseCertificateFile
                               };
                               if (openFileDialog.ShowDialog() == true)
                               {
                                   try
                                   {
                                       _keyPairService.CertificatePath = openFileDialog.FileName;
                                       UpdateSigningSettingsViewProperties();
                                   }
                                   catch (Exception ex)
                                   {
                                       DialogHelper.ShowError(_objApp.MessageBoxService,
                                            Localization.Localization.Message_Error,
                                            ex.Message);
                                   }
                               }
                           },
                               x => !KeyPairProfile.IsNullOrEmpty()));
            }
        }

        public  ICommand TestKeyPair
        {
            get
            {
                return _testKeyPair ??
                       (_testKeyPair =
                           new RelayCommand((o) =>
                           {
                               // A null password means the dialog was cancelled, and then no test
                               // runs.
                               var password =
                                   DialogHelper.GetPasswordInput(
                                       _objApp.MessageBoxService,
                                       Localization.Localization.Message_Title_PasswordRequired,
                                       Localization.Localization.Message_PrivateKeyPasswordHint);

                               if (password != null)
                               {
                                   string returnMessage;
                                   try
                                   {
                                       // Both files are read as text and passed to the crypto
                                       // service together with the password.
                                       var certificate =
                                           ZlpIOHelper.ReadAllText(_keyPairService.CurrentProfile.CertificateFullName());
                                       var privateKey =
                                           ZlpIOHelper.ReadAllText(_keyPairService.CurrentProfile.PrivateKeyFullName());
                                       // The crypto service returns an error text. A null or empty
                                       // result counts as a valid pair in the message shown below.
                                       returnMessage = _cryptoService.IsValidKeyPair(certificate, privateKey, password);
                                   }
                                   catch (DecoderFallbackException fallbackException)
                                   {
                                       // DecoderFallbackException is caught before the general
                                       // handler because a catch for a base type placed first
                                       // would swallow it. It covers file content that cannot be
                                       // decoded as text.
                                       Logger.Debug(Localization.Localization.Message_PrivateKeyCorrupt);
                                       returnMessage = Localization.Localization.Message_PrivateKeyFailed + fallbackException.Message;
                                   }
                                   catch (Exception ex)
                                   {
                                       Logger.Debug(Localization.Localization.Message_PrivateKeyProcessingFailed, ex);
                                       returnMessage = Localization.Localization.Message_PrivateKeyFailed + ex.Message;
                                   }

                                   // A single information dialog reports every outcome: success
                                   // text when no message came back, otherwise the failure
                                   // message.
                                   DialogHelper.ShowInformation(_objApp.MessageBoxService,
                                       Localization.Localization.Message_Title_TestResult,
                                       returnMessage.IsNullOrEmpty() ? Localization.Localization.Message_KeyPairsSeemsValid : returnMessage);
                               }
                           },
                               x => HasPrivateKey && HasCertificate));
            }
        }
        #endregion

        #region Report-Settings

        public List<string> ReportProfileNames
        {
            get { return _reportSettingsService.AllProfileNames; }
        }

        //shows the current Profile
        public string SelectedReportProfileName
        {
            get { return _reportSettingsService.ActiveProfileName; }
            set
            {
                // Unchanged names return at once. Otherwise the active profile switches, and the
                // listed properties that are read from it are raised again.
                if (_reportSettingsService.ActiveProfileName == value) { return; }
                _reportSettingsService.ActiveProfileName = value;
                RaisePropertyChanged(() => ReportProfileDescription);
                RaisePropertyChanged(() => ReportExportType);
                RaisePropertyChanged(() => EnablePageSize);
                RaisePropertyChanged(() => ReportProfilePageSize);
                RaisePropertyChanged(() => ReportProfileHtmlPageWidth);
                RaisePropertyChanged(() => ReportProfileFontSize);
                RaisePropertyChanged(() => ReportProfileLogoPath);

            }
        }

        public ReportProfile CurrentReportProfile
        {
            get { return _reportSettingsService.CurrentReportProfile; }
        }

        public string ReportProfileDescription
        {
            get { return _reportSettingsService.ProfileDescription; }
            set
            {
                if (_reportSettingsService.ProfileDescription == value) { return; }
                _reportSettingsService.ProfileDescription = value;
                RaisePropertyChanged(() => ReportProfileDescription);
            }
        }

        public string ReportExportType
        {
            // The enum is shown as display text. The setter maps the text back through the
            // matching FromString extension.
            get { return _reportSettingsService.ProfileExportType.ToText();}
            set
            {
                if (_reportSettingsService.ProfileExportType.ToText() == value) { return; }
                // Only the text changes when the type stays the same, so the early return above
                // avoids converting equal values.
                var type = value.ExportTypeFromString();
                _reportSettingsService.ProfileExportType = type;
                RaisePropertyChanged(() => ReportExportType);
                RaisePropertyChanged(() => EnablePageSize);
            }
        }

        public bool EnablePageSize
        {
            // False when no profile is active and for HTML exports. The enum is written with its
            // namespace because inside this class the bare name ReportExportType in an expression
            // refers to the string property.
            get { return CurrentReportProfile != null ? CurrentReportProfile.ProfileExportType != LorraVo.Core.Services.Report.Enums.ReportExportType.Html : false; }
        }


        /// <summary>
        /// Lists the display text of every enum value in declaration order. The list is rebuilt on
        /// each read, and the same holds for the page size and font size lists below.
        /// </summary>
        public List<string> ReportExportTypes { get { return Enum.GetValues(typeof(ReportExportType)).Cast<ReportExportType>().Select(value => value.ToText()).ToList(); } }

        public string ReportProfilePageSize
        {
            get { return _reportSettingsService.ReportPageSize.ToText();}
            set
            {
                if (_reportSettingsService.ReportPageSize.ToText() == value) { return; }
                var type = value.ReportPageSizeFromString();
                _reportSettingsService.ReportPageSize = type;
                RaisePropertyChanged(() => ReportProfilePageSize);
            }
        }

        public List<string> ReportProfilePageSizes { get { return Enum.GetValues(typeof (ReportPageSize)).Cast<ReportPageSize>().Select(value => value.ToText()).ToList(); } }

        public string ReportProfileHtmlPageWidth
        {
            // The invariant culture is used both ways, so a width of 12.5 is shown and parsed as
            // "12.5" whatever the UI culture is.
            get { return _reportSettingsService.HtmlPageWidth.ToString(CultureInfo.InvariantCulture); }
            set
            {
                // float.Parse throws on text that is not a number, and then the service value
                // stays unchanged. Unlike the other setters, there is no early return for an equal
                // value.
                _reportSettingsService.HtmlPageWidth = float.Parse(value, CultureInfo.InvariantCulture);
                RaisePropertyChanged(() => ReportProfileHtmlPageWidth);
            }
        }

        public string ReportProfileFontSize
        {
            get { return _reportSettingsService.ReportFontSize.ToText(); }
            set
            {
                if (_reportSettingsService.ReportFontSize.ToText() == value) { return; }
                var type = value.ReportFontSizeFromString();
                _reportSettingsService.ReportFontSize = type;
                RaisePropertyChanged(() => ReportProfileFontSize);
            }
        }

        public List<string> ReportProfileFontSizes { get { return Enum.GetValues(typeof (ReportFontSize)).Cast<ReportFontSize>().Select(value => value.ToText()).ToList(); } }

        public string ReportProfileLogoPath
        {
            get { return _reportSettingsService.ProfileLogoPath; }
            set
            {
                if (_reportSettingsService.ProfileLogoPath == value) { return; }
                _reportSettingsService.ProfileLogoPath = value;
                RaisePropertyChanged(() => ReportProfileLogoPath);
            }
        }

        public bool IsSummaryPageEnabled
        {
            get { return _reportSettingsService.IsSummaryPageEnabled; }
            set
            {
                if (_reportSettingsService.IsSummaryPageEnabled == value) { return; }
                _reportSettingsService.IsSummaryPageEnabled = value;
                RaisePropertyChanged(() => IsSummaryPageEnabled);
                RaisePropertyChanged(() => IsEmptyPageEnabled);
                RaisePropertyChanged(() => AreSummaryAndProtocolPagesActive);
            }
        }

        public bool IsEmptyPageEnabled
        {
            // The empty page counts as enabled only while summary and protocol pages are both
            // active. The summary and protocol setters raise this property for that reason.
            get { return _reportSettingsService.IsEmptyPageEnabled && _reportSettingsService.AreSummaryAndProtocolPagesActive; }
            set
            {
                // The comparison uses the raw service flag, not the combined getter. A stored flag
                // can therefore change even while it is hidden by the page state.
                if (_reportSettingsService.IsEmptyPageEnabled == value) { return; }
                _reportSettingsService.IsEmptyPageEnabled = value;
                RaisePropertyChanged(() => IsEmptyPageEnabled);
            }
        }

        public bool IsProtocolPageEnabled
        {
            get { return _reportSettingsService.IsProtocolPageEnabled; }
            set
            {
                if (_reportSettingsService.IsProtocolPageEnabled == value) { return; }
                _reportSettingsService.IsProtocolPageEnabled = value;
                RaisePropertyChanged(() => IsProtocolPageEnabled);
                RaisePropertyChanged(() => IsEmptyPageEnabled);
                RaisePropertyChanged(() => AreSummaryAndProtocolPagesActive);
            }
        }

        public bool AreSummaryAndProtocolPagesActive
        {
            get { return _reportSettingsService.AreSummaryAndProtocolPagesActive; }
        }

        public List<string> SigneesCountList
        {
            // Both signee lists hold the same texts. They are separate properties so the summary
            // and protocol selectors bind to separate list instances.
            get { return Enum.GetValues(typeof(ReportSigneesCount)).Cast<ReportSigneesCount>().Select(value => value.ToText()).ToList(); }
        }

        public List<string> ProtocolSigneesCountList
        {
            get { return Enum.GetValues(typeof(ReportSigneesCount)).Cast<ReportSigneesCount>().Select(value => value.ToText()).ToList(); }
        }


        public string SelectedSummarySigneesCount
        {
            get { return _reportSettingsService.SummarySigneesCount.ToText(); }
            set
            {
                if (_reportSettingsService.SummarySigneesCount.ToText() == value) { return; }
                // After the count changes, the enabled state of the second and third signee inputs
                // is raised, because both depend on the count.
                var type = value.ReportSigneesCountFromString();
                _reportSettingsService.SummarySigneesCount = type;
                RaisePropertyChanged(() => SelectedSummarySigneesCount);
                RaisePropertyChanged(() => SummarySignee2Enabled);
                RaisePropertyChanged(() => SummarySignee3Enabled);
            }
        }

        public string SelectedProtocolSigneesCount
        {
            get { return _reportSettingsService.ProtocolSigneesCount.ToText(); }
            set
            {
                if (_reportSettingsService.ProtocolSigneesCount.ToText() == value) { return; }
                var type = value.ReportSigneesCountFromString();
                _reportSettingsService.ProtocolSigneesCount = type;
                RaisePropertyChanged(() => SelectedProtocolSigneesCount);
                RaisePropertyChanged(() => ProtocolSignee2Enabled);
                RaisePropertyChanged(() => ProtocolSignee3Enabled);
            }
        }


        public bool ShowSummaryPageSignatures
        {
            get { return CurrentReportProfile.ShowSummaryPageSignatures; }
            set
            {
                // Writes to the profile object directly rather than through the service, and
                // raises only the dependent signee flags.
                CurrentReportProfile.ShowSummaryPageSignatures = value;
                RaisePropertyChanged(() => SummarySignee2Enabled);
                RaisePropertyChanged(() => SummarySignee3Enabled);
            }
        }

        public bool ShowProtocolPageSignatures
        {
            get { return CurrentReportProfile.ShowProtocolPageSignatures; }
            set
            {
                CurrentReportProfile.ShowProtocolPageSignatures = value;
                RaisePropertyChanged(() => ProtocolSignee2Enabled);
                RaisePropertyChanged(() => ProtocolSignee3Enabled);
            }
        }

        public bool SummarySignee2Enabled
        {
            // Relies on enum order. With the count set to Two, signee 2 is enabled and signee 3 is
            // not; with Three, both are enabled. Hidden signatures disable both.
            get { return CurrentReportProfile.ShowSummaryPageSignatures && CurrentReportProfile.SummarySigneesCount >= ReportSigneesCount.Two; }
        }

        public bool SummarySignee3Enabled
        {
            get { return CurrentReportProfile.ShowSummaryPageSignatures && CurrentReportProfile.SummarySigneesCount >= ReportSigneesCount.Three; }
        }

        public bool ProtocolSignee2Enabled
        {
            get { return CurrentReportProfile.ShowProtocolPageSignatures && CurrentReportProfile.ProtocolSigneesCount >= ReportSigneesCount.Two; }
        }

        public bool ProtocolSignee3Enabled
        {
            get { return CurrentReportProfile.ShowProtocolPageSignatures && CurrentReportProfile.ProtocolSigneesCount >= ReportSigneesCount.Three; }
        }

        public ICommand CreateReportProfile
        {
            get
            {
                return _createReportProfile ??
                       (_createReportProfile =
                           new RelayCommand(o =>
                           {
                               // Uses the same dialog validator as signing profiles: an empty name
                               // cannot be confirmed with OK.
                               var name =
                                   DialogHelper.GetTextInput(
                                       _objApp.MessageBoxService,
                                       Localization.Localization.Message_Title_ReportProfile,
                                       Localization.Localization.Message_ReportProfileHint,
                                       string.Empty,
                                       (r, s) => r != MessageBoxResult.OK || !string.IsNullOrEmpty(s));

                               if (!name.IsNullOrEmpty())
                               {
                                   try
                                   {
                                       // If creation throws, the selection is not changed and the
                                       // error message is shown.
                                       _reportSettingsService.CreateProfile(name);
                                       // The setter does not raise SelectedReportProfileName,
                                       // hence the explicit raise below, after the list that holds it.
                                       SelectedReportProfileName = name;
                                       RaisePropertyChanged(() => ReportProfileNames);
                                       RaisePropertyChanged(() => SelectedReportProfileName);
                                   }
                                   catch (Exception ex)
                                   {
                                       DialogHelper.ShowError(
                                           _objApp.MessageBoxService,
                                           Localization.Localization.Message_Error,
                                           ex.Message);
                                   }
                               }
                           }));
            }
        }

        public ICommand DeleteReportProfile
        {
            get
            {
                // Enabled only while more than one profile exists, so the last report profile can
                // never be deleted and First below always finds an item.
                return _deleteReportProfile ??
                       (_deleteReportProfile =
                           new RelayCommand(o =>
                           {
                               var messageResult = DialogHelper.ShowConfirmation(
                                   _objApp.MessageBoxService, 
                                   Localization.Localization.Message_Delete_Title,
                                   Localization.Localization.Message_Delete_Message);
                               if (messageResult == MessageBoxResult.Yes)
                               {
                                   // Runs only after the user answered Yes in the confirmation
                                   // dialog.
                                   _reportSettingsService.RemoveProfile(SelectedReportProfileName);
                                   SelectedReportProfileName = ReportProfileNames.First();
                                   // The service has already made the first profile active, so the
                                   // setter above returned early without raising the description.
                                   RaisePropertyChanged(() => ReportProfileDescription);
                                   RaisePropertyChanged(() => SelectedReportProfileName);
                                   RaisePropertyChanged(() => ReportProfileNames);
                               }
                           },
                               x => ReportProfileNames.Count > 1));
            }
        }

        public ICommand SetReportProfileLogoPath
        {
            get
            {
                return _setReportProfileLogoPath ??
                       (_setReportProfileLogoPath =
                           new RelayCommand(o =>
                           {
                               Logger.Debug(Localization.Localization.Message_LogoPath_Debug);

                               // The dialog starts in the last opened folder only when that folder
                               // still exists. Otherwise the dialog's default folder is used.
                               string folder = string.Empty;
                               if (ZlpIOHelper.DirectoryExists(_configurationService.LastOpenFolder))
                               {
                                   folder = _configurationService.LastOpenFolder;
                               }

                               var openFileDialog = new OpenFileDialog
                               {
                                   Filter = Localization.Localization.Message_LogoPath_Filter,
                                   FilterIndex = 1,
                                   Multiselect = false,
                                   Title = Localization.Localization.Message_LogoPath_Title,
                                   InitialDirectory = folder
                               };
                               if (openFileDialog.ShowDialog() == true)
                               {
                                   // The file is checked again after the dialog, and a missing
                                   // file is logged and shown as a FileNotFoundException.
                                   if (!ZlpIOHelper.FileExists(openFileDialog.FileName))
                                   {
                                       var ex = new FileNotFoundException(openFileDialog.FileName);
                                       Logger.Error(ex);
                                       _objApp.MessageBoxService.ShowErrorMessage(ex);
                                       return;
                                   }

                                   // The allowed size comes from the service. For a maximum of 100
                                   // in height, a logo 120 pixels high is rejected even when its
                                   // width fits.
                                   var maxWidth = _reportSettingsService.MaxLogoWidth;
                                   var maxHeigth = _reportSettingsService.MaxLogoHeight;
                                   try
                                   {
                                       // The bitmap is only loaded to read its size. The using
                                       // declaration disposes it when the try block ends, which
                                       // releases the file before any handler runs.
                                       using var img = new System.Drawing.Bitmap(openFileDialog.FileName);
                                       if (img.Height > maxHeigth || img.Width > maxWidth)
                                       {
                                           throw new FileFormatException(
                                               string.Format(Localization.Localization.Image_HxW_Allowed, maxHeigth, maxWidth));
                                       }

                                       _reportSettingsService.ProfileLogoPath = openFileDialog.FileName;

                                       RaisePropertyChanged(() => ReportProfileLogoPath);
                                   }
                                   catch (FileFormatException ex)
                                   {
                                       var message =
                                           string.Format(Localization.Localization.Image_LogoHeightWidth_ProblemFile, openFileDialog.FileName, ex.Message);
                                       Logger.Debug(message);
                                       _objApp.MessageBoxService.ShowErrorMessage(message);
                                   }
                                   catch
                                   {
                                       // This handler catches any other failure, such as a file
                                       // that cannot be read as an image, and reports it as an
                                       // unrecognized format.
                                       var message = string.Format(Localization.Localization.Image_RecognizeFormat_Problem, openFileDialog.FileName);
                                       Logger.Debug(message);
                                       _objApp.MessageBoxService.ShowErrorMessage(message);
                                   }
                               }
                           }));
            }
        }

        private RelayCommand _clearRecentListCommand;
        public RelayCommand ClearRecentListCommand
        {
            get
            {
                return _clearRecentListCommand ?? (_clearRecentListCommand = new RelayCommand(x =>
                {
                    // An empty recent list needs no prompt. The command's CanExecute uses the same
                    // check, so the button is disabled in that case.
                    if (!RecentFileService.Instance.RecentFiles.Any())
                        return;

                    var messageResult = RayScreen.RayApplication.MessageBoxService.Show(
                new MessageBoxTextData(
                    Localization.Localization.Message_Clearrecent_Question,
                    MessageBoxImage.Question,
                    MessageBoxButton.YesNoCancel)
                {
                    YesCaption = Localization.Localization.ButtonCaption_Yes,
                    NoCaption = Localization.Localization.ButtonCaption_No,
                    CancelCaption = Localization.Localization.ButtonCaption_Cancel
                });

                    // Only Yes clears the list. No, Cancel and closing the dialog all keep it.
                    if (messageResult != MessageBoxResult.Yes)
                        return;

                    // The list is cleared only when the instance is the concrete
                    // RecentFileService. Any other implementation is left untouched.
                    var service = RecentFileService.Instance as RecentFileService;
                    if (service != null)
                    {
                        service.ClearRecentList();
                    }
                }, x => RecentFileService.Instance.RecentFiles.Any()));
            }
        }

        public ICommand SetupReportElementFilter
        {
            get
            {
                return _setupReportElementFilter ??
                       (_setupReportElementFilter = new RelayCommand(o =>
                           {
                               // The dialog uses this view model as its DataContext. Its edits go
                               // into the same report service and are saved or discarded with the
                               // other settings.
                               var window = new ReportProfileElementFilterView
                               {
                                   DataContext = this,
                                   ResizeMode = ResizeMode.NoResize
                               };

                               window.ShowDialog();
                           }));
            }
        }

        public ICommand SetupReportSignees
        {
            get
            {
                return _setupReportSignees ??
                       (_setupReportSignees = new RelayCommand(o =>
                           {
                               var window = new ReportProfileSigneesView
                               {
                                   DataContext = this,
                                   ResizeMode = ResizeMode.NoResize
                               };

                               window.ShowDialog();
                           }));
            }
        }

        public ICommand SetupReportPageFilter
        {
            get
            {
                return _setupReportPageFilter ??
                       (_setupReportPageFilter = new RelayCommand(o =>
                           {
                               var window = new ReportProfilePageFilterView
                               {
                                   DataContext = this,
                                   ResizeMode = ResizeMode.NoResize
                               };

                               window.ShowDialog();
                           }));
            }
        }
        #endregion

        #region General

        public ICommand CancelCommand
        {
            get
            {
                // Cancel is enabled only when something changed, and it throws away the pending
                // edits of every service.
                return _cancelCommand ?? (
                    _cancelCommand = new RelayCommand(o => { ReloadSettings(); }, x => HasAnyConfigurationChanged()));
            }
        }

        public ICommand AcceptCommand
        {
            get
            {
                return _acceptCommand ?? (
                    _acceptCommand = new RelayCommand(o =>
                        {
                            MessageBoxResult userHasAnsweredNewLanguageConfirmDialog =
                                MessageBoxResult.No;

                            // The chosen language is compared with the baseline captured in
                            // OnReady and renewed on each accept. The prompt comes before saving so the answer is known, but
                            // the new language is saved whatever the answer.
                            if (_selectedLanguage != _language)
                            {
                                userHasAnsweredNewLanguageConfirmDialog = RayScreen.RayApplication.MessageBoxService
                                    .Show(new MessageBoxTextData(Localization.Localization.Settings_General_LanguageWarning,
                                        MessageBoxImage.Asterisk, MessageBoxButton.YesNo)
                                    {
                                        YesCaption = Localization.Localization.ButtonCaption_Yes,
                                        NoCaption = Localization.Localization.ButtonCaption_No
                                    });
                            }

                            SaveSettings();
                            _selectedLanguage = _language;

                            // A restart follows only when the user agreed in the language prompt.
                            // The settings were saved above either way.
                            if (userHasAnsweredNewLanguageConfirmDialog == MessageBoxResult.Yes)
                            {
                                //check if the checklist has unsaved changes that should be saved
                                if (_checklistService.IsDirty)
                                {
                                    var message = Localization.Localization.Settings_General_SaveChecklistOnLanguageChange;
                                    var messageResult = RayScreen.RayApplication.MessageBoxService.Show(
                                    new MessageBoxTextData(message, MessageBoxImage.Exclamation, MessageBoxButton.YesNoCancel));

                                    // Cancel stops before the restart, but the new settings are
                                    // already saved and the language applies at the next start.
                                    if(messageResult == MessageBoxResult.Cancel)
                                        return;

                                    // Yes saves the open checklist through the application's own
                                    // save command before the restart. No restarts without saving
                                    // it.
                                    if (messageResult == MessageBoxResult.Yes)
                                        (RayScreen.RayApplication as LorraVoApplication).SaveCommand.Execute(null);
                                }                           

                                // Restarting is how the new language takes effect in this code.
                                RestartLorraVo();
                            }
                        }, x => HasAnyConfigurationChanged()));
            }
        }

        public ICommand GoToUrl
        {
            get
            {
                // The URL is normalized by PrefixHttp and opened with the shell. On modern .NET,
                // Process.Start does not use the shell by default, so without UseShellExecute a
                // URL would not open.
                return _goToUrl ??
                       (_goToUrl =
                           new RelayCommand(x => { Process.Start(new ProcessStartInfo(PrefixHttp(RayFlowUrl)) { UseShellExecute = true }); },
                               y => !string.IsNullOrEmpty(_configurationService.RayFlowUrl)));
            }
        }

        public void SaveChangesOnChangingScreen()
        {
            // Without changes, leaving the screen shows no prompt.
            if (HasAnyConfigurationChanged())
            {
                var messageResult = _objApp.MessageBoxService.Show(
                    new MessageBoxTextData(Localization.Localization.Settings_SaveChangesQuestion, MessageBoxImage.Question,
                        MessageBoxButton.YesNo));

                // Yes saves and No discards. Any other dialog result leaves the pending changes in
                // the services.
                if (messageResult == MessageBoxResult.Yes)
                    SaveSettings();
                else if (messageResult == MessageBoxResult.No)
                    ReloadSettings();
            }
        }

        /// <summary>
        ///     reload the saved settings from file
        /// </summary>
        private void ReloadSettings()
        {
            // Each service drops its unsaved edits. The pending language goes back to the
            // baseline, so the language prompt in AcceptCommand will not appear.
            _configurationService.DiscardChanges();
            _keyPairService.DiscardChanges();
            _reportSettingsService.DiscardChanges();
            _language = _selectedLanguage;

            // The machine editor is reloaded from the stored configuration, which also drops its
            // unsaved edits.
            VirtualMachines.Load(_objApp.VirtualMachinesConfigurationService);

            // The animation flag is applied to the application again, because the discarded value
            // might differ from the one already in effect.
            _objApp.AreAnimationsEnabled = _configurationService.AnimationsEnabled;
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        ///     Restart Application
        /// </summary>
        private void RestartLorraVo()
        {
            // The new process is started from the same executable path before the current
            // application shuts down.
            Process.Start(Environment.ProcessPath);
            Application.Current.Shutdown();
        }

        private string PrefixHttp(string inputString)
        {
            inputString = inputString.Trim();

            var rgx = new Regex("^[a-zA-Z]+://", RegexOptions.IgnoreCase);
            if (rgx.Match(inputString).Success)
                return inputString;

            if (inputString.StartsWith("www."))
                inputString = inputString.Remove(0, 4);

            return "http://" + inputString;
        }

        private void CheckRayFlowUrl()
        {
            // An empty URL is accepted without a network check and becomes the new baseline.
            if (string.IsNullOrEmpty(RayFlowUrl))
            {
                _backupRayFlowUrl = RayFlowUrl;
            }
            else
            {
                HttpWebResponse response = null;
                var cleanUrl = PrefixHttp(RayFlowUrl);
                try
                {
                    var request = (HttpWebRequest) WebRequest.Create(cleanUrl);
                    // A HEAD request asks only for the status, not the page body. The timeout is
                    // in milliseconds, so the request waits up to 15 seconds.
                    request.Method = "HEAD";
                    request.Timeout = 15000;
                    response = (HttpWebResponse) request.GetResponse();
                    // Any status other than 200 OK is treated like a failed request and goes to
                    // the prompt below.
                    if (response.StatusCode != HttpStatusCode.OK)
                        throw new Exception();
                    RayFlowUrl = cleanUrl;
                    _backupRayFlowUrl = cleanUrl;
                }
                catch (Exception)
                {
                    // When the URL cannot be reached, Yes keeps the normalized URL as the new
                    // baseline. No restores the previous baseline value into configuration.
                    var dialogResult = _objApp.MessageBoxService.Show(
                        new MessageBoxTextData(Localization.Localization.Message_Question_RayFlow, MessageBoxImage.Exclamation,
                            MessageBoxButton.YesNo));

                    if (dialogResult == MessageBoxResult.Yes)
                    {
                        RayFlowUrl = cleanUrl;
                        _backupRayFlowUrl = RayFlowUrl;
                    }
                    else
                        RayFlowUrl = _backupRayFlowUrl;
                }
                finally
                {
                    // The response is closed in both cases, and the URL binding is refreshed
                    // because the value may have been normalized or restored.
                    if (response != null) response.Close();
                    RaisePropertyChanged(() => RayFlowUrl);
                }
            }
        }

        private void SaveSettings()
        {
            // Saving runs as a background job; this method returns once it has ended, so a restart
            // follows the save.
            _objApp.BackgroundWorkService.NewJob(SaveSettingsJob).Start(SaveJobOptions, default(CancellingMode));
        }

        private void SaveSettingsJob(IJob job)
        {
            // The message is shown for the job while it runs, and the job options make it
            // exclusive in the status bar and dialogs.
            job.Message = Localization.Localization.Settings_SavingSettings;

            try
            {
                // The change test runs before the check, because CheckRayFlowUrl may rewrite both
                // the URL and the baseline.
                var rayFlowUrlChanged = !string.Equals(RayFlowUrl, _backupRayFlowUrl);

                if (rayFlowUrlChanged)
                    CheckRayFlowUrl();

                // The URL check comes first, so the configuration file receives the URL as
                // normalized or restored by that check.
                _configurationService.SaveConfigFile();

                _keyPairService.SaveProfiles();
                _reportSettingsService.SaveSettings();

                // Subscribers receive the URL as it stands after the check, which after a rejected
                // prompt is the restored baseline.
                if (rayFlowUrlChanged)
                    _objApp.EventAggregator.GetEvent<RayFlowConfigurationEvent>()
                        .Publish(new RayFlowConfigurationPayLoad(RayFlowUrl));

                // The machine configurations are written only when the editor reports changes, and
                // then they are reloaded so the editor's changed state is reset.
                if (VirtualMachines.IsChanged)
                {
                    _objApp.VirtualMachinesConfigurationService.SaveMachineConfigurations(VirtualMachines.Machines);

                    // Dispatcher.Invoke runs the reload and the animation update below on the
                    // application's dispatcher thread and waits for them to finish.
                    Application.Current.Dispatcher.Invoke(() => VirtualMachines.Load(_objApp.VirtualMachinesConfigurationService));
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    // apply new Anims...
                    _objApp.AreAnimationsEnabled = _configurationService.AnimationsEnabled;
                });
            }
            catch (Exception ex)
            {
                // Any failure in the sequence stops the remaining steps, and the error is logged
                // and shown. Steps that already ran stay saved.
                Logger.Error(Localization.Localization.Message_Error_Saving, ex);
                DialogHelper.ShowError(_objApp.MessageBoxService,
                    Localization.Localization.Message_Error, Localization.Localization.Message_Error_Saving + " " + ex.Message);
            }
        }

        #region LicenseStuffThings


        private static LorraVoLicenseEdition GetLorraVoLicenseStatus()
        {
            // Without a loaded license, the result is NoLicense.
            if (LicenseService.Instance.LorraVoLicense != null)
            {
                // The checks run in a fixed order, and the first match wins. A valid Professional
                // term returns Demo before any term-presence check is made.
                if (LicenseService.Instance.GetLicenseTerm(ExtensionMethods.ProfessionalLicenseTermName) == LicenseState.Valid)
                {
                    return LorraVoLicenseEdition.Demo;
                }

                // A license that has both the Expert and Professional terms returns Each, so this
                // check must stay ahead of the single-term checks.
                if (LicenseService.Instance.LorraVoLicense.Terms.HasTerm(ExtensionMethods.ExpertLicenseTermName) &&
                    LicenseService.Instance.LorraVoLicense.Terms.HasTerm(ExtensionMethods.ProfessionalLicenseTermName))
                {
                    return LorraVoLicenseEdition.Each;
                }

                if (LicenseService.Instance.LorraVoLicense.Terms.HasTerm(ExtensionMethods.ExpertLicenseTermName))
                {
                    return LorraVoLicenseEdition.Expert;
                }

                if (LicenseService.Instance.LorraVoLicense.Terms.HasTerm(ExtensionMethods.ViewerLicenseTermName))
                {
                    return LorraVoLicenseEdition.Viewer;
                }

                if (LicenseService.Instance.LorraVoLicense.Terms.HasTerm(ExtensionMethods.ProfessionalLicenseTermName))
                {
                    return LorraVoLicenseEdition.Professional;
                }
            }
            // A license whose terms match none of the checks also ends here as NoLicense.
            return LorraVoLicenseEdition.NoLicense;
        }

        public static bool IsLicenseAboveProfessional
        {
            get
            {
                // The status is computed again for each comparison. The result is true only for
                // Each, Expert and Viewer.
                if ((GetLorraVoLicenseStatus() == LorraVoLicenseEdition.NoLicense) ||
                    (GetLorraVoLicenseStatus() == LorraVoLicenseEdition.Professional) ||
                    (GetLorraVoLicenseStatus() == LorraVoLicenseEdition.Demo))
                {
                    return false;
                }
                else
                    return true;
            }
        }

        private ICommand _changeTabCommand;

        public ICommand ChangeTabCommand
        {

            get
            {
                return _changeTabCommand ?? (_changeTabCommand = new RelayCommand(param =>
                {
                    // Only the two tab names below are checked. Any other parameter, including
                    // null, does nothing.
                    if (param != null && param is String)
                        if (((string)param == "ReportSettingsTab") || ((string)param == "UserSettingsTab"))
                        {
                            if (!IsLicenseAboveProfessional)
                            {
                                // For licenses that are not above Professional, a modal license
                                // details window opens over the main window. The command does not
                                // switch tabs itself.
                                var modalWindows = new ModalWindowControl(new LicenseDetailsControl(
                                       new LicenseViewModel(LicenseService.Instance.GetLicense(),LicenseService.Instance.LorraVoLicense))
                                       {
                                           LicenseDialogHeader = Localization.Localization.Header_Info_License_Setting,
                                           LicenseCloseButtonText = Localization.Localization.ButtonCaption_Close,
                                           AboveLicenseControlText = Localization.Localization.Text_Info_Forbidden
                                       },
                                       (FrameworkElement)Application.Current.MainWindow
                                       )
                                {
                                    // The window can be closed only with its close button, not by
                                    // clicking outside, and its content is 600 units wide.
                                    ClickOutsideCloses = false,
                                    IsCloseButtonShown = true,
                                    ContentWidth = 600
                                };

                                modalWindows.Show();
                            }
                        }
                }));
            }
        }


        #endregion
        #endregion

        /// <summary>
        ///     Constructor
        /// </summary>
        public SettingsViewModel()
        {
            // All services are shared singleton instances. Changes made here are seen by the rest
            // of the application before saving.
            _configurationService = ConfigurationService.Instance;
            _keyPairService = KeyPairService.Instance;
            _cryptoService = CryptoService.Instance;
            _reportSettingsService = ReportSettingsService.Instance;
            _checklistService = ChecklistService.Instance;

            // The language list is taken once. Languages made available later do not appear until
            // a new view model is built.
            _languages = new ObservableCollection<Language>(LanguageProvider.GetAvailableLanguages());
        }

        #endregion
    }
    // ReSharper restore ClassNeverInstantiated.Global
}

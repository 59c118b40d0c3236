/*
 * Backs an about screen with commands that open web pages, folders, help and two bundled sample
 * files, and with properties for the version, the build year read from the executable's header,
 * license details and troubleshooting paths. The message box and background work services are
 * fetched only in OnReady, so the sample-loading commands depend on the screen having become ready
 * first. Most commands are created on first access and then reused per instance, while two are
 * static and shared by every instance. A nested descriptor supplies the license view's component
 * and detail lists, and a separate view model collects install, log and profile locations once,
 * when it is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Input;
using Calsafen.RaySuite.Common.Core.Services;
using Calsafen.RaySuite.Common.Localization.Localization;
using Calsafen.RaySuite.Common.License.Controls;
using Calsafen.RaySuite.Common.License.Enums;
using Calsafen.RaySuite.Common.Practises.Mvvm;
using Calsafen.RaySuite.Common.PresentationFramework;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services.Licensing;
using LorraVo.License;
using LorraVo.Presentation.Screen.Home.ViewModel;
using LorraVo.Services.Dialogs;
using System.Collections;
using LorraVo.Data;
using ZetaLongPaths;

namespace LorraVo.Presentation.Screen.About.ViewModel
{
    public class AboutViewModel : RayViewModel
    {
        #region fields

        /// <summary>
        /// Both sample paths point into a Samples folder beside the base directory, reached through
        /// "..", and are fixed at construction.
        /// </summary>
        private readonly string _resultItemsExampleFilePath;
        private readonly string _resultItemsExampleWithPropertyFilePath;

        private readonly ILoadSaveService _loadService;
        /// <summary>
        /// Null until OnReady runs, and passed as-is to the load service by the sample commands.
        /// </summary>
        private IMessageBoxService _messageBoxService;
        private IBackgroundWorkService _backgroundworkService;

        #endregion

        #region ctor

        public AboutViewModel()
        {
            _resultItemsExampleFilePath = ZlpPathHelper.Combine(DirectoryHelper.BaseDirectory, @"..\Samples\ExampleResult.rqct");
            _resultItemsExampleWithPropertyFilePath = ZlpPathHelper.Combine(DirectoryHelper.BaseDirectory, @"..\Samples\ExampleResultProperty.rqcp");
            _loadService = LoadSaveService.Instance;

            // Builds the first troubleshooting snapshot so the property is never null once the
            // view model exists.
            ResetTroubleshootingInfo();
        }

        #endregion

        #region event handler

        protected override void OnReady()
        {
            base.OnReady();

            // Taken from the application in OnReady rather than in the constructor; the base
            // OnReady call comes first.
            _messageBoxService = RayScreen.RayApplication.MessageBoxService;
            _backgroundworkService = RayScreen.RayApplication.BackgroundWorkService;
        }

        #endregion

        #region properties

        public static ICommand VisitWebsiteCommand
        {
            get { return _visitWebsiteCommand.Value; }
        }
        #endregion

        #region commands

        /// <summary>
        /// Replaces the snapshot with a freshly gathered one and raises the change notification by
        /// hand, because the property has a private setter and no notification of its own.
        /// </summary>
        internal void ResetTroubleshootingInfo()
        {
            TroubleshootingInfo = new TroubleShootingViewModel();
            RaisePropertyChanged("TroubleshootingInfo");
        }

        /// <summary>
        /// Lazy&lt;T&gt; builds the command once, on first access, and shares it across all
        /// instances; it opens the address through the shell's default handler.
        /// </summary>
        private static readonly Lazy<ICommand> _visitWebsiteCommand = new Lazy<ICommand>(() => new RelayCommand((param) => Process.Start(new ProcessStartInfo("http://www.calsafen.de") { UseShellExecute = true })));

        private static ICommand _openFolder = null;
        public static ICommand OpenFolder
        {
            get
            {
                return _openFolder ??
                       (_openFolder =
                        new RelayCommand(
                            (p) =>
                            {
                                var path = p as string;
                                // Only a non-empty string parameter is acted on. A null, empty or
                                // non-string parameter leaves the command doing nothing, and the
                                // shell opens the path with its default handler.
                                if (!string.IsNullOrEmpty(path))
                                    Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                            }));
            }
        }

        private ICommand _getStarted = null;
        public ICommand GetStarted
        {
            get
            {
                // ??= style caching: the first get stores the command in the field, and later gets
                // return that same instance.
                return _getStarted ??
                       (_getStarted =
                        new RelayCommand((param) => new GetStartedHelpProvider().ShowHelp()));
            }
        }

        private ICommand _help = null;
        public ICommand Help
        {
            get
            {
                // The handler is bound through a method group, and at run time it hands the cached
                // command itself to the application's help contents command.
                return _help ??
                       (_help =
                        new RelayCommand(Help_OnClick));
            }
        }

        private ICommand _support = null;
        public ICommand Support
        {
            get { return _support ??
                         (_support =
                          new RelayCommand((param) => Process.Start(new ProcessStartInfo("http://support.selnevan.de/redmine/projects/rwh-suite/wiki") { UseShellExecute = true }))); }
        }

        private ICommand _calsafen = null;
        public ICommand Calsafen
        {
            get { return _calsafen ??
                         (_calsafen =
                          new RelayCommand((param) => Process.Start(new ProcessStartInfo("http://www.calsafen.de") { UseShellExecute = true }))); }
        }

        private ICommand _sampleRqct = null;
        public ICommand SampleRqct
        {
            get
            {
                // Each sample command runs the same close-check, load and navigate sequence, and
                // the two differ only in the file they load.
                return _sampleRqct ??
                       (_sampleRqct =
                        new RelayCommand(LoadResultsSample_OnClick));
            }
        }

        private ICommand _sampleRqcp = null;
        public ICommand SampleRqcp
        {
            get
            {
                return _sampleRqcp ??
                       (_sampleRqcp =
                        new RelayCommand(LoadResultsWithPropertySample_OnClick));
            }
        }

        public TroubleShootingViewModel TroubleshootingInfo { get; private set;  }

        #endregion

        #region properties

        public string Version
        {
            get
            {
                // The localized format string receives the assembly version's Major, Minor, Build
                // and Revision as arguments 0 to 3, in that order.
                return
                    string.Format(
                        LocalizationHelper.GetLocalizedString(@"Screens\Settings", @"VersionNumberFormatKey"),
                        Assembly.GetExecutingAssembly().GetName().Version.Major,
                        Assembly.GetExecutingAssembly().GetName().Version.Minor,
                        Assembly.GetExecutingAssembly().GetName().Version.Build,
                        Assembly.GetExecutingAssembly().GetName().Version.Revision);
            }
        }

        /// <summary>
        /// Reads the link timestamp from the PE header of the assembly's file and converts it from
        /// UTC to the target zone, or to the local zone when none is given. Any failure is
        /// swallowed and the current local time is returned instead.
        /// </summary>
        public static DateTime GetLinkerTime(Assembly assembly, TimeZoneInfo target = null)
        {
            try
            {
                var filePath = assembly.Location;
                // The timestamp fields lie near the start of the file, so one read of the first
                // 2048 bytes is used.
                var buffer = new byte[2048];

                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    stream.Read(buffer, 0, 2048);

                // Offset 60 holds the file offset of the PE signature. The COFF TimeDateStamp sits
                // 8 bytes past it, after the 4-byte signature, Machine and NumberOfSections.
                var offset = BitConverter.ToInt32(buffer, 60);
                var secondsSince1970 = BitConverter.ToInt32(buffer, offset + 8);
                var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // The value counts seconds since the Unix epoch. For example, 86400 gives
                // 1970-01-02 00:00 UTC before the time-zone conversion.
                var linkTimeUtc = epoch.AddSeconds(secondsSince1970);
                var tz = target ?? TimeZoneInfo.Local;
                var localTime = TimeZoneInfo.ConvertTimeFromUtc(linkTimeUtc, tz);
                return localTime;
            }
            catch
            {
                // ignored
            }
            return DateTime.Now;
        }

        private int? _year = null;
        public int Year
        {
            get
            {
                // Computed once per instance from the entry assembly rather than the executing
                // one, then served from the cached field.
                if (!_year.HasValue)
                    _year = AboutViewModel.GetLinkerTime(Assembly.GetEntryAssembly()).Year;
                return _year ?? 2016;
            }
        }

        private LicenseViewModel _license = null;
        public LicenseViewModel License
        {
            get
            {
                // Built once on first access from the license service's current license and the
                // product license, together with the nested descriptor below.
                return _license ??
                       (_license =
                        new LicenseViewModel(
                            LicenseService.Instance.GetLicense(),
                            LicenseService.Instance.LorraVoLicense,
                            new LicenseProductDescriptor()));
                        }

        }
        #endregion

        #region private

        private void Help_OnClick(object c)
        {
            RayScreen.RayApplication.ShowHelpToc.Execute(_help);
        }

        private void LoadResultsSample_OnClick(object c)
        {
            // If the load service reports that the open checklist may not be closed, the handler
            // returns without loading or navigating.
            if (!_loadService.CanCloseCurrentChecklist(_messageBoxService, _backgroundworkService))
                return;

            _loadService.Load(_messageBoxService, _backgroundworkService, _resultItemsExampleFilePath);
            // Navigation to the view screen happens after Load returns, whatever the load
            // produced.
            RayScreen.GoTo(Constants.Ids.Screen.View, false);
        }

        private void LoadResultsWithPropertySample_OnClick(object c)
        {
            if (!_loadService.CanCloseCurrentChecklist(_messageBoxService, _backgroundworkService))
                return;

            _loadService.Load(_messageBoxService, _backgroundworkService, _resultItemsExampleWithPropertyFilePath);

            RayScreen.GoTo(Constants.Ids.Screen.View, false);
        }

        #endregion

        /// <summary>
        /// Describes the product to the license view. Additional info, addons and limitations
        /// return null, so only components and details carry data.
        /// </summary>
        private class LicenseProductDescriptor : IProductDescriptor
        {
            #region Implementation of IProductDescriptor

            /// <summary>
            /// gets a list of additional license info which can be refeered in the ui.
            /// </summary>
            public IList<Tuple<string, string>> AdditionalLicenseInfo
            {
                get { return null; }
            }

            /// <summary>
            /// gets an IEnumerable of license items which are valid, but do not result in a productlicensestate
            /// but rather enhance the product, for instance addons.
            /// </summary>
            public IList<LicenseAddonItem> Addons
            {
                get { return null; }
            }

            /// <summary>
            /// gets an ienumerable of available license components, they will be displayed in the ui
            /// </summary>
            public IList<LicenseComponentItem> Components
            {
                get
                {
                    // Each getter call builds new items whose license terms are looked up from the
                    // license service at that moment.
                    var component =
                        new LicenseComponentItem(
                            Localize.JobConfigurationsScreenAddonMapiKey,
                            LicenseService.Instance.GetLicenseTerm(@"Addon2"), true);

                    var component2 =
                        new LicenseComponentItem(
                            @"Addon",
                            LicenseService.Instance.GetLicenseTerm(@"Addon"), true);

                    // The list order is the display order, with the plain "Addon" entry first.
                    return new List<LicenseComponentItem>()
                    {
                        component2,component     
                    };
                }
            }

            /// <summary>
            /// detailed items
            /// </summary>
            public IList<LicenseDetailItem> Details
            {
                get
                {
                    var detailsList = new List<LicenseDetailItem>();

                    // Only license items that are both enabled and visible become detail rows,
                    // each keeping its own display name and license state.
                    LicenseTerm.LicenseItems.Where(x => x.IsEnabled && x.IsVisible).Select(x =>  
                        new LicenseDetailItem(x.DisplayName, x.LicenseState, true)).ToList().
                            ForEach(x => detailsList.Add(x));

                    // Each licensed DLL adds one row marked Active. All of these rows share the
                    // same localized label and differ only in the DLL name.
                    LicenseHelper.LicensedDlls.ForEach(x =>
                    {
                        detailsList.Add(new LicenseDetailItem(LocalizationHelper.GetLocalizedString(Localize.CommonLorraVoStringCategory, Localize.CommonLorraVoLicensedDllsKey),
                            x, LicenseState.Active, true));
                    });

                    return detailsList;
                }
            }

            /// <summary>
            /// limitations
            /// </summary>
            public IList<string> Limitations
            {
                get { return null; }
            }
            #endregion
        }
    }

    /// <summary>
    /// Captures the installation, log and profile locations once, when it is constructed. A new
    /// snapshot requires a new instance, which ResetTroubleshootingInfo creates.
    /// </summary>
    public class TroubleShootingViewModel : NotifyPropertyChangedImpl
    {
        public TroubleShootingViewModel()
        {
            GetInformation();
        }

        private void GetInformation()
        {
            try
            {
                // Combines the roaming application data folder with a relative path that ends in a
                // log file name. If the lookup throws, the localized not-available text is shown
                // instead.
                LogFolder = ZlpPathHelper.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"LorraVo\log\RayForce.log");
            }
            catch (Exception)
            {
                LogFolder = LocalizationHelper.GetLocalizedString(Localize.CommonLorraVoStringCategory, Localize.CommonLorraVoNotAvailablePlaceholderKey);
            }

            try
            {
                // Takes the directory of the entry assembly's file. It falls back to the same
                // placeholder if the entry assembly or its location cannot be resolved.
                InstallationFolder = ZlpPathHelper.GetDirectoryPathNameFromFilePath(Assembly.GetEntryAssembly().Location);
            }
            catch (Exception)
            {
                InstallationFolder = LocalizationHelper.GetLocalizedString(Localize.CommonLorraVoStringCategory, Localize.CommonLorraVoNotAvailablePlaceholderKey);
            }

            // Unlike the two values above, this read is not wrapped in a try, so any exception it
            // raises propagates out of the constructor.
            ProfilesFolder = DirectoryHelper.ConfigDirectory;
        }

        #region properties

        public string InstallationFolder { get; private set; }

        public string LogFolder { get; private set; }

        public string ProfilesFolder { get; private set; }

        #endregion
    }
}

/*
 * Parses the program's command-line arguments with Mono.Options into static fields and exposes
 * them through a singleton created on first use. The static constructor builds one OptionSet whose
 * handlers store each value, while the hidden options hand theirs to RemoteClientService.Instance.
 * Parse runs that set and takes a single leftover existing file as the checklist. It turns help
 * requests and errors into a message-box Result and pushes the three override flags into the
 * configuration service. AutoReportMethod and AutoReportToDiskMethod then run the checklist's
 * plugin functions and either execute the post-process action with upload enabled or write a
 * report beside the checklist file. Parse has to run before these two, because both read the
 * values it stores.
 */
using log4net;
using Mono.Options;
using LorraVo.Core.Services.Configuration;
using LorraVo.Core.Services.PostProcessAction;
using LorraVo.Core.Services.Report;
using LorraVo.Core.Services.Report.Enums;
using LorraVo.Core.Services.Remote;
using LorraVo.Data;
using LorraVo.Data.Definition.Plugin;
using LorraVo.Presentation.Checklist.ViewModel;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using Calsafen.RaySuite.Common.Core.Services;
using Calsafen.RaySuite.Common.Localization.Localization;
using Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using ZetaLongPaths;

namespace LorraVo.Services.CommandLine
{
    /// <summary>
    /// Implementation of <see cref="ICommandLineService"/> for handling command line arguments.
    /// </summary>
    public class CommandLineService : ICommandLineService
    {
        /// <summary>
        /// The option set.
        /// </summary>
        public static readonly OptionSet OptionSet;

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(CommandLineService));

        /// <summary>
        /// The single instance.
        /// </summary>
        private static ICommandLineService instance;

        /// <summary>
        /// automatic report dependent on profile
        /// </summary>
        private static bool autoReport = false;

        /// <summary>
        /// automatic disk report dependent on profile
        /// </summary>
        private static bool diskReport = false;

        /// <summary>
        /// Set by the "automachine=" option and returned by MachineName. Unlike most string fields
        /// here it has no string.Empty initialiser, so it stays null when the option is absent.
        /// </summary>
        private static string machineName;
        /// <summary>
        /// Set by the "silent" flag and returned by SilentMode. Like every parsed value it is
        /// static, so it keeps its value across Parse calls and is shared by every holder of the
        /// singleton.
        /// </summary>
        private static bool silent = false;

        /// <summary>
        /// Whether the help text was requested.
        /// </summary>
        private static bool help = false;

        /// <summary>
        /// Checklist pfad
        /// </summary>
        private static string checklist = string.Empty;

        /// <summary>
        /// specific Parameters for specific plugins file=checklist.pdf;file2=checkllist.pdf2
        /// </summary>
        private static string setElementParameters = string.Empty;

        /// <summary>
        /// Set by "rayflow_projectid=" and returned by RayFlowProjectId. It stays an empty string
        /// until that option appears.
        /// </summary>
        private static string rayflowProjectId = string.Empty;

        /// <summary>
        /// The license key given on the command line.
        /// </summary>
        private static string licenseKey = string.Empty;

        /// <summary>
        /// reportprofile to user
        /// </summary>
        private static string reportProfile = string.Empty;

        /// <summary>
        /// Captured from ConfigurationService.Instance in the private constructor.
        /// SetParsedArguments writes the three nullable override values into it.
        /// </summary>
        private readonly IConfigurationService configurationService;

        /// <summary>
        /// ID for the Package in RayFlow
        /// </summary>
        private static string rayflowPackageId = string.Empty;

        /// <summary>
        /// URL of RayFlow
        /// </summary>
        private static string rayflowUrl = string.Empty;

        /// <summary>
        /// RayFlow Password
        /// </summary>
        private static string rayflowPassword = string.Empty;

        /// <summary>
        /// Path, where the report should be written, if using a diskreport profil
        /// </summary>
        private static string reportPath = string.Empty;

        /// <summary>
        /// RayFlow Username
        /// </summary>
        private static string rayflowUser = string.Empty;

        /// <summary>
        /// the sign the checklist with a bad x.509 certificate
        /// </summary>
        private static bool? overrideRejectUntrustedCertificates;

        /// <summary>
        /// the sign the checklist with an temporary certificate
        /// </summary>
        private static bool? overrideRejectUnsignedChecklist;

        /// <summary>
        /// read only or editable external plugins
        /// </summary>
        private static bool? overridePlugInElementsReadonly;

        /// <summary>
        /// The post process action service instance.
        /// </summary>
        private readonly IPostProcessActionService postProcessActionService;

        /// <summary>
        /// The report settings service.
        /// </summary>
        private readonly IReportSettingsService reportSettingsService;
        /// <summary>
        /// Initializes static members of the <see cref="CommandLineService"/> class.
        /// </summary>
        static CommandLineService()
        {
            // Each entry pairs a Mono.Options prototype with a localized description and a handler
            // that writes a static field. A trailing "=" makes a value required. Prototypes
            // without it are flags: the handler gets a non-null value when the flag is present, so
            // "s != null" switches it on, and a trailing "-" on the flag passes null and clears
            // it. The set is built once, so every Parse call writes the same fields.
            var options = new OptionSet
                              {
                                  {
                                      "rayflow_packageid=", 
                                      LocalizationHelper.GetLocalizedString(
                                          "LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", 
                                          "RAYREPORTER_CLIRAYFLOWPACKAGEID"), 
                                      s => rayflowPackageId = s
                                  },
                                  {
                                      "file=", 
                                      LocalizationHelper.GetLocalizedString("LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", "RAYREPORTER_CLICHECKLISTFILE"), 
                                      s =>
                                          {
                                              // The path is stored before the existence check, so
                                              // a missing file still leaves checklist holding the
                                              // given path.
                                              checklist = s;
                                              if (!ZlpIOHelper.FileExists(checklist))
                                              {
                                                  // The OptionException leaves OptionSet.Parse and
                                                  // reaches the inner catch in Parse. That catch shows
                                                  // this message followed by the help text and skips
                                                  // SetParsedArguments.
                                                  throw new OptionException(
                                                      string.Format(
                                                          LocalizationHelper.GetLocalizedString(
                                                              "LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", 
                                                              "RAYREPORTER_CLIREPORTPROFILEMISSING"), 
                                                          s), 
                                                      "file=");
                                              }
                                          }
                                  },
                                  {
                                      "rayflow_projectid=", 
                                      LocalizationHelper.GetLocalizedString(
                                          "LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", 
                                          "RAYREPORTER_CLIRAYFLOWPROJECTID"), 
                                      s => rayflowProjectId = s
                                  },
                                  {
                                      "rayflow_url=", 
                                      LocalizationHelper.GetLocalizedString(
                                          "LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", 
                                          "RAYREPORTER_CLIRAYFLOWURL"), 
                                      s => rayflowUrl = s
                                  },
                                  {
                                      "rayflow_password=", 
                                      LocalizationHelper.GetLocalizedString(
                                          "LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", 
                                          "RAYREPORTER_CLIRAYFLOWPASSWORD"), 
                                      s => rayflowPassword = s
                                  },
                                  {
                                      "rayflow_user=", 
                                      LocalizationHelper.GetLocalizedString(
                                          "LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", 
                                          "RAYREPORTER_CLIRAYFLOWUSER"), 
                                      s => rayflowUser = s
                                  },
                                  {
                                      "reportprofile=", 
                                      LocalizationHelper.GetLocalizedString("LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", "RAYREPORTER_CLIREPORTPROFILE"), 
                                      s => reportProfile = s
                                  },
                                  {
                                      "autoreport", 
                                      LocalizationHelper.GetLocalizedString(
                                          "LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", 
                                          "RAYREPORTER_CLIAUTOREPORT"), 
                                      s => autoReport = s != null
                                  },
                                  {
                                      "diskreport", 
                                      LocalizationHelper.GetLocalizedString(
                                          "LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", 
                                          "RAYREPORTER_CLIDISKREPORT"), 
                                      s => diskReport = s != null
                                  },
                                  {
                                      "help", 
                                      LocalizationHelper.GetLocalizedString(
                                          "LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", 
                                          "RAYREPORTER_CLIHELP"), 
                                      s => help = s != null
                                  },
                                  {
                                      "licensekey=", 
                                      LocalizationHelper.GetLocalizedString(
                                          "LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", 
                                          "LORRAVO_LICENSEKEY"), 
                                      s => licenseKey = s
                                  },
                                  {
                                      "setElementParameters=", 
                                      LocalizationHelper.GetLocalizedString(
                                          "LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", 
                                          "RAYREPORTER_CLISETELEMENTPARAMS"), 
                                      s => setElementParameters = s
                                  },
                                  {
                                      "overrides=", 
                                      LocalizationHelper.GetLocalizedString(
                                          "LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", 
                                          "RAYREPORTER_CLIOVERRIDES") + LocalizationHelper.GetLocalizedString(
                                          "LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", 
                                          "RAYREPORTER_CLIOVERRIDEVALUES"), 
                                      s =>
                                          {
                                              // The whole value is searched by substring, so
                                              // tokens may come in any order with any separator.
                                              // For example, "+readonly;-rejectunsigned" sets
                                              // readonly to true and rejectunsigned to false, and
                                              // leaves rejectuntrusted at null, which means no
                                              // override.
                                              if (s.Contains("+readonly"))
                                              {
                                                  overridePlugInElementsReadonly = true;
                                              }

                                              // This is tested after "+readonly", so a value
                                              // holding both tokens ends with false. The same
                                              // order applies to the other two pairs.
                                              if (s.Contains("-readonly"))
                                              {
                                                  overridePlugInElementsReadonly = false;
                                              }

                                              if (s.Contains("+rejectunsigned"))
                                              {
                                                  overrideRejectUnsignedChecklist = true;
                                              }

                                              if (s.Contains("-rejectunsigned"))
                                              {
                                                  overrideRejectUnsignedChecklist = false;
                                              }

                                              // The untrusted-certificate override follows the
                                              // same pattern: plus gives true, minus gives false,
                                              // absence keeps the previous value.
                                              if (s.Contains("+rejectuntrusted"))
                                              {
                                                  overrideRejectUntrustedCertificates = true;
                                              }

                                              if (s.Contains("-rejectuntrusted"))
                                              {
                                                  overrideRejectUntrustedCertificates = false;
                                              }
                                          }
                                  },
                                  {
                                      "reportpath=", 
                                      LocalizationHelper.GetLocalizedString(
                                          "LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", 
                                          "RAYREPORTER_REPORTPATH"), 
                                      s => reportPath = s
                                  },
                                  {
                                      "automachine=", 
                                      LocalizationHelper.GetLocalizedString(
                                          "LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", 
                                          "RAYREPORTER_CLIAUTOMACHINE"), 
                                      s => machineName = s
                                  },
                                  {
                                      "silent", 
                                      LocalizationHelper.GetLocalizedString(
                                          "LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", 
                                          "RAYREPORTER_CLISILENT"), 
                                      s => silent = s != null
                                  },
                                  // Hidden: the arguments of the program in a virtual machine's guest
                                  // (LorraVoVirtualMachineService.RunCheckList); /A, run elevated, is
                                  // only recognised.
                                  { "H=", null, s => RemoteClientService.Instance.Host = s, true },
                                  { "G=", null, s => RemoteClientService.Instance.ServerGuid = s, true },
                                  { "L=", null, s => RemoteClientService.Instance.Language = s, true },
                                  { "E=", null, s => RemoteClientService.Instance.ElementId = s, true },
                                  { "URL=", null, s => RemoteClientService.Instance.RayFlowUrl = s, true },
                                  { "USER=", null, s => RemoteClientService.Instance.RayFlowUser = s, true },
                                  { "PWD=", null, s => RemoteClientService.Instance.RayFlowPassword = s, true },
                                  { "PRJ=", null, s => RemoteClientService.Instance.RayFlowProjectId = s, true },
                                  { "PKG=", null, s => RemoteClientService.Instance.RayFlowPackageId = s, true },
                                  { "A", null, s => { }, true }
                              };
            // Parse and GetHelpText both read this public set. The static constructor finishes
            // before any static member can be reached.
            OptionSet = options;
        }

        /// <summary>
        ///   Prevents a default instance of the <see cref="CommandLineService" /> class from being created.
        /// </summary>
        private CommandLineService()
        {
            // The three service singletons are captured once, when the single instance is created.
            // Every later call goes through these references.
            configurationService = ConfigurationService.Instance;
            reportSettingsService = ReportSettingsService.Instance;
            postProcessActionService = PostProcessActionService.Instance;
        }

        /// <summary>
        ///   Gets the single instance of the command line service.
        /// </summary>
        public static ICommandLineService Instance
        {
            get
            {
                // The instance is created on the first read of Instance and returned on every read
                // after that.
                return instance ?? (instance = new CommandLineService());
            }
        }

        /// <summary>
        ///   Gets a value indicating whether [report to disk] (autom. report generation to disk).
        /// </summary>
        public bool DiskReport
        {
            get
            {
                // True only when the "diskreport" flag was given and not cleared.
                return diskReport;
            }
        }

        /// <summary>
        ///   Gets a value indicating whether [auto report] (autom. report generation).
        /// </summary>
        public bool AutoReport
        {
            get
            {
                return autoReport;
            }
        }

        /// <summary>
        ///   Gets checklist location (cmd-arg file)
        /// </summary>
        /// <returns>The ChecklistFile</returns>
        public string ChecklistFile
        {
            get
            {
                // Holds either the "file=" value or the single leftover argument accepted by
                // Parse. When neither was given it is an empty string.
                return checklist;
            }
        }

        /// <summary>
        ///   Gets the report profile.
        /// </summary>
        /// <returns>The ReportProflile</returns>
        public string ReportProfile
        {
            get
            {
                // Returns the "reportprofile=" value. Both report methods assign it to
                // ActiveProfileName, even when it is empty.
                return reportProfile;
            }
        }

        /// <summary>
        ///   Gets the machine name.
        /// </summary>
        public string MachineName
        {
            get
            {
                return machineName;
            }
        }

        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <value>The result.</value>
        public MessageBoxTextData Result
        {
            // Stays null unless Parse reaches the help branch or one of its catches. Parse never
            // clears it, so a message from an earlier call remains.
            get;
            private set;
        }

        /// <summary>
        /// return, if checklist exist
        /// </summary>
        /// <returns>true, if Checklist exist</returns>
        public bool ValidChecklist
        {
            // Checks only that a path string was stored, not that the file exists now.
            get { return !checklist.IsNullOrEmpty(); }
        }

        /// <summary>
        /// Gets the RayFlow package id.
        /// </summary>
        public string RayFlowPackageId
        {
            get { return rayflowPackageId; }
        }

        /// <summary>
        /// Gets the RayFlow project id.
        /// </summary>
        public string RayFlowProjectId
        {
            get { return rayflowProjectId; }
        }

        /// <summary>
        /// Gets the RayFlow url.
        /// </summary>
        public string RayFlowUrl
        {
            get { return rayflowUrl; }
        }

        /// <summary>
        /// Gets the RayFlow user.
        /// </summary>
        public string RayFlowUser
        {
            get { return rayflowUser; }
        }

        /// <summary>
        /// Gets the RayFlow password.
        /// </summary>
        public string RayFlowPassword
        {
            get { return rayflowPassword; }
        }

        /// <summary>
        /// Gets a value indicating whether [silent mode].
        /// </summary>
        /// <value><c>true</c> if [silent mode]; otherwise, <c>false</c>.</value>
        public bool SilentMode
        {
            get { return silent; }
        }

        /// <summary>
        ///   Gets the report path, if using a diskreport and do want to set it via commandline instead of user profile
        /// </summary>
        public string ReportPath
        {
            get
            {
                return reportPath;
            }

            // The setter lets callers replace the command-line value. Because the field is static,
            // every later reader sees the change.
            set
            {
                reportPath = value;
            }
        }

        /// <summary>
        /// Auto reports to disk method.
        /// </summary>
        /// <param name="checklistViewModel">The checklist view model.</param>
        /// <param name="messageBoxService">The message box service.</param>
		public void AutoReportToDiskMethod(ChecklistViewModel checklistViewModel, IMessageBoxService messageBoxService)
        {
            // Any failure is logged and rethrown with "throw;", which keeps the original stack, so
            // the caller still gets the exception.
            try
            {
                // Throws ArgumentNullException for a null view model before any profile state is
                // touched, then runs the visible plugin functions.
                CheckArguments(checklistViewModel);
                // The active profile name is set before CurrentReportProfile is read below for
                // both the extension and the export type.
                this.reportSettingsService.ActiveProfileName = this.ReportProfile;
                // The report is written in the checklist's own folder, not in reportPath. Its name
                // is the report filename, a dot and the profile's extension; for example,
                // checklist "D:\jobs\a.chk" with name "a_report" and extension "pdf" gives
                // "D:\jobs\a_report.pdf".
                var path = ZlpPathHelper.Combine(
                    ZlpPathHelper.GetDirectoryPathNameFromFilePath(checklist), 
                    ReportFilenameHelper.GetReportFilename(checklistViewModel.Model) + "."
                    + ReportFilenameHelper.GetExtension(this.reportSettingsService.CurrentReportProfile));

                // Sets the export type on the profile object that CurrentReportProfile returns,
                // and that same object is passed to GenerateReport.
                this.reportSettingsService.CurrentReportProfile.ProfileExportType = ReportExportType.DiskReport;
                ReportService.GenerateReport(checklistViewModel.Model, path, this.reportSettingsService.CurrentReportProfile);
            }
            catch (Exception ex)
            {
                // Logged with the exception object so the stack reaches the log before the
                // rethrow.
                logger.Error("An Error occurred making a disk report", ex);
                throw;
            }
        }

        /// <summary>
        /// Auto reports method. Generates MD- and C-Report
        /// </summary>
        /// <param name="checklistViewModel">The checklist view model.</param>
        /// <param name="messageBoxService">The message box service.</param>
		public void AutoReportMethod(ChecklistViewModel checklistViewModel, IMessageBoxService messageBoxService)
        {
            // This method has no try/catch, unlike the disk variant, so exceptions from the plugin
            // run or from Execute go straight to the caller.
            CheckArguments(checklistViewModel);
            // Switches the post-process action on for success, fail and unfinished outcomes, with
            // upload, before Execute reads the configuration.
            this.SetAutoReportPostProcessAction();
            this.reportSettingsService.ActiveProfileName = this.ReportProfile;

            // Copies the command-line package id, which is an empty string when
            // "rayflow_packageid=" was not given.
            this.postProcessActionService.Configuration.RayFlowPackageId = this.RayFlowPackageId;

            // Runs with the configuration set in the lines above.
            this.postProcessActionService.Execute();
        }

        /// <summary>
        /// Gets the plugin element parameters.
        /// </summary>
        public Dictionary<string, string> GetElementParameters()
        {
            // Reads setElementParameters as key=value pairs separated by ';'. For example,
            // "file=a.pdf;x=1" yields file→a.pdf and x→1. A new dictionary is built on each call.
            var parameters = new Dictionary<string, string>();
            foreach (var p in setElementParameters.Split(';'))
            {
                // For an entry like "a=b=c", sp is ["a","b","c"] and only "b" is kept as the
                // value.
                var sp = p.Split('=');
                // Entries without "=" have length 1 and are skipped. An empty setting splits into
                // one empty entry, so the method returns an empty dictionary.
                if (sp.Length > 1)
                {
                    // Add throws ArgumentException when a key repeats, as in "file=a;file=b".
                    parameters.Add(sp[0], sp[1]);
                }
            }

            return parameters;
        }

        /// <summary>
        /// Parse the commandline args
        /// </summary>
        /// <param name="cmd">The commandline args.</param>
        public void Parse(IEnumerable<string> cmd)
        {
            // The outer catch handles every exception except OptionException, including the
            // trailing-argument exception thrown below. Both catches store a Result instead of
            // letting the exception escape.
            try
            {
                try
                {
                    // Runs the handler of every matching option and returns the arguments it did
                    // not recognise as options.
                    var files = OptionSet.Parse(cmd);
                    if (!files.IsNullOrEmpty())
                    {
                        // Exactly one leftover that names an existing file becomes the checklist
                        // and overrides any "file=" value. Two or more leftovers, or one missing
                        // file, raise an exception that lists them one per line.
                        if (files.Count == 1 && ZlpIOHelper.FileExists(files.First()))
                        {
                            checklist = files.First();
                        }
                        else
                        {
                            throw new Exception(
                                LocalizationHelper.GetLocalizedString(
                                    "LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", 
                                    "RAYREPORTER_CLITRAILINGIGNORED") + string.Join("\n", files.ToArray()));
                        }
                    }

                    // A help request does not stop processing: the overrides below are still
                    // applied, and the Result is just the option list.
                    if (help)
                    {
                        this.Result = new MessageBoxTextData(GetHelpText(OptionSet), MessageBoxImage.Information, MessageBoxButton.OK);
                    }

                    // With no arguments at all, the configuration service is left untouched.
                    // Otherwise all three overrides are written, including nulls.
                    if (cmd != null && cmd.Any())
                    {
                        this.SetParsedArguments();
                    }
                }
                catch (OptionException e)
                {
                    // Logged as a warning only. The dialog text below adds the option list after
                    // the error message.
                    logger.Warn(
                        LocalizationHelper.GetLocalizedString(
                            "LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", 
                            "RAYREPORTER_CLINOOPTIONSFOUND") + e.Message);
                    // Any OptionException is thrown before SetParsedArguments, so the overrides
                    // are not applied on this path.
                    this.Result = new MessageBoxTextData(e.Message + Environment.NewLine + GetHelpText(OptionSet), MessageBoxImage.Error, MessageBoxButton.OK);
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace.
                logger.Error(ex.Message);
                // Shows the error message alone, without the help text added for OptionException.
                this.Result = new MessageBoxTextData(ex.Message, MessageBoxImage.Error, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Get Help-Text
        /// </summary>
        /// <param name="c">option set</param>
        /// <returns>String with help information</returns>
		private static string GetHelpText(OptionSet c)
        {
            // The StringWriter writes into sb, so sb holds the text once WriteOptionDescriptions
            // returns.
            var sb = new StringBuilder();
            var sw = new StringWriter(sb);
            // Mono.Options writes each option's prototype and description but leaves out those
            // registered as hidden, so the remote-guest options never appear in the help.
            c.WriteOptionDescriptions(sw);
            return sb.ToString();
        }

        /// <summary>
        /// First Checks for NUll and a valid reportProfile
        /// </summary>
        /// <param name="checklistViewModel">The checklist view model.</param>
		private static void CheckArguments(ChecklistViewModel checklistViewModel)
        {
            // Despite the method's name, its main work after this null check is running plugin
            // functions. It never checks the report profile.
            if (checklistViewModel == null)
            {
                throw new ArgumentNullException("checklistViewModel");
            }

            // Selects, across all groups, the items that have a plugin whose function is not set
            // to run after input has been checked.
            var items = checklistViewModel.GroupViewModels.SelectMany(g => g.Items).Where(x => x.HasPlugin && x.BaseElement.Function.ExpectedRuntime != ExpectedRuntime.AfterInputHasBeenChecked);
            
            // start plugin functions
            foreach (var item in items)
            {
                // Invisible items are skipped without ending the loop. Each visible item is reset,
                // its AlreadyStarted flag is cleared, and then its function runs.
                if (item.IsVisible)
                {
                    item.BaseElement.Reset();
                    item.BaseElement.Function.AlreadyStarted = false;
                    // A non-empty returned string is treated as a failure message from the plugin.
                    var functionResult = item.ExecuteFunction(false);
                    if (!functionResult.IsNullOrEmpty())
                    {
                        logger.Warn(
                            LocalizationHelper.GetLocalizedString(
                                "LocalizationHelper/00466E3E9864A55E9B852C668FA9439A", 
                                "RAYREPORTER_CLIPLUGINEXEC") + functionResult);
                        // The first failing function ends the loop and later items are not run. No
                        // exception is raised, so the calling report method goes on to produce its
                        // report.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// sets the automatic report to disk in postprocesstask
        /// </summary>
		private void SetAutoReportPostProcessAction()
        {
            // Writes straight into the shared post-process configuration: enabled for success,
            // fail and unfinished outcomes, with upload switched on.
            this.postProcessActionService.Configuration.Enabled = true;
            this.postProcessActionService.Configuration.ExecuteOnSuccess = true;
            this.postProcessActionService.Configuration.ExecuteOnFail = true;
            this.postProcessActionService.Configuration.ExecuteOnUnfinished = true;
            this.postProcessActionService.Configuration.UploadReportToRayFlow = true;
        }

        /// <summary>
        /// sets arguments in application configuration provided by commandline
        /// </summary>
		private void SetParsedArguments()
        {
            // Each nullable is passed through as is. Null means the "overrides=" value had no
            // token for that setting.
            this.configurationService.OverridePlugInElementsReadonly = overridePlugInElementsReadonly;
            this.configurationService.OverrideRejectUnsignedChecklist = overrideRejectUnsignedChecklist;
            this.configurationService.OverrideRejectUntrustedCertificates = overrideRejectUntrustedCertificates;
        }
    }
}

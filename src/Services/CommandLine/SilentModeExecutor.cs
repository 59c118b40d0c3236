/*
 * Runs a checklist from the command line without a UI and turns its result into a process exit
 * code. Execute checks the checklist argument, opens the checklist and applies element parameters,
 * then optionally selects a virtual machine and signs in to RayFlow. It then runs the checks
 * locally or on the virtual machine, writes a report, optionally uploads it, and maps the
 * checklist summary to one of the status constants. Its inputs come from shared singletons such as
 * CommandLineService, ChecklistService and ReportSettingsService, not from parameters.
 * GetVirtualMachine marks the chosen machine as in use, and the run step later checks for that, so
 * it must be called first.
 */
using log4net;
using LorraVo.Core;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Core.Services.Configuration;
using LorraVo.Core.Services.PostProcessAction;
using LorraVo.Core.Services.RayFlow;
using LorraVo.Core.Services.Report;
using LorraVo.Core.Services.Status;
using LorraVo.Data.Definition;
using LorraVo.Plugins.Services;
using Calsafen.RaySuite.Common.Localization.Localization;
using Calsafen.RaySuite.Common.Practises.EventAggregator;
using Calsafen.RaySuite.Common.RayFlow.Helpers;
using Calsafen.RaySuite.Common.VirtualMachines.Services;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using ZetaLongPaths;

namespace LorraVo.Services.CommandLine
{
    /// <summary>
    /// Class to provide necessary methods to execute LorraVo in the silent mode.
    /// </summary>
    public class SilentModeExecutor
    {
        #region Constants

        /// <summary>
        /// Exit codes returned by Execute: 0 passed, 1 failed, 2 incomplete, 3 error.
        /// </summary>
        public const int StatusIncomplete = 2;

        public const int StatusFailed = 1;

        public const int StatusPassed = 0;

        /// <summary>
        /// Returned whenever an exception escapes the main try block, for example a missing
        /// checklist argument or a failed RayFlow login.
        /// </summary>
        public const int StatusError = 3;

        #endregion

        #region Fields

        /// <summary>
        /// Virtual machine service.
        /// </summary>
        private readonly LorraVoVirtualMachineService virtualMachineService;

        /// <summary>
        /// Virtual machine configuration service.
        /// </summary>
        private readonly VirtualMachinesConfigurationService virtualMachineConfigurationService;

        /// <summary>
        /// Event aggregator.
        /// </summary>
        private readonly EventAggregator eventAggregator;

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SilentModeExecutor()
        {
            // The virtual machine service is built on the same event aggregator and configuration
            // service, so these three instances belong together for the lifetime of the executor.
            this.eventAggregator = new EventAggregator();
            this.virtualMachineConfigurationService = new VirtualMachinesConfigurationService();
            this.virtualMachineService = new LorraVoVirtualMachineService(this.virtualMachineConfigurationService, this.eventAggregator);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Executes the silent mode.
        /// </summary>
        /// <returns>Status code</returns>
        [SuppressMessage("ReSharper", "CyclomaticComplexity")]
        public int Execute()
        {
            // Any exception thrown in this block, outside the inner run step, is logged, printed
            // and turned into StatusError at the end of the method.
            try
            {
                // Check if checklist path is set.
                if (string.IsNullOrEmpty(CommandLineService.Instance.ChecklistFile))
                {
                    throw new ArgumentException(LocalizationHelper.GetLocalizedString(Localization.Key.Error_Label, Localization.Key.Cmd_MissingArgument_Checklist));
                }

                // Check if the checklist file exists.
                if (!ZlpIOHelper.FileExists(CommandLineService.Instance.ChecklistFile))
                {
                    throw new FileNotFoundException(LocalizationHelper.GetLocalizedString(Localization.Key.Error_Label, Localization.Key.Cmd_NotExistingChecklist));
                }

                // Open the checklist.
                Checklist checklist = ChecklistHelper.OpenChecklist(CommandLineService.Instance.ChecklistFile);
                // A null checklist is turned into an exception, so it ends in StatusError like the
                // other validation failures.
                if (checklist == null)
                {
                    throw new NullReferenceException("Failed to open the checklist!");
                }

                // Apply checklist element parameters.
                checklist.ApplyElementsValues(CommandLineService.Instance.GetElementParameters());

                // GetVirtualMachine both looks up and activates the machine, so a named machine
                // that is missing from the configuration stops the run before any check executes.
                if (CommandLineService.Instance.MachineName != null && this.GetVirtualMachine(CommandLineService.Instance.MachineName) == null)
                {
                    throw new Exception(
                        string.Format(
                            LocalizationHelper.GetLocalizedString(Localization.Key.Error_Label, Localization.Key.Cmd_VmNotAvailable),
                            CommandLineService.Instance.MachineName));
                }

                // Create RayFlow Connection if configuration is availble
                if (!string.IsNullOrEmpty(CommandLineService.Instance.RayFlowUrl) && !string.IsNullOrEmpty(CommandLineService.Instance.RayFlowPackageId) && !string.IsNullOrEmpty(CommandLineService.Instance.RayFlowUser) && !string.IsNullOrEmpty(CommandLineService.Instance.RayFlowPassword))
                {
                    // The password goes through Decrypt, which falls back to the raw command-line
                    // value if decryption throws.
                    RayFlowConnectorService.Instance.Initialize(CommandLineService.Instance.RayFlowUser, this.Decrypt(), CommandLineService.Instance.RayFlowProjectId, CommandLineService.Instance.RayFlowPackageId, CommandLineService.Instance.RayFlowUrl);
                    // Plugins get the same connector instance, so they share the session that was
                    // just opened.
                    PluginService.Instance.RayFlowConnectorService = RayFlowConnectorService.Instance;

                    // A rejected login aborts with StatusError before anything is run.
                    if (!RayFlowConnectorService.Instance.IsAuthenticated)
                    {
                        throw new Exception(LocalizationHelper.GetLocalizedString(Localization.Key.Error_Label, Localization.Key.Cmd_RayFlowInvalidLogin));
                    }

                    RayFlowConnectorService.Instance.Password = CommandLineService.Instance.RayFlowPassword;
                }

                // run the checklist
                try
                {
                    // Errors while running the checks are only printed, so the report and exit
                    // code still follow from whatever state the checklist reached.
                    // With a virtual machine in use (automachine=), the checklist runs there, as the viewer's Run All does.
                    if (this.virtualMachineService.GetVirtualMachineInUse() != null)
                    {
                        // The current checklist is saved to a temporary file so the virtual
                        // machine service can run it from a path.
                        var tmpPath = ZlpPathHelper.GetTempFilePath() + ".checklist";
                        ChecklistService.Instance.SaveAs(tmpPath, true, false, null);
                        foreach (var item in this.virtualMachineService.RunCheckList(tmpPath))
                        {
                            // Results come back by element id and are copied onto the matching
                            // element of the current checklist. First throws if no element
                            // matches, and the inner catch then prints that error.
                            ChecklistService.Instance.CurrentChecklist.AllElements.First(e => e.ElementId == item.ElementId).RestoreValues(item.Values);
                        }
                        ZlpIOHelper.DeleteFile(tmpPath);
                    }
                    else
                    {
                        // Without a machine in use, the checks run in this process.
                        ChecklistHelper.RunChecklist();
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the outer handler, this only writes the message to standard error and
                    // does not log it, so the report and status steps still run.
                    Console.Error.WriteLine(ex.Message);
                }

                // Set user defined report profile:
                if (!string.IsNullOrEmpty(CommandLineService.Instance.ReportProfile))
                {
                    // This is set before the current profile is read on the next line.
                    ReportSettingsService.Instance.ActiveProfileName = CommandLineService.Instance.ReportProfile;
                }

                var profile = ReportSettingsService.Instance.CurrentReportProfile;

                if (!string.IsNullOrEmpty(CommandLineService.Instance.ReportPath))
                {
                    // A report is written only when a report path was given on the command line.
                    ReportService.GenerateReport(ChecklistService.Instance.CurrentChecklist, CommandLineService.Instance.ReportPath, profile);
                }

                // The auto-report upload reruns the post-process action with every trigger
                // enabled, so it runs whatever the outcome. For example, a checklist that passed
                // but has no package id still ends in StatusError, although the report file was
                // already written.
                if (CommandLineService.Instance.AutoReport)
                {
                    // check if RayFlow package id is set - if not throw excption
                    if (!string.IsNullOrEmpty(CommandLineService.Instance.RayFlowPackageId))
                    {
                        var ppa = PostProcessActionService.Instance;
                        ppa.Configuration.Enabled = true;
                        ppa.Configuration.ExecuteOnSuccess = true;
                        ppa.Configuration.ExecuteOnFail = true;
                        ppa.Configuration.ExecuteOnUnfinished = true;
                        ppa.Configuration.UploadReportToRayFlow = true;
                        ppa.Configuration.RayFlowPackageId = CommandLineService.Instance.RayFlowPackageId;
                        ppa.Execute();
                    }
                    else
                    {
                        // This exception reaches the outer catch, so the exit code becomes 3 even
                        // though the checks ran.
                        throw new ArgumentException(LocalizationHelper.GetLocalizedString(Localization.Key.Error_Label, Localization.Key.Cmd_MissingArgument_RFPackageId));
                    }
                }

                // Unknown counts as passed; Void (nothing answered) and Undefined are incomplete.
                switch (ChecklistStatusHelper.GetChecklistSummary(checklist).ChecklistStatus)
                {
                    // The summary is taken from the local checklist opened above.
                    case ChecklistStatus.Passed:
                    case ChecklistStatus.Unknown:
                        return StatusPassed;
                    case ChecklistStatus.Void:
                    case ChecklistStatus.Undefined:
                        return StatusIncomplete;
                    case ChecklistStatus.Failed:
                        return StatusFailed;
                    // Any status not listed here is reported as failed.
                    default:
                        return StatusFailed;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(typeof(SilentModeExecutor)).Error(ex);
                Console.Error.WriteLine(ex.Message);
            }

            return StatusError;
        }

        /// <summary>
        /// Returns the decrypted RayFlow password, or the value exactly as given when decryption
        /// throws.
        /// </summary>
        private string Decrypt()
        {
            try
            {
                // Decryption uses LegacyPasswordHelper with a fixed second argument.
                return LegacyPasswordHelper.Decrypt(CommandLineService.Instance.RayFlowPassword, "b4e29a02-3fd7-4cc5-8767-20343814bfca");
            }
            catch (Exception)
            {
                // ignore
            }

            // Reached only when decryption failed, so plain-text passwords still work.
            return CommandLineService.Instance.RayFlowPassword;
        }
        
        /// <summary>
        /// Configure the virtual machine in the configuration and connects to the virtual machine
        /// </summary>
        /// <param name="name">The name of the virtual machine</param>
        private Calsafen.RaySuite.Common.Interop.Remoting.Facade.PackagingSuiteServerBase GetVirtualMachine(string name)
        {
            // A fresh configuration service is used for the lookup rather than the field instance.
            var configService = new VirtualMachinesConfigurationService();
            // The name match uses string.Equals, so it is ordinal and case-sensitive, and the
            // first match wins.
            var result = configService.GetMachineConfigurations().FirstOrDefault(x => string.Equals(x.Name, name));

            if (result != null)
            {
                // Blocks on the asynchronous call through Result. A failure surfaces as an
                // AggregateException, which the outer catch in Execute turns into StatusError.
                return this.virtualMachineService.SetVirtualMachineInUseAsync(result, true, default(CancellationToken)).Result;
            }

            // A null result tells Execute that the machine is unavailable.
            return null;
        }

        #endregion
    }
}

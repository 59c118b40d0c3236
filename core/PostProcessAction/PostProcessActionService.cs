/*
 * Decides from the current checklist's outcome and the session configuration whether post-process
 * actions run, and runs them through the RayFlow connector. Execute writes a report to the temp
 * directory, uploads it, and announces the end through the checklist service;
 * ExecuteDatafieldUpdates sends the configured data fields. Both find the target package through
 * GetPackage, which prefers the connector's current package. The internal constructor accepts any
 * implementations of the three services, while Instance uses the shared ones.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Calsafen.RaySuite.Common.RayFlow;
using Calsafen.RaySuite.Common.RayFlow.Helpers;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Core.Services.RayFlow;
using LorraVo.Core.Services.Report;
using LorraVo.Core.Services.Status;
using LorraVo.Data;
using LorraVo.Data.Definition;
using log4net;

namespace LorraVo.Core.Services.PostProcessAction
{
    /// <summary>
    /// Post-process actions of the current checklist; the configuration is kept for the session (the viewer and the
    /// command line set it).
    /// </summary>
    public class PostProcessActionService : IPostProcessActionService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PostProcessActionService));

        /// <summary>
        /// Lazy defers building the singleton, and with it reading the other services' instances,
        /// until Instance is first read.
        /// </summary>
        private static readonly Lazy<PostProcessActionService> LazyInstance = new Lazy<PostProcessActionService>(
            () => new PostProcessActionService(ChecklistService.Instance, RayFlowConnectorService.Instance, ReportSettingsService.Instance));

        private readonly IChecklistService checklistService;
        private readonly IRayFlowConnectorService rayFlowConnectorService;
        private readonly IReportSettingsService reportSettingsService;

        internal PostProcessActionService(IChecklistService checklistService, IRayFlowConnectorService rayFlowConnectorService, IReportSettingsService reportSettingsService)
        {
            this.checklistService = checklistService;
            this.rayFlowConnectorService = rayFlowConnectorService;
            this.reportSettingsService = reportSettingsService;
        }

        public static PostProcessActionService Instance => LazyInstance.Value;

        public PostProcessActionConfiguration Configuration { get; } = new PostProcessActionConfiguration();

        public bool HasConfiguration => this.checklistService.HasActiveChecklist;

        /// <summary>
        /// Passed (and Unknown, which counts as passed) needs <see cref="PostProcessActionConfiguration.ExecuteOnSuccess"/>,
        /// Failed <see cref="PostProcessActionConfiguration.ExecuteOnFail"/>, an incomplete or untouched checklist
        /// <see cref="PostProcessActionConfiguration.ExecuteOnUnfinished"/>.
        /// </summary>
        public bool CanExecute(ChecklistStatus status)
        {
            // Without an open checklist, or with the actions disabled, no outcome flag matters.
            if (!this.HasConfiguration || !this.Configuration.Enabled)
            {
                return false;
            }
            switch (status)
            {
                case ChecklistStatus.Passed:
                case ChecklistStatus.Unknown:
                    return this.Configuration.ExecuteOnSuccess;
                case ChecklistStatus.Failed:
                    return this.Configuration.ExecuteOnFail;
                // Every status other than Passed, Unknown and Failed lands here; Failed with
                // ExecuteOnFail false gives false even when ExecuteOnUnfinished is true.
                default:
                    return this.Configuration.ExecuteOnUnfinished;
            }
        }

        public void Execute()
        {
            var checklist = this.checklistService.CurrentChecklist;
            var status = ChecklistStatusHelper.GetChecklistSummary(checklist).ChecklistStatus;
            // A refused status returns before the finished event is raised, so listeners hear only
            // of runs whose actions were allowed.
            if (!this.CanExecute(status))
            {
                Log.Info($"No post-process action for the status {status}.");
                return;
            }
            if (this.Configuration.UploadReportToRayFlow)
            {
                var profile = this.reportSettingsService.CurrentReportProfile;
                // Created first because the report is written straight into this directory.
                Directory.CreateDirectory(DirectoryHelper.TempDirectory);
                var file = Path.Combine(DirectoryHelper.TempDirectory, ReportFilenameHelper.GetReportFilename(checklist) + "." + ReportFilenameHelper.GetExtension(profile));
                try
                {
                    ReportService.GenerateReport(checklist, file, profile);
                    // The package is resolved only after the report is written, so a missing
                    // sign-in or package still costs a report generation; that exception
                    // propagates once the file is removed.
                    this.rayFlowConnectorService.PushFileToRayflow(file, this.GetPackage(), null);
                }
                finally
                {
                    // Runs whether generation or upload failed, so no report is left in the temp
                    // directory.
                    DirectoryHelper.RemoveFile(file);
                }
            }
            // Raised only when nothing above threw, including when no upload was configured.
            this.checklistService.RaiseCurrentChecklistChanged(new ChecklistChangedEventArgs(ChecklistChangedEventArgs.ListOperation.PostProcessActionsFinished));
        }

        public void ExecuteDatafieldUpdates()
        {
            // Resolved before the loop, so a missing sign-in or package throws before any field is
            // sent; this method does not consult CanExecute.
            var package = this.GetPackage();
            var elements = this.checklistService.CurrentChecklist.AllElements.OfType<LorraVo.Data.Definition.Element.DataFieldElement>().ToList();
            // Slots with an empty key are skipped, so the four default slots send nothing until a
            // key is set.
            foreach (var field in this.Configuration.RayFlowFields.Where(f => !f.Key.IsNullOrEmpty()))
            {
                // The value names a data field of the checklist, whose answer is sent; any other value is sent as it is.
                var element = elements.FirstOrDefault(e => e.ElementId == field.Value);
                package.SetDataField(field.Key, element != null ? element.Data : field.Value);
            }
        }

        /// <summary>
        /// The configured package: the connector's current one when the ids agree (or none is configured), else the
        /// package of that id in the preferred project. Throws when not signed in or not found.
        /// </summary>
        private RayFlowTaskInfo GetPackage()
        {
            if (!this.rayFlowConnectorService.IsAuthenticated)
            {
                throw new InvalidOperationException("Not signed in to RayFlow.");
            }
            var id = this.Configuration.RayFlowPackageId;
            var package = this.rayFlowConnectorService.CurrentPackage;
            // A look-up happens when there is no current package or a configured id differs from
            // it: current "P1" with id "P2" looks up "P2", while an empty id keeps "P1".
            if (package == null || (!id.IsNullOrEmpty() && package.Id != id))
            {
                var project = this.rayFlowConnectorService.PreferredProject;
                package = project == null || id.IsNullOrEmpty() ? null : AsyncHelper.RunSync(() => project.GetTaskAsync(id, CancellationToken.None));
            }
            // No match, no preferred project, or an empty id with no current package all end here;
            // in the last case the message names an empty id.
            return package ?? throw new InvalidOperationException($"The RayFlow package '{id}' was not found.");
        }
    }
}

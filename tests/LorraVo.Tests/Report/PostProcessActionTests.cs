/*
 * Drives PostProcessActionService with the shared checklist service, a StandInConnector, and
 * report settings stored in the test's temp folder. Open creates a fresh checklist holding one
 * checkpoint in the given state. The tests toggle the configuration's switches and check which
 * checklist statuses allow execution. They also check that Execute uploads a report into the
 * package only for an enabled outcome, and that data-field updates are written to the package.
 * Dispose discards the current checklist and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Core.Services.PostProcessAction;
using LorraVo.Core.Services.Report;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using LorraVo.Tests.RayFlow;
using Xunit;

namespace LorraVo.Tests.Report
{
    /// <summary>
    /// Post-process actions on the current checklist of the checklist service (hence its collection), uploading to
    /// the RayFlow stand-in server: a temp folder with project "prj" and package "pkg".
    /// </summary>
    [Collection("ChecklistService")]
    public class PostProcessActionTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;
        private readonly IChecklistService checklists = ChecklistService.Instance;
        private readonly StandInConnector connector = new StandInConnector();
        private readonly PostProcessActionService service;

        public PostProcessActionTests()
        {
            // Report profiles are kept in a JSON file inside the temp folder; the file does not
            // exist yet.
            this.service = new PostProcessActionService(this.checklists, this.connector, new ReportSettingsService(Path.Combine(this.dir, "ReportProfiles.json")));
        }

        /// <summary>Opens a new checklist "Audit" with one checkpoint, answered as given.</summary>
        private void Open(bool? answer)
        {
            var path = Path.Combine(this.dir, "Audit.rqct");
            this.checklists.CreateNew(path);
            var checkpoint = (CheckpointElement)this.checklists.CreateElementInCurrentChecklist(this.checklists.CurrentChecklist.Groups[0], ElementType.Checkpoint);
            checkpoint.Selection = answer;
        }

        [Fact]
        public void CanExecuteFollowsTheOutcomeSwitches()
        {
            var configuration = this.service.Configuration;
            configuration.ExecuteOnSuccess = true;
            // With no checklist open the service has no configuration and cannot execute, even
            // though success is switched on.
            Assert.False(this.service.HasConfiguration || this.service.CanExecute(ChecklistStatus.Passed));
            this.Open(null);
            // A checklist is open now, but Enabled is still false.
            Assert.False(this.service.CanExecute(ChecklistStatus.Passed));

            configuration.Enabled = true;
            var statuses = Enum.GetValues<ChecklistStatus>();
            // ExecuteOnSuccess covers both Passed and Unknown.
            Assert.Equal(new[] { ChecklistStatus.Passed, ChecklistStatus.Unknown }, statuses.Where(this.service.CanExecute));
            (configuration.ExecuteOnSuccess, configuration.ExecuteOnFail) = (false, true);
            Assert.Equal(new[] { ChecklistStatus.Failed }, statuses.Where(this.service.CanExecute));
            (configuration.ExecuteOnFail, configuration.ExecuteOnUnfinished) = (false, true);
            // ExecuteOnUnfinished covers Void and Undefined; each tuple assignment switches the
            // previous flag off, so exactly one flag is set per check.
            Assert.Equal(new[] { ChecklistStatus.Void, ChecklistStatus.Undefined }, statuses.Where(this.service.CanExecute));
        }

        [Fact]
        public void ExecuteUploadsTheReportIntoThePackageForAnEnabledOutcome()
        {
            var package = this.connector.SignIn(this.dir);
            var configuration = this.service.Configuration;
            (configuration.Enabled, configuration.ExecuteOnSuccess, configuration.UploadReportToRayFlow, configuration.RayFlowPackageId) = (true, true, true, "pkg");
            var finished = 0;
            // Counts only PostProcessActionsFinished notifications, which the last assertion
            // expects exactly once.
            this.checklists.CurrentChecklistChangedEvent += (s, e) => finished += e.Operation == ChecklistChangedEventArgs.ListOperation.PostProcessActionsFinished ? 1 : 0;

            this.Open(false);
            this.service.Execute();
            // A failed checkpoint gives an outcome with no switch set, so nothing is uploaded and,
            // per the final count, no finished event is raised.
            Assert.Empty(Directory.GetFiles(package));

            this.checklists.CurrentChecklist.AllElements.OfType<CheckpointElement>().Single().Selection = true;
            this.service.Execute();
            var report = Assert.Single(Directory.GetFiles(package));
            // The uploaded file name begins with the checklist file's name followed by "_Report_".
            Assert.StartsWith("Audit_Report_", Path.GetFileName(report));
            Assert.Contains("Passed", ReportTests.ReadText(report));
            Assert.Equal(1, finished);
        }

        [Fact]
        public void DatafieldUpdatesSendTheNamedDataFieldsAnswerOrTheText()
        {
            var package = this.connector.SignIn(this.dir);
            this.service.Configuration.RayFlowPackageId = "pkg";
            this.Open(null);
            var field = (DataFieldElement)this.checklists.CreateElementInCurrentChecklist(this.checklists.CurrentChecklist.Groups[0], ElementType.DataField);
            field.SetElementId("serial");
            field.Data = "SN-1";
            (this.service.Configuration.RayFlowFields[0].Key, this.service.Configuration.RayFlowFields[0].Value) = ("Camera Serial", "serial");
            (this.service.Configuration.RayFlowFields[1].Key, this.service.Configuration.RayFlowFields[1].Value) = ("Sample Field1", "fixed");

            this.service.ExecuteDatafieldUpdates();

            Assert.Equal(new[] { "Camera Serial=SN-1", "Sample Field1=fixed" }, File.ReadAllLines(Path.Combine(package, "DataFields.txt")));
        }

        public void Dispose()
        {
            this.checklists.DiscardCurrentChecklist();
            Directory.Delete(this.dir, true);
        }
    }
}

/*
 * Runs the plug-in service end to end against plug-in folders written under a temporary folder.
 * PowerShell and DLL plug-ins are read, their functions are attached to elements of the current
 * checklist, and each run's result is checked on the element. The constructor accepts every
 * licence and creates a checklist in that folder. Dispose clears the licence rule and connector,
 * discards the checklist and plug-ins, and deletes the folder, so each test starts the shared
 * singletons from the same state. Further tests cover reloading a checklist's own plug-ins,
 * duplicates, parameter types, failures, licensing, running many functions, and the built-in
 * RayFlow upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorraVo.Tests.RayFlow;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Core.Services.Status;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using LorraVo.Data.Definition.Plugin;
using LorraVo.Plugins.PowerShell;
using LorraVo.Plugins.Services;
using LorraVo.Services;
using Xunit;

namespace LorraVo.Tests.Plugins
{
    /// <summary>
    /// Plug-ins read from folders the tests write and run on the current checklist of the checklist service (hence
    /// its collection). Each PowerShell plug-in has one function "Run" with one text parameter "Value".
    /// </summary>
    [Collection("ChecklistService")]
    public class PluginServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("lorravo-plugins-").FullName;
        private readonly IChecklistService checklists = ChecklistService.Instance;
        /// <summary>
        /// Both services are singletons shared with the other tests of the collection.
        /// </summary>
        private readonly PluginService service = PluginService.Instance;

        public PluginServiceTests()
        {
            // Every plug-in counts as licensed unless a test sets its own rule.
            this.service.IsPluginLicensed = p => true;
            // Elements are created in the first group of this checklist, so a current checklist
            // must exist before any test runs.
            this.checklists.CreateNew(Path.Combine(this.folder, "Audit.rqct"));
        }

        public void Dispose()
        {
            // The hooks are cleared before the checklist and plug-ins are discarded; the folder is
            // deleted last because the plug-in and checklist files live in it.
            this.service.IsPluginLicensed = null;
            this.service.RayFlowConnectorService = null;
            this.checklists.DiscardCurrentChecklist();
            this.service.DiscardPlugins();
            Directory.Delete(this.folder, true);
        }

        /// <summary>
        /// Writes a PowerShell plug-in folder, adds it to the checklist's plug-ins as the plug-in settings do, and
        /// reloads the plug-ins.
        /// </summary>
        private void AddPowerShellPlugin(string name, string script, string parameters = "<String><Name>Value</Name></String>")
        {
            var source = Path.Combine(this.folder, name);
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "Run.ps1"), script);
            // The manifest declares one function Run backed by Run.ps1, usable on checkpoints and
            // data fields, with the given parameter XML, which by default is one String named
            // Value.
            File.WriteAllText(Path.Combine(source, PowerShellPlugin.ManifestFile),
                "<PowerShellPlugin Name=\"" + name + "\" Version=\"1.0\" PowerShellVersion=\"5\">" +
                "<Function Name=\"Run\" Script=\"Run.ps1\" AllowedElementType=\"Checkpoint DataField\">" +
                parameters + "</Function></PowerShellPlugin>");
            FileHelper.AddPowerShellPlugin(source, true);
            // The plug-ins are discarded before being read again from both directories; reading
            // the same plug-in again without a discard raises DuplicatePluginException, as the DLL
            // test shows.
            this.service.DiscardPlugins();
            this.service.ReadPluginsFromFolder(DirectoryHelper.BaseDirectory);
            this.service.ReadPluginsFromFolder(DirectoryHelper.WorkingDirectory);
        }

        /// <summary>A new element of the current checklist carrying the function.</summary>
        private T NewElement<T>(ElementType type, string plugin = null, string version = "1.0", string function = "Run", string value = null)
            where T : BaseElement
        {
            var element = this.checklists.CreateElementInCurrentChecklist(this.checklists.CurrentChecklist.Groups[0], type);
            if (plugin != null)
            {
                // Only the first parameter gets the input; without a plug-in name the element
                // carries no function.
                element.Function = this.service.GeneratePluginCommunicationInfo(element, plugin, version, function);
                element.Function.Parameters[0].Input = value;
            }
            return (T)element;
        }

        [Fact]
        public void PowerShellPluginFolderIsReadAndItsFunctionAnswersACheckpoint()
        {
            // The script returns true only when the value is 'yes'.
            this.AddPowerShellPlugin("Checks", "param($Value) $Value -eq 'yes'");
            Assert.Equal(new[] { "Checks" }, FileHelper.GetPowerShellPlugins(true));
            Assert.Equal("Checks", this.service.Filenames.Single().Value);
            // The minimum follows the manifest's PowerShellVersion of 5, which is why this plug-in
            // is reported invalid for version 4.
            Assert.Equal(5, this.service.MinPowerShellVersion);
            Assert.Single(this.service.GetPluginsInvalidForPowerShellVersion(4));
            List<string> messages = null;
            // The installed PowerShell must reach that minimum for the run below to work.
            Assert.True(PowerShellService.Instance.ExecutionCheck(ref messages) >= this.service.MinPowerShellVersion);

            var checkpoint = this.NewElement<CheckpointElement>(ElementType.Checkpoint, "Checks", value: "yes");
            Assert.Equal(PluginType.PowerShell, checkpoint.Function.PluginType);
            // A true result selects the checkpoint and marks the function as started.
            Assert.True(this.service.RunFunction(checkpoint.Function));
            Assert.True(checkpoint.Selection);
            Assert.True(checkpoint.Function.AlreadyStarted);

            // The checklist's own plug-ins are saved with it and read again when it is opened.
            var path = Path.Combine(this.folder, "Saved.rqct");
            // The checklist is saved, the plug-ins are discarded, and the checklist is loaded
            // again, showing that its plug-in comes back with the file.
            this.checklists.SaveAs(path, false, true, null);
            this.service.DiscardPlugins();
            this.checklists.Load(path);
            Assert.NotNull(this.service.Plugins.FindByNameAndVersion("Checks", "1.0"));
        }

        [Fact]
        public void AChecklistWhosePluginIsAlsoInstalledFailsToLoadAndTheEarlierOneStays()
        {
            this.AddPowerShellPlugin("Twice", "param($Value) $true");
            var path = Path.Combine(this.folder, "Twice.rqct");
            // Twice.rqct is saved with the plug-in before a second copy is added with false, so
            // loading the file finds the plug-in twice.
            this.checklists.SaveAs(path, false, true, null);
            this.checklists.CreateNew(Path.Combine(this.folder, "Earlier.rqct"));
            var earlier = this.checklists.CurrentChecklist;
            // The working directory is kept so the test can show that a failed load leaves it
            // unchanged.
            var folder = DirectoryHelper.WorkingDirectory;
            FileHelper.AddPowerShellPlugin(Path.Combine(this.folder, "Twice"), false);
            try
            {
                // Load wraps the duplicate in a ChecklistLoadException and keeps the earlier
                // checklist current.
                var exception = Assert.Throws<ChecklistLoadException>(() => this.checklists.Load(path));
                Assert.IsType<DuplicatePluginException>(exception.InnerException);
                Assert.Same(earlier, this.checklists.CurrentChecklist);
                Assert.Equal(folder, DirectoryHelper.WorkingDirectory);
            }
            finally
            {
                // Removing the second copy keeps it from reaching later tests.
                FileHelper.RemovePowerShellPlugin("Twice", false);
            }
        }

        [Fact]
        public void ParameterReferencingADataFieldPassesItsValue()
        {
            this.AddPowerShellPlugin("Echo", "param($Value) \"got $Value\"");
            var source = this.NewElement<DataFieldElement>(ElementType.DataField);
            source.Data = "abc";
            // The source field has no function; its generated id becomes the parameter input.
            var target = this.NewElement<DataFieldElement>(ElementType.DataField, "Echo", value: source.ElementId);
            // ChecklistItem makes the input an element id, so the script receives the field's data
            // abc rather than the id.
            target.Function.Parameters[0].ParameterType = ParameterType.ChecklistItem;

            Assert.True(this.service.RunFunction(target.Function));
            // A data field takes the script's text output as its data.
            Assert.Equal("got abc", target.Data);
        }

        [Fact]
        public void YesNoInputGoesAsABooleanAndAnEmptyOneLeavesTheScriptDefault()
        {
            this.AddPowerShellPlugin("Flags", "param([bool]$Value, $Note = 'none') \"$Value $Note\"",
                "<Boolean><Name>Value</Name></Boolean><String><Name>Note</Name><IsOptional>true</IsOptional></String>");
            // True arrives as a bool and Note gets no input, so the script keeps its default
            // 'none'.
            var field = this.NewElement<DataFieldElement>(ElementType.DataField, "Flags", value: "True");

            // If the run fails, the exception message is shown with the failure.
            Assert.True(this.service.RunFunction(field.Function), field.Function.Exception?.Message);
            Assert.Equal("True none", field.Data);
        }

        [Fact]
        public void FailingScriptRecordsItsError()
        {
            this.AddPowerShellPlugin("Broken", "param($Value) throw 'broken'");
            var checkpoint = this.NewElement<CheckpointElement>(ElementType.Checkpoint, "Broken", value: "x");

            // The thrown error makes the run return false and records the error message and
            // exception, while the checkpoint stays unanswered.
            Assert.False(this.service.RunFunction(checkpoint.Function));
            Assert.True(checkpoint.Function.HasError);
            Assert.NotNull(checkpoint.Function.ErrorMessage);
            Assert.Contains("broken", checkpoint.Function.Exception.Message);
            Assert.Null(checkpoint.Selection);
        }

        [Fact]
        public void DllPluginIsFoundRunsAndASecondCopyIsRefused()
        {
            var plugins = Path.Combine(this.folder, "Plugins");
            Directory.CreateDirectory(plugins);
            // The test assembly, which contains SamplePlugin, is copied into a Plugins subfolder,
            // where reading the folder finds it.
            File.Copy(typeof(SamplePlugin).Assembly.Location, Path.Combine(plugins, "Sample.dll"));
            this.service.ReadPluginsFromFolder(this.folder);

            // Filenames maps each plug-in to the name of its file.
            var plugin = this.service.Filenames.Single(p => p.Value == "Sample.dll").Key;
            Assert.Equal(("SamplePlugin", "2.0"), (plugin.Name, plugin.Version));
            Assert.True(this.service.IsNativePlugin(plugin));
            // The built-in RayFlow plug-in is listed as well but does not count as native.
            Assert.False(this.service.IsNativePlugin(this.service.Plugins.FindByNameAndVersion("BuiltIn_RayFlow", "1.0")));
            // A DLL function comes without its plug-in's name (as the editor adds it); it is found by its name.
            var field = this.NewElement<DataFieldElement>(ElementType.DataField, null);
            // With no plug-in name or version, the function is found by its name Echo; the run
            // puts its input into the field's data.
            field.Function = this.service.GeneratePluginCommunicationInfo(field, null, null, "Echo");
            field.Function.Parameters[0].Input = "hello";
            Assert.True(this.service.RunFunction(field.Function));
            Assert.Equal("hello", field.Data);

            // Reading the same folder again without a discard throws DuplicatePluginException.
            Assert.Throws<DuplicatePluginException>(() => this.service.ReadPluginsFromFolder(this.folder));
        }

        [Fact]
        public void PluginRefusedByTheLicenceDoesNotRun()
        {
            this.AddPowerShellPlugin("Writer", "param($Value) [IO.File]::WriteAllText($Value, 'x'); $true");
            var marker = Path.Combine(this.folder, "marker.txt");
            var checkpoint = this.NewElement<CheckpointElement>(ElementType.Checkpoint, "Writer", value: marker);
            // The licence rule now refuses Writer alone, and the marker file shows whether the
            // script ran.
            this.service.IsPluginLicensed = p => p.Name != "Writer";

            Assert.False(this.service.RunFunction(checkpoint.Function));
            Assert.True(checkpoint.Function.HasError);
            Assert.False(File.Exists(marker));
            Assert.Null(checkpoint.Selection);

            this.service.IsPluginLicensed = p => true;
            // The same function runs once the licence allows it.
            Assert.True(this.service.RunFunction(checkpoint.Function));
            Assert.True(File.Exists(marker));
        }

        [Fact]
        public void RunChecklistGivesTheStatusThatSilentModeReturns()
        {
            this.AddPowerShellPlugin("Compare", "param($Value) $Value -eq 'ok'");
            var data = this.NewElement<DataFieldElement>(ElementType.DataField);
            // The checkpoint compares the data field, named by its id, with 'ok'.
            var checkpoint = this.NewElement<CheckpointElement>(ElementType.Checkpoint, "Compare", value: data.ElementId);
            checkpoint.Function.Parameters[0].ParameterType = ParameterType.ChecklistItem;

            data.Data = "ok";
            // The run sets the checkpoint from the field, so the summary is Passed when the data
            // is ok and Failed otherwise.
            ChecklistHelper.RunChecklist();
            Assert.Equal(ChecklistStatus.Passed, ChecklistStatusHelper.GetChecklistSummary(this.checklists.CurrentChecklist).ChecklistStatus);

            data.Data = "not ok";
            ChecklistHelper.RunChecklist();
            Assert.Equal(ChecklistStatus.Failed, ChecklistStatusHelper.GetChecklistSummary(this.checklists.CurrentChecklist).ChecklistStatus);
        }

        [Fact]
        public void BuiltInRayFlowFunctionUploadsIntoThePackageTheViewerAssigned()
        {
            var connector = new StandInConnector();
            // SignIn returns the package folder that uploaded files land in.
            var package = connector.SignIn(this.folder);
            this.service.RayFlowConnectorService = connector;
            var report = Path.Combine(this.folder, "report.txt");
            File.WriteAllText(report, "report");
            // Adding the report as a resource lets the function find it by file name.
            FileHelper.AddResourceFile(report);

            // The first parameter takes the package id pkg; the File parameter takes the resource
            // name.
            var checkpoint = this.NewElement<CheckpointElement>(ElementType.Checkpoint, "BuiltIn_RayFlow", function: "UploadFile", value: "pkg");
            checkpoint.Function.Parameters.Single(p => p.Name == "File").Input = "report.txt";
            Assert.True(this.service.RunFunction(checkpoint.Function), checkpoint.Function.Exception?.ToString());
            Assert.Equal("report", File.ReadAllText(Path.Combine(package, "report.txt")));
            // The connector's current package is the one named by the parameter.
            Assert.Equal("pkg", connector.CurrentPackage.Id);
            Assert.True(checkpoint.Selection);

            checkpoint.Function.Parameters[0].Input = "missing";
            // An unknown package id makes the run fail.
            Assert.False(this.service.RunFunction(checkpoint.Function));
        }

        [Fact]
        public void RunListStopsAtTheFirstFailedFunction()
        {
            this.AddPowerShellPlugin("Yes", "param($Value) $true");
            // Write-Error, although it does not throw, still counts as a failed function.
            this.AddPowerShellPlugin("Broken", "param($Value) Write-Error 'broken'");
            var elements = new[]
            {
                this.NewElement<CheckpointElement>(ElementType.Checkpoint, "Yes", value: "x"),
                this.NewElement<CheckpointElement>(ElementType.Checkpoint, "Broken", value: "x"),
                this.NewElement<CheckpointElement>(ElementType.Checkpoint, "Yes", value: "x")
            };
            // Each entry pairs an element with an action that runs its function and returns null.
            var list = elements.Select(e => new KeyValuePair<BaseElement, Func<string>>(e, () =>
            {
                this.service.RunFunction(e.Function);
                return null;
            })).ToList();

            // RunList stops at Broken and returns its error text: the first checkpoint is answered
            // and the third never starts.
            var error = PlugInExecutionHelper.RunList(list, false, null);
            Assert.Contains("broken", error);
            Assert.True(elements[0].Selection);
            Assert.False(elements[2].Function.AlreadyStarted);
        }

        [Fact]
        public void CanRunFunctionWaitsForRequiredInputsAndReferencedAnswers()
        {
            this.AddPowerShellPlugin("Compare", "param($Value) $true");
            var data = this.NewElement<DataFieldElement>(ElementType.DataField);
            var checkpoint = this.NewElement<CheckpointElement>(ElementType.Checkpoint, "Compare");
            // The required parameter has no input yet, so the function cannot run.
            Assert.False(PlugInExecutionHelper.CanRunFunction(checkpoint));

            checkpoint.Function.Parameters[0].ParameterType = ParameterType.ChecklistItem;
            checkpoint.Function.Parameters[0].Input = data.ElementId;
            // A reference to a data field that has no answer still blocks the run.
            Assert.False(PlugInExecutionHelper.CanRunFunction(checkpoint));

            data.Data = "filled";
            Assert.True(PlugInExecutionHelper.CanRunFunction(checkpoint));
            // Once the referenced field is filled, both this checkpoint and the whole checklist
            // can run.
            Assert.True(PlugInExecutionHelper.CanRunAll(this.checklists.CurrentChecklist));
        }
    }
}

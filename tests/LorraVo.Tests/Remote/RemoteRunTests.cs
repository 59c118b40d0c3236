/*
 * Runs checklists remotely through the virtual machine service, with the guest's executable
 * replaced by a shell script in a temp folder. RunInGuest writes that script and then starts the
 * host call and a guest task together. The script dumps its arguments to a file, the guest task
 * parses them into RemoteClientService and runs it, and then writes a "done" file that lets the
 * script exit. The constructor treats every plug-in as licensed, creates a new checklist and marks
 * a VM configuration as in use; Dispose undoes each of these and restores the UI culture. Helpers
 * add PowerShell plug-ins, create checkpoints bound to them and save the checklist.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Calsafen.RaySuite.Common.Core.Services;
using Calsafen.RaySuite.Common.Practises.EventAggregator;
using Calsafen.RaySuite.Common.VirtualMachines;
using Calsafen.RaySuite.Common.VirtualMachines.API.Vmware.Workstation;
using Calsafen.RaySuite.Common.VirtualMachines.Domain;
using Calsafen.RaySuite.Common.VirtualMachines.Services;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Core.Services.Remote;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using LorraVo.Data.Definition.Plugin;
using LorraVo.Data.VirtualMachine;
using LorraVo.Plugins.PowerShell;
using LorraVo.Plugins.Services;
using LorraVo.Services;
using Xunit;

namespace LorraVo.Tests.Remote
{
    /// <summary>
    /// A checklist run on the stand-in virtual machine through the program's RunCheckList and its server. The program
    /// started in the guest is a script that hands its arguments to this process, where the guest side runs (so host
    /// and guest share the checklist service, hence its collection). The script is a shell script.
    /// </summary>
    [Collection("ChecklistService")]
    [UnsupportedOSPlatform("windows")]
    public class RemoteRunTests : IDisposable
    {
        /// <summary>
        /// Bounds the wait for the arguments file and the overall wait in RunInGuest; the script's
        /// poll loop uses the same limit, 60 s × 10 = 600 polls of 0.1 s.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

        private readonly string folder = Directory.CreateTempSubdirectory("lorravo-remote-").FullName;
        /// <summary>
        /// Captured before the test so Dispose can put the default UI culture back.
        /// </summary>
        private readonly CultureInfo uiCulture = CultureInfo.DefaultThreadCurrentUICulture;
        private readonly IChecklistService checklists = ChecklistService.Instance;
        private readonly TestVirtualMachineService service = new TestVirtualMachineService();

        public RemoteRunTests()
        {
            // Any plug-in counts as licensed for these tests; Dispose sets the delegate back to
            // null.
            PluginService.Instance.IsPluginLicensed = p => true;
            this.checklists.CreateNew(Path.Combine(this.folder, "Remote.rqct"));
            var configuration = new VirtualMachineConfiguration { Name = "Guest", Connection = Path.Combine(this.folder, "guest") };
            // Blocks until the configuration whose connection is the temp "guest" folder is in
            // use, so GetVirtualMachineInUse in RunInGuest finds it.
            this.service.SetVirtualMachineInUseAsync(configuration, true, CancellationToken.None).Wait();
        }

        public void Dispose()
        {
            this.service.SetVirtualMachineInUseAsync(null, false, CancellationToken.None).Wait();
            CultureInfo.DefaultThreadCurrentUICulture = this.uiCulture;
            PluginService.Instance.IsPluginLicensed = null;
            this.checklists.DiscardCurrentChecklist();
            PluginService.Instance.DiscardPlugins();
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void RemoteRunReturnsTheResultsOfTheChecklistOrOfOneElement()
        {
            // The script yields true only when its Value parameter equals 'ok'.
            this.AddPowerShellPlugin("Compare", "param($Value) $Value -eq 'ok'");
            var data = (DataFieldElement)this.checklists.CreateElementInCurrentChecklist(this.checklists.CurrentChecklist.Groups[0], ElementType.DataField);
            data.Data = "ok";
            var referencing = this.NewCheckpoint("Compare", data.ElementId);
            // As a ChecklistItem the input (the data field's element id) is resolved to the
            // field's data "ok", so this checkpoint yields "true"; the next one passes the literal
            // "no" and yields "false".
            referencing.Function.Parameters[0].ParameterType = ParameterType.ChecklistItem;
            var text = this.NewCheckpoint("Compare", "no");
            var file = this.Save();
            var job = new ProgressJob();

            // Runs the whole checklist; results come back in checkpoint order and the job's
            // progress ends at 100.
            var results = this.RunInGuest(() => this.service.RunCheckList(file, null, job));
            Assert.Equal(new[] { (referencing.ElementId, "true"), (text.ElementId, "false") }, results.Select(r => (r.ElementId, r.Values[0])));
            Assert.Equal(100, job.Progress);

            // Passing an element id limits the run to that one checkpoint; it reaches the guest as
            // the /E argument.
            var result = Assert.Single(this.RunInGuest(() => this.service.RunCheckList(file, text.ElementId)));
            Assert.Equal(text.ElementId, result.ElementId);
        }

        [Fact]
        public void GuestErrorComesBackAsTheException()
        {
            this.AddPowerShellPlugin("Broken", "param($Value) throw 'broken'");
            this.NewCheckpoint("Broken", "x");
            var file = this.Save();

            // The script failure surfaces on the host as an exception of exactly type Exception
            // whose message contains the thrown text.
            var error = Assert.Throws<Exception>(() => this.RunInGuest(() => this.service.RunCheckList(file)));
            Assert.Contains("broken", error.Message);
        }

        /// <summary>
        /// Runs the host's call while the guest's program (a script) waits: the guest side runs here with the
        /// arguments the script was given, then lets the script end.
        /// </summary>
        private List<ElementResult> RunInGuest(Func<List<ElementResult>> run)
        {
            var arguments = Path.Combine(this.folder, "arguments");
            var done = Path.Combine(this.folder, "done");
            // Removes a done file left by an earlier call in the same test; otherwise the new
            // script would exit at once.
            File.Delete(done);
            // Maps the program's guest path under the server's GUID to a host path, and writes the
            // script to that path.
            var program = ((WorkstationVirtualMachine)this.service.GetVirtualMachineInUse().Instance)
                .ToHostPath(@"c:\LorraVo\tmp\" + this.service.Server.Guid + @"\LorraVo.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(program));
            // The script writes one argument per line to a .tmp file and renames it, so the guest
            // task never reads a half-written file; it then polls every 0.1 s for the done file,
            // up to 600 times.
            File.WriteAllText(program, "#!/bin/sh\nprintf '%s\\n' \"$@\" > '" + arguments + ".tmp' && mv '" + arguments + ".tmp' '" + arguments + "'\n" +
                "for i in $(seq " + Timeout.TotalSeconds * 10 + "); do [ -f '" + done + "' ] && exit 0; sleep 0.1; done\n");
            // Owner read, write and execute bits are set so the service can start the script.
            File.SetUnixFileMode(program, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            var guest = Task.Run(() =>
            {
                try
                {
                    // SpinUntil returns false on timeout without throwing; ReadAllLines would then
                    // throw for the missing file, and the finally block still releases the script.
                    SpinWait.SpinUntil(() => File.Exists(arguments), Timeout);
                    // Each line is split at its first '=' only, so "/H=host" gives key "/H" and
                    // value "host", and a line without '=' maps to null; a repeated switch would
                    // make ToDictionary throw.
                    var values = File.ReadAllLines(arguments).Select(a => a.Split('=', 2)).ToDictionary(a => a[0], a => a.Length > 1 ? a[1] : null);
                    var client = RemoteClientService.Instance;
                    client.Host = values["/H"];
                    client.ServerGuid = values["/G"];
                    client.Language = values["/L"];
                    // /E is present only for a single-element run, so it is read with
                    // GetValueOrDefault, while /H, /G and /L are required.
                    client.ElementId = values.GetValueOrDefault("/E");
                    client.Run();
                }
                finally
                {
                    // Deleting the arguments file and writing done in finally lets the script exit
                    // even when the guest side throws.
                    File.Delete(arguments);
                    File.WriteAllText(done, string.Empty);
                }
            });
            var host = Task.Run(run);
            // Waiting on continuations, which never fault, keeps WaitAll from throwing on the
            // first failed task, so both tasks get the full timeout.
            Assert.True(Task.WaitAll(new Task[] { host, guest }.Select(t => t.ContinueWith(_ => { })).ToArray(), Timeout), "The remote run did not end.");
            // GetAwaiter().GetResult rethrows each task's original exception rather than an
            // AggregateException, and the guest is checked first.
            guest.GetAwaiter().GetResult();
            return host.GetAwaiter().GetResult();
        }

        /// <summary>Writes a PowerShell plug-in folder and adds it to the checklist's plug-ins.</summary>
        private void AddPowerShellPlugin(string name, string script)
        {
            var source = Path.Combine(this.folder, name);
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "Run.ps1"), script);
            // The manifest declares one function "Run" for checkpoints with a single string
            // parameter "Value", which NewCheckpoint fills as parameter 0.
            File.WriteAllText(Path.Combine(source, PowerShellPlugin.ManifestFile),
                "<PowerShellPlugin Name=\"" + name + "\" Version=\"1.0\" PowerShellVersion=\"5\">" +
                "<Function Name=\"Run\" Script=\"Run.ps1\" AllowedElementType=\"Checkpoint\">" +
                "<String><Name>Value</Name></String></Function></PowerShellPlugin>");
            FileHelper.AddPowerShellPlugin(source, true);
            // The plug-ins are re-read from the working directory after the add, so NewCheckpoint
            // can find the new one by name.
            PluginService.Instance.ReadPluginsFromFolder(DirectoryHelper.WorkingDirectory);
        }

        private CheckpointElement NewCheckpoint(string plugin, string value)
        {
            var element = this.checklists.CreateElementInCurrentChecklist(this.checklists.CurrentChecklist.Groups[0], ElementType.Checkpoint);
            // Binds the checkpoint to version "1.0", function "Run", matching the manifest written
            // in AddPowerShellPlugin.
            element.Function = PluginService.Instance.GeneratePluginCommunicationInfo(element, plugin, "1.0", "Run");
            element.Function.Parameters[0].Input = value;
            return (CheckpointElement)element;
        }

        /// <summary>Saves the checklist with its answers as the viewer does before a remote run.</summary>
        private string Save()
        {
            var file = Path.Combine(this.folder, "Remote.checklist");
            this.checklists.SaveAs(file, true, false, null);
            return file;
        }

        /// <summary>The program's service; the stand-in guest is this machine, so there is nothing to deploy.</summary>
        private class TestVirtualMachineService : LorraVoVirtualMachineService
        {
            public TestVirtualMachineService()
                : base(new VirtualMachinesConfigurationService(), new EventAggregator())
            {
            }

            /// <summary>
            /// Returning true reports the guest as ready without any setup and without calling the
            /// progress callback.
            /// </summary>
            protected override bool OnGuestInitializing(VirtualMachineEntry virtualMachine, Action<int> progressCallback = null)
            {
                return true;
            }
        }

        /// <summary>Takes the progress that RunCheckList reports.</summary>
        private class ProgressJob : IJob
        {
            public event EventHandler Cancelled;

            public string Message { get; set; }

            public int Progress { get; set; }

            public CancellingMode CancellingMode { get; set; }

            /// <summary>
            /// Only Message, Progress and Cancel are usable; each Start variant throws
            /// NotSupportedException.
            /// </summary>
            public void Start() => throw new NotSupportedException();

            public void Start(JobOptions options) => throw new NotSupportedException();

            public void Start(JobOptions options, CancellingMode cancellingMode) => throw new NotSupportedException();

            public void StartStacked(Action<IJob> step, int from, int to) => throw new NotSupportedException();

            public void Cancel() => this.Cancelled?.Invoke(this, EventArgs.Empty);
        }
    }
}

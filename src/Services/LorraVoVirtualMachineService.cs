/*
 * Drives a LorraVo client program inside a virtual machine guest and talks to it through a
 * LorraVoServer that this service creates. OnGuestInitializing puts the program into a guest
 * folder named after the server's Guid. It copies through a shared folder, or file by file if that
 * fails, then runs the program once so it can pull the Libraries files over the server's channels
 * and take an empty checklist. RunCheckList then runs the same executable with a real checklist
 * and hooks server events for the call. The reported result becomes a return value or an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Calsafen.RaySuite.Common.Interop.Remoting.Facade;
using Calsafen.RaySuite.Common.Practises;
using Calsafen.RaySuite.Common.Practises.EventAggregator;
using Calsafen.RaySuite.Common.VirtualMachines;
using Calsafen.RaySuite.Common.VirtualMachines.API.Core;
using Calsafen.RaySuite.Common.VirtualMachines.API.Vmware.Exceptions;
using Calsafen.RaySuite.Common.VirtualMachines.Services;
using Calsafen.RaySuite.Common.VirtualMachines.Domain;
using Calsafen.RaySuite.Common.Core.Services;
using LorraVo.Core.Services.Configuration;
using LorraVo.Core.Services.RayFlow;
using LorraVo.Data.VirtualMachine;
using LorraVo.Services.VirtualMachine;
using Calsafen.RaySuite.Common.Interop.Remoting.Facade.Messages;
using log4net;
using LorraVo.Core.Services;
using ZetaLongPaths;

namespace LorraVo.Services
{
    public class LorraVoVirtualMachineService : VirtualMachineServiceBase
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(LorraVoVirtualMachineService));

        public LorraVoVirtualMachineService(IVirtualMachinesConfigurationService configurationService, IEventAggregator eventAggregator) : base(configurationService, eventAggregator) { }
               
        /// <summary>
        /// Builds the client command line, starts LorraVo.exe in the guest and waits on the server
        /// events for its answer. Throws if no result arrives or the client reports errors.
        /// </summary>
        public List<ElementResult> RunCheckList(string checklist, string elementId = null, IJob job = null)
        {
            string computerName = Dns.GetHostName();
            int port = Server.Port;
            Guid serverGuid = Server.Guid;
            // Must match the folder built in OnGuestInitializing, since LorraVo.exe is placed
            // there only during initialisation; the Guid keeps the folders of different server
            // instances apart.
            string guestDir = string.Format(@"c:\LorraVo\tmp\{0}", serverGuid);
            var vm = GetVirtualMachineInUse();

            // The guest connects back to /H=host:port and names its server with /G; for example
            // host PC1 and port 5000 give "/H=PC1:5000".
            string arguments = string.Format(
                @"""/H={0}:{1}"" ""/G={2}"" /L={3}",
                computerName, port, serverGuid, ConfigurationService.Instance.SelectedLanguage);
            
            // /E is added only for a non-empty element id; otherwise the guest gets no element
            // option.
            if (!string.IsNullOrEmpty(elementId))
            {
                arguments += string.Format(@" ""/E={0}""", elementId);
            }

            // RayFlow address and credentials are passed only while the connector is
            // authenticated, and project and package are each added only when set.
            if (RayFlowConnectorService.Instance.IsAuthenticated)
            {
                arguments += string.Format(@" ""/URL={0}"" ""/USER={1}"" ""/PWD={2}""",
                    RayFlowConnectorService.Instance.Info.UrlAddress,
                    RayFlowConnectorService.Instance.UserName,
                    RayFlowConnectorService.Instance.Password);

                if (RayFlowConnectorService.Instance.PreferredProject != null)
                {
                    arguments += string.Format(@" ""/PRJ={0}""", RayFlowConnectorService.Instance.PreferredProject.Id);
                }

                if (RayFlowConnectorService.Instance.CurrentPackage != null)
                {
                    arguments += string.Format(@" ""/PKG={0}""", RayFlowConnectorService.Instance.CurrentPackage.Id);
                }
            }

            // /A is appended when the VM's configuration asks to run as administrator.
            if (vm.Configuration.RunAsAdmin)
            {
                arguments += " /A";
            }

            string destination = Path.Combine(guestDir, "LorraVo.exe");

            // The password sits in plain text in arguments, so the logged copy swaps the exact
            // "/PWD=..." token for asterisks; the guest still receives the real arguments.
            string loggedArguments = RayFlowConnectorService.Instance.IsAuthenticated
                ? arguments.Replace(string.Format(@"""/PWD={0}""", RayFlowConnectorService.Instance.Password), @"""/PWD=********""")
                : arguments;

            logger.DebugFormat(@"Running LorraVo in Guest. File:""{0}"" Arg:""{1}""", destination, loggedArguments);

            // CreateServer here returns a LorraVoServer, and the events below are only reachable
            // through that type.
            var lorraVoServer = Server as LorraVoServer;

            // Written by the result handler on the server's message task and read after the guest
            // program returns; stays null when no result message came.
            LorraVo.Services.VirtualMachine.ResultReceivedEventArgs result = null;
            
            LorraVoServer.ResultReceivedEventHandler resultHandler = (sender, eventArgs) =>
            {
                result = eventArgs;
            };

            // Attached only when a job is given, so a null job is never dereferenced.
            LorraVoServer.ProgressReceivedEventHandler progressHandler = (sender, eventArgs) =>
            {
                job.Progress = eventArgs.Progress;
            };

            // Each checklist request opens the checklist file afresh; LorraVoServer disposes the
            // stream after sending it.
            LorraVoServer.ChecklistRequestEventHandler checklistHandler = (sender, eventArgs) =>
            {
                return File.OpenRead(checklist);
            };

            // The guest asks for its library files first; they were sent when it was initialised.
            LorraVoServer.FilesRequestEventHandler filesHandler = (sender, eventArgs) =>
            {
                // The same handshake as the deploy run, but with zero files: ready, wait for one
                // next-file request, end, then wait for the guest's OK.
                eventArgs.SendingChannel.Send(new FilesReadyMessage());
                eventArgs.ReceivingChannel.Receive<NextFileRequestMessage>();
                eventArgs.SendingChannel.Send(new FilesEndMessage());
                eventArgs.ReceivingChannel.Receive<PackagingSuiteOkMessage>();
            };

            lorraVoServer.OnResultReceived += resultHandler;
            lorraVoServer.OnChecklistRequestReceived += checklistHandler;
            lorraVoServer.OnFilesRequestReceived += filesHandler;

            if (job != null)
            {
                lorraVoServer.OnProgressReceived += progressHandler;
            }

            try
            {
                // The result must have arrived by the time this call returns, because the check
                // below reads it straight after.
                vm.Instance.RunProgramInGuest(destination, arguments, true);
            }
            finally
            {
                // Handlers come off even if the guest run throws, so later requests do not reach
                // this call's variables; removing the progress handler is harmless when it was
                // never added.
                lorraVoServer.OnResultReceived -= resultHandler;
                lorraVoServer.OnProgressReceived -= progressHandler;
                lorraVoServer.OnChecklistRequestReceived -= checklistHandler;
                lorraVoServer.OnFilesRequestReceived -= filesHandler;
            }

            // No result event means the guest never completed the progress exchange, which counts
            // as failure.
            if (result == null)
            {
                throw new Exception("Es wurde keine Antwort vom QC-Client empfangen.");
            }

            // Errors are logged with the element id when one was given, then raised with the
            // guest's own message.
            if (result.HasErrors)
            {
                if (elementId != null)
                {
                    logger.ErrorFormat("Encontrado errores en el elemento {0}; Mensaje: {1}", elementId, result.ErrorMessage);
                }
                else
                {
                    logger.ErrorFormat("Encontrado errores en el programa LorraVo; Mensaje: {0}", result.ErrorMessage);
                }
                throw new Exception(result.ErrorMessage);
            }

            return result.ChecklistValues;
        }

        protected override PackagingSuiteServerBase CreateServer()
        {
            // A fresh Guid per server makes the guest folder unique and lets HandleProgress turn
            // away clients started for another server.
            return new LorraVoServer(Guid.NewGuid());
        }

        protected override bool OnGuestInitialized(VirtualMachineEntry virtualMachine)
        {
            // Nothing more runs after initialisation; success is reported without checks.
            return true;
        }

        protected override bool OnGuestInitializing(VirtualMachineEntry virtualMachine, Action<int> progressCallback = null)
        {
            var vm = virtualMachine.Instance;

            // A no-op callback lets the code below report progress without null checks.
            if (progressCallback == null)
            {
                progressCallback = delegate { };
            }
            
            Guid serverGuid = Server.Guid;
            var guestDir = string.Format(@"c:\LorraVo\tmp\{0}", serverGuid);

            // Files come from the folder of the entry assembly, or of this assembly when there is
            // no entry assembly.
            string sourceDir = Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);
            logger.Info("SourceDir = " + sourceDir);

            // When no folder is found, nothing is deployed and the method still returns true.
            if (sourceDir != null)
            {
                // The program's files, as this build lays them out beside the executable. Every value
                // is null, so each file lands directly in guestDir; a non-null value would place it in
                // that subfolder.
                var filesToCopy = Directory.GetFiles(sourceDir).ToDictionary(f => Path.GetFileName(f), f => (string)null);

                var filesToSend = new Dictionary<string, string>();

                // Files under Libraries, at any depth, are not copied into the guest here; their
                // paths relative to sourceDir, such as Libraries\sub\a.dll, are streamed later
                // when the guest asks for them.
                var librariesDir = new ZlpDirectoryInfo(ZlpPathHelper.Combine(sourceDir, @"Libraries"));

                if (librariesDir.Exists)
                {
                    foreach (var fileInfo in librariesDir.GetFiles(SearchOption.AllDirectories))
                    {
                        var relativePath = ZlpPathHelper.GetRelativePath(sourceDir, fileInfo.FullName);
                        filesToSend.Add(relativePath, null);
                    }
                }

                // Progress weights are 10 for setup, 100 per program file and 50 per library file.
                var totalWeight = 10d + filesToCopy.Count * 100d + filesToSend.Count * 50d;
                // With 4 program files and 2 library files the weight is 10 + 400 + 100 = 510. The
                // per-file copy then adds 4*100*100/510 ≈ 78 and each library send adds about 5.9,
                // so that run ends near 90. The shared-folder path adds a flat 40 and ends near
                // 52.
                var currentProgress = 0.0;

                //Run INstall.bat
                logger.DebugFormat(@"Building BackwardBridge on ""{0}""", guestDir);
                progressCallback((int)currentProgress);
                // cmd /c with cd /D switches drive and directory to guestDir before running
                // Install.bat there.
                vm.RunProgramInGuest(@"c:\windows\system32\cmd.exe",
                    String.Format(@" /c cd /D ""{0}"" & Install.bat",
                    guestDir), true);

                //Copy files to shared folder                
                var copyFilesSomehow = true;

                // Total byte size of the program files, used to share out the per-file copy
                // progress by length.
                long totalSize = 0;
                foreach (var file in filesToCopy)
                {
                    var absFilePath = Path.Combine(sourceDir, file.Key);
                    totalSize += new FileInfo(absFilePath).Length;
                }

                var sharedFoldersVm = vm as ISharedFoldersVm;
                if (sharedFoldersVm != null)
                
                {
                    // Files are staged in a fresh temp folder, so only this set is shared with the
                    // guest.
                    var tempPath = ZlpPathHelper.Combine(ZlpPathHelper.GetTempDirectoryPath(), Guid.NewGuid().ToString());
                    try
                    {
                        //Copy to temporary folder
                        ZlpIOHelper.CreateDirectory(tempPath);

                        // In this path 40 points are spread evenly over the staged files; they are
                        // added without a progress callback, so the next report carries them.
                        var progressFiles = 40d / filesToCopy.Count;

                        foreach (var file in filesToCopy)
                        {
                            var absFilePath = ZlpPathHelper.Combine(sourceDir, file.Key);
                            var absTempPath = ZlpPathHelper.Combine(tempPath, file.Key);
                            var absTempDir = ZlpPathHelper.GetDirectoryPathNameFromFilePath(absTempPath);
                            // CreateDirectory builds every missing level of the staging path.
                            if (!ZlpIOHelper.DirectoryExists(absTempDir))
                                CreateDirectory(absTempDir);

                            currentProgress += progressFiles;

                            ZlpIOHelper.CopyFile(absFilePath, absTempPath, true);
                        }

                        //Copy to guest
                        var sharedFolder = sharedFoldersVm.CopyFilesFromHostToGuestWithSharedFolder(tempPath, guestDir, null);
                        // Set right after the guest copy, so a failure in the cleanup that follows
                        // does not cause a second copy.
                        copyFilesSomehow = false;

                        //Clean temporary
                        sharedFoldersVm.RemoveSharedFolder(sharedFolder.Name);
                        ZlpIOHelper.DeleteDirectory(tempPath, true);
                    }
                    catch (Exception ex)
                    {
                        // Any failure here, including during staging, falls back to copying each
                        // file directly; the temp folder is deleted in both outcomes.
                        logger.Warn("Some error occurred trying to use shared folders to copy the files, so the normal method will be used.", ex);
                        ZlpIOHelper.DeleteDirectory(tempPath, true);
                    }
                }

                if (copyFilesSomehow)
                {
                    foreach (var file in filesToCopy)
                    {
                        var absFilePath = Path.Combine(sourceDir, file.Key);

                        // Each file's share is its length over totalSize; a file holding a quarter
                        // of the bytes adds a quarter of the copy total.
                        var length = new FileInfo(absFilePath).Length;

                        // Over all files this adds filesToCopy.Count * 100 * 100 / totalWeight in total.
                        currentProgress += filesToCopy.Count * 100 * 100d * length / (totalWeight * totalSize);
                        progressCallback((int)currentProgress);

                        // file.Value is always null here, so every file lands directly in guestDir
                        // under its own name.
                        string destination = string.IsNullOrEmpty(file.Value)
                                                 ? Path.Combine(guestDir, Path.GetFileName(file.Key))
                                                 : Path.Combine(guestDir, file.Value, Path.GetFileName(file.Key));
                        logger.DebugFormat(@"Copying ""{0}"" to ""{1}""", absFilePath, destination);


                        try
                        {
                            //Copy without shared folders
                            vm.CopyFileFromHostToGuest(absFilePath, destination);
                        }
                        catch (VMwareException)
                        {
                            // A VMware error gets one retry after a one-second pause; a second
                            // failure leaves the method.
                            Thread.Sleep(1000);
                            //If copying fails, we try again.
                            vm.CopyFileFromHostToGuest(absFilePath, destination);
                        }
                    }
                }

                // Adds 10/totalWeight, about 0.02 for the example weight of 510.
                currentProgress += 10d / totalWeight;

                //Work
                var computerName = Dns.GetHostName();
                int port = Server.Port;
                // The same connection arguments as RunCheckList, without element, credentials or
                // admin flag.
                string arguments = string.Format(
                    @"""/H={0}:{1}"" ""/G={2}"" /L={3}",
                    computerName, port, serverGuid, ConfigurationService.Instance.SelectedLanguage);

                // Set only when the guest answers the end of the transfer with an OK; stays false
                // if the handler throws or never runs.
                var resultOk = false;
                LorraVoServer.FilesRequestEventHandler filesHandler = delegate(object sender, FilesRequestEventArgs e)
                {
                    try
                    {
                        e.SendingChannel.Send(new FilesReadyMessage());

                        // For each file: wait for the guest's next-file request, send a
                        // FileDataMessage naming the path relative to sourceDir, then send the
                        // file's bytes.
                        foreach (var item in filesToSend)
                        {
                            logger.Info("Enviando archivo: " + item.Key);
                            
                            var filePath = Path.Combine(sourceDir, item.Key);

                            e.ReceivingChannel.Receive<NextFileRequestMessage>();
                            
                            e.SendingChannel.Send(new FileDataMessage
                                {
                                    Guid = Server.Guid,
                                    RelativePath = item.Key
                                });

                            using (var updateFile = File.OpenRead(filePath))
                            {
                                e.SendingChannel.SendStream(updateFile);
                            }

                            // Adds 3000/totalWeight per library file, about 5.9 for the example
                            // weight.
                            currentProgress += (3000.0d / totalWeight);
                            progressCallback((int)currentProgress);
                        }

                        // Message and response to say we are done
                        e.ReceivingChannel.Receive<NextFileRequestMessage>();
                        e.SendingChannel.Send(new FilesEndMessage());

                        // Any reply other than PackagingSuiteOkMessage leaves resultOk false.
                        var response = e.ReceivingChannel.Receive();

                        resultOk = response is PackagingSuiteOkMessage;
                    }
                    catch (Exception ex)
                    {
                        // Errors are only logged on the server's task; the failure shows up as the
                        // exception thrown after the guest run.
                        logger.Error("Some error occurred sending files to the QC Client", ex);
                    }
                };

                // After its files the guest asks for a checklist: an empty one, so it only deploys.
                LorraVoServer.ChecklistRequestEventHandler emptyChecklistHandler = (sender, e) => Stream.Null;

                ((LorraVoServer)Server).OnFilesRequestReceived += filesHandler;
                ((LorraVoServer)Server).OnChecklistRequestReceived += emptyChecklistHandler;

                // The same executable that RunCheckList starts later; this run only pulls the
                // library files and takes the empty checklist.
                string programDestination = Path.Combine(guestDir, "LorraVo.exe");

                // Handlers are detached even if the run throws, so they cannot answer requests
                // meant for a later RunCheckList.
                try
                {
                    vm.RunProgramInGuest(programDestination, arguments, true);
                }
                finally
                {
                    ((LorraVoServer)Server).OnFilesRequestReceived -= filesHandler;
                    ((LorraVoServer)Server).OnChecklistRequestReceived -= emptyChecklistHandler;
                }

                // Deployment counts as failed unless the file exchange ended with the guest's OK.
                if (!resultOk)
                    throw new Exception("Es wurde keine Antwort vom QC-Client empfangen.");

                progressCallback((int)currentProgress);
            }

            return true;
        }

        /// <summary>
        /// Creates each level of a backslash-separated path, starting from the first two segments.
        /// For C:\tmp\a\b it checks C:\tmp, C:\tmp\a and C:\tmp\a\b and creates the missing ones.
        /// Null or empty input and a path with no backslash are rejected.
        /// </summary>
        private void CreateDirectory(string path)
        {
            if(string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");

            if (!path.Contains(@"\"))
                throw new ArgumentException("Path can contain only relative path");

            string[] folders = path.Split('\\');

            string mixedPath = folders[0];

            for (int i = 1; i < folders.Length; i++)
            {
                mixedPath = mixedPath + @"\" + folders[i];

                if (!ZlpIOHelper.DirectoryExists(mixedPath))
                {
                    ZlpIOHelper.CreateDirectory(mixedPath);
                }
            }
        }
    }

    
}

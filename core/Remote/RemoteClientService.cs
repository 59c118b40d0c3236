using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Calsafen.RaySuite.Common.Interop.Remoting.Facade;
using Calsafen.RaySuite.Common.Interop.Remoting.Facade.Messages;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services.RayFlow;
using LorraVo.Data.Definition;
using LorraVo.Data.VirtualMachine;
using LorraVo.Plugins.Services;
using log4net;

namespace LorraVo.Core.Services.Remote
{
    /// <summary>
    /// The program in a virtual machine's guest (started with /H= /G= /L= [/E=]): connects back to the host's server,
    /// takes its library files and the checklist, runs the functions and sends progress and the element results.
    /// </summary>
    public class RemoteClientService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RemoteClientService));

        private RemoteClientService()
        {
        }

        public static RemoteClientService Instance { get; } = new RemoteClientService();

        /// <summary>The host's server as "host:port" (/H=); null when the program is no guest.</summary>
        public string Host { get; set; }

        /// <summary>The Guid of the host's server (/G=).</summary>
        public string ServerGuid { get; set; }

        /// <summary>The host's user interface language (/L=).</summary>
        public string Language { get; set; }

        /// <summary>The element, or group, whose functions run (/E=); all when null.</summary>
        public string ElementId { get; set; }

        public string RayFlowUrl { get; set; }

        public string RayFlowUser { get; set; }

        public string RayFlowPassword { get; set; }

        public string RayFlowProjectId { get; set; }

        public string RayFlowPackageId { get; set; }

        /// <summary>
        /// Runs as the guest; 0 when the results were sent, 1 when an error was. An empty checklist (the run that
        /// initialises the guest) only takes the files.
        /// </summary>
        public int Run()
        {
            if (!string.IsNullOrEmpty(this.Language))
            {
                CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo(this.Language);
            }
            var separator = this.Host.LastIndexOf(':');
            var path = Path.GetTempFileName();
            try
            {
                using (var client = new PackagingSuiteClient(this.Host.Substring(0, separator), int.Parse(this.Host.Substring(separator + 1))))
                {
                    ReceiveFiles(client);
                    client.SendingChannel.Send(new ChecklistRequestMessage());
                    client.ReceivingChannel.Receive<PackagingSuiteOkMessage>();
                    using (var stream = client.ReceivingChannel.ReceiveStream())
                    using (var file = File.Create(path))
                    {
                        stream.CopyTo(file);
                    }
                    if (new FileInfo(path).Length == 0)
                    {
                        return 0;
                    }

                    var data = new ProgressDataMessage();
                    try
                    {
                        data.ChecklistValues = this.RunChecklist(path, client).Select(e => new ElementResult(e)).ToList();
                    }
                    catch (Exception ex)
                    {
                        Log.Error("The run for the host failed.", ex);
                        data.ErrorMessage = ex.Message;
                    }
                    client.SendingChannel.Send(new ProgressMessage { Guid = Guid.Parse(this.ServerGuid) });
                    if (client.ReceivingChannel.Receive() is PackagingSuiteOkMessage)
                    {
                        client.SendingChannel.Send(data);
                        client.ReceivingChannel.Receive<PackagingSuiteOkMessage>();
                    }
                    return data.ErrorMessage == null ? 0 : 1;
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Stores each file the host sends under its relative path in the program's folder, until FilesEnd.
        /// </summary>
        private static void ReceiveFiles(PackagingSuiteClient client)
        {
            client.SendingChannel.Send(new FilesRequestMessage());
            client.ReceivingChannel.Receive<FilesReadyMessage>();
            while (true)
            {
                client.SendingChannel.Send(new NextFileRequestMessage());
                var header = client.ReceivingChannel.Receive() as FileDataMessage;
                if (header == null)
                {
                    break;
                }
                var target = Path.Combine(DirectoryHelper.BaseDirectory, header.RelativePath);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (var stream = client.ReceivingChannel.ReceiveStream())
                using (var file = File.Create(target))
                {
                    stream.CopyTo(file);
                }
            }
            client.SendingChannel.Send(new PackagingSuiteOkMessage());
        }

        /// <summary>
        /// Opens the checklist and runs the functions of the chosen elements as ChecklistHelper.RunChecklist does,
        /// sending the progress after each; returns the chosen elements.
        /// </summary>
        private List<BaseElement> RunChecklist(string path, PackagingSuiteClient client)
        {
            if (!string.IsNullOrEmpty(this.RayFlowUrl))
            {
                RayFlowConnectorService.Instance.Initialize(this.RayFlowUser, this.RayFlowPassword, this.RayFlowProjectId, this.RayFlowPackageId, this.RayFlowUrl);
                PluginService.Instance.RayFlowConnectorService = RayFlowConnectorService.Instance;
            }
            var elements = ChecklistHelper.OpenChecklist(path).AllElements
                .Where(e => e.HasPlugin && (this.ElementId == null || e.ElementId == this.ElementId || e.Group.GroupId == this.ElementId)).ToList();
            ChecklistHelper.RunElements(elements, progress => client.SendingChannel.Send(new ProgressStatusMessage { Progress = (byte)progress }));
            return elements;
        }
    }
}

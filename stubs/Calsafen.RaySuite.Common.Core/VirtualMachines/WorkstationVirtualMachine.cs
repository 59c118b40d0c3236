// Stand-in for the vendor's Calsafen.RaySuite.Common library: the VMware Workstation host. The real host drives a
// VMware guest; it is a device host and is not rebuilt here. In this stand-in the guest is this machine: a program
// run in the guest runs as a local process, and the guest's files lie in a local folder (guest path c:\dir\file is
// <GuestRoot>/c/dir/file).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Calsafen.RaySuite.Common.VirtualMachines.API.Core;
using Calsafen.RaySuite.Common.VirtualMachines.API.Vmware.Exceptions;

namespace Calsafen.RaySuite.Common.VirtualMachines.API.Vmware.Workstation
{
    /// <summary>
    /// A guest that is this machine, its file system under GuestRoot.
    /// </summary>
    public class WorkstationVirtualMachine : IVirtualMachine, ISharedFoldersVm
    {
        private readonly HashSet<string> sharedFolders = new HashSet<string>();

        /// <summary>
        /// The guest root is the configuration's Connection, or a folder under the temp directory.
        /// </summary>
        public WorkstationVirtualMachine(VirtualMachineConfiguration configuration)
        {
            this.GuestRoot = string.IsNullOrWhiteSpace(configuration.Connection)
                ? Path.Combine(Path.GetTempPath(), "VirtualMachines", configuration.Name)
                : configuration.Connection;
        }

        public string GuestRoot { get; private set; }

        /// <summary>
        /// The local path of a guest path.
        /// </summary>
        public string ToHostPath(string guestPath)
        {
            var parts = guestPath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.TrimEnd(':'));
            return Path.Combine(new[] { this.GuestRoot }.Concat(parts).ToArray());
        }

        /// <summary>
        /// Runs the program from the guest folder, or as given when it is not there (e.g. a system program).
        /// </summary>
        public void RunProgramInGuest(string program, string arguments, bool wait)
        {
            var localProgram = this.ToHostPath(program);
            var inGuest = File.Exists(localProgram);
            var startInfo = new ProcessStartInfo(inGuest ? localProgram : program, arguments) { UseShellExecute = false };
            if (inGuest)
            {
                startInfo.WorkingDirectory = Path.GetDirectoryName(localProgram);
            }

            try
            {
                using (var process = Process.Start(startInfo))
                {
                    if (wait)
                    {
                        process.WaitForExit();
                    }
                }
            }
            catch (Win32Exception ex)
            {
                throw new VMwareException("Cannot run " + program + " in the guest.", ex);
            }
        }

        public void CopyFileFromHostToGuest(string hostPath, string guestPath)
        {
            try
            {
                var target = this.ToHostPath(guestPath);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(hostPath, target, true);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new VMwareException("Cannot copy " + hostPath + " to the guest.", ex);
            }
        }

        public SharedFolder CopyFilesFromHostToGuestWithSharedFolder(string hostDirectory, string guestDirectory, Action<int> progressCallback)
        {
            var folder = new SharedFolder { Name = Guid.NewGuid().ToString("N") };
            this.sharedFolders.Add(folder.Name);
            var files = Directory.GetFiles(hostDirectory, "*", SearchOption.AllDirectories);
            for (var i = 0; i < files.Length; i++)
            {
                this.CopyFileFromHostToGuest(files[i], guestDirectory + "\\" + Path.GetRelativePath(hostDirectory, files[i]));
                progressCallback?.Invoke((i + 1) * 100 / files.Length);
            }

            return folder;
        }

        public void RemoveSharedFolder(string name)
        {
            if (!this.sharedFolders.Remove(name))
            {
                throw new VMwareException("No shared folder " + name + ".");
            }
        }
    }
}

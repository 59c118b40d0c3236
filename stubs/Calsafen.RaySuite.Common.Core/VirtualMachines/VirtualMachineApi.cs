// Stand-in for the vendor's Calsafen.RaySuite.Common library: the host API of a virtual machine.
using System;

namespace Calsafen.RaySuite.Common.VirtualMachines.API.Core
{
    /// <summary>
    /// A virtual machine as the host drives it. Guest paths are the guest's own (e.g. c:\dir\file).
    /// </summary>
    public interface IVirtualMachine
    {
        void RunProgramInGuest(string program, string arguments, bool wait);

        void CopyFileFromHostToGuest(string hostPath, string guestPath);
    }

    /// <summary>
    /// A machine that copies through a folder shared with the guest.
    /// </summary>
    public interface ISharedFoldersVm
    {
        /// <summary>
        /// Shares hostDirectory with the guest and copies its content into guestDirectory.
        /// </summary>
        SharedFolder CopyFilesFromHostToGuestWithSharedFolder(string hostDirectory, string guestDirectory, Action<int> progressCallback);

        void RemoveSharedFolder(string name);
    }

    /// <summary>
    /// A host folder shared with the guest.
    /// </summary>
    public class SharedFolder
    {
        public string Name { get; set; }
    }
}

using System;
using LorraVo.Data.VirtualMachine;
using LorraVo.Services.VirtualMachine;
using Calsafen.RaySuite.Common.Interop.Remoting.Facade;
using Calsafen.RaySuite.Common.Interop.Remoting.Facade.Messages;
using Calsafen.RaySuite.Common.Interop.Remoting.Messenging;
using Calsafen.RaySuite.Common.VirtualMachines.Services;

namespace LorraVo.Services.VirtualMachine
{
    /// <summary>
    /// Carries no data; the handler answers the request by returning the checklist stream.
    /// </summary>
    public class ChecklistRequestEventArgs : EventArgs
    {
    }
    
    /// <summary>
    /// Both channels belong to the same client connection. The handler alternates between them in
    /// the order the file-transfer protocol expects.
    /// </summary>
    public class FilesRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Channel which sends to client
        /// </summary>
        public ISendingChannel SendingChannel { get; set; }

        /// <summary>
        /// Channel which receives from client
        /// </summary>
        public IReceivingChannel ReceivingChannel { get; set; }

        /// <summary>
        /// Message of files request
        /// </summary>
        public FilesRequestMessage Message { get; set; }
    }
}

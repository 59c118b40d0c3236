/*
 * Host-side server that answers a LorraVo guest, plus the event arguments it hands to subscribers.
 * Each incoming message is sent to a branch by its type on a new task. Progress status raises
 * OnProgressReceived. A checklist request gets an OK plus the stream from
 * OnChecklistRequestReceived. A files request passes the raw channels to OnFilesRequestReceived. A
 * progress message runs a Guid-checked exchange that raises OnResultReceived. Subscribers such as
 * LorraVoVirtualMachineService attach handlers around a guest run and detach them afterwards.
 */
using System;
using LorraVo.Data.VirtualMachine;
using LorraVo.Services.VirtualMachine;
using Calsafen.RaySuite.Common.Interop.Remoting.Facade;
using Calsafen.RaySuite.Common.Interop.Remoting.Facade.Messages;
using Calsafen.RaySuite.Common.Interop.Remoting.Messenging;
using Calsafen.RaySuite.Common.VirtualMachines.Services;
using log4net;
using Calsafen.RaySuite.Common.Interop.Remoting.Configuration;
using Calsafen.RaySuite.Common.Interop.Remoting.Listener;
using System.Threading.Tasks;

namespace LorraVo.Services.VirtualMachine
{
    /// <summary>
    /// Carries no data; the handler's answer is the stream it returns.
    /// </summary>
    public class ChecklistRequestEventArgs : EventArgs
    {
    }
    
    /// <summary>
    /// Gives the files handler both channels so it can run its own send and receive sequence with
    /// the guest.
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

namespace LorraVo.Services.VirtualMachine {
    public class LorraVoServer : PackagingSuiteServerBase {
        #region Delegates

        /// <summary>
        /// The returned stream is sent to the guest, then disposed by the server.
        /// </summary>
        public delegate System.IO.Stream ChecklistRequestEventHandler(object sender, ChecklistRequestEventArgs e);

        public delegate void FilesRequestEventHandler(object sender, FilesRequestEventArgs e);

        public delegate void ProgressReceivedEventHandler(object sender, ProgressReceivedEventArgs e);

        public delegate void ResultReceivedEventHandler(object sender, ResultReceivedEventArgs e);

        #endregion Delegates

        #region Events (4) 

        public event ResultReceivedEventHandler OnResultReceived;

        public event ProgressReceivedEventHandler OnProgressReceived;

        /// <summary>
        /// Only one returned stream is used; with several subscribers the delegate call yields the
        /// last one's stream.
        /// </summary>
        public event ChecklistRequestEventHandler OnChecklistRequestReceived;

        public event FilesRequestEventHandler OnFilesRequestReceived;

        #endregion Events 

        #region Constructors (6) 

        /// <summary>
        /// Every constructor passes its port and Guid choices straight to the base class.
        /// </summary>
        public LorraVoServer(int port, Guid guid)
            : base(port, guid) {
        }

        public LorraVoServer(int port)
            : base(port) {
        }

        public LorraVoServer(PortDefinition port, Guid guid)
            : base(port, guid) {
        }

        public LorraVoServer(PortDefinition port)
            : base(port) {
        }

        public LorraVoServer(Guid guid)
            : base(guid) {
        }

        public LorraVoServer()
            : base() {
        }

        #endregion Constructors 

        #region Methods (2)

        /// <summary>
        /// Runs each message on a new task. Exceptions from any branch, including those thrown by
        /// event handlers, are logged and not rethrown. Message types other than the four below get
        /// no reply.
        /// </summary>
        protected override Task OnMessageReceived(MessageReceivedEventArgs messageReceivedEventArgs) {
            return Task.Factory.StartNew(() => {
                try {
                    if (messageReceivedEventArgs.OriginalMessage is ProgressMessage)
                        HandleProgress(messageReceivedEventArgs.OriginalMessage as ProgressMessage, messageReceivedEventArgs.ReceivingChannel, messageReceivedEventArgs.SendingChannel);
                    else if (messageReceivedEventArgs.OriginalMessage is ProgressStatusMessage) {
                        var psm = messageReceivedEventArgs.OriginalMessage as ProgressStatusMessage;
                        // Status progress is dropped when nobody listens.
                        if (OnProgressReceived != null)
                            this.OnProgressReceived(this, new ProgressReceivedEventArgs(psm.Progress));
                    }
                    else if (messageReceivedEventArgs.OriginalMessage is ChecklistRequestMessage) {
                        // Without a subscriber the checklist request gets no reply at all.
                        if (this.OnChecklistRequestReceived != null) {
                            using (var s = this.OnChecklistRequestReceived(this, new ChecklistRequestEventArgs())) {
                                // The guest first receives an OK, then the checklist bytes; the
                                // stream is disposed once sent.
                                messageReceivedEventArgs.SendingChannel.Send(new PackagingSuiteOkMessage());
                                messageReceivedEventArgs.SendingChannel.SendStream(s);
                            }
                        }
                    }
                    else if (messageReceivedEventArgs.OriginalMessage is FilesRequestMessage) {
                        // The handler owns the whole files exchange on these channels; this task
                        // ends when it returns.
                        this.OnFilesRequestReceived(this, new FilesRequestEventArgs {
                            Message = messageReceivedEventArgs.OriginalMessage as FilesRequestMessage,
                            ReceivingChannel = messageReceivedEventArgs.ReceivingChannel,
                            SendingChannel = messageReceivedEventArgs.SendingChannel
                        });
                    }
                }
                catch (Exception ex) {
                    LogManager.GetLogger(this.GetType())
                        .Error(Properties.Resources.QC_PACKAGE_CREATE_ProcessingMessageFromRemoteCallerFailedError, ex);
                }
            });
        }

        /// <summary>
        /// Result exchange: reply OK, read one message, raise OnResultReceived if it is a
        /// ProgressDataMessage, then reply OK again. A Guid other than this server's gets
        /// PackagingSuiteObsoleteMessage and nothing more, which turns away a guest started for
        /// another server instance.
        /// </summary>
        private void HandleProgress(ProgressMessage message, IReceivingChannel receivingChannel,
            ISendingChannel sendingChannel) {
            if (message.Guid != this.Guid) {
                sendingChannel.Send(new PackagingSuiteObsoleteMessage());
                return;
            }

            sendingChannel.Send(new PackagingSuiteOkMessage());
            // Any other reply type raises no event, but the closing OK is still sent.
            var cdm = receivingChannel.Receive() as ProgressDataMessage;
            if (cdm != null) {
                if (this.OnResultReceived != null) {
                    this.OnResultReceived(this, new ResultReceivedEventArgs {
                        ChecklistValues = cdm.ChecklistValues,
                        ErrorMessage = cdm.ErrorMessage
                    });
                }
            }
            sendingChannel.Send(new PackagingSuiteOkMessage());
        }
        #endregion Methods 
    }
}

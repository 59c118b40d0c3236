// Stand-in for the vendor's Calsafen.RaySuite.Common library: a message received by the remoting server.
using System;
using Calsafen.RaySuite.Common.Interop.Remoting.Messenging;

namespace Calsafen.RaySuite.Common.Interop.Remoting.Listener
{
    /// <summary>
    /// One received message with both channels of its connection.
    /// </summary>
    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(object originalMessage, IReceivingChannel receivingChannel, ISendingChannel sendingChannel)
        {
            this.OriginalMessage = originalMessage;
            this.ReceivingChannel = receivingChannel;
            this.SendingChannel = sendingChannel;
        }

        public object OriginalMessage { get; private set; }

        public IReceivingChannel ReceivingChannel { get; private set; }

        public ISendingChannel SendingChannel { get; private set; }
    }
}

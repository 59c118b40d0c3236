// Stand-in for the vendor's Calsafen.RaySuite.Common library: the client end of a remoting connection.
using System;
using System.Net;
using System.Net.Sockets;
using Calsafen.RaySuite.Common.Interop.Remoting.Messenging;

namespace Calsafen.RaySuite.Common.Interop.Remoting.Facade
{
    /// <summary>
    /// Connects to a PackagingSuiteServerBase; messages sent here reach its OnMessageReceived in order.
    /// </summary>
    public class PackagingSuiteClient : IDisposable
    {
        private readonly TcpClient client;

        public PackagingSuiteClient(string host, int port)
        {
            // The server listens on loopback only, so this machine's own name is reached there.
            if (string.Equals(host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
            {
                host = IPAddress.Loopback.ToString();
            }

            this.client = new TcpClient(host, port);
            var channel = new MessageChannel(this.client.GetStream());
            this.SendingChannel = channel;
            this.ReceivingChannel = channel;
        }

        public ISendingChannel SendingChannel { get; private set; }

        public IReceivingChannel ReceivingChannel { get; private set; }

        public void Dispose()
        {
            this.client.Dispose();
        }
    }
}

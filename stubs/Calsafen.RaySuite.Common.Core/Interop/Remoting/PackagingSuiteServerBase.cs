// Stand-in for the vendor's Calsafen.RaySuite.Common library: the remoting server, a TCP listener on loopback.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Calsafen.RaySuite.Common.Interop.Remoting.Configuration;
using Calsafen.RaySuite.Common.Interop.Remoting.Listener;
using Calsafen.RaySuite.Common.Interop.Remoting.Messenging;

namespace Calsafen.RaySuite.Common.Interop.Remoting.Facade
{
    /// <summary>
    /// Listens on a loopback port once started. Each connection's messages are handed, one after the
    /// other, to OnMessageReceived with the connection's channels; the next message is read when the
    /// returned task has completed. A connection ends when the client closes it.
    /// </summary>
    public abstract class PackagingSuiteServerBase : IDisposable
    {
        private readonly PortDefinition portDefinition;

        private TcpListener listener;

        protected PackagingSuiteServerBase(int port, Guid guid)
            : this(new PortDefinition(port, port), guid)
        {
        }

        protected PackagingSuiteServerBase(int port)
            : this(port, Guid.NewGuid())
        {
        }

        protected PackagingSuiteServerBase(PortDefinition port, Guid guid)
        {
            this.portDefinition = port;
            this.Guid = guid;
        }

        protected PackagingSuiteServerBase(PortDefinition port)
            : this(port, Guid.NewGuid())
        {
        }

        protected PackagingSuiteServerBase(Guid guid)
            : this(0, guid)
        {
        }

        protected PackagingSuiteServerBase()
            : this(0)
        {
        }

        public Guid Guid { get; private set; }

        /// <summary>
        /// The port listened on (known after Start).
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Starts listening on the first free port of the port definition.
        /// </summary>
        public void Start()
        {
            for (var port = this.portDefinition.FirstPort; ; port++)
            {
                var candidate = new TcpListener(IPAddress.Loopback, port);
                try
                {
                    candidate.Start();
                }
                catch (SocketException) when (port < this.portDefinition.LastPort)
                {
                    continue;
                }

                this.listener = candidate;
                this.Port = ((IPEndPoint)candidate.LocalEndpoint).Port;
                _ = this.AcceptAsync(candidate);
                return;
            }
        }

        /// <summary>
        /// Stops accepting connections.
        /// </summary>
        public void Stop()
        {
            this.listener?.Stop();
            this.listener = null;
        }

        public void Dispose()
        {
            this.Stop();
        }

        protected abstract Task OnMessageReceived(MessageReceivedEventArgs messageReceivedEventArgs);

        private async Task AcceptAsync(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    // Stopped.
                    return;
                }

                _ = Task.Run(() => this.ServeAsync(client));
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            using (client)
            {
                var channel = new MessageChannel(client.GetStream());
                try
                {
                    while (true)
                    {
                        var message = channel.Receive();
                        await this.OnMessageReceived(new MessageReceivedEventArgs(message, channel, channel));
                    }
                }
                catch (EndOfStreamException)
                {
                    // The client closed the connection.
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("Remoting connection dropped: {0}", ex);
                }
            }
        }
    }
}

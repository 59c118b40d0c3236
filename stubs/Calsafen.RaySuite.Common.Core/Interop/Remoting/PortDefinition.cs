// Stand-in for the vendor's Calsafen.RaySuite.Common library: remoting port configuration.
namespace Calsafen.RaySuite.Common.Interop.Remoting.Configuration
{
    /// <summary>
    /// A range of TCP ports; the server listens on the first free one. Port 0 takes any free port.
    /// </summary>
    public class PortDefinition
    {
        public PortDefinition(int firstPort, int lastPort)
        {
            this.FirstPort = firstPort;
            this.LastPort = lastPort;
        }

        public int FirstPort { get; private set; }

        public int LastPort { get; private set; }
    }
}

using LorraVo.License.Model;
using log4net;

namespace Calsafen.LorraVo.License
{
    /// <summary>
    /// A floating licence: the licence is borrowed from a licence server (the app setting <c>floating</c>).
    /// </summary>
    public class FloatingLicenseConfiguration
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FloatingLicenseConfiguration));

        public FloatingLicenseConfiguration(string configuration, ObserverType observer)
        {
            this.Configuration = configuration;
            this.Observer = observer;
        }

        /// <summary>Who is told about the borrowed licence's state.</summary>
        public enum ObserverType
        {
            Wpf
        }

        /// <summary>The server to ask.</summary>
        public string Configuration { get; }

        public ObserverType Observer { get; }

        /// <summary>
        /// Borrows a licence from the server. Stand-in for the maker's floating licence server: none can exist here,
        /// so every request is refused.
        /// </summary>
        public LicenseInfo RequestLicense()
        {
            Log.Warn("The floating licence server " + this.Configuration + " refused the licence request.");
            return null;
        }
    }
}

// Stand-in for the vendor's Calsafen.RaySuite.Common library: the application logo the framework's controls show.
using System.Windows;
using System.Windows.Media;

namespace Calsafen.RaySuite.Common.PresentationFramework.Services.UI
{
    /// <summary>
    /// Gives the application logo, an image resource named at start-up.
    /// </summary>
    public static class AppLogoProvider
    {
        private static string resourceKey;

        /// <summary>
        /// Names the application resource that holds the logo.
        /// </summary>
        public static void Initialize(string key)
        {
            resourceKey = key;
        }

        public static ImageSource Logo
        {
            get { return resourceKey == null ? null : Application.Current?.TryFindResource(resourceKey) as ImageSource; }
        }
    }
}

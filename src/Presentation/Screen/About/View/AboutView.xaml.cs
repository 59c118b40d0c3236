/*
 * Builds the about dialog view and exposes two read-only strings for its bindings: the entry
 * assembly's version and the number of external test plugins the license allows. Both values are
 * computed anew on each read. The plugin count comes from the license data for the plugin slot
 * option and is shown as "0" when that value is negative.
 */
using System.Reflection;
using log4net;
using Calsafen.RaySuite.Common.Animation;
using Calsafen.RaySuite.Common.License.Features;
using LorraVo.License;
using Calsafen.RaySuite.Common.License.Enums;

namespace LorraVo.Presentation.Screen.About.View
{
    /// <summary>
    /// Über-Dialog-Fenster
    /// </summary>
    public partial class AboutView
    {
        #region Private Fields

        /// <summary>
        /// Logger dieser Klasse
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(AboutView));

        #endregion

        #region Constructors

        /// <summary>
        /// Erstellt den Über-Dialog und registriert seine Einblend-Animationen.
        /// </summary>
        public AboutView()
        {
            // The markup must be loaded first so that the named elements passed to the animations
            // below exist.
            InitializeComponent();

            Animations.Add(new SlideLeftAnimation(TabControl, 200));
            Animations.Add(new SlideLeftAnimation(MainGrid, 200));
            Animations.Add(new SlideUpAnimation(Element1, 200));
            Animations.Add(new SlideUpAnimation(Element2, 200));
            Animations.Add(new SlideLeftAnimation(TroubleShootingStackPanel, 200));
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Produktversion
        /// </summary>
        public string ProductVersion
        {
            get
            {
                return Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
         
            
        }

        /// <summary>
        /// Anzahl der laut Lizenz erlaubten externen Test-Plugins
        /// </summary>
        public string ExternalTestPluginsCount
        {
            get {
                LicenseState licState = LicenseService.Instance.GetLicenseData<LicenseState>(LicenseFeatures.PLUGINSLOTOPTION);

                // Format "D" prints the enum's underlying number, so a state with value 3 shows as
                // "3".
                if ((int) licState >= 0)
                    return licState.ToString("D");
                
                return "0";
            }
        }

        #endregion
    }
}

using Calsafen.RaySuite.Common.PresentationFramework;

namespace LorraVo.Presentation.Screen.About
{
    /// <summary>
    /// Über-Fenster
    /// </summary>
    internal class AboutScreen : RayScreen<LorraVo.Presentation.Screen.About.View.AboutView, LorraVo.Presentation.Screen.About.ViewModel.AboutViewModel>
    {
        /// <summary>
        /// Creates the about screen; before it is left, the application is asked (CanClose).
        /// </summary>
        public AboutScreen()
        {
            ScreenClosing += ViewModel_Closing;
        }

        /// <summary>
        /// Gibt an, ob der Anwender eine passende Hilfe öffnen kann.
        /// </summary>
        /// <returns>Anwender kann Hilfe öffnen (true) oder nicht (false).</returns>
        protected override bool CanOpenHelp()
        {
            // Help is always offered for this dialog.
            return true;
        }

        /// <summary>
        /// Öffnet die Hilfe für den Über-Dialog.
        /// </summary>
        protected override void OpenHelp()
        {
            // The about dialog uses the help topic keyed LizenzDialog.
            RayApplication.ShowHelp.Execute("LizenzDialog");
        }

        /// <summary>
        /// Handles the Closing event of the ViewModel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ScreenClosingEventArgs"/> instance containing the event data.</param>
        private void ViewModel_Closing(object sender, ScreenClosingEventArgs e)
        {
            ((LorraVoApplication)RayApplication).CanClose(e);
        }
    }
}

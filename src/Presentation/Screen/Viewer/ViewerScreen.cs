namespace LorraVo.Presentation.Screen.Viewer
{
    using Calsafen.RaySuite.Common.PresentationFramework;

    using LorraVo.Presentation.Screen.Viewer.View;
    using LorraVo.Presentation.Screen.Viewer.ViewModel;

    /// <summary>
    /// This class represents the viewer screen.
    /// </summary>
    public class ViewerScreen : RayScreen<ViewerViewControl, ViewerViewModel>
    {

        #region Override methods

        /// <summary>
        /// Returns if the help command is available.
        /// </summary>
        /// <returns>
        /// True if the screen can be opened, else false.
        /// </returns>
        protected override bool CanOpenHelp()
        {
            // Help is always available on the viewer, so the help command is never disabled here.
            return true;
        }

        /// <summary>
        /// Opens the help screen.
        /// </summary>
        protected override void OpenHelp()
        {
            // "Viewer" is the help topic key for this screen. It must match a topic the
            // application's help handler recognises, or no page will open.
            this.RayApplication.ShowHelp.Execute("Viewer");
        }

        #endregion

        #region Event handler

        /// <summary>
        /// Called, when the screen is being closed.
        /// </summary>
        /// <param name="sender">
        /// The event sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="ScreenClosingEventArgs"/> instance containing the event data.
        /// </param>
        private void ViewerScreenScreenClosing(object sender, ScreenClosingEventArgs e)
        {
            ((LorraVoApplication)this.RayApplication).CanClose(e);
        }

        #endregion
    }
}

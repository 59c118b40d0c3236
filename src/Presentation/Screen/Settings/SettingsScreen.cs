namespace LorraVo.Presentation.Screen.Settings
{
    using log4net;
    using LorraVo.Presentation.Screen.Settings.View;
    using LorraVo.Presentation.Screen.Settings.ViewModel;
    using Calsafen.RaySuite.Common.PresentationFramework;

    /// <summary>
    /// Defines the settings page
    /// </summary>
    public class SettingsScreen : RayScreen<SettingsControl, SettingsViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsScreen"/> class.
        /// </summary>
        public SettingsScreen()
        {
            this.ScreenClosing += this.SettingsScreenScreenClosing;
        }

        /// <summary>
        /// Gets a value indicating whether this instance can open help.
        /// </summary>
        protected override bool CanOpenHelp()
        {
            // Help is always available on this screen.
            return true;
        }

        /// <summary>
        /// Shows the help topic
        /// </summary>
        protected override void OpenHelp()
        {
            // Opens the settings help topic through the application's help command.
            this.RayApplication.ShowHelp.Execute("/_LorraVo_-_program_settings.html");
        }

        /// <summary>
        /// Lets the application decide, through CanClose, whether closing may go ahead.
        /// </summary>
        private void SettingsScreenScreenClosing(object sender, ScreenClosingEventArgs e)
        {
            ((LorraVoApplication)this.RayApplication).CanClose(e);
        }
    }
}

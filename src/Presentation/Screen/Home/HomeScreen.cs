namespace LorraVo.Presentation.Screen.Home
{
    using Calsafen.RaySuite.Common.PresentationFramework;
    using LorraVo.Presentation.Screen.Home.View;
    using LorraVo.Presentation.Screen.Home.ViewModel;
    using LorraVo.Core.Services.ChecklistManagement;

    /// <summary>
    /// This class represents the dashboard screen which will be the first screen to show.
    /// </summary>
    public class HomeScreen : RayScreen<HomeControl, HomeViewModel>
    {
        /// <summary>
        /// The checklist service instance.
        /// </summary>
        private readonly IChecklistService checklistService = ChecklistService.Instance;

        /// <summary>
        /// Initializes a new instance of the <see cref="HomeScreen"/> class.
        /// </summary>
        public HomeScreen()
        {
            this.ScreenOpened += this.HomeScreen_ScreenOpened;
        }

        #region Override methods

        /// <summary>
        /// Returns if the help command is available.
        /// </summary>
        /// <returns>
        /// True if the screen can be opened, else false.
        /// </returns>
        protected override bool CanOpenHelp()
        {
            // Help is always offered on this screen, so the command never greys out.
            return true;
        }

        /// <summary>
        /// Opens the help screen.
        /// </summary>
        protected override void OpenHelp()
        {
            // "Home" selects the help topic for this screen; it must match a topic known to the
            // help provider.
            this.RayApplication.ShowHelp.Execute("Home");
        }

        #endregion
        
        #region Event handler

        /// <summary>
        /// Called, when this screen is reopened (after someone did a
        /// goto(screen)).
        /// </summary>
        /// <param name="sender">
        /// the sender of the event.
        /// </param>
        /// <param name="e">
        /// Event args for 'screen is already open' events.
        /// </param>
        private void HomeScreen_ScreenOpened(object sender, ScreenOpenedEventArgs e)
        {
            // A history of one entry is left alone. Any longer history is cleared, so Home becomes
            // the only entry after a return.
            if (this.RayApplication.HistoryManager.Count > 1)
            {
                this.RayApplication.HistoryManager.Clear();
            }
            
            // Every return to Home drops the loaded checklist, so the viewer never resumes a
            // previous one.
            this.checklistService.DiscardCurrentChecklist();
        }

        #endregion
    }
}

namespace LorraVo.Presentation.Screen.Settings.View
{
    using Calsafen.RaySuite.Common.Animation;
    using Calsafen.RaySuite.Common.PresentationFramework;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Calsafen.RaySuite.Common.Controls.SwipeBar;
    using LorraVo.Presentation.Screen.Settings.ViewModel;

    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsControl : RayScreenControl
    {
        public SettingsControl()
        {
            this.InitializeComponent();
            this.Loaded += this.SettingsControlLoaded;

            this.Animations.Add(new BottomBarAnimation(this.BottomBar, 200));
            this.Animations.Add(new SlideLeftAnimation(this.MainGrid, 200));
        }

        private void SettingsControlLoaded(object sender, RoutedEventArgs e)
        {
            // Set on Loaded rather than in the constructor. RayScreen must implement
            // IRayScreenMvvm.
            this.DataContext = ((IRayScreenMvvm<RayScreenControl, RayViewModel>)this.RayScreen).Presenter.DataContext;
        }

        /// <summary>
        /// Opens the formatting of the active report profile, edited through this screen's view model.
        /// </summary>
        private void FormattingButtonClick(object sender, RoutedEventArgs e)
        {
            new ReportProfileFormattingView { DataContext = this.DataContext, ResizeMode = ResizeMode.NoResize }.ShowDialog();
        }

        /// <summary>
        /// A click on a licence-gated tab (the tab's name) shows the licence details when the edition is too low.
        /// </summary>
        private void LicensedTabPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((SettingsViewModel)this.DataContext).ChangeTabCommand.Execute(((FrameworkElement)sender).Name);
        }
    }
}

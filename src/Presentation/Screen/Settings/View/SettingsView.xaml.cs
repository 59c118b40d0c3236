namespace LorraVo.Presentation.Screen.Settings.View
{
    using Calsafen.RaySuite.Common.Animation;
    using Calsafen.RaySuite.Common.PresentationFramework;
    using System.Windows;
    using System.Windows.Controls;
    using Calsafen.RaySuite.Common.Controls.SwipeBar;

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
            // IRayScreenMvvm, and its Presenter must be a FrameworkElement.
            this.DataContext = ((FrameworkElement)((IRayScreenMvvm<RayScreenControl, RayViewModel>)this.RayScreen).Presenter).DataContext;
        }
    }
}

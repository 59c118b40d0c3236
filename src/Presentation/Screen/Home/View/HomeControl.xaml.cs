/*
 * Builds the home view and, right after loading its XAML, registers one entrance animation for
 * each named element in the Animations collection.
 */
namespace LorraVo.Presentation.Screen.Home.View
{
    using System.Windows;
    
    using Calsafen.RaySuite.Common.Animation;
    using Calsafen.RaySuite.Common.PresentationFramework;
    
    /// <summary>
    /// Interaction logic for the HomeControl.
    /// </summary>
    public partial class HomeControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="HomeControl"/> class.
        /// </summary>
        public HomeControl()
        {
            // Must run first: it creates the named elements such as Welcome and Logo, which would
            // still be null for the animations below.
            this.InitializeComponent();
            this.Animations.Add(
                  new WelcomeAnimation(
                      this.Welcome,
                      0x64,
                      600,
                      1000,
                      400));
            this.Animations.Add(
                  new BottomBarAnimation(
                      this.Logo,
                      200));
            this.Animations.Add(
                  new SlideLeftAnimation(
                      this.Header1,
                      200));
            // Both dashboard panels get the same animation type and value, so they animate alike.
            this.Animations.Add(
                  new DashboardAnimation(
                      this.DashBoard,
                      110));
            this.Animations.Add(
                  new DashboardAnimation(
                      this.DashBoard2,
                      110));
            this.Animations.Add(
                  new SlideLeftAnimation(
                      this.Header2,
                      200));
            // The recent items list slides in like Header1 and Header2, with the same value 200.
            this.Animations.Add(
                  new SlideLeftAnimation(
                      this.RecentItemsControl,
                      200));
        }

        #endregion
    }
}

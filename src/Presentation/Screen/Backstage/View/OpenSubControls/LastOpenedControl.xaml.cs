/*
 * Shows the recently opened files by sharing the home screen's view model, so its bindings read
 * the same data as the home screen.
 */
namespace LorraVo.Presentation.Screen.Backstage.View.OpenSubControls
{
    /// <summary>
    /// Последние открытые файлы
    /// </summary>
    public partial class LastOpenedControl
    {
        /// <summary>
        /// Создает новый объект типа <see cref="LastOpenedControl"/>.
        /// </summary>
        public LastOpenedControl()
        {
            InitializeComponent();
            // The home screen's presenter is cast to a FrameworkElement to reach its DataContext,
            // and "as" yields null if that is not a HomeViewModel.
            Home.ViewModel.HomeViewModel context = ((System.Windows.FrameworkElement)((Calsafen.RaySuite.Common.PresentationFramework.IRayScreenMvvm<Calsafen.RaySuite.Common.PresentationFramework.RayScreenControl, Calsafen.RaySuite.Common.PresentationFramework.RayViewModel>)LorraVoApplication.Instance
                .GetScreen(typeof(Home.HomeScreen))).Presenter).DataContext as Home.ViewModel.HomeViewModel;
            
            // If no view model is found, no DataContext is set here, so WPF lets the control
            // inherit one from its parent.
            if (context != null)
            {
                this.DataContext = context;
            }
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using Calsafen.RaySuite.Common.PresentationFramework.Services.UI;

namespace LorraVo.Utils
{
    /// <summary>
    /// The start-up splash window: the logo, a status text and a progress bar.
    /// </summary>
    public static class SplashScreenHelper
    {
        private static Window splash;

        private static TextBlock status;

        private static ProgressBar progress;

        /// <summary>
        /// Shows the splash window; the main window created later becomes the application's main window.
        /// </summary>
        public static void ShowSplashScreen()
        {
            status = new TextBlock { Margin = new Thickness(0, 12, 0, 6) };
            progress = new ProgressBar { Height = 8, Maximum = 100 };
            var panel = new StackPanel { Margin = new Thickness(24) };
            panel.Children.Add(new Image { Source = AppLogoProvider.Logo, MaxHeight = 96 });
            panel.Children.Add(new TextBlock { Text = Constants.AppTitle, FontSize = 24 });
            panel.Children.Add(status);
            panel.Children.Add(progress);
            splash = new Window
            {
                Content = panel,
                Width = 420,
                SizeToContent = SizeToContent.Height,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = true,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            if (Application.Current.MainWindow == splash)
            {
                Application.Current.MainWindow = null;
            }

            splash.Show();
        }

        /// <summary>
        /// Shows a status text and the progress in percent; does nothing without a splash window.
        /// </summary>
        public static void SetProgress(string text, int percent)
        {
            if (splash == null)
            {
                return;
            }

            status.Text = text;
            progress.Value = percent;
        }

        /// <summary>
        /// Closes the splash window.
        /// </summary>
        public static void CloseSplashScrean()
        {
            if (splash != null)
            {
                splash.Close();
                splash = null;
            }
        }
    }
}

/*
 * A user control that shows license details from a LicenseViewModel supplied by its creator, and
 * can close whatever window hosts it. Three string dependency properties, each defaulting to an
 * empty string, carry a header, close-button text and text placed above the license area.
 */
using LorraVo.License.Types;
using Calsafen.RaySuite.Common.License;
using Calsafen.RaySuite.Common.License.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LorraVo.Presentation.Controls.LicenseDetailsControl
{
    public partial class LicenseDetailsControl : UserControl
    {

        #region Dependency Properties

        public static DependencyProperty LicenseDialogHeaderProperty = DependencyProperty.Register("LicenseDialogHeader", typeof(String), typeof(LicenseDetailsControl), new FrameworkPropertyMetadata(String.Empty));

        public String AboveLicenseControlText
        {
            get { return (String)GetValue(AboveLicenseControlTextProperty); }
            set { SetValue(AboveLicenseControlTextProperty, value); }
        }
        public static DependencyProperty LicenseCloseButtonTextProperty = DependencyProperty.Register("LicenseCloseButtonText", typeof(String), typeof(LicenseDetailsControl), new FrameworkPropertyMetadata(String.Empty));

        public String LicenseDialogHeader
        {
            get { return (String)GetValue(LicenseDialogHeaderProperty); }
            set { SetValue(LicenseDialogHeaderProperty, value); }
        }


        public String LicenseCloseButtonText
        {
            get { return (String)GetValue(LicenseCloseButtonTextProperty); }
            set { SetValue(LicenseCloseButtonTextProperty, value); }
        }



        public static DependencyProperty AboveLicenseControlTextProperty = DependencyProperty.Register("AboveLicenseControlText", typeof(String), typeof(LicenseDetailsControl), new FrameworkPropertyMetadata(String.Empty));

        #endregion

        public LicenseDetailsControl(LicenseViewModel licenseViewModel)
        {
            InitializeComponent();

            // Only the LicenseData element gets the view model, so other elements keep the
            // DataContext inherited from the host.
            LicenseData.DataContext = licenseViewModel;
        }




        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {

            // GetWindow returns null when the control is not inside a window; the click then does
            // nothing.
            var window = Window.GetWindow(this);
            // Close is queued on the dispatcher rather than called directly, so the click handler
            // finishes before the window closes.
            if (window != null)
                Dispatcher.BeginInvoke(new Action(window.Close));
        }


    }
}

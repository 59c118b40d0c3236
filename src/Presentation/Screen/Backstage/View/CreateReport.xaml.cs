/*
 * A report-creation view that, each time it becomes visible with a report-save backstage page as
 * its DataContext, raises FilePath change so the bound file path is read again.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorraVo.Presentation.Screen.Backstage.View
{
    public partial class CreateReport : UserControl
    {
        public CreateReport()
        {
            InitializeComponent();

            IsVisibleChanged += (s, e) =>
            {
                if (Visibility != Visibility.Visible)
                {
                    return;
                }

                // Hiding the view, or a DataContext of any other type, leaves the view model
                // untouched.
                var backStagePage = DataContext as ReportSaveBackstagePage<CreateReport>;

                if (backStagePage == null)
                {
                    return;
                }
                backStagePage.ReportSaveViewModel.RaisePropertyChanged("FilePath");
            };
        }
    }
}

/*
 * Lists supporting files (help, images, resources) for the editor and opens a double-clicked entry
 * with the shell. Two dependency properties hold the files in use by the current checklist. They
 * are refreshed from ChecklistService each time the view becomes visible, and when the bound
 * EditorViewModel reports an updated image or help file. The two multi-value converters compare an
 * item's path against such a list, ignoring case, to give an opacity or a visibility.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Messaging;
using LorraVo.Presentation.Screen.Editor.ViewModel;
namespace LorraVo.Presentation.Screen.Editor.View
{
    /// <summary>
    /// Interaction logic for SupportingFilesView.xaml
    /// </summary>
    public partial class SupportingFilesView:UserControl
    {
      /// <summary>
      /// Both properties default to null, so they stay null until the view is first shown or an
      /// update event arrives; the converters treat null as no file in use.
      /// </summary>
      public static readonly DependencyProperty UsedImagesProperty = DependencyProperty.Register(Resources2.StringTable.Nx1nXtn1ZX(23268), typeof(List<string>), typeof(SupportingFilesView), new PropertyMetadata(null));
      public static readonly DependencyProperty UsedHelpFilesProperty = DependencyProperty.Register(Resources2.StringTable.Nx1nXtn1ZX(23292), typeof(List<string>), typeof(SupportingFilesView), new PropertyMetadata(null));
      /// <summary>
      /// The image files that are used by the active checklist.
      /// This list is used to highlight the items in the UI
      /// </summary>
      public List<string> UsedImages
      {
        get { return (List<string>) GetValue(UsedImagesProperty); }
        set { SetValue(UsedImagesProperty, value); }
      }
      /// <summary>
      /// Help files used by the active checklist; filled in the same places as UsedImages.
      /// </summary>
      public List<string> UsedHelpFiles
      {
        get { return (List<string>) GetValue(UsedHelpFilesProperty); }
        set { SetValue(UsedHelpFilesProperty, value); }
      }

			public SupportingFilesView()
      {
          InitializeComponent();

          // DataContextChanged also fires on the first assignment, which is how the initial view
          // model gets attached.
          IsVisibleChanged+=OnIsVisibleChanged;
          DataContextChanged += OnDataContextChanged; 
      }

      void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
        // Detach from the previous view model so it neither keeps this view alive nor updates it.
        var oldViewModel = e.OldValue as EditorViewModel;
        if (oldViewModel != null) {
          oldViewModel.OnSupportingFileUpdatedEvent -= OnSupportingFileUpdated;
        }
        var viewModel = e.NewValue as EditorViewModel;
        if (viewModel != null) {
          viewModel.OnSupportingFileUpdatedEvent += OnSupportingFileUpdated;
        }
      }

      /// <summary>
      /// Recomputes only the list for the changed file type; a resource update changes neither
      /// property because no resource list is kept.
      /// </summary>
      void OnSupportingFileUpdated(EditorViewModel viewModel, SupportingFileType fileType)
      {
        switch (fileType) {
        case SupportingFileType.Image:
          UsedImages = FileHelper.ImageFilesInUse(ChecklistService.Instance.CurrentChecklist);
          break;
        case SupportingFileType.Resource:
          break;
        case SupportingFileType.Help:
          UsedHelpFiles = FileHelper.HelpFilesInUse(ChecklistService.Instance.CurrentChecklist);
          break;
        }
      }

      void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
        // Becoming hidden does nothing, so the lists keep their last values until the view is
        // shown again.
        if (!IsVisible) {
          return;
        }

        // With no active checklist, both lists are cleared to null rather than left holding a
        // previous checklist's files.
        if (!ChecklistService.Instance.HasActiveChecklist) {
          UsedHelpFiles = null;
          UsedImages = null;
          return;
        }


        UsedImages = FileHelper.ImageFilesInUse(ChecklistService.Instance.CurrentChecklist);
        UsedHelpFiles = FileHelper.HelpFilesInUse(ChecklistService.Instance.CurrentChecklist);
      }

      void OnListBoxMouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
        // A missing selection or a non-string item ends the handler here.
        string filename = ((ListBox)sender).SelectedItem as string;
        if (filename == null) {
          return;
        }

        string directory;
        ListBox list = (ListBox)sender;
        // The sending list box decides which directory the name is resolved against; any other
        // sender is ignored.
        if (list == ListBoxHelp) {
          directory = DirectoryHelper.HelpDirectory;
        }
        else if (list == ListBoxImages) {
          directory = DirectoryHelper.ImageDirectory;
        }
        else if (list == ListBoxResources) {
          directory = DirectoryHelper.ResourcesDirectory;
        }
        else {
          return;
        }

        // The file is launched only if it exists; UseShellExecute opens it with the program
        // associated with its file type.
        FileInfo fi = new FileInfo(Path.Combine(directory, filename));
        if (fi.Exists) {
          Process.Start(new ProcessStartInfo(fi.FullName) { UseShellExecute = true });
        }
      }
    }

    /// <summary>
    /// Expects values[0] to be the file path and values[1] the used-file list. Returns 1 for a used
    /// file and Multiplier otherwise, which the constructor sets to 0.5.
    /// </summary>
    public class FileToOpacityConverter:IMultiValueConverter
    {
      private double multiplier;

      public double Multiplier
      {
        get { return multiplier; }
        set { multiplier = value; }
      }

      public FileToOpacityConverter()
      {
          Multiplier = 0.5;
      }

			public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
          // A values[0] that is neither a string nor null throws InvalidCastException at this
          // cast.
          var filePath=(string)values[0];
          var usedFiles=values[1] as List<string>;
          // Example: "Logo.PNG" against a list holding "logo.png" matches because case is ignored,
          // giving 1. The same path with a null list gives 0.5.
          if (usedFiles!=null && usedFiles.Any(c=>string.Equals(filePath,c,StringComparison.OrdinalIgnoreCase) )) {
            return 1d;
          }
          return Multiplier;
      }

      public object[] ConvertBack(object value, Type[] targetTypes, object parameter,System.Globalization.CultureInfo culture)
      {
        return null;
      }
    }

    /// <summary>
    /// Same match as FileToOpacityConverter but for visibility: a used file is collapsed, while an
    /// unused file, or any file when the list is null, stays visible.
    /// </summary>
    public class FileToVisibilityConverter:IMultiValueConverter
    {
      public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
        var filePath=(string) values[0];
        var usedFiles=values[1] as List<string>;
        if (usedFiles!=null && usedFiles.Any(c=>string.Equals(filePath,c,StringComparison.OrdinalIgnoreCase) )) {
          return Visibility.Collapsed;
        }

        return Visibility.Visible;
      }

      public object[] ConvertBack(object value, Type[] targetTypes, object parameter,System.Globalization.CultureInfo culture) {
        return null;
      }
    }
}

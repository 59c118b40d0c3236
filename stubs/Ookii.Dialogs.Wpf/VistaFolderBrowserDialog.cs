// Stand-in for Ookii.Dialogs.Wpf: the folder browser LorraVo calls, over WPF's OpenFolderDialog.
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string SelectedPath { get; set; }

        public string Description { get; set; }

        public bool? ShowDialog()
        {
            // Description becomes the window title in this stub; Ookii uses it as the title of its
            // Vista-style dialog only when UseDescriptionForTitle is set.
            var dialog = new OpenFolderDialog { Title = Description, InitialDirectory = SelectedPath };
            var result = dialog.ShowDialog();
            if (result == true)
            {
                SelectedPath = dialog.FolderName;
            }

            return result;
        }
    }
}

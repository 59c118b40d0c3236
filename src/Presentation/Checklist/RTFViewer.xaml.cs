/*
 * Shows an RTF file in a window. The constructor only stores the path; the file is read when the
 * window's Loaded event fires. It is opened read-only, parsed into a new FlowDocument and handed
 * to the page viewer. If opening or parsing throws, the error is logged and the document shows a
 * localized message followed by the exception text.
 */
using log4net;
using Calsafen.RaySuite.Common.Controls.Shell;
using Calsafen.RaySuite.Common.Localization;
using Calsafen.RaySuite.Common.Localization.Localization;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LorraVo.Presentation.Checklist
{
    /// <summary>
    /// Interaktionslogik für RTFViewer.xaml
    /// </summary>
    public partial class RTFViewer : RayWindow
    {
        private static readonly ILog logger  = LogManager.GetLogger(typeof(RTFViewer));

        private readonly string FilePath;

        public RTFViewer(string helpFileLocation)
        {
            FilePath = helpFileLocation;
            InitializeComponent();
            // The constructor never reads the file, so a missing or unreadable file appears as a
            // message inside the window rather than as a constructor exception.
            Loaded += HelpSections_Loaded;
        }

        private void HelpSections_Loaded(object sender, RoutedEventArgs e)
        {
            var doc = new FlowDocument();

            try
            {
                //RTF-Datei filestream erstellen
                using (FileStream stream = File.Open(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        //info vom stream holen
                        var textRange = new TextRange(doc.ContentStart, doc.ContentEnd);
                        textRange.Load(stream, DataFormats.Rtf);
                        doc.IsColumnWidthFlexible = true;
                        doc.ColumnWidth = 1000;
                    }
               
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                doc.Blocks.Add(new Paragraph(new Run(LocalizationHelper.GetLocalizedString(LorraVoLocalization.Instance.Errors,LocalizationEntries.kCouldNotLoadRTF)+ex.Message)));
            }
            // This runs after both the success and the failure path, so the viewer always receives
            // a document, possibly one holding only the error paragraph.
            flowDocumentPageViewer.Document = doc;


        }
    }
}

using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LorraVo.Core.Helpers;

namespace LorraVo.Core
{
    /// <summary>
    /// Shows internal texts (group and element descriptions) as documents.
    /// </summary>
    public static class FlowDocumentExtensions
    {
        private static readonly Regex ImageTag = new Regex("<img[^>]*src=\"([^\"]*)\"[^>]*>", RegexOptions.IgnoreCase);

        /// <summary>
        /// One paragraph per line; an &lt;img src="name"&gt; tag shows that image of the checklist's images.
        /// A null text gives an empty document.
        /// </summary>
        public static FlowDocument ToFlowDocument(this string text)
        {
            var document = new FlowDocument();
            foreach (var line in (text ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
            {
                var paragraph = new Paragraph();
                var start = 0;
                foreach (Match match in ImageTag.Matches(line))
                {
                    paragraph.Inlines.Add(new Run(line.Substring(start, match.Index - start)));
                    var path = Path.Combine(DirectoryHelper.ImageDirectory, match.Groups[1].Value);
                    if (File.Exists(path))
                    {
                        // Loaded at once, so the file is not kept open.
                        var image = new BitmapImage();
                        image.BeginInit();
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.UriSource = new Uri(path);
                        image.EndInit();
                        paragraph.Inlines.Add(new InlineUIContainer(new Image { Source = image, Stretch = Stretch.None }));
                    }

                    start = match.Index + match.Length;
                }

                paragraph.Inlines.Add(new Run(line.Substring(start)));
                document.Blocks.Add(paragraph);
            }

            return document;
        }
    }
}

/*
 * Builds one self-contained HTML page in a StringBuilder and writes it to the path in a single
 * call. The page follows the same order as the paged writers: a summary table with signature
 * lines, an optional blank print page, then the protocol table. Font size and signature text come
 * from PagedReportWriter, so the HTML and paged outputs match. All content text passes through
 * Encode.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using LorraVo.Core.Services.Report;

namespace LorraVo.Report
{
    /// <summary>
    /// Writes a report as one plain HTML page (summary, optional blank page, protocol table).
    /// </summary>
    internal static class HtmlReportWriter
    {
        public static void Write(ReportContent content, ReportProfile profile, string path)
        {
            var html = new StringBuilder();
            // The style is formatted with the invariant culture so a fractional page width keeps a
            // dot, and the doubled braces are literal CSS braces for string.Format.
            html.Append("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n<title>").Append(Encode(content.Title)).Append("</title>\n")
                .Append(string.Format(CultureInfo.InvariantCulture, "<style>body {{ font-family: sans-serif; font-size: {0}pt; max-width: {1}mm; }} ", PagedReportWriter.FontPoints(profile), profile.HtmlPageWidth))
                .Append("table { border-collapse: collapse; width: 100%; } td, th { border: 1px solid #999; padding: 2px 4px; text-align: left; vertical-align: top; } .page { page-break-after: always; }</style>\n</head>\n<body>\n");
            if (content.LogoPath != null)
            {
                // The file extension becomes the MIME subtype of an inline data URI: "Logo.JPG"
                // gives "jpeg" and "a.png" gives "png". The logo bytes are embedded in the page
                // rather than linked.
                var type = Path.GetExtension(content.LogoPath).TrimStart('.').ToLowerInvariant();
                html.Append("<img style=\"float: right\" src=\"data:image/").Append(type == "jpg" ? "jpeg" : type)
                    .Append(";base64,").Append(Convert.ToBase64String(File.ReadAllBytes(content.LogoPath))).Append("\">\n");
            }
            if (content.HasSummary)
            {
                html.Append("<div class=\"page\">\n<h1>").Append(Encode(content.Title)).Append("</h1>\n<table>\n");
                foreach (var row in content.Summary)
                {
                    html.Append("<tr><th>").Append(Encode(row.Key)).Append("</th><td>").Append(Encode(row.Value)).Append("</td></tr>\n");
                }
                html.Append("</table>\n");
                AppendSignees(html, content.SummarySignees);
                html.Append("</div>\n");
            }
            if (content.HasEmptyPage)
            {
                // The page class sets page-break-after, so this empty div gives a blank sheet when
                // printed.
                html.Append("<div class=\"page\"></div>\n");
            }
            if (content.HasProtocol)
            {
                html.Append("<h2>Protocol</h2>\n<table>\n<tr><th>No.</th><th>Type</th><th>Text</th><th>Answer</th><th>Comment</th><th>Exception reason</th><th>Plug-in</th></tr>\n");
                foreach (var row in content.Protocol)
                {
                    // Group rows fill only three cells, and the nulls still become empty cells, so
                    // each row has the seven cells of the header.
                    var cells = row.IsGroup
                        ? new[] { row.Index, "Group", row.Text, null, null, null, null }
                        : new[] { row.Index, row.Kind, row.Text, row.Answer, row.Comment, row.ExceptionReason, row.PluginResult };
                    html.Append(row.IsGroup ? "<tr style=\"font-weight: bold\">" : "<tr>")
                        .Append(string.Concat(cells.Select(c => "<td>" + Encode(c) + "</td>"))).Append("</tr>\n");
                }
                html.Append("</table>\n");
                AppendSignees(html, content.ProtocolSignees);
            }
            html.Append("</body>\n</html>\n");
            File.WriteAllText(path, html.ToString());
        }

        private static void AppendSignees(StringBuilder html, int count)
        {
            for (var i = 1; i <= count; i++)
            {
                html.Append("<p>").Append(Encode(PagedReportWriter.SigneeLine(i))).Append("</p>\n");
            }
        }

        private static string Encode(string text)
        {
            // Encoding runs before the newline replacement, so the inserted br tags stay markup
            // while any tag in the text is escaped; a null value becomes an empty cell.
            return WebUtility.HtmlEncode(text ?? string.Empty).Replace("\n", "<br>");
        }
    }
}

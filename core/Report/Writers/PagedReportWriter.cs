/*
 * Turns ReportContent into positioned text lines grouped by page, then draws them into a PDF with
 * PDFsharp or saves them as XPS fixed pages. Both writers register ReportFonts first, so the
 * report family name resolves to a system TrueType file before any font is created. Layout then
 * measures and places every line and returns all pages before anything is written. Only the PDF
 * path reserves space for the logo and draws it; the XPS path lays out with no logo space.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;
using LorraVo.Core.Services.Report;
using LorraVo.Core.Services.Report.Enums;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace LorraVo.Report
{
    /// <summary>
    /// Lays a report out in lines on pages of the profile's size and writes them as PDF (PDFsharp) or as plain XPS
    /// (an OPC package of fixed pages with glyph runs in the embedded report font).
    /// </summary>
    internal static class PagedReportWriter
    {
        /// <summary>
        /// Margin in points on all four sides; it bounds both the wrap width and the page-break
        /// test.
        /// </summary>
        private const double Margin = 50;

        /// <summary>XPS units (1/96 inch) per point.</summary>
        private const double Px = 96.0 / 72.0;

        private static readonly XNamespace Xps = "http://schemas.microsoft.com/xps/2005/06";

        public static double FontPoints(ReportProfile profile)
        {
            // Small maps to 8 pt, Large to 12 pt and any other value to 10 pt; the HTML writer
            // uses the same figure.
            return profile.FontSize == ReportFontSize.Small ? 8 : profile.FontSize == ReportFontSize.Large ? 12 : 10;
        }

        public static string SigneeLine(int number)
        {
            return $"Signature {number}: ______________________________    Date: ______________";
        }

        public static void WritePdf(ReportContent content, ReportProfile profile, string path)
        {
            ReportFonts.Register();
            // The profile's page size is matched to PDFsharp's PageSize by enum name, so an
            // unknown name makes Enum.Parse throw.
            var pageSize = (PageSize)Enum.Parse(typeof(PageSize), profile.PageSize.ToString());
            var size = PageSizeConverter.ToSize(pageSize);
            using (var logo = content.LogoPath != null ? XImage.FromFile(content.LogoPath) : null)
            using (var document = new PdfDocument())
            {
                document.Info.Title = content.Title ?? string.Empty;
                // Layout reserves the logo height plus 10 points at the top of the first page, so
                // text starts below the image.
                foreach (var lines in Layout(content, profile, size, logo != null ? logo.PointHeight + 10 : 0))
                {
                    var page = document.AddPage();
                    page.Size = pageSize;
                    using (var graphics = XGraphics.FromPdfPage(page))
                    {
                        // PageCount is 1 only while the first page is drawn, so the logo appears
                        // once, right-aligned inside the margins.
                        if (logo != null && document.PageCount == 1)
                        {
                            graphics.DrawImage(logo, size.Width - Margin - logo.PointWidth, Margin, logo.PointWidth, logo.PointHeight);
                        }
                        foreach (var line in lines)
                        {
                            graphics.DrawString(line.Text, Font(line), XBrushes.Black, line.X, line.Y);
                        }
                    }
                }
                document.Save(path);
            }
        }

        public static void WriteXps(ReportContent content, ReportProfile profile, string path)
        {
            ReportFonts.Register();
            var size = PageSizeConverter.ToSize((PageSize)Enum.Parse(typeof(PageSize), profile.PageSize.ToString()));
            using (var package = Package.Open(path, FileMode.Create))
            {
                package.PackageProperties.Title = content.Title;
                // The font files become package parts that each page links to. When no bold face
                // exists, bold reuses the regular part and is simulated.
                var regular = AddPart(package, "/Resources/Regular.ttf", "application/vnd.ms-opentype", File.ReadAllBytes(ReportFonts.RegularFile));
                var bold = ReportFonts.BoldFile == null ? regular : AddPart(package, "/Resources/Bold.ttf", "application/vnd.ms-opentype", File.ReadAllBytes(ReportFonts.BoldFile));
                var document = new XElement(Xps + "FixedDocument");
                var number = 0;
                foreach (var lines in Layout(content, profile, size, 0))
                {
                    // Sizes and positions are converted from points to XPS units. A text starting
                    // with "{" gets the XPS escape prefix "{}" so it is not read as markup.
                    var page = new XElement(Xps + "FixedPage", Attr("Width", size.Width * Px), Attr("Height", size.Height * Px),
                        new XAttribute(XNamespace.Xml + "lang", "und"),
                        lines.Select(l => new XElement(Xps + "Glyphs", new XAttribute("FontUri", (l.Bold ? bold : regular).Uri),
                            Attr("FontRenderingEmSize", l.Size * Px), Attr("OriginX", l.X * Px), Attr("OriginY", l.Y * Px), new XAttribute("Fill", "#FF000000"),
                            new XAttribute("UnicodeString", (l.Text.StartsWith("{") ? "{}" : string.Empty) + l.Text),
                            l.Bold && bold == regular ? new XAttribute("StyleSimulations", "BoldSimulation") : null)));
                    // The pre-increment numbers pages from 1, so the third page becomes
                    // /Documents/1/Pages/3.fpage, and Distinct below keeps a single font
                    // relationship when bold and regular are the same part.
                    var pagePart = AddPart(package, $"/Documents/1/Pages/{++number}.fpage", "application/vnd.ms-package.xps-fixedpage+xml", page);
                    foreach (var font in new[] { regular, bold }.Distinct())
                    {
                        pagePart.CreateRelationship(font.Uri, TargetMode.Internal, "http://schemas.microsoft.com/xps/2005/06/required-resource");
                    }
                    document.Add(new XElement(Xps + "PageContent", new XAttribute("Source", pagePart.Uri)));
                }
                // The document part is written after the loop because its XML lists every page.
                // The sequence then references the document, and the package's fixedrepresentation
                // relationship makes the sequence the reader's entry point.
                var documentPart = AddPart(package, "/Documents/1/FixedDocument.fdoc", "application/vnd.ms-package.xps-fixeddocument+xml", document);
                var sequence = AddPart(package, "/FixedDocumentSequence.fdseq", "application/vnd.ms-package.xps-fixeddocumentsequence+xml",
                    new XElement(Xps + "FixedDocumentSequence", new XElement(Xps + "DocumentReference", new XAttribute("Source", documentPart.Uri))));
                package.CreateRelationship(sequence.Uri, TargetMode.Internal, "http://schemas.microsoft.com/xps/2005/06/fixedrepresentation");
            }
        }

        /// <summary>
        /// The pages: summary, an empty page if chosen, then the protocol starting on a new page; text wrapped to the page width.
        /// </summary>
        private static List<List<Line>> Layout(ReportContent content, ReportProfile profile, XSize size, double logoHeight)
        {
            var points = FontPoints(profile);
            var pages = new List<List<Line>>();
            // The local functions share pages and y, the baseline of the last placed line. NewPage
            // must run before the first Add, because Add writes into pages.Last(). With neither
            // section enabled, the result is one empty page.
            double y = 0;
            using (var measure = XGraphics.CreateMeasureContext(size, XGraphicsUnit.Point, XPageDirection.Downwards))
            {
                void NewPage()
                {
                    pages.Add(new List<Line>());
                    // Only the first page starts below the logo space: a 60 pt logo passes 70, so
                    // the first baseline is measured from 50 + 70 = 120.
                    y = Margin + (pages.Count == 1 ? logoHeight : 0);
                }

                void Add(string text, bool bold = false, double scale = 1, int indent = 0)
                {
                    var line = new Line { Bold = bold, Size = points * scale, X = Margin + indent * 12 };
                    foreach (var part in Wrap(measure, text ?? string.Empty, Font(line), size.Width - Margin - line.X))
                    {
                        // Line height is 1.4 times the font size, which is 14 pt for a 10 pt font.
                        // The baseline advances before the bottom test, so a line that would cross
                        // the bottom margin moves to a new page, one line height below the top.
                        y += line.Size * 1.4;
                        if (y > size.Height - Margin)
                        {
                            NewPage();
                            y += line.Size * 1.4;
                        }
                        // An empty part still uses up a line height, which is how
                        // Add(string.Empty) makes a blank line.
                        if (part.Length > 0)
                        {
                            pages.Last().Add(new Line { Text = part, Bold = bold, Size = line.Size, X = line.X, Y = y });
                        }
                    }
                }

                void AddSignees(int count)
                {
                    for (var i = 1; i <= count; i++)
                    {
                        Add(string.Empty);
                        Add(string.Empty);
                        Add(SigneeLine(i));
                    }
                }

                NewPage();
                if (content.HasSummary)
                {
                    Add(content.Title, true, 1.6);
                    Add(string.Empty);
                    foreach (var row in content.Summary)
                    {
                        Add(row.Key + ": " + row.Value);
                    }
                    AddSignees(content.SummarySignees);
                    // The empty page and the fresh page for the protocol are inserted only after a
                    // summary; without a summary the protocol starts on the first page.
                    if (content.HasEmptyPage)
                    {
                        NewPage();
                    }
                    if (content.HasProtocol)
                    {
                        NewPage();
                    }
                }
                if (content.HasProtocol)
                {
                    Add("Protocol", true, 1.3);
                    foreach (var row in content.Protocol)
                    {
                        Add(string.Empty);
                        // Groups print as bold "index text" and elements as "index [kind] text" at
                        // their level, each followed by its filled details one level deeper.
                        Add(row.IsGroup ? row.Index + " " + row.Text : $"{row.Index} [{row.Kind}] {row.Text}", row.IsGroup, 1, row.Level);
                        foreach (var detail in row.Details)
                        {
                            Add(detail.Key + ": " + detail.Value, false, 1, row.Level + 1);
                        }
                    }
                    AddSignees(content.ProtocolSignees);
                }
            }
            return pages;
        }

        /// <summary>
        /// Splits the text at its line breaks and between words (inside a word too long for a line) to fit the width.
        /// </summary>
        private static IEnumerable<string> Wrap(XGraphics measure, string text, XFont font, double width)
        {
            // Carriage returns are dropped, so CRLF and LF text split the same way; an empty
            // paragraph yields one empty string.
            foreach (var paragraph in text.Replace("\r", string.Empty).Split('\n'))
            {
                var line = string.Empty;
                foreach (var word in paragraph.Split(' '))
                {
                    // Words join the current line while the measured width still fits. The first
                    // word that does not fit flushes the line and starts the next one.
                    var candidate = line.Length == 0 ? word : line + " " + word;
                    if (measure.MeasureString(candidate, font).Width <= width)
                    {
                        line = candidate;
                        continue;
                    }
                    if (line.Length > 0)
                    {
                        yield return line;
                    }
                    line = word;
                    // A word wider than the line is cut at the longest prefix that fits, found by
                    // removing one character at a time from the end. If only 7 of 10 characters
                    // fit, for example, it yields those 7 and keeps 3 to start the next line. A
                    // cut never drops below one character, so a single too-wide character still
                    // moves on.
                    while (line.Length > 1 && measure.MeasureString(line, font).Width > width)
                    {
                        var cut = line.Length - 1;
                        while (cut > 1 && measure.MeasureString(line.Substring(0, cut), font).Width > width)
                        {
                            cut--;
                        }
                        yield return line.Substring(0, cut);
                        line = line.Substring(cut);
                    }
                }
                yield return line;
            }
        }

        private static XFont Font(Line line)
        {
            // Fonts are requested by the registered family name, so ReportFonts chooses the actual
            // file and whether bold is simulated.
            return new XFont(ReportFonts.FamilyName, line.Size, line.Bold ? XFontStyleEx.Bold : XFontStyleEx.Regular);
        }

        private static XAttribute Attr(string name, double value)
        {
            // Values are rounded to two decimals and written in the invariant culture, so XPS
            // attributes get a dot as decimal separator.
            return new XAttribute(name, Math.Round(value, 2).ToString(CultureInfo.InvariantCulture));
        }

        private static PackagePart AddPart(Package package, string uri, string contentType, object content)
        {
            var part = package.CreatePart(PackUriHelper.CreatePartUri(new Uri(uri, UriKind.Relative)), contentType);
            using (var stream = part.GetStream())
            {
                if (content is byte[] bytes)
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    ((XElement)content).Save(stream);
                }
            }
            return part;
        }

        /// <summary>
        /// One line of text at its baseline position (points from the page's top left).
        /// </summary>
        private class Line
        {
            public string Text { get; set; }

            public bool Bold { get; set; }

            public double Size { get; set; }

            public double X { get; set; }

            public double Y { get; set; }
        }
    }
}

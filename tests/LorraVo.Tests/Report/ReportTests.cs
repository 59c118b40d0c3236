/*
 * Checks report generation and report settings. Sample builds a three-element checklist in memory,
 * and ReadText pulls a report's visible text according to its extension, so every export type can
 * be checked with plain Contains assertions. The tests cover each export type with two summary
 * signees, summary and protocol pages enabled separately, profiles saved and reloaded through
 * ReportSettingsService, and the text round trip of the report enums.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using LorraVo.Core.Services.Report;
using LorraVo.Core.Services.Report.Enums;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using Xunit;

namespace LorraVo.Tests.Report
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own temp folder, which
    /// Dispose removes.
    /// </summary>
    public class ReportTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// "Acceptance": group "Housing" with checkpoint c1 (Yes), data field d1 ("Serial4711") and checkpoint c2 (No,
        /// commented "Scratched").
        /// </summary>
        internal static Checklist Sample()
        {
            var checklist = new Checklist { Title = "Acceptance", ChecklistFile = "/qc/acceptance.rqcp" };
            var group = new Group { GroupId = "g1", Title = "Housing", Checklist = checklist };
            checklist.Groups.Add(group);
            var c1 = new CheckpointElement { InternalText = "Door closed", Selection = true };
            var d1 = new DataFieldElement { InternalText = "Serial number", Data = "Serial4711" };
            var c2 = new CheckpointElement { InternalText = "Surface clean", Selection = false, FailureComment = "Scratched" };
            // Zip pairs elements and ids by position: c1 with "c1", d1 with "d1", c2 with "c2".
            foreach (var (element, id) in new BaseElement[] { c1, d1, c2 }.Zip(new[] { "c1", "d1", "c2" }))
            {
                group.Items.Add(element);
                element.SetElementId(id);
            }
            return checklist;
        }

        /// <summary>
        /// The report's text, read through the package that wrote it (PDF through PdfPig).
        /// </summary>
        internal static string ReadText(string path)
        {
            switch (Path.GetExtension(path))
            {
                case ".pdf":
                    using (var pdf = UglyToad.PdfPig.PdfDocument.Open(path))
                    {
                        // Words are joined with spaces within a page and pages with newlines, so
                        // "Signature 2" matches when the two words are adjacent.
                        return string.Join("\n", pdf.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))));
                    }
                case ".xlsx":
                    using (var excel = SpreadsheetDocument.Open(path, false))
                    {
                        // Only Text elements inside worksheet parts are read, so cell text kept in
                        // the shared-string table would not appear; the package Title is
                        // prepended.
                        return excel.PackageProperties.Title + "\n" + string.Join("\n", excel.WorkbookPart.WorksheetParts
                            .SelectMany(p => p.Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.Text>()).Select(t => t.Text));
                    }
                case ".xps":
                    using (var xps = Package.Open(path, FileMode.Open, FileAccess.Read))
                    {
                        // XPS glyphs carry their text in the UnicodeString attribute of elements
                        // in .fpage parts; elements without that attribute are dropped.
                        return xps.PackageProperties.Title + "\n" + string.Join("\n", xps.GetParts().Where(p => p.Uri.ToString().EndsWith(".fpage"))
                            .SelectMany(p => XDocument.Load(p.GetStream()).Descendants()).Select(g => (string)g.Attribute("UnicodeString")).Where(s => s != null));
                    }
                // Other extensions, such as .html, are read as raw file text.
                default:
                    return File.ReadAllText(path);
            }
        }

        [Theory]
        [InlineData(ReportExportType.PDF, "pdf")]
        [InlineData(ReportExportType.Excel, "xlsx")]
        [InlineData(ReportExportType.Xps, "xps")]
        [InlineData(ReportExportType.Html, "html")]
        [InlineData(ReportExportType.DiskReport, "xlsx")]
        public void EachExportTypeWritesTitleAndAnswers(ReportExportType type, string extension)
        {
            // Two signees means "Signature 2" must appear and "Signature 3" must not.
            var profile = new ReportProfile { ProfileExportType = type, ShowSummaryPageSignatures = true, SummarySigneesCount = ReportSigneesCount.Two };
            var path = Path.Combine(this.dir, "report." + extension);

            ReportService.GenerateReport(Sample(), path, profile);

            var text = ReadText(path);
            Assert.Contains("Acceptance", text);
            Assert.Contains("Serial4711", text);
            Assert.Contains("Scratched", text);
            Assert.Contains("Signature 2", text);
            Assert.DoesNotContain("Signature 3", text);
            // DiskReport is written to an .xlsx path here, yet its profile reports the extension
            // "pdf".
            Assert.Equal(type == ReportExportType.DiskReport ? "pdf" : extension, ReportFilenameHelper.GetExtension(profile));
        }

        [Fact]
        public void ProfilePagesChooseWhatTheReportHolds()
        {
            var path = Path.Combine(this.dir, "report.html");
            // Summary page only: it lists "Open entries" but not the data field's value.
            var profile = new ReportProfile { ProfileExportType = ReportExportType.Html, IsProtocolPageEnabled = false };
            ReportService.GenerateReport(Sample(), path, profile);
            var summaryOnly = ReadText(path);

            profile.IsSummaryPageEnabled = false;
            profile.IsProtocolPageEnabled = true;
            // The same path is overwritten, this time with the protocol page only.
            ReportService.GenerateReport(Sample(), path, profile);
            var protocolOnly = ReadText(path);

            Assert.Contains("Open entries", summaryOnly);
            Assert.DoesNotContain("Serial4711", summaryOnly);
            Assert.Contains("Serial4711", protocolOnly);
            Assert.DoesNotContain("Open entries", protocolOnly);
        }

        [Fact]
        public void ProfilesAreSavedAndReloaded()
        {
            var file = Path.Combine(this.dir, "config", "ReportProfiles.json");
            var service = new ReportSettingsService(file);
            service.CreateProfile("Audit");
            // A duplicate profile name is refused.
            Assert.Throws<ArgumentException>(() => service.CreateProfile("Audit"));
            service.ActiveProfileName = "Audit";
            service.ProfileExportType = ReportExportType.Xps;
            service.ReportPageSize = ReportPageSize.Letter;
            service.IsEmptyPageEnabled = true;
            service.CurrentReportProfile.ShowProtocolPageSignatures = true;
            // Setters on the service change the active profile and keep the settings dirty until
            // they are saved.
            Assert.True(service.IsDirty);
            service.SaveSettings();
            service.ActiveProfileName = "unknown";
            service.ProfileDescription = "changed";
            // DiscardChanges reverts the unsaved profile switch and description to the saved
            // state, as checked for both services below.
            service.DiscardChanges();

            var reloaded = new ReportSettingsService(file);
            foreach (var settings in new[] { service, reloaded })
            {
                Assert.False(settings.IsDirty);
                Assert.Equal("Audit", settings.ActiveProfileName);
                Assert.Null(settings.ProfileDescription);
                Assert.Equal((ReportExportType.Xps, ReportPageSize.Letter, true, true),
                    (settings.ProfileExportType, settings.ReportPageSize, settings.AreSummaryAndProtocolPagesActive, settings.CurrentReportProfile.ShowProtocolPageSignatures));
                Assert.Equal(new[] { "Audit" }, settings.GetProfileNamesWithSelectedExtension(ReportExportType.Xps));
            }
            reloaded.RemoveProfile("Audit");
            // Removing the only custom profile leaves just "Default".
            Assert.Equal(new[] { "Default" }, reloaded.AllProfileNames);
            Assert.False(reloaded.IsAnyProfileWithSelectedExtension(ReportExportType.Xps));
        }

        [Fact]
        public void EnumTextsMapBothWays()
        {
            // Every enum value must come back unchanged from ToText followed by the matching parse
            // method.
            Assert.All(Enum.GetValues<ReportExportType>(), v => Assert.Equal(v, v.ToText().ExportTypeFromString()));
            Assert.All(Enum.GetValues<ReportPageSize>(), v => Assert.Equal(v, v.ToText().ReportPageSizeFromString()));
            Assert.All(Enum.GetValues<ReportFontSize>(), v => Assert.Equal(v, v.ToText().ReportFontSizeFromString()));
            Assert.All(Enum.GetValues<ReportSigneesCount>(), v => Assert.Equal(v, v.ToText().ReportSigneesCountFromString()));
            // Text that names no page size throws ArgumentException.
            Assert.Throws<ArgumentException>(() => "A0".ReportPageSizeFromString());
        }

        public void Dispose()
        {
            Directory.Delete(this.dir, true);
        }
    }
}

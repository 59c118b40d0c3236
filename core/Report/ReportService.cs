using System.IO;
using LorraVo.Core.Services.Report.Enums;
using LorraVo.Data.Definition;
using LorraVo.Report;
using log4net;

namespace LorraVo.Core.Services.Report
{
    /// <summary>
    /// Writes the report of a checklist in the format of a report profile.
    /// </summary>
    public static class ReportService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ReportService));

        /// <summary>
        /// Writes the summary and protocol pages the profile chooses to the path, in its export type (for a disk
        /// report, the type the path's extension names; PDF by default).
        /// </summary>
        public static void GenerateReport(Checklist checklist, string path, ReportProfile profile)
        {
            var content = ReportContent.Create(checklist, profile);
            var type = profile.ProfileExportType;
            if (type == ReportExportType.DiskReport)
            {
                var extension = Path.GetExtension(path).ToLowerInvariant();
                type = extension == ".xlsx" ? ReportExportType.Excel : extension == ".xps" ? ReportExportType.Xps
                    : extension == ".html" || extension == ".htm" ? ReportExportType.Html : ReportExportType.PDF;
            }
            switch (type)
            {
                case ReportExportType.Html:
                    HtmlReportWriter.Write(content, profile, path);
                    break;
                case ReportExportType.Excel:
                    ExcelReportWriter.Write(content, path);
                    break;
                case ReportExportType.Xps:
                    PagedReportWriter.WriteXps(content, profile, path);
                    break;
                default:
                    PagedReportWriter.WritePdf(content, profile, path);
                    break;
            }
            Log.Info($"Report ({type}) written to {path}");
        }
    }
}

using System;
using System.IO;
using System.Linq;
using LorraVo.Core.Services.Report.Enums;
using LorraVo.Data.Definition;

namespace LorraVo.Core.Services.Report
{
    /// <summary>
    /// Default report file names and the extension a profile writes.
    /// </summary>
    public static class ReportFilenameHelper
    {
        /// <summary>
        /// "&lt;checklist file or title&gt;_Report_&lt;date_time&gt;" without extension; null without a checklist.
        /// </summary>
        public static string GetReportFilename(Checklist checklist)
        {
            if (checklist == null)
            {
                return null;
            }
            var name = !string.IsNullOrEmpty(checklist.ChecklistFile) ? Path.GetFileNameWithoutExtension(checklist.ChecklistFile) : checklist.Title;
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            var safe = string.Concat((name ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c));
            return $"{safe}_Report_{DateTime.Now:yyyyMMdd_HHmmss}";
        }

        /// <summary>
        /// The extension (without dot) of the profile's export type; a disk report is written as PDF.
        /// </summary>
        public static string GetExtension(ReportProfile profile)
        {
            switch (profile.ProfileExportType)
            {
                case ReportExportType.Excel:
                    return "xlsx";
                case ReportExportType.Xps:
                    return "xps";
                case ReportExportType.Html:
                    return "html";
                default:
                    return "pdf";
            }
        }
    }
}

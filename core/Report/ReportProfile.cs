using LorraVo.Core.Services.Report.Enums;

namespace LorraVo.Core.Services.Report
{
    /// <summary>
    /// A named set of report settings: format, layout, logo, which pages and how many signature lines.
    /// </summary>
    public class ReportProfile
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public ReportExportType ProfileExportType { get; set; } = ReportExportType.PDF;

        public ReportPageSize PageSize { get; set; } = ReportPageSize.A4;

        /// <summary>Width of an HTML report in millimetres.</summary>
        public float HtmlPageWidth { get; set; } = 210;

        public ReportFontSize FontSize { get; set; } = ReportFontSize.Normal;

        public string LogoPath { get; set; }

        public bool IsSummaryPageEnabled { get; set; } = true;

        public bool IsProtocolPageEnabled { get; set; } = true;

        /// <summary>An empty page between the summary and the protocol (e.g. for two-sided printing).</summary>
        public bool IsEmptyPageEnabled { get; set; }

        public bool ShowSummaryPageSignatures { get; set; }

        public bool ShowProtocolPageSignatures { get; set; }

        public ReportSigneesCount SummarySigneesCount { get; set; } = ReportSigneesCount.One;

        public ReportSigneesCount ProtocolSigneesCount { get; set; } = ReportSigneesCount.One;
    }
}

using System.Collections.Generic;
using LorraVo.Core.Services.Report.Enums;

namespace LorraVo.Core.Services.Report
{
    /// <summary>
    /// The report profiles: the active one and its settings, kept in the config directory.
    /// </summary>
    public interface IReportSettingsService
    {
        bool IsDirty { get; }

        List<string> AllProfileNames { get; }

        /// <summary>Selects the profile of that name; an unknown name keeps the current one.</summary>
        string ActiveProfileName { get; set; }

        ReportProfile CurrentReportProfile { get; }

        string ProfileDescription { get; set; }

        ReportExportType ProfileExportType { get; set; }

        ReportPageSize ReportPageSize { get; set; }

        float HtmlPageWidth { get; set; }

        ReportFontSize ReportFontSize { get; set; }

        string ProfileLogoPath { get; set; }

        bool IsSummaryPageEnabled { get; set; }

        bool IsProtocolPageEnabled { get; set; }

        bool IsEmptyPageEnabled { get; set; }

        bool AreSummaryAndProtocolPagesActive { get; }

        ReportSigneesCount SummarySigneesCount { get; set; }

        ReportSigneesCount ProtocolSigneesCount { get; set; }

        /// <summary>Largest logo in pixels.</summary>
        int MaxLogoWidth { get; }

        int MaxLogoHeight { get; }

        /// <summary>Adds a profile with default settings; throws if the name is empty or taken.</summary>
        void CreateProfile(string name);

        void RemoveProfile(string name);

        /// <summary>Back to the last saved settings.</summary>
        void DiscardChanges();

        void SaveSettings();

        bool IsAnyProfileWithSelectedExtension(ReportExportType type);

        List<string> GetProfileNamesWithSelectedExtension(ReportExportType type);
    }
}

using System;

namespace LorraVo.Core.Services.Report.Enums
{
    /// <summary>
    /// File format of a report. <see cref="DiskReport"/> (the command line's disk report) takes the format from the file's extension.
    /// </summary>
    public enum ReportExportType
    {
        PDF,
        Excel,
        Xps,
        Html,
        DiskReport
    }

    public enum ReportPageSize
    {
        A4,
        A3,
        A5,
        Letter,
        Legal
    }

    public enum ReportFontSize
    {
        Small,
        Normal,
        Large
    }

    /// <summary>
    /// Number of signature lines; ordered, so that counts compare.
    /// </summary>
    public enum ReportSigneesCount
    {
        One = 1,
        Two = 2,
        Three = 3
    }

    /// <summary>
    /// Display texts of the report enums and their parsers; each parser maps a text back to the value it came from.
    /// </summary>
    public static class ReportEnumExtensions
    {
        public static string ToText(this ReportExportType value)
        {
            switch (value)
            {
                case ReportExportType.Xps:
                    return "XPS";
                case ReportExportType.Html:
                    return "HTML";
                case ReportExportType.DiskReport:
                    return "Disk report";
                default:
                    return value.ToString();
            }
        }

        public static string ToText(this ReportPageSize value)
        {
            return value.ToString();
        }

        public static string ToText(this ReportFontSize value)
        {
            return value.ToString();
        }

        public static string ToText(this ReportSigneesCount value)
        {
            return ((int)value).ToString();
        }

        public static ReportExportType ExportTypeFromString(this string text)
        {
            return Parse<ReportExportType>(text, ToText);
        }

        public static ReportPageSize ReportPageSizeFromString(this string text)
        {
            return Parse<ReportPageSize>(text, ToText);
        }

        public static ReportFontSize ReportFontSizeFromString(this string text)
        {
            return Parse<ReportFontSize>(text, ToText);
        }

        public static ReportSigneesCount ReportSigneesCountFromString(this string text)
        {
            return Parse<ReportSigneesCount>(text, ToText);
        }

        /// <summary>
        /// The value whose text this is, else the value of that name; throws for any other text.
        /// </summary>
        private static T Parse<T>(string text, Func<T, string> toText) where T : struct, Enum
        {
            foreach (var value in Enum.GetValues<T>())
            {
                if (toText(value) == text)
                {
                    return value;
                }
            }
            return Enum.Parse<T>(text, true);
        }
    }
}

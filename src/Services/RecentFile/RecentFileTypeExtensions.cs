using System;

namespace LorraVo.Services.RecentFile
{
    /// <summary>
    /// Maps file extensions to recent file types.
    /// </summary>
    public static class RecentFileTypeExtensions
    {
        /// <summary>
        /// ".rqcp" (any case, with or without the dot) is a project; anything else a checklist.
        /// </summary>
        public static RecentFileType GetRecentFileType(this string extension)
        {
            return string.Equals((extension ?? string.Empty).TrimStart('.'), "rqcp", StringComparison.OrdinalIgnoreCase) ? RecentFileType.Rqcp : RecentFileType.Rqct;
        }
    }
}

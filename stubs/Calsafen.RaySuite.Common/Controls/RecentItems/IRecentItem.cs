// Stand-in for the vendor's Calsafen.RaySuite.Common library: an entry of the recent items list.
using System;

namespace Calsafen.RaySuite.Common.Controls.RecentItems
{
    /// <summary>
    /// A recently used file as the recent items control shows it.
    /// </summary>
    public interface IRecentItem
    {
        bool IsPinned { get; set; }

        DateTime Date { get; }

        string ProjectType { get; }

        string DisplayName { get; }

        string File { get; }

        string Tag { get; set; }
    }
}

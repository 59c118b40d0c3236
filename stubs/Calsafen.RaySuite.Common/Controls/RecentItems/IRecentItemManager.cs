// Stand-in for the vendor's Calsafen.RaySuite.Common library: the actions behind the recent items list.
namespace Calsafen.RaySuite.Common.Controls.RecentItems
{
    /// <summary>
    /// Carries out what the user asks of a recent item; the Supports flags show or hide the actions.
    /// </summary>
    public interface IRecentItemManager
    {
        bool SupportsRemoving { get; }

        bool SupportsExplorer { get; }

        bool SupportsPinning { get; }

        void Pin(IRecentItem item);

        void Unpin(IRecentItem item);

        void Open(IRecentItem item);

        void Explorer(IRecentItem item);

        void Remove(IRecentItem item);
    }
}

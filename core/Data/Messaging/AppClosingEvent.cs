using Calsafen.RaySuite.Common.Practises.EventAggregator;

namespace LorraVo.Data.Messaging
{
    /// <summary>
    /// Published when the main window closes.
    /// </summary>
    public class AppClosingEvent : PubSubEvent<AppClosingPayload>
    {
    }

    public class AppClosingPayload
    {
    }
}

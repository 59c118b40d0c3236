// Stand-in for the vendor's Calsafen.RaySuite.Common library: the event of a RayFlow sign-in.
using Calsafen.RaySuite.Common.Domain.Events;
using Calsafen.RaySuite.Common.Practises.EventAggregator;

namespace Calsafen.RaySuite.Common.Messaging
{
    /// <summary>
    /// Published when a RayFlow sign-in succeeds.
    /// </summary>
    public class RayFlowAuthenticatedEvent : PubSubEvent<RayFlowAuthenticatedPayLoad>
    {
    }
}

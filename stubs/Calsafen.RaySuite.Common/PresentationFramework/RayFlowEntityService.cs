// Stand-in for the vendor's Calsafen.RaySuite.Common library: the RayFlow entity service type that RayApplication holds.
using Calsafen.RaySuite.Common.Practises.Mvvm;

namespace Calsafen.RaySuite.Common.RayFlow.Services
{
    /// <summary>
    /// The application's RayFlow sign-in and entities; its members come with the RayFlow stand-in.
    /// </summary>
    public abstract class RayFlowEntityService : NotifyPropertyChangedImpl
    {
    }
}

// Stand-in for the vendor's Calsafen.RaySuite.Common library: where the RayFlow sign-in finds its server.
using System;

namespace Calsafen.RaySuite.Common.Core.Services
{
    /// <summary>
    /// Gives the RayFlow server URL, and the action that lets the user configure it.
    /// </summary>
    public interface IRayFlowUrlResolver
    {
        Action ServerConfigurator { get; }

        string GetRayFlowServerUrl();
    }
}

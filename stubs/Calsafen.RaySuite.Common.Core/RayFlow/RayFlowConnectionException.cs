// Stand-in for the vendor's Calsafen.RaySuite.Common library: the error of an unreachable RayFlow server.
using System;

namespace Calsafen.RaySuite.Common.RayFlow.Exceptions
{
    /// <summary>
    /// Thrown when the RayFlow server cannot be reached.
    /// </summary>
    public class RayFlowConnectionException : Exception
    {
        public RayFlowConnectionException(string message)
            : base(message)
        {
        }
    }
}

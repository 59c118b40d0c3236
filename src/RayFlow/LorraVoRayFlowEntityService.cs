using System;
using Calsafen.RaySuite.Common.PresentationFramework;
using Calsafen.RaySuite.Common.RayFlow.Services;
using LorraVo.Core.Services.RayFlow;

namespace LorraVo.RayFlow
{
    /// <summary>
    /// LorraVo's RayFlow sign-in: the server URL comes from the command line's rayflow_url, else from the
    /// settings, and a missing server leads to the RayFlow settings.
    /// </summary>
    public class LorraVoRayFlowEntityService : RayFlowEntityService
    {
        public LorraVoRayFlowEntityService(RayApplication application, Action goToRayFlowSettings)
            : base(application, new RayFlowUrlResolver(goToRayFlowSettings))
        {
        }
    }
}

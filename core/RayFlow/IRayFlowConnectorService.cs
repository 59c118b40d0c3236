using Calsafen.RaySuite.Common.RayFlow;

namespace LorraVo.Core.Services.RayFlow
{
    /// <summary>
    /// The program's connection to the RayFlow server: the session, the project and package, and uploads.
    /// </summary>
    public interface IRayFlowConnectorService
    {
        RayFlowInfo Info { get; }

        RayFlowProjectInfo PreferredProject { get; }

        RayFlowTaskInfo CurrentPackage { get; set; }

        bool IsAuthenticated { get; }

        string UserName { get; set; }

        /// <summary>
        /// The password as it was given (encrypted or plain), passed on to runs on virtual machines.
        /// </summary>
        string Password { get; set; }

        void Initialize(RayFlowInfo info, RayFlowProjectInfo preferredProject);

        void Initialize(string userName, string password, string projectId, string packageId, string url);

        void PushFileToRayflow(string file, RayFlowTaskInfo package, RayFlowDepotInfo depot);
    }
}

using System.IO;
using Calsafen.RaySuite.Common.RayFlow;
using LorraVo.Core.Services.RayFlow;

namespace LorraVo.Tests.RayFlow
{
    /// <summary>
    /// A connector of a test's own over the RayFlow stand-in server (the real connector is a single instance that the
    /// RayFlow tests use): uploads through the stand-in server's package.
    /// </summary>
    internal class StandInConnector : IRayFlowConnectorService
    {
        public RayFlowInfo Info { get; set; }

        public RayFlowProjectInfo PreferredProject { get; set; }

        public RayFlowTaskInfo CurrentPackage { get; set; }

        public bool IsAuthenticated => this.Info != null && this.Info.IsAuthenticated;

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Makes a server folder under <paramref name="folder"/> with project "prj" and package "pkg", signs in and
        /// prefers "prj"; returns the package's folder.
        /// </summary>
        public string SignIn(string folder)
        {
            var server = Path.Combine(folder, "server");
            var package = Directory.CreateDirectory(Path.Combine(server, "prj", "pkg")).FullName;
            this.Info = new RayFlowInfo(server);
            this.Info.Login("user", "secret");
            this.PreferredProject = this.Info.GetProject("prj");
            return package;
        }

        public void Initialize(RayFlowInfo info, RayFlowProjectInfo preferredProject)
        {
        }

        public void Initialize(string userName, string password, string projectId, string packageId, string url)
        {
        }

        public void PushFileToRayflow(string file, RayFlowTaskInfo package, RayFlowDepotInfo depot)
        {
            package.UploadFile(file, depot);
        }
    }
}

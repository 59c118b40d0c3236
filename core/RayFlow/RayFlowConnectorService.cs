using System.Threading;
using Calsafen.RaySuite.Common.RayFlow;
using Calsafen.RaySuite.Common.RayFlow.Helpers;
using log4net;

namespace LorraVo.Core.Services.RayFlow
{
    /// <summary>
    /// Holds the RayFlow session that the application or the command line signed in to, and uploads files.
    /// </summary>
    public class RayFlowConnectorService : IRayFlowConnectorService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RayFlowConnectorService));

        private RayFlowConnectorService()
        {
        }

        public static RayFlowConnectorService Instance { get; } = new RayFlowConnectorService();

        public RayFlowInfo Info { get; private set; }

        public RayFlowProjectInfo PreferredProject { get; private set; }

        public RayFlowTaskInfo CurrentPackage { get; set; }

        public bool IsAuthenticated
        {
            get { return this.Info != null && this.Info.IsAuthenticated; }
        }

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Takes over a session signed in elsewhere (the application's entity service); the package stays.
        /// </summary>
        public void Initialize(RayFlowInfo info, RayFlowProjectInfo preferredProject)
        {
            this.Info = info;
            this.PreferredProject = preferredProject;
        }

        /// <summary>
        /// Signs in to the server at url (the command line's values); once signed in, the project and its
        /// package are looked up by id, each null when not found.
        /// </summary>
        public void Initialize(string userName, string password, string projectId, string packageId, string url)
        {
            var info = new RayFlowInfo(url);
            var project = info.Login(userName, password) ? info.GetProject(projectId) : null;
            Log.InfoFormat("RayFlow sign-in of {0} at {1}: {2}.", userName, url, info.IsAuthenticated);
            this.UserName = userName;
            this.Initialize(info, project);
            this.CurrentPackage = project == null || string.IsNullOrEmpty(packageId) ? null : AsyncHelper.RunSync(() => project.GetTaskAsync(packageId, CancellationToken.None));
        }

        /// <summary>
        /// Uploads a file into the package, or into the depot when one is given.
        /// </summary>
        public void PushFileToRayflow(string file, RayFlowTaskInfo package, RayFlowDepotInfo depot)
        {
            Log.InfoFormat("Uploading {0} to the RayFlow package {1}.", file, package.Id);
            package.UploadFile(file, depot);
        }
    }
}

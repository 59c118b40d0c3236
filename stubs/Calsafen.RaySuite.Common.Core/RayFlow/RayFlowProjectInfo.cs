// Stand-in for the vendor's Calsafen.RaySuite.Common library: a RayFlow project, a folder of the stand-in server.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Calsafen.RaySuite.Common.RayFlow
{
    /// <summary>
    /// A project on the RayFlow server; its packages (tasks) are its subfolders.
    /// </summary>
    public class RayFlowProjectInfo
    {
        private readonly string folder;

        internal RayFlowProjectInfo(string folder)
        {
            this.folder = folder;
        }

        public string Id
        {
            get { return Path.GetFileName(this.folder); }
        }

        /// <summary>
        /// Gets the package with the given id, or null if there is none.
        /// </summary>
        public Task<RayFlowTaskInfo> GetTaskAsync(string id, CancellationToken cancellationToken)
        {
            var taskFolder = Path.Combine(this.folder, id);
            return Task.Run(() => Directory.Exists(taskFolder) ? new RayFlowTaskInfo(taskFolder) : null, cancellationToken);
        }

        public IEnumerable<RayFlowTaskInfo> GetTasks()
        {
            return Directory.GetDirectories(this.folder).OrderBy(d => d).Select(d => new RayFlowTaskInfo(d)).ToList();
        }
    }
}

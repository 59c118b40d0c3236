// Stand-in for the vendor's Calsafen.RaySuite.Common library: a RayFlow package (task) and its depots, folders of the stand-in server.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Calsafen.RaySuite.Common.RayFlow
{
    /// <summary>
    /// A package on the RayFlow server; files are uploaded into it or into one of its depots (subfolders).
    /// </summary>
    public class RayFlowTaskInfo
    {
        private readonly string folder;

        internal RayFlowTaskInfo(string folder)
        {
            this.folder = folder;
        }

        public string Id
        {
            get { return Path.GetFileName(this.folder); }
        }

        public IEnumerable<RayFlowDepotInfo> GetDepots()
        {
            return Directory.GetDirectories(this.folder).OrderBy(d => d).Select(d => new RayFlowDepotInfo(d)).ToList();
        }

        /// <summary>
        /// Uploads a file into the package, or into the depot when one is given; a file of the same name is replaced.
        /// </summary>
        public void UploadFile(string file, RayFlowDepotInfo depot)
        {
            File.Copy(file, Path.Combine(depot == null ? this.folder : depot.Folder, Path.GetFileName(file)), true);
        }

        /// <summary>
        /// Sets a data field of the package; the fields are kept as name=value lines in the package's DataFields.txt.
        /// </summary>
        public void SetDataField(string name, string value)
        {
            var path = Path.Combine(this.folder, "DataFields.txt");
            var lines = File.Exists(path) ? File.ReadAllLines(path).Where(l => !l.StartsWith(name + "=")).ToList() : new List<string>();
            lines.Add(name + "=" + value);
            File.WriteAllLines(path, lines);
        }
    }

    /// <summary>
    /// A depot of a package: where in the package uploaded files go.
    /// </summary>
    public class RayFlowDepotInfo
    {
        internal RayFlowDepotInfo(string folder)
        {
            this.Folder = folder;
        }

        public string Id
        {
            get { return Path.GetFileName(this.Folder); }
        }

        internal string Folder { get; private set; }
    }
}

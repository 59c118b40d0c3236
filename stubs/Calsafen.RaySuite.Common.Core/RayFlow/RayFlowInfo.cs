// Stand-in for the vendor's Calsafen.RaySuite.Common library: a RayFlow server and its sign-in.
// The maker's server is stood in for by a folder on this machine that the URL points at (a file: URL or a
// local path): each subfolder is a project, each project subfolder a package, each package subfolder a depot.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calsafen.RaySuite.Common.RayFlow.Exceptions;

namespace Calsafen.RaySuite.Common.RayFlow
{
    /// <summary>
    /// The RayFlow server at a URL and the user signed in to it.
    /// </summary>
    public class RayFlowInfo
    {
        public RayFlowInfo(string urlAddress)
        {
            this.UrlAddress = urlAddress;
        }

        public string UrlAddress { get; private set; }

        /// <summary>
        /// The signed-in user; null until a sign-in succeeds.
        /// </summary>
        public string UserName { get; private set; }

        public bool IsAuthenticated
        {
            get { return this.UserName != null; }
        }

        /// <summary>
        /// The server's folder; throws <see cref="RayFlowConnectionException"/> when it cannot be reached.
        /// </summary>
        private string Folder
        {
            get
            {
                Uri uri;
                var folder = Uri.TryCreate(this.UrlAddress, UriKind.Absolute, out uri) && uri.IsFile ? uri.LocalPath : this.UrlAddress;
                if (!Directory.Exists(folder))
                {
                    throw new RayFlowConnectionException("The RayFlow server " + this.UrlAddress + " cannot be reached.");
                }

                return folder;
            }
        }

        /// <summary>
        /// Signs in; the server accepts a user with a non-empty name and password.
        /// </summary>
        public bool Login(string userName, string password)
        {
            _ = this.Folder;
            this.UserName = string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password) ? null : userName;
            return this.IsAuthenticated;
        }

        /// <summary>
        /// Gets the project with the given id, or null if there is none.
        /// </summary>
        public RayFlowProjectInfo GetProject(string id)
        {
            var folder = string.IsNullOrEmpty(id) ? null : Path.Combine(this.Folder, id);
            return folder != null && Directory.Exists(folder) ? new RayFlowProjectInfo(folder) : null;
        }

        public IEnumerable<RayFlowProjectInfo> GetProjects()
        {
            return Directory.GetDirectories(this.Folder).OrderBy(d => d).Select(d => new RayFlowProjectInfo(d)).ToList();
        }
    }
}

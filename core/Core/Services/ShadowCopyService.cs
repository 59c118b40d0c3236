/*
 * Makes throwaway copies of a file and deletes them again on request, through one shared instance.
 * Each copy goes into its own GUID-named folder under the temporary directory's Shadow folder,
 * keeps the source file name, and is recorded under the source's full path. GetShadowCopy copies
 * the file before it takes the lock, so a copy that fails is never recorded. ReleaseShadowCopy
 * takes the whole list out under the lock and deletes the folders outside it. A folder that cannot
 * be deleted is only logged, and it is no longer tracked afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LorraVo.Core.Helpers;
using log4net;

namespace LorraVo.Core.Services
{
    /// <summary>
    /// Copies of checklist files for outside viewers, so that the file itself stays free to be replaced or removed.
    /// </summary>
    public interface IShadowCopyService
    {
        /// <summary>A fresh copy of the file in the temporary folder.</summary>
        string GetShadowCopy(string path);

        /// <summary>Deletes the copies made of the file (those still open stay).</summary>
        void ReleaseShadowCopy(string path);
    }

    public class ShadowCopyService : IShadowCopyService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ShadowCopyService));
        /// <summary>
        /// Keys are full source paths compared without case, so "C:\Lists\A.xml" and
        /// "c:\lists\a.xml" share one list; each list holds every copy made since the last release
        /// of that path.
        /// </summary>
        private readonly Dictionary<string, List<string>> copies = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        private ShadowCopyService()
        {
        }

        public static IShadowCopyService Instance { get; } = new ShadowCopyService();

        public string GetShadowCopy(string path)
        {
            // A fresh GUID folder on every call lets copies of the same file name sit side by
            // side, and lets release remove a copy by deleting its folder.
            var copy = Path.Combine(DirectoryHelper.TempDirectory, "Shadow", Guid.NewGuid().ToString("N"), Path.GetFileName(path));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(path, copy);
            lock (this.copies)
            {
                var key = Path.GetFullPath(path);
                if (!this.copies.TryGetValue(key, out var list))
                {
                    this.copies[key] = list = new List<string>();
                }
                list.Add(copy);
            }
            return copy;
        }

        public void ReleaseShadowCopy(string path)
        {
            List<string> list;
            lock (this.copies)
            {
                if (!this.copies.Remove(Path.GetFullPath(path), out list))
                {
                    return;
                }
            }
            foreach (var copy in list)
            {
                try
                {
                    Directory.Delete(Path.GetDirectoryName(copy), true);
                }
                catch (IOException ex)
                {
                    Log.Debug("Shadow copy still in use: " + copy, ex);
                }
                catch (UnauthorizedAccessException ex)
                {
                    Log.Debug("Shadow copy still in use: " + copy, ex);
                }
            }
        }
    }
}

// Stand-in for the vendor's Calsafen.RaySuite.Common library: the file facts a backstage page shows.
using System;
using System.IO;

namespace Calsafen.RaySuite.Common.Controls.BackStage.Bits
{
    /// <summary>
    /// A file as the backstage shows it.
    /// </summary>
    public interface IFileInfo
    {
        string FullName { get; }

        string Name { get; }

        string DirectoryName { get; }

        long? Length { get; }

        DateTime? LastWriteTime { get; }
    }

    /// <summary>
    /// A file given by its path; with readDetails its size and time of last change are read from disk.
    /// </summary>
    public class SimpleFileInfo : IFileInfo
    {
        public SimpleFileInfo(string path, bool readDetails)
        {
            this.FullName = Path.GetFullPath(path);
            this.Name = Path.GetFileName(path);
            this.DirectoryName = Path.GetDirectoryName(this.FullName);
            if (readDetails)
            {
                var file = new FileInfo(path);
                this.Length = file.Length;
                this.LastWriteTime = file.LastWriteTime;
            }
        }

        public string FullName { get; }

        public string Name { get; }

        public string DirectoryName { get; }

        public long? Length { get; }

        public DateTime? LastWriteTime { get; }
    }
}

// Stand-in for the vendor's Calsafen.RaySuite.Common library: the packaging-suite and file-transfer messages.
using System;

namespace Calsafen.RaySuite.Common.Interop.Remoting.Facade.Messages
{
    /// <summary>
    /// Acknowledges a request.
    /// </summary>
    public class PackagingSuiteOkMessage
    {
    }

    /// <summary>
    /// Answers a request that belongs to another server.
    /// </summary>
    public class PackagingSuiteObsoleteMessage
    {
    }

    /// <summary>
    /// Client asks for the files to deploy.
    /// </summary>
    public class FilesRequestMessage
    {
    }

    /// <summary>
    /// Server starts sending files.
    /// </summary>
    public class FilesReadyMessage
    {
    }

    /// <summary>
    /// Client asks for the next file.
    /// </summary>
    public class NextFileRequestMessage
    {
    }

    /// <summary>
    /// Header of one file; its content follows as a stream.
    /// </summary>
    public class FileDataMessage
    {
        public Guid Guid { get; set; }

        public string RelativePath { get; set; }
    }

    /// <summary>
    /// No more files.
    /// </summary>
    public class FilesEndMessage
    {
    }
}

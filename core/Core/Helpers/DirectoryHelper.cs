using System;
using System.IO;
using log4net;

namespace LorraVo.Core.Helpers
{
    /// <summary>
    /// The program's folders: configuration, temporary files, and the working directory that holds the unpacked
    /// files of the current checklist (help, image and resource files, the certificate).
    /// </summary>
    public static class DirectoryHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DirectoryHelper));
        private static string configDirectory;
        private static string workingDirectory;

        /// <summary>The folder of the program.</summary>
        public static string BaseDirectory => AppContext.BaseDirectory;

        /// <summary>The user's configuration folder; settable so that tests keep off the user profile.</summary>
        public static string ConfigDirectory
        {
            get => configDirectory ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LorraVo");
            set => configDirectory = value;
        }

        /// <summary>Where earlier versions kept the configuration; its files are moved to <see cref="ConfigDirectory"/>.</summary>
        public static string OldConfigDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LorraVo");

        public static string XmlConfigLocation => Path.Combine(ConfigDirectory, "LorraVo.xml");

        public static string XmlRecentLocation => Path.Combine(ConfigDirectory, "LorraVo-Recent.xml");

        /// <summary>Temporary files of this process; removed by <see cref="CleanUpTempFiles"/>.</summary>
        public static string TempDirectory => Path.Combine(Path.GetTempPath(), "LorraVo", Environment.ProcessId.ToString());

        /// <summary>The unpacked files of the current checklist; the checklist service points it at a new folder per checklist.</summary>
        public static string WorkingDirectory
        {
            get => workingDirectory ?? Path.Combine(TempDirectory, "Working");
            internal set => workingDirectory = value;
        }

        public static string HelpDirectory => Path.Combine(WorkingDirectory, "Help");

        public static string ImageDirectory => Path.Combine(WorkingDirectory, "Images");

        public static string ResourcesDirectory => Path.Combine(WorkingDirectory, "Resources");

        /// <summary>The certificate of a signed checklist.</summary>
        public static string CertificateFile => "signing.cer".RelativeToWorkingDirectory();

        /// <summary>
        /// Deletes this process's temporary files; files still in use stay.
        /// </summary>
        public static void CleanUpTempFiles()
        {
            try
            {
                if (Directory.Exists(TempDirectory))
                {
                    Directory.Delete(TempDirectory, true);
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Temporary files could not be removed.", ex);
            }
        }

        /// <summary>
        /// Deletes the file if it exists.
        /// </summary>
        public static void RemoveFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}

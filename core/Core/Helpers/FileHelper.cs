using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LorraVo.Data.Definition;

namespace LorraVo.Core.Helpers
{
    /// <summary>
    /// The help, image and resource files that travel with the current checklist (in its working directory),
    /// and checks of help targets.
    /// </summary>
    public static partial class FileHelper
    {
        #region Help, image and resource files

        public static List<string> GetHelpFiles() => GetFiles(DirectoryHelper.HelpDirectory);

        public static List<string> GetImageFiles() => GetFiles(DirectoryHelper.ImageDirectory);

        public static List<string> GetResourceFiles() => GetFiles(DirectoryHelper.ResourcesDirectory);

        public static bool HelpFileExists(string name) => File.Exists(Path.Combine(DirectoryHelper.HelpDirectory, name));

        public static bool ImageFileExists(string name) => File.Exists(Path.Combine(DirectoryHelper.ImageDirectory, name));

        public static bool ResourceFileExists(string name) => File.Exists(Path.Combine(DirectoryHelper.ResourcesDirectory, name));

        /// <summary>Copies the file into the checklist's help files.</summary>
        public static void AddHelpFile(string path) => AddFile(DirectoryHelper.HelpDirectory, path);

        public static void AddImageFile(string path) => AddFile(DirectoryHelper.ImageDirectory, path);

        public static void AddResourceFile(string path) => AddFile(DirectoryHelper.ResourcesDirectory, path);

        /// <summary>Deletes the named help file; returns its path in the working directory.</summary>
        public static string RemoveHelpFile(string name) => RemoveFile(DirectoryHelper.HelpDirectory, name);

        public static string RemoveImageFile(string name) => RemoveFile(DirectoryHelper.ImageDirectory, name);

        public static string RemoveResourceFile(string name) => RemoveFile(DirectoryHelper.ResourcesDirectory, name);

        /// <summary>
        /// Puts the file in place of the named help file.
        /// </summary>
        public static void ReplaceHelpFile(string oldName, string newPath)
        {
            RemoveHelpFile(oldName);
            AddHelpFile(newPath);
        }

        /// <summary>The help files that groups or elements name.</summary>
        public static List<string> HelpFilesInUse(Checklist checklist)
        {
            return checklist.Groups.Select(g => g.HelpFile).Concat(checklist.AllElements.Select(e => e.HelpFile))
                .Where(f => !string.IsNullOrEmpty(f)).Distinct().ToList();
        }

        /// <summary>The image files that an internal text shows (<c>src="name"</c>).</summary>
        public static List<string> ImageFilesInUse(Checklist checklist)
        {
            var texts = checklist.Groups.Select(g => g.InternalText).Concat(checklist.AllElements.Select(e => e.InternalText))
                .Append(checklist.InternalText).Where(t => t != null).ToList();
            return GetImageFiles().Where(image => texts.Any(t => t.Contains("src=\"" + image + "\""))).ToList();
        }

        #endregion

        #region Help targets

        /// <summary>An absolute http, https or ftp address.</summary>
        public static bool IsValidUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFtp);
        }

        /// <summary>The file exists and starts like a PDF document.</summary>
        public static bool IsPdfHeader(string path) => HasHeader(path, "%PDF");

        /// <summary>The file exists and starts like an RTF document.</summary>
        public static bool IsRtfHeader(string path) => HasHeader(path, @"{\rtf");

        #endregion

        private static List<string> GetFiles(string directory)
        {
            return Directory.Exists(directory) ? Directory.GetFiles(directory).Select(Path.GetFileName).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList() : new List<string>();
        }

        private static void AddFile(string directory, string path)
        {
            Directory.CreateDirectory(directory);
            File.Copy(path, Path.Combine(directory, Path.GetFileName(path)), true);
        }

        private static string RemoveFile(string directory, string name)
        {
            var path = Path.Combine(directory, name);
            DirectoryHelper.RemoveFile(path);
            return path;
        }

        private static bool HasHeader(string path, string header)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            var buffer = new byte[header.Length];
            using (var stream = File.OpenRead(path))
            {
                return stream.Read(buffer, 0, buffer.Length) == buffer.Length && Encoding.ASCII.GetString(buffer) == header;
            }
        }
    }
}

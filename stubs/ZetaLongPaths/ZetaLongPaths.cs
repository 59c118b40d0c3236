// Stand-in for the ZetaLongPaths library: the members LorraVo calls, over System.IO.
using System;
using System.IO;
using System.Linq;

namespace ZetaLongPaths
{
    /// <summary>
    /// File and directory operations.
    /// </summary>
    public static class ZlpIOHelper
    {
        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public static bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static void DeleteDirectory(string path, bool recursive)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive);
            }
        }

        public static void CopyFile(string sourcePath, string destinationPath, bool overwriteExisting)
        {
            File.Copy(sourcePath, destinationPath, overwriteExisting);
        }

        public static void MoveFile(string sourcePath, string destinationPath)
        {
            File.Move(sourcePath, destinationPath);
        }

        public static void MoveDirectory(string sourcePath, string destinationPath)
        {
            Directory.Move(sourcePath, destinationPath);
        }

        public static string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public static ZlpFileInfo[] GetFiles(string directoryPath, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            return Directory.GetFiles(directoryPath, searchPattern, searchOption).Select(f => new ZlpFileInfo(f)).ToArray();
        }

        public static ZlpDirectoryInfo[] GetDirectories(string directoryPath, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            return Directory.GetDirectories(directoryPath, searchPattern, searchOption).Select(d => new ZlpDirectoryInfo(d)).ToArray();
        }
    }

    /// <summary>
    /// Path operations.
    /// </summary>
    public static class ZlpPathHelper
    {
        public static string Combine(params string[] paths)
        {
            return Path.Combine(paths);
        }

        public static string GetFileNameFromFilePath(string path)
        {
            return Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        }

        public static string GetDirectoryPathNameFromFilePath(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public static string GetExtension(string path)
        {
            return Path.GetExtension(path);
        }

        public static bool IsAbsolutePath(string path)
        {
            return Path.IsPathRooted(path);
        }

        /// <summary>
        /// Makes <paramref name="path"/> absolute, relative to <paramref name="basePath"/>.
        /// </summary>
        public static string GetAbsolutePath(string path, string basePath)
        {
            return Path.GetFullPath(path, basePath);
        }

        /// <summary>
        /// The path of <paramref name="path"/> relative to the folder <paramref name="basePath"/>.
        /// </summary>
        public static string GetRelativePath(string basePath, string path)
        {
            return Path.GetRelativePath(basePath, path);
        }

        public static string GetTempDirectoryPath()
        {
            return Path.GetTempPath();
        }

        /// <summary>
        /// A new, unique file name in the temporary folder; no file is created.
        /// </summary>
        public static string GetTempFilePath()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        }
    }

    public class ZlpFileInfo
    {
        public ZlpFileInfo(string path)
        {
            FullName = Path.GetFullPath(path);
        }

        public string FullName { get; }

        public string Name => Path.GetFileName(FullName);

        public bool Exists => File.Exists(FullName);
    }

    public class ZlpDirectoryInfo
    {
        public ZlpDirectoryInfo(string path)
        {
            FullName = Path.GetFullPath(path);
        }

        public string FullName { get; }

        public string Name => Path.GetFileName(FullName.TrimEnd(Path.DirectorySeparatorChar));

        public bool Exists => Directory.Exists(FullName);

        public ZlpFileInfo[] GetFiles(SearchOption searchOption)
        {
            return ZlpIOHelper.GetFiles(FullName, "*", searchOption);
        }
    }
}

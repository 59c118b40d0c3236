using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calsafen.RaySuite.Common.Localization.Localization;
using LorraVo.Plugins;
using LorraVo.Plugins.PowerShell;
using LorraVo.Plugins.Services;

namespace LorraVo.Core.Helpers
{
    /// <summary>
    /// The plug-in folders: DLL plug-ins are its files, PowerShell plug-ins its subfolders. The global folder is the
    /// program's, the local one the current checklist's (in its working directory, so it is saved with it).
    /// </summary>
    public static partial class FileHelper
    {
        #region Plug-ins

        public static IEnumerable<string> GetDllPlugins(bool local)
        {
            var directory = PluginDirectory(local);
            return Directory.Exists(directory) ? Directory.GetFiles(directory, "*.dll").Select(Path.GetFileName).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList() : new List<string>();
        }

        public static IEnumerable<string> GetPowerShellPlugins(bool local)
        {
            var directory = PluginDirectory(local);
            return Directory.Exists(directory) ? Directory.GetDirectories(directory).Select(Path.GetFileName).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList() : new List<string>();
        }

        /// <summary>Copies the DLL into the plug-in folder; a file of that name there throws.</summary>
        public static void AddDllPlugin(string sourcePath, bool local)
        {
            Directory.CreateDirectory(PluginDirectory(local));
            File.Copy(sourcePath, Path.Combine(PluginDirectory(local), Path.GetFileName(sourcePath)));
        }

        public static void RemoveDllPlugin(string fileName, bool local)
        {
            DirectoryHelper.RemoveFile(Path.Combine(PluginDirectory(local), fileName));
        }

        /// <summary>
        /// Adds the new DLL beside the old one, which the caller then removes; a new file of the old name overwrites it.
        /// </summary>
        public static void ReplaceDllPlugin(string sourcePath, bool local, string oldFileName)
        {
            Directory.CreateDirectory(PluginDirectory(local));
            File.Copy(sourcePath, Path.Combine(PluginDirectory(local), Path.GetFileName(sourcePath)), string.Equals(Path.GetFileName(sourcePath), oldFileName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The plug-in of the DLL of that file name in the plug-in folder.</summary>
        public static IPlugin GetDllPlugin(string path, bool local)
        {
            return PluginService.LoadDllPlugins(Path.Combine(PluginDirectory(local), Path.GetFileName(path))).First();
        }

        /// <summary>Copies the plug-in's folder into the plug-in folder; a folder of that name there throws.</summary>
        public static void AddPowerShellPlugin(string folder, bool local)
        {
            var target = Path.Combine(PluginDirectory(local), Path.GetFileName(folder));
            if (Directory.Exists(target))
            {
                throw new IOException(string.Format(LocalizationHelper.GetLocalizedString("LorraVo", "PluginFolderExists"), target));
            }
            foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                var path = Path.Combine(target, Path.GetRelativePath(folder, file));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.Copy(file, path);
            }
        }

        public static void RemovePowerShellPlugin(string name, bool local)
        {
            var directory = Path.Combine(PluginDirectory(local), name);
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }
        }

        /// <summary>
        /// A new folder of the old one's name takes its place (<paramref name="replaced"/>); another name is added beside it.
        /// </summary>
        public static void ReplacePowerShellPlugin(string folder, bool local, string oldName, out bool replaced)
        {
            replaced = string.Equals(Path.GetFileName(folder), oldName, StringComparison.OrdinalIgnoreCase);
            if (replaced)
            {
                RemovePowerShellPlugin(oldName, local);
            }
            AddPowerShellPlugin(folder, local);
        }

        /// <summary>The plug-in of the folder of that name in the plug-in folder.</summary>
        public static PowerShellPlugin GetPowerShellPlugin(string folder, bool local)
        {
            return PowerShellPlugin.Read(Path.Combine(PluginDirectory(local), Path.GetFileName(folder)));
        }

        /// <summary>The plug-in folder under the program's folder or a working directory.</summary>
        internal static string GetPluginDirectory(string folder)
        {
            return Path.Combine(folder, "Plugins");
        }

        private static string PluginDirectory(bool local)
        {
            return GetPluginDirectory(local ? DirectoryHelper.WorkingDirectory : DirectoryHelper.BaseDirectory);
        }

        #endregion
    }
}

using System.IO;
using LorraVo.Core.Helpers;

namespace LorraVo.Core
{
    /// <summary>
    /// Path extension methods.
    /// </summary>
    public static partial class ExtensionMethods
    {
        /// <summary>
        /// The path of a file of the current checklist's working directory.
        /// </summary>
        public static string RelativeToWorkingDirectory(this string relativePath)
        {
            return Path.Combine(DirectoryHelper.WorkingDirectory, relativePath);
        }
    }
}

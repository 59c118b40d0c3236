// Stand-in for the vendor's Calsafen.RaySuite.Common library: opens a compiled (CHM) help file.
using System.Diagnostics;

namespace Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation
{
    /// <summary>
    /// Opens a CHM help file, whole or at a topic, in the Windows help viewer.
    /// </summary>
    public class ChmHelpProvider
    {
        public ChmHelpProvider(string chmFile = null)
        {
            this.ChmFile = chmFile;
        }

        public string ChmFile { get; }

        /// <summary>
        /// Opens the help file at its table of contents.
        /// </summary>
        public void ShowHelp()
        {
            // Through hh.exe as for a topic: the viewer itself reports a missing file.
            Process.Start("hh.exe", "\"" + this.ChmFile + "\"");
        }

        /// <summary>
        /// Opens the help file at a topic (a page path inside the file).
        /// </summary>
        public void ShowHelp(string topic)
        {
            Process.Start("hh.exe", "\"" + this.ChmFile + "::/" + topic.TrimStart('/') + "\"");
        }
    }
}

using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Data.Definition;

namespace LorraVo.Core.Helpers
{
    /// <summary>
    /// Checklist operations without a window (command line, silent mode).
    /// </summary>
    public static partial class ChecklistHelper
    {
        /// <summary>
        /// Loads the file as the current checklist and returns it.
        /// </summary>
        public static Checklist OpenChecklist(string path)
        {
            ChecklistService.Instance.Load(path);
            return ChecklistService.Instance.CurrentChecklist;
        }
    }
}

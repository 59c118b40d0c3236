using System;
using System.Linq;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Plugins.Services;

namespace LorraVo.Core.Helpers
{
    public static partial class ChecklistHelper
    {
        /// <summary>
        /// Runs the functions of the current checklist as the viewer's Run All does, without a window: in document
        /// order, each visible one after a reset of its element; the first failure ends the run and throws its message.
        /// </summary>
        public static void RunChecklist()
        {
            foreach (var element in ChecklistService.Instance.CurrentChecklist.AllElements.Where(e => e.HasPlugin))
            {
                if (!element.IsVisible)
                {
                    continue;
                }
                element.Reset();
                var function = element.Function;
                if (!PluginService.Instance.RunFunction(function))
                {
                    throw new InvalidOperationException(element.DisplayName + ": " + function.ErrorMessage + (function.Exception != null ? " Exception:" + function.Exception.Message : string.Empty));
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Data.Definition;
using LorraVo.Plugins.Services;

namespace LorraVo.Core.Helpers
{
    public static partial class ChecklistHelper
    {
        /// <summary>
        /// Runs the functions of the current checklist as the viewer's Run All does, without a window.
        /// </summary>
        public static void RunChecklist()
        {
            RunElements(ChecklistService.Instance.CurrentChecklist.AllElements.Where(e => e.HasPlugin).ToList(), null);
        }

        /// <summary>
        /// Runs the functions of the elements in their order, each visible one after a reset of its element; the first
        /// failure ends the run and throws its message. <paramref name="progress"/> (may be null) gets the percentage
        /// of elements done after each.
        /// </summary>
        public static void RunElements(IList<BaseElement> elements, Action<int> progress)
        {
            for (var i = 0; i < elements.Count; i++)
            {
                var element = elements[i];
                if (element.IsVisible)
                {
                    element.Reset();
                    var function = element.Function;
                    if (!PluginService.Instance.RunFunction(function))
                    {
                        throw new InvalidOperationException(element.DisplayName + ": " + function.ErrorMessage + (function.Exception != null ? " Exception:" + function.Exception.Message : string.Empty));
                    }
                }
                progress?.Invoke((i + 1) * 100 / elements.Count);
            }
        }
    }
}

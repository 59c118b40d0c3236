using System;
using System.Collections.Generic;
using LorraVo.Data.Definition;

namespace LorraVo.Data.VirtualMachine
{
    /// <summary>
    /// The answers of one element, sent back from a run in a virtual machine.
    /// </summary>
    public class ElementResult
    {
        public ElementResult()
        {
        }

        public ElementResult(BaseElement element)
        {
            this.ElementId = element.ElementId;
            this.Values = element.GetValues();
        }

        public string ElementId { get; set; }

        /// <summary>The answers, as <see cref="BaseElement.RestoreValues"/> takes them.</summary>
        public List<string> Values { get; set; }
    }

    /// <summary>
    /// The guest asks for the checklist to run.
    /// </summary>
    public class ChecklistRequestMessage
    {
    }

    /// <summary>
    /// The guest announces its results for the server with this id; a <see cref="ProgressDataMessage"/> follows.
    /// </summary>
    public class ProgressMessage
    {
        public Guid Guid { get; set; }
    }

    /// <summary>
    /// The results of a run in the guest.
    /// </summary>
    public class ProgressDataMessage
    {
        public List<ElementResult> ChecklistValues { get; set; }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Progress (percent) of a run in the guest.
    /// </summary>
    public class ProgressStatusMessage
    {
        public byte Progress { get; set; }
    }
}

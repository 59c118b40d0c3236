using System;
using System.Collections.Generic;
using System.Linq;
using LorraVo.Data.Definition.Condition;

namespace LorraVo.Data.Definition
{
    /// <summary>
    /// A checklist: its groups and settings; with answers it is a project.
    /// </summary>
    public class Checklist
    {
        public string Title { get; set; }

        /// <summary>The file it was loaded from or saved to.</summary>
        public string ChecklistFile { get; set; }

        public string InternalText { get; set; }

        public string ReportFileFormat { get; set; }

        public List<Group> Groups { get; } = new List<Group>();

        /// <summary>Every element in document order.</summary>
        public IEnumerable<BaseElement> AllElements => this.Groups.SelectMany(g => g.Items.Traverse);

        public List<string> HelpFiles { get; set; } = new List<string>();

        public List<string> ImageFiles { get; set; } = new List<string>();

        public bool BypassAllowed { get; set; }

        public string BypassAdvice { get; set; }

        public bool Bypassed { get; set; }

        public string BypassReason { get; set; }

        /// <summary>Conditions of all groups and elements.</summary>
        internal IEnumerable<ConditionTerm> AllConditions =>
            this.Groups.Select(g => g.Condition).Concat(this.AllElements.Select(e => e.Condition)).Where(c => c != null);

        /// <summary>
        /// Sets the answer of each element named by id (the command line's id=value pairs): a data field's data,
        /// a multi-option's selected option, a checkpoint's selection ("true"/"false").
        /// </summary>
        public void ApplyElementsValues(Dictionary<string, string> values)
        {
            foreach (var pair in values)
            {
                foreach (var element in this.AllElements.Where(e => e.ElementId == pair.Key))
                {
                    element.RestoreValues(new List<string> { pair.Value });
                }
            }
        }

        /// <summary>
        /// Throws when an element already has the id.
        /// </summary>
        public void FindDuplicatedId(string elementId)
        {
            var element = this.AllElements.FirstOrDefault(e => e.ElementId == elementId);
            if (element != null)
            {
                throw new ArgumentException($"The id '{elementId}' is already used by element {element.DisplayName}.");
            }
        }

        /// <summary>Elements whose (non-empty) id another element has too.</summary>
        public List<BaseElement> GetElementsWithDuplicatedID()
        {
            return this.AllElements.Where(e => !string.IsNullOrWhiteSpace(e.ElementId)).GroupBy(e => e.ElementId)
                .Where(g => g.Count() > 1).SelectMany(g => g).ToList();
        }

        public List<BaseElement> GetElementsWithEmptyID()
        {
            return this.AllElements.Where(e => string.IsNullOrWhiteSpace(e.ElementId)).ToList();
        }
    }
}

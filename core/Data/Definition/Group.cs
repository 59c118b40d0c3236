using LorraVo.Data.Definition.Condition;

namespace LorraVo.Data.Definition
{
    /// <summary>
    /// A section of a checklist, with its elements and an optional display condition.
    /// </summary>
    public class Group
    {
        public Group()
        {
            this.Items = new ElementList(this, null);
        }

        public string GroupId { get; set; }

        public string Title { get; set; }

        public string InternalText { get; set; }

        public string HelpFile { get; set; }

        public ConditionTerm Condition { get; set; }

        public Checklist Checklist { get; set; }

        /// <summary>The top-level elements.</summary>
        public ElementList Items { get; }

        /// <summary>1-based position in the checklist.</summary>
        public string Index => ((this.Checklist?.Groups.IndexOf(this) ?? -1) + 1).ToString();

        public bool HasCondition => this.Condition != null && this.Condition.Count > 0;

        public bool IsVisible => !this.HasCondition || this.Condition.IsFulfilled(this.Checklist);

        /// <summary>
        /// Resets every element of the group.
        /// </summary>
        public void Reset()
        {
            foreach (var element in this.Items.Traverse)
            {
                element.Reset();
            }
        }
    }
}

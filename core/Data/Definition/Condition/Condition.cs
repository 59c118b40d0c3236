using System.Collections.Generic;
using System.Linq;
using LorraVo.Data.Definition.Element;

namespace LorraVo.Data.Definition.Condition
{
    /// <summary>
    /// A display condition: holds when one of its clauses holds.
    /// </summary>
    public class ConditionTerm : List<ConjunctiveClause>
    {
        public ConditionTerm()
        {
        }

        public ConditionTerm(IEnumerable<ConjunctiveClause> clauses) : base(clauses)
        {
        }

        public IEnumerable<ConditionLiteral> AllLiterals => this.SelectMany(c => c);

        /// <summary>
        /// True when one clause holds on the checklist's current answers.
        /// </summary>
        public bool IsFulfilled(Checklist checklist)
        {
            return this.Any(clause => clause.All(literal => literal.IsFulfilled(checklist)));
        }
    }

    /// <summary>
    /// Literals that must all hold.
    /// </summary>
    public class ConjunctiveClause : List<ConditionLiteral>
    {
        public ConjunctiveClause()
        {
        }

        public ConjunctiveClause(IEnumerable<ConditionLiteral> literals) : base(literals)
        {
        }
    }

    /// <summary>
    /// A test of one answer: a checkpoint is <see cref="Ok"/> or <see cref="NotOk"/>, a multi-option has the named option selected.
    /// </summary>
    public class ConditionLiteral
    {
        public const string Ok = "Ok";
        public const string NotOk = "NotOk";

        public ConditionLiteral(string elementId, string option, bool negate = false)
        {
            this.ElementId = elementId;
            this.Option = option;
            this.Negate = negate;
        }

        public string ElementId { get; internal set; }

        public string Option { get; set; }

        public bool Negate { get; set; }

        /// <summary>
        /// True when the named element's answer matches the option (the other way round when negated).
        /// An unanswered checkpoint is neither Ok nor NotOk; an unknown element matches nothing.
        /// </summary>
        public bool IsFulfilled(Checklist checklist)
        {
            bool holds;
            switch (checklist?.AllElements.FirstOrDefault(e => e.ElementId == this.ElementId))
            {
                case CheckpointElement checkpoint:
                    holds = checkpoint.Status != CheckpointState.Void && (checkpoint.Status == CheckpointState.Yes) == (this.Option == Ok);
                    break;
                case MultiOptionElement multiOption:
                    holds = multiOption.SelectedOption == this.Option;
                    break;
                default:
                    holds = false;
                    break;
            }
            return holds != this.Negate;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using LorraVo.Data.Definition;

namespace LorraVo.Core.Services.Validation
{
    /// <summary>
    /// One problem found by the validator.
    /// </summary>
    public class ValidationError
    {
        public ValidationError(string message)
        {
            this.Message = message;
        }

        public string Message { get; }
    }

    /// <summary>
    /// Checks the references of conditions and plug-in parameters; the problems of the last check are in <see cref="Errors"/>.
    /// </summary>
    public interface IChecklistValidator
    {
        List<ValidationError> Errors { get; }

        /// <summary>True when every condition names an earlier option element (for a group: one of an earlier group).</summary>
        bool ValidateConditions(Checklist checklist);

        /// <summary>True when every element parameter of a plug-in names an earlier element of an allowed type.</summary>
        bool ValidatePlugins(Checklist checklist);
    }

    public class ChecklistValidator : IChecklistValidator
    {
        private ChecklistValidator()
        {
        }

        public static IChecklistValidator Instance { get; } = new ChecklistValidator();

        public List<ValidationError> Errors { get; private set; } = new List<ValidationError>();

        public bool ValidateConditions(Checklist checklist)
        {
            return this.Validate(new ReferenceRules(ReferenceRules.LayoutOf(checklist)).ConditionErrors());
        }

        public bool ValidatePlugins(Checklist checklist)
        {
            return this.Validate(new ReferenceRules(ReferenceRules.LayoutOf(checklist)).PluginErrors());
        }

        private bool Validate(IEnumerable<(object Owner, BaseElement Reference, string Message)> errors)
        {
            this.Errors = errors.Select(e => new ValidationError(ReferenceRules.NameOf(e.Owner) + ": " + e.Message)).ToList();
            return this.Errors.Count == 0;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Calsafen.RaySuite.Common.Localization.Localization;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Condition;
using LorraVo.Data.Definition.Element;
using LorraVo.Data.Definition.Plugin;

namespace LorraVo.Core.Services.Validation
{
    /// <summary>
    /// The reference rules of conditions and plug-in parameters, checked on a layout of groups and elements (the
    /// checklist's own, or the one a move would give): a condition names an earlier option element (for a group: one
    /// of an earlier group); a parameter names an earlier element of an allowed type.
    /// </summary>
    internal sealed class ReferenceRules
    {
        private readonly Dictionary<string, BaseElement> byId = new Dictionary<string, BaseElement>();
        private readonly Dictionary<BaseElement, int> position = new Dictionary<BaseElement, int>();
        private readonly Dictionary<BaseElement, int> groupOf = new Dictionary<BaseElement, int>();
        private readonly List<Group> groups;

        /// <summary>
        /// The layout: the groups in order, each with its elements in document order.
        /// </summary>
        internal ReferenceRules(IEnumerable<KeyValuePair<Group, List<BaseElement>>> layout)
        {
            this.groups = new List<Group>();
            foreach (var pair in layout)
            {
                foreach (var element in pair.Value)
                {
                    this.position[element] = this.position.Count;
                    this.groupOf[element] = this.groups.Count;
                    if (element.ElementId != null)
                    {
                        this.byId.TryAdd(element.ElementId, element);
                    }
                }
                this.groups.Add(pair.Key);
            }
        }

        /// <summary>The checklist as it is.</summary>
        internal static IEnumerable<KeyValuePair<Group, List<BaseElement>>> LayoutOf(Checklist checklist)
        {
            return checklist.Groups.Select(g => new KeyValuePair<Group, List<BaseElement>>(g, g.Items.Traverse));
        }

        /// <summary>
        /// Every broken condition reference: the owner (group or element), the referenced element (null when no
        /// element has the id) and the message.
        /// </summary>
        internal IEnumerable<(object Owner, BaseElement Reference, string Message)> ConditionErrors()
        {
            for (var index = 0; index < this.groups.Count; index++)
            {
                var group = this.groups[index];
                foreach (var literal in group.HasCondition ? group.Condition.AllLiterals : Enumerable.Empty<ConditionLiteral>())
                {
                    this.byId.TryGetValue(literal.ElementId ?? string.Empty, out var reference);
                    var message = reference == null ? NotFound(literal.ElementId)
                        : !(reference is IOptionElement) ? Text("RefMustBeOptionElement")
                        : this.groupOf[reference] >= index ? Text("MustReferencePrevCheck") : null;
                    if (message != null)
                    {
                        yield return (group, reference, message);
                    }
                }
            }
            foreach (var element in this.position.Keys.Where(e => e.HasCondition))
            {
                foreach (var literal in element.Condition.AllLiterals)
                {
                    this.byId.TryGetValue(literal.ElementId ?? string.Empty, out var reference);
                    var message = reference == null ? NotFound(literal.ElementId)
                        : !(reference is IOptionElement) ? Text("RefMustBeOptionElement")
                        : this.position[reference] >= this.position[element] ? Text("MustReferencePrevCheck") : null;
                    if (message != null)
                    {
                        yield return (element, reference, message);
                    }
                }
            }
        }

        /// <summary>
        /// Every broken element reference of a plug-in parameter.
        /// </summary>
        internal IEnumerable<(object Owner, BaseElement Reference, string Message)> PluginErrors()
        {
            foreach (var element in this.position.Keys.Where(e => e.HasPlugin))
            {
                foreach (var parameter in element.Function.Parameters.Where(p => p.ParameterType == ParameterType.ChecklistItem && !string.IsNullOrEmpty(p.Input)))
                {
                    this.byId.TryGetValue(parameter.Input, out var reference);
                    var message = reference == null ? NotFound(parameter.Input)
                        : (parameter.AllowedReferenceType & reference.Type) == 0 ? string.Format(Text("InvalidReferenceType"), parameter.AllowedReferenceType)
                        : this.position[reference] >= this.position[element] ? Text("MustReferencePrevCheck") : null;
                    if (message != null)
                    {
                        yield return (element, reference, message);
                    }
                }
            }
        }

        /// <summary>The name an error message starts with.</summary>
        internal static string NameOf(object owner)
        {
            return owner is Group group ? group.Index + " " + group.Title : ((BaseElement)owner).DisplayName + " " + ((BaseElement)owner).ElementId;
        }

        private static string NotFound(string elementId)
        {
            return string.Format(LocalizationHelper.GetLocalizedString("LorraVo", "ReferenceNotFound"), elementId);
        }

        private static string Text(string key)
        {
            return LocalizationHelper.GetLocalizedString("LorraVo.Data", key);
        }
    }
}

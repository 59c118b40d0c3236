using System.Collections.Generic;
using System.Linq;
using Calsafen.RaySuite.Common.Localization.Localization;
using LorraVo.Core.Services.Validation;
using LorraVo.Data.Definition;

namespace LorraVo.Core.Helpers
{
    /// <summary>
    /// Checks an editor move before it is made: the text why it is refused, or an empty text when allowed.
    /// A move is refused when it would put a condition or plug-in reference of a moved item behind what it names.
    /// </summary>
    public static class MoveValidationHelper
    {
        /// <summary>The element (with its children) to the end of the group.</summary>
        public static string IsElementMoveValid(BaseElement element, Group group)
        {
            var last = group.Items.LastOrDefault();
            return last == null ? Check(element, group, 0) : IsElementMoveValid(element, last, MoveType.Append);
        }

        /// <summary>The element (with its children) before, after or under the target element.</summary>
        public static string IsElementMoveValid(BaseElement element, BaseElement target, MoveType moveType)
        {
            var block = element.Children.Traverse.Prepend(element).ToList();
            if (block.Contains(target))
            {
                return LocalizationHelper.GetLocalizedString("LorraVo", "MoveIntoItself");
            }
            var elements = target.Group.Items.Traverse.Except(block).ToList();
            var index = moveType == MoveType.Insert ? elements.IndexOf(target) : elements.IndexOf(target.Children.Traverse.LastOrDefault() ?? target) + 1;
            return Check(element, target.Group, index);
        }

        /// <summary>The group before (<see cref="MoveType.Insert"/>) or after the target group; onto itself it does not move.</summary>
        public static string IsGroupMoveValid(Group group, Group target, MoveType moveType)
        {
            if (group == target)
            {
                return string.Empty;
            }
            var groups = group.Checklist.Groups.Where(g => g != group).ToList();
            groups.Insert(groups.IndexOf(target) + (moveType == MoveType.Insert ? 0 : 1), group);
            var moved = new HashSet<object>(group.Items.Traverse) { group };
            return FirstError(groups.Select(g => new KeyValuePair<Group, List<BaseElement>>(g, g.Items.Traverse)), moved);
        }

        /// <summary>The element's block put into the group at the index of the group's element list.</summary>
        private static string Check(BaseElement element, Group group, int index)
        {
            var block = element.Children.Traverse.Prepend(element).ToList();
            var layout = group.Checklist.Groups.Select(g =>
            {
                var elements = g.Items.Traverse.Except(block).ToList();
                if (g == group)
                {
                    elements.InsertRange(index, block);
                }
                return new KeyValuePair<Group, List<BaseElement>>(g, elements);
            });
            return FirstError(layout, new HashSet<object>(block));
        }

        private static string FirstError(IEnumerable<KeyValuePair<Group, List<BaseElement>>> layout, HashSet<object> moved)
        {
            var rules = new ReferenceRules(layout);
            var error = rules.ConditionErrors().Concat(rules.PluginErrors())
                .FirstOrDefault(e => e.Reference != null && (moved.Contains(e.Owner) || moved.Contains(e.Reference)));
            return error.Message == null ? string.Empty : ReferenceRules.NameOf(error.Owner) + ": " + error.Message;
        }
    }
}

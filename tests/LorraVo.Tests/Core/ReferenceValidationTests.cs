/*
 * Tests two kinds of reference check on one sample checklist. Move validation refuses a drop that
 * would place a condition or a plug-in parameter before the element it names. The checklist
 * validator collects broken condition and plug-in references into its error list. Ids are given
 * only after all elements are added, in the order AllElements yields them.
 */
using System.Collections.Generic;
using System.Linq;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services.Validation;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Condition;
using LorraVo.Data.Definition.Element;
using LorraVo.Data.Definition.Plugin;
using Xunit;

namespace LorraVo.Tests.Core
{
    public class ReferenceValidationTests
    {
        /// <summary>
        /// Group g1: checkpoint c1, data field d1 (its plug-in parameter names c1); group g2 (shown when c1 is Ok):
        /// information i1 (shown when c1 is NotOk), checkpoint c2.
        /// </summary>
        private static Checklist Sample()
        {
            var checklist = new Checklist();
            var g1 = new Group { GroupId = "g1", Checklist = checklist };
            var g2 = new Group { GroupId = "g2", Checklist = checklist, Condition = Condition("c1", ConditionLiteral.Ok) };
            checklist.Groups.AddRange(new[] { g1, g2 });
            g1.Items.Add(new CheckpointElement());
            g1.Items.Add(new DataFieldElement
            {
                Function = new FunctionCommunicationInfo
                {
                    Parameters = { new FunctionParameter { ParameterType = ParameterType.ChecklistItem, Input = "c1", AllowedReferenceType = ElementType.Checkpoint } }
                }
            });
            g2.Items.Add(new InformationElement { Condition = Condition("c1", ConditionLiteral.NotOk) });
            g2.Items.Add(new CheckpointElement());
            // Zip pairs the ids with AllElements in order: g1's two items, then g2's two.
            foreach (var (element, id) in checklist.AllElements.Zip(new[] { "c1", "d1", "i1", "c2" }))
            {
                element.SetElementId(id);
            }
            return checklist;
        }

        private static ConditionTerm Condition(string elementId, string option)
        {
            // A condition of one clause holding a single literal on the given element and option.
            return new ConditionTerm { new ConjunctiveClause { new ConditionLiteral(elementId, option) } };
        }

        private static BaseElement Get(Checklist checklist, string id)
        {
            // Single throws if the id is missing or appears more than once.
            return checklist.AllElements.Single(e => e.ElementId == id);
        }

        [Fact]
        public void AMoveThatPutsAReferenceBehindWhatItNamesIsRefused()
        {
            var checklist = Sample();
            var c1 = Get(checklist, "c1");
            var (g1, g2) = (checklist.Groups[0], checklist.Groups[1]);

            // Putting c2 before c1 leaves every reference behind what it names.
            Assert.Equal(string.Empty, MoveValidationHelper.IsElementMoveValid(Get(checklist, "c2"), c1, MoveType.Insert));
            // Appending c1 after d1 would leave d1's parameter naming a later element.
            Assert.NotEmpty(MoveValidationHelper.IsElementMoveValid(c1, Get(checklist, "d1"), MoveType.Append));
            // Moving c1 into g2, the group whose condition names it, is refused.
            Assert.NotEmpty(MoveValidationHelper.IsElementMoveValid(c1, g2));
            // Putting i1 before c1 would place i1's condition ahead of the element it names.
            Assert.NotEmpty(MoveValidationHelper.IsElementMoveValid(Get(checklist, "i1"), c1, MoveType.Insert));
            // g2 before g1 would put g2's condition ahead of c1, while g1 before g2 keeps c1 in
            // front.
            Assert.NotEmpty(MoveValidationHelper.IsGroupMoveValid(g2, g1, MoveType.Insert));
            Assert.Equal(string.Empty, MoveValidationHelper.IsGroupMoveValid(g1, g2, MoveType.Insert));
        }

        [Fact]
        public void TheValidatorListsBrokenConditionAndPluginReferences()
        {
            var checklist = Sample();
            var validator = ChecklistValidator.Instance;
            // The sample as built has no broken references of either kind.
            Assert.True(validator.ValidateConditions(checklist));
            Assert.True(validator.ValidatePlugins(checklist));

            // A group condition on an element of the group itself, a literal on an unknown id,
            // and a parameter naming an element of a type it does not allow.
            checklist.Groups[1].Condition = Condition("c2", ConditionLiteral.Ok);
            Get(checklist, "c2").Condition = Condition("gone", ConditionLiteral.Ok);
            Get(checklist, "d1").Function.Parameters[0].AllowedReferenceType = ElementType.MultiOption;

            Assert.False(validator.ValidateConditions(checklist));
            // The two errors come from the group condition on its own element c2 and from the
            // literal on the unknown id gone; the parameter's type mismatch is not counted here.
            Assert.Equal(2, validator.Errors.Count);
            Assert.False(validator.ValidatePlugins(checklist));
            // After this call Errors holds only the plug-in finding: the parameter now allows
            // MultiOption but names checkpoint c1.
            Assert.Single(validator.Errors);
        }
    }
}

/*
 * Checks that dropping a group onto its own row, whether inserted before it or appended after it,
 * is reported as valid. The group holds a condition on an element of an earlier group.
 */
using LorraVo.Core.Helpers;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Condition;
using LorraVo.Data.Definition.Element;
using Xunit;

namespace LorraVo.Tests.Core
{
    public class EditorDropTests
    {
        [Fact]
        public void AGroupDraggedOverItselfIsNoMoveAndNoError()
        {
            // g2 is shown when checkpoint c1 of g1 is Ok; dragging g2 starts over its own row.
            var checklist = new Checklist();
            var g1 = new Group { GroupId = "g1", Checklist = checklist };
            var g2 = new Group
            {
                GroupId = "g2",
                Checklist = checklist,
                Condition = new ConditionTerm { new ConjunctiveClause { new ConditionLiteral("c1", ConditionLiteral.Ok) } }
            };
            checklist.Groups.AddRange(new[] { g1, g2 });
            var c1 = new CheckpointElement();
            g1.Items.Add(c1);
            // The id is set after c1 joins g1; g2's condition literal names that id.
            c1.SetElementId("c1");

            // An empty string means the move is allowed; any other text is the refusal message.
            Assert.Equal(string.Empty, MoveValidationHelper.IsGroupMoveValid(g2, g2, MoveType.Insert));
            Assert.Equal(string.Empty, MoveValidationHelper.IsGroupMoveValid(g2, g2, MoveType.Append));
        }
    }
}

/*
 * Checks how a bypass changes a checklist's summary. With one checkpoint selected and one left
 * open, the status is Undefined. Bypassing turns it Passed, and setting the selected checkpoint to
 * false makes it Failed even while bypassed.
 */
using LorraVo.Core.Services.Status;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using Xunit;

namespace LorraVo.Tests.Viewer
{
    public class BypassStatusTests
    {
        [Fact]
        public void ABypassedChecklistWithOpenEntriesPassesButAFailureStays()
        {
            var checklist = new Checklist();
            var group = new Group { Checklist = checklist };
            checklist.Groups.Add(group);
            var first = new CheckpointElement();
            group.Items.Add(first);
            group.Items.Add(new CheckpointElement());
            first.Selection = true;
            Assert.Equal(ChecklistStatus.Undefined, ChecklistStatusHelper.GetChecklistSummary(checklist).ChecklistStatus);

            checklist.Bypassed = true;
            checklist.BypassReason = "checked by hand";
            var summary = ChecklistStatusHelper.GetChecklistSummary(checklist);
            Assert.Equal(ChecklistStatus.Passed, summary.ChecklistStatus);
            // The one checkpoint whose Selection was never set counts as void.
            Assert.Equal(1, summary.VoidCheckpoints);

            first.Selection = false;
            Assert.Equal(ChecklistStatus.Failed, ChecklistStatusHelper.GetChecklistSummary(checklist).ChecklistStatus);
        }
    }
}

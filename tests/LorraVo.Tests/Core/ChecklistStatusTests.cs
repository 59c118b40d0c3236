/*
 * Exercises the checklist summary on one small checklist by moving its answers through four
 * states. At each state it checks the status, the counts of open entries and the element that the
 * summary names first. The sample is built anew for the test, so no answers carry over from
 * elsewhere.
 */
using System.Linq;
using LorraVo.Core.Services.Status;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using Xunit;

namespace LorraVo.Tests.Core
{
    public class ChecklistStatusTests
    {
        /// <summary>One group: checkpoints c1 and c2, data field d1, multi-option m1.</summary>
        private static Checklist Sample()
        {
            // The group's Checklist link is set by hand as well as the group being added to
            // Groups, so both directions of the link are in place.
            var checklist = new Checklist();
            var group = new Group { Checklist = checklist };
            checklist.Groups.Add(group);
            group.Items.Add(new CheckpointElement());
            // Only c2 allows an exception, which is what lets its failed answer be accepted later.
            group.Items.Add(new CheckpointElement { AllowException = true });
            group.Items.Add(new DataFieldElement());
            group.Items.Add(new MultiOptionElement { Options = { "a", "b" } });
            return checklist;
        }

        [Fact]
        public void TheSummaryCountsOpenEntriesAndGivesTheStatus()
        {
            var checklist = Sample();
            // First and Last over the two checkpoints pick c1 and c2 in the order they were added.
            var c1 = checklist.AllElements.OfType<CheckpointElement>().First();
            var c2 = checklist.AllElements.OfType<CheckpointElement>().Last();
            var data = checklist.AllElements.OfType<DataFieldElement>().Single();
            var option = checklist.AllElements.OfType<MultiOptionElement>().Single();

            var summary = ChecklistStatusHelper.GetChecklistSummary(checklist);
            // With nothing answered, every entry is open: two checkpoints, one data field and one
            // multi-option, and c1 is the first open checkpoint.
            Assert.Equal(ChecklistStatus.Void, summary.ChecklistStatus);
            Assert.Equal((2, 1, 1), (summary.VoidCheckpoints, summary.VoidDatafields, summary.VoidMultiOptions));
            Assert.Same(c1, summary.FirstVoidCheckpoint);

            // Incomplete: a failure accepted as an exception still lacks its reason.
            c1.Selection = true;
            c2.Selection = false;
            c2.IsException = true;
            data.Data = "42";
            option.SelectedOption = "b";
            summary = ChecklistStatusHelper.GetChecklistSummary(checklist);
            // Every entry is answered, yet the status is Undefined rather than Passed while an
            // exception reason is missing.
            Assert.Equal(ChecklistStatus.Undefined, summary.ChecklistStatus);
            Assert.Equal(1, summary.MissingExceptReasons);
            Assert.Same(c2, summary.FirstMissingExceptReasonOrFailureComment);

            c2.ExceptionReason = "accepted";
            summary = ChecklistStatusHelper.GetChecklistSummary(checklist);
            // Once the reason is given, a failed checkpoint accepted as an exception no longer
            // counts as a failure, so no failed element is named.
            Assert.Equal(ChecklistStatus.Passed, summary.ChecklistStatus);
            Assert.Null(summary.FirstFailedElement);

            // c1 does not allow an exception, so failing it makes the whole checklist fail and
            // asks for one failure comment.
            c1.Selection = false;
            summary = ChecklistStatusHelper.GetChecklistSummary(checklist);
            Assert.Equal(ChecklistStatus.Failed, summary.ChecklistStatus);
            Assert.Same(c1, summary.FirstFailedElement);
            Assert.Equal(1, summary.MissingFailureComments);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Calsafen.RaySuite.Common.Localization.Localization;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;

namespace LorraVo.Core.Services.Status
{
    /// <summary>
    /// What is open or failed in a checklist, and its overall status.
    /// </summary>
    public class ChecklistSummary
    {
        public int VoidCheckpoints { get; internal set; }

        public int VoidDatafields { get; internal set; }

        public int VoidMultiOptions { get; internal set; }

        /// <summary>Failed checkpoints without a failure comment.</summary>
        public int MissingFailureComments { get; internal set; }

        /// <summary>Checkpoints failed as an exception without an exception reason.</summary>
        public int MissingExceptReasons { get; internal set; }

        public BaseElement FirstVoidCheckpoint { get; internal set; }

        public BaseElement FirstVoidDatafield { get; internal set; }

        public BaseElement FirstVoidMultiOption { get; internal set; }

        public BaseElement FirstMissingExceptReasonOrFailureComment { get; internal set; }

        public BaseElement FirstFailedElement { get; internal set; }

        public string ToolTip { get; internal set; }

        public ChecklistStatus ChecklistStatus { get; internal set; }
    }

    /// <summary>
    /// Computes the <see cref="ChecklistSummary"/> of a checklist.
    /// </summary>
    public static class ChecklistStatusHelper
    {
        /// <summary>
        /// Counts the open entries of the visible elements (checkpoints marked "don't evaluate" and data fields
        /// without restraint are never open). The status is Failed when an evaluated checkpoint failed (not as an
        /// exception), else Undefined while entries are open (Void while nothing is answered yet) unless the checklist
        /// is bypassed, else Passed when a checkpoint was evaluated, else Unknown.
        /// </summary>
        public static ChecklistSummary GetChecklistSummary(Checklist checklist)
        {
            var summary = new ChecklistSummary();
            if (checklist == null)
            {
                summary.ToolTip = Text("ChecklistStatus_" + ChecklistStatus.Void);
                return summary;
            }
            var visible = checklist.AllElements.Where(e => e.IsVisible).ToList();
            var checkpoints = visible.OfType<CheckpointElement>().Where(c => !c.DontEvaluate).ToList();
            var voidCheckpoints = checkpoints.Where(c => c.Status == CheckpointState.Void).ToList();
            var voidDataFields = visible.OfType<DataFieldElement>().Where(d => string.IsNullOrEmpty(d.Data) && !d.NoRestraint).ToList();
            var voidMultiOptions = visible.OfType<MultiOptionElement>().Where(m => string.IsNullOrEmpty(m.SelectedOption)).ToList();
            var failed = checkpoints.Where(c => c.Status == CheckpointState.No).ToList();
            var missingComments = failed.Where(c => string.IsNullOrEmpty(c.FailureComment)).ToList();
            var missingReasons = checkpoints.Where(c => c.Status == CheckpointState.YesNo && string.IsNullOrEmpty(c.ExceptionReason)).ToList();

            summary.VoidCheckpoints = voidCheckpoints.Count;
            summary.VoidDatafields = voidDataFields.Count;
            summary.VoidMultiOptions = voidMultiOptions.Count;
            summary.MissingFailureComments = missingComments.Count;
            summary.MissingExceptReasons = missingReasons.Count;
            summary.FirstVoidCheckpoint = voidCheckpoints.FirstOrDefault();
            summary.FirstVoidDatafield = voidDataFields.FirstOrDefault();
            summary.FirstVoidMultiOption = voidMultiOptions.FirstOrDefault();
            summary.FirstMissingExceptReasonOrFailureComment = visible.FirstOrDefault(e => missingComments.Contains(e) || missingReasons.Contains(e));
            summary.FirstFailedElement = failed.FirstOrDefault();

            var open = summary.VoidCheckpoints + summary.VoidDatafields + summary.VoidMultiOptions + summary.MissingFailureComments + summary.MissingExceptReasons;
            summary.ChecklistStatus = failed.Any() ? ChecklistStatus.Failed
                : open > 0 && !checklist.Bypassed ? (visible.All(e => e.IsDefaultState) ? ChecklistStatus.Void : ChecklistStatus.Undefined)
                : checkpoints.Any() ? ChecklistStatus.Passed : ChecklistStatus.Unknown;

            var lines = new List<string> { Text("ChecklistStatus_" + summary.ChecklistStatus) };
            AddCount(lines, "StatusToolTip_VoidCheckpoints", summary.VoidCheckpoints);
            AddCount(lines, "StatusToolTip_VoidDatafields", summary.VoidDatafields);
            AddCount(lines, "StatusToolTip_VoidMultiOptions", summary.VoidMultiOptions);
            AddCount(lines, "StatusToolTip_MissingFailureComments", summary.MissingFailureComments);
            AddCount(lines, "StatusToolTip_MissingExceptReasons", summary.MissingExceptReasons);
            summary.ToolTip = string.Join(Environment.NewLine, lines);
            return summary;
        }

        private static void AddCount(List<string> lines, string key, int count)
        {
            if (count > 0)
            {
                lines.Add(string.Format(Text(key), count));
            }
        }

        private static string Text(string key)
        {
            return LocalizationHelper.GetLocalizedString("LorraVo", key);
        }
    }
}

/*
 * Collects everything a report shows from a checklist into plain strings once, so the HTML, PDF
 * and XPS writers never read the checklist. Create copies the page choices from the profile and
 * fills the summary rows from status counts. It then turns each visible group and its visible
 * elements into protocol rows. Both lists are filled whichever pages are enabled, and the writers
 * check the Has flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraVo.Core.Services.Report;
using LorraVo.Core.Services.Status;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;

namespace LorraVo.Report
{
    /// <summary>
    /// What a report shows, taken from a checklist as the profile's pages choose; each writer lays it out in its format.
    /// </summary>
    internal class ReportContent
    {
        public string Title { get; private set; }

        /// <summary>Label and value rows of the summary page.</summary>
        public List<KeyValuePair<string, string>> Summary { get; } = new List<KeyValuePair<string, string>>();

        public List<ProtocolRow> Protocol { get; } = new List<ProtocolRow>();

        public bool HasSummary { get; private set; }

        public bool HasProtocol { get; private set; }

        public bool HasEmptyPage { get; private set; }

        /// <summary>Signature lines under the summary and under the protocol (0 for none).</summary>
        public int SummarySignees { get; private set; }

        public int ProtocolSignees { get; private set; }

        public string LogoPath { get; private set; }

        public static ReportContent Create(Checklist checklist, ReportProfile profile)
        {
            // The empty page is set only when both summary and protocol are enabled, since it sits
            // between them. A logo path counts only if the file exists, and File.Exists returns
            // false for null.
            var content = new ReportContent
            {
                Title = checklist.Title,
                HasSummary = profile.IsSummaryPageEnabled,
                HasProtocol = profile.IsProtocolPageEnabled,
                HasEmptyPage = profile.IsEmptyPageEnabled && profile.IsSummaryPageEnabled && profile.IsProtocolPageEnabled,
                SummarySignees = profile.ShowSummaryPageSignatures ? (int)profile.SummarySigneesCount : 0,
                ProtocolSignees = profile.ShowProtocolPageSignatures ? (int)profile.ProtocolSigneesCount : 0,
                LogoPath = System.IO.File.Exists(profile.LogoPath) ? profile.LogoPath : null
            };
            // The status helper supplies the overall status and the counts of open entries and
            // missing comments used below.
            var summary = ChecklistStatusHelper.GetChecklistSummary(checklist);
            // Only visible checkpoints are counted, so hidden elements affect neither the totals
            // nor the protocol.
            var checkpoints = checklist.AllElements.Where(e => e.IsVisible).OfType<CheckpointElement>().ToList();
            content.AddSummary("Checklist", checklist.Title);
            content.AddSummary("File", checklist.ChecklistFile);
            // The date is the local time at which this content is built.
            content.AddSummary("Date", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
            content.AddSummary("Status", StatusText(summary.ChecklistStatus));
            if (checklist.Bypassed)
            {
                content.AddSummary("Bypassed", checklist.BypassReason);
            }
            content.AddSummary("Checkpoints", checkpoints.Count.ToString());
            // Yes counts as passed, No as failed and YesNo as an exception, matching the answer
            // texts that Row gives.
            content.AddSummary("Passed", checkpoints.Count(c => c.Status == CheckpointState.Yes).ToString());
            content.AddSummary("Failed", checkpoints.Count(c => c.Status == CheckpointState.No).ToString());
            content.AddSummary("Exceptions", checkpoints.Count(c => c.Status == CheckpointState.YesNo).ToString());
            // Open entries add up the empty checkpoints, data fields and multi-option elements, so
            // counts of 2, 1 and 0 show as 3.
            content.AddSummary("Open entries", (summary.VoidCheckpoints + summary.VoidDatafields + summary.VoidMultiOptions).ToString());
            content.AddSummary("Missing comments", (summary.MissingFailureComments + summary.MissingExceptReasons).ToString());
            foreach (var group in checklist.Groups.Where(g => g.IsVisible))
            {
                // Group rows keep Level 0 and have no answers, so the paged writer prints them
                // bold at the margin with no details.
                content.Protocol.Add(new ProtocolRow { IsGroup = true, Index = group.Index, Text = group.Title });
                foreach (var element in group.Items.Traverse.Where(e => e.IsVisible))
                {
                    content.Protocol.Add(Row(element));
                }
            }
            return content;
        }

        private static ProtocolRow Row(BaseElement element)
        {
            // Elements sit one level below their group, so an element with IndentionLevel 0 gets
            // Level 1.
            var row = new ProtocolRow { Level = element.IndentionLevel + 1, Index = element.Index, Kind = element.Type.ToString(), Text = element.InternalText };
            switch (element)
            {
                case CheckpointElement checkpoint:
                    // YesNo reads "Exception" and Void reads "Open"; other states print their enum
                    // name.
                    row.Answer = checkpoint.Status == CheckpointState.YesNo ? "Exception" : checkpoint.Status == CheckpointState.Void ? "Open" : checkpoint.Status.ToString();
                    row.Comment = checkpoint.FailureComment;
                    row.ExceptionReason = checkpoint.ExceptionReason;
                    break;
                case DataFieldElement dataField:
                    row.Answer = dataField.Data;
                    break;
                case MultiOptionElement multiOption:
                    row.Answer = multiOption.SelectedOption;
                    break;
            }
            if (element.Function != null)
            {
                var function = element.Function;
                // An error wins over the run state, giving "name: Error message" even after a
                // start; otherwise the text is "Done" or "Not run".
                row.PluginResult = function.FunctionName + ": " + (function.HasError ? "Error " + function.ErrorMessage : function.AlreadyStarted ? "Done" : "Not run");
            }
            return row;
        }

        private static string StatusText(ChecklistStatus status)
        {
            switch (status)
            {
                // Undefined and Void get readable labels; any other status prints its enum name.
                case ChecklistStatus.Undefined:
                    return "Incomplete";
                case ChecklistStatus.Void:
                    return "Not started";
                default:
                    return status.ToString();
            }
        }

        private void AddSummary(string label, string value)
        {
            // Null values become empty strings, so every summary cell holds a string.
            this.Summary.Add(new KeyValuePair<string, string>(label, value ?? string.Empty));
        }
    }

    /// <summary>
    /// One protocol line: a group (level 0) or an element with its answers.
    /// </summary>
    internal class ProtocolRow
    {
        public bool IsGroup { get; set; }

        /// <summary>
        /// Indent steps for the paged writer: 0 for groups and IndentionLevel + 1 for elements.
        /// </summary>
        public int Level { get; set; }

        public string Index { get; set; }

        public string Kind { get; set; }

        public string Text { get; set; }

        public string Answer { get; set; }

        public string Comment { get; set; }

        public string ExceptionReason { get; set; }

        public string PluginResult { get; set; }

        /// <summary>The filled answer fields with their labels.</summary>
        public IEnumerable<KeyValuePair<string, string>> Details =>
            new[] { ("Answer", this.Answer), ("Comment", this.Comment), ("Exception reason", this.ExceptionReason), ("Plug-in", this.PluginResult) }
                .Where(d => !string.IsNullOrEmpty(d.Item2)).Select(d => new KeyValuePair<string, string>(d.Item1, d.Item2));
    }
}

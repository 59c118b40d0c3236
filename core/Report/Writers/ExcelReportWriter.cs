/*
 * Builds an Open XML workbook from the report content, adding a Summary sheet and then a Protocol
 * sheet when the content has them. Each sheet starts as a list of text rows, which AddSheet turns
 * into inline-string cells and registers in the workbook's sheet list.
 */
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace LorraVo.Report
{
    /// <summary>
    /// Writes a report as an Excel workbook: a summary sheet and a protocol sheet, as chosen.
    /// </summary>
    internal static class ExcelReportWriter
    {
        public static void Write(ReportContent content, string path)
        {
            using (var document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                document.PackageProperties.Title = content.Title;
                var workbook = document.AddWorkbookPart();
                workbook.Workbook = new Workbook(new Sheets());
                if (content.HasSummary)
                {
                    var rows = new List<string[]> { new[] { content.Title } };
                    rows.AddRange(content.Summary.Select(r => new[] { r.Key, r.Value }));
                    // Adds one row per signature line, and a count of zero adds none.
                    rows.AddRange(Enumerable.Range(1, content.SummarySignees).Select(i => new[] { PagedReportWriter.SigneeLine(i) }));
                    AddSheet(workbook, "Summary", rows);
                }
                if (content.HasProtocol)
                {
                    var rows = new List<string[]> { new[] { "No.", "Type", "Text", "Answer", "Comment", "Exception reason", "Plug-in" } };
                    // Group rows carry only the number, type and text, leaving the answer columns
                    // empty.
                    rows.AddRange(content.Protocol.Select(r => r.IsGroup
                        ? new[] { r.Index, "Group", r.Text }
                        : new[] { r.Index, r.Kind, r.Text, r.Answer, r.Comment, r.ExceptionReason, r.PluginResult }));
                    rows.AddRange(Enumerable.Range(1, content.ProtocolSignees).Select(i => new[] { PagedReportWriter.SigneeLine(i) }));
                    AddSheet(workbook, "Protocol", rows);
                }
            }
        }

        private static void AddSheet(WorkbookPart workbook, string name, IEnumerable<string[]> rows)
        {
            var part = workbook.AddNewPart<WorksheetPart>();
            // Inline strings keep each text in its own cell, so no shared string table is needed;
            // null becomes empty, and Preserve keeps leading and trailing spaces.
            part.Worksheet = new Worksheet(new SheetData(rows.Select(r => new Row(r.Select(text => new Cell
            {
                DataType = CellValues.InlineString,
                InlineString = new InlineString(new Text(text ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve })
            })))));
            var sheets = workbook.Workbook.Sheets;
            // The count is taken before appending, so the first sheet gets id 1 and the second id
            // 2; Id links the entry to its worksheet part.
            sheets.Append(new Sheet { Id = workbook.GetIdOfPart(part), SheetId = (uint)sheets.Count() + 1, Name = name });
        }
    }
}

/*
 * Holds one report export format as the save view lists it: display names, the export type, and
 * the names of the report profiles offering that format.
 */
using System.Collections.Generic;
using LorraVo.Core.Services.Report.Enums;

namespace LorraVo.Presentation
    {
    public class Extension
        {
        #region Public Properties

        public string Name
        { get; set; }

        public string ShortName
        { get; set; }

        public ReportExportType Type
        { get; set; }

        public string Description
        { get; set; }

        public List<string> Templates
        { get; set; }

        public string SelectedTemplate
        { get; set; }

        #endregion
        }
    }

/*
 * Converts a list of PowerShell informational stream records into three observable collections of
 * display rows, one each for debug, verbose and warning records. The constructor picks each
 * subtype with OfType, keeps input order, and numbers each collection's rows separately starting
 * at 1. The visibility property reports whether any of the three collections holds a row.
 */
using Calsafen.RaySuite.Common.PresentationFramework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;

namespace LorraVo.Presentation.Controls.PowerShellOutputWindow
{
    public class PowerShellOutputRow
    {
        public int Id { get; set; }
        public PowerShellOutputType Type { get; set; }
        public String Message { get; set; }
    }

    public class PowerShellOutputWindowViewModel : RayViewModel
    {
        public ObservableCollection<PowerShellOutputRow> DebugRecords { get; set; }
        public ObservableCollection<PowerShellOutputRow> VerboseRecords { get; set; }
        public ObservableCollection<PowerShellOutputRow> WarningRecords { get; set; }
        public PowerShellOutputWindowViewModel(List<InformationalRecord> streamRecords)
        {
            // The lambda captures and increments currentId, and the collection constructor
            // enumerates the query at once, so all Ids are assigned before the reset below. For
            // example, input [Debug, Warning, Debug] gives debug Ids 1, 2 and warning Id 1.
            var currentId = 1;
            this.DebugRecords = new ObservableCollection<PowerShellOutputRow>(streamRecords.OfType<DebugRecord>().Select(record =>
            {
                var row = new PowerShellOutputRow();
                row.Id = currentId++;
                row.Message = record.Message;
                row.Type = PowerShellOutputType.Debug;
                return row;
            }));

            // Resetting makes verbose numbering independent of the debug count.
            currentId = 1;
            this.VerboseRecords = new ObservableCollection<PowerShellOutputRow>(streamRecords.OfType<VerboseRecord>().Select(record =>
            {
                var row = new PowerShellOutputRow();
                row.Id = currentId++;
                row.Message = record.Message;
                row.Type = PowerShellOutputType.Verbose;
                return row;
            }));

            currentId = 1;
            this.WarningRecords = new ObservableCollection<PowerShellOutputRow>(streamRecords.OfType<WarningRecord>().Select(record =>
            {
                var row = new PowerShellOutputRow();
                row.Id = currentId++;
                row.Message = record.Message;
                row.Type = PowerShellOutputType.Warning;
                return row;
            }));
        }

        /// <summary>
        /// Computed from the current collection contents on each read, so it is false when the
        /// input had no debug, verbose or warning records.
        /// </summary>
        public Boolean IsTabControlVisibile
        {
            get
            {
                return DebugRecords.Any() || VerboseRecords.Any() || WarningRecords.Any();
            }
        }
    }
}

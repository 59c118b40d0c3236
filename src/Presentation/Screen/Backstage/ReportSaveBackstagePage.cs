/*
 * A backstage page for saving a report, enabled only while the checklist service has an active
 * checklist. The constructor takes the shared checklist service instance and subscribes to its
 * checklist-change event. On New or Reset the handler re-raises IsEnabled so bindings re-read it,
 * and on New it also refreshes the report view model.
 */
using System.Windows.Controls;
using Calsafen.RaySuite.Common.Controls.BackStage.Items;
using LorraVo.Core.Services.ChecklistManagement;

namespace LorraVo.Presentation.Screen.Backstage
{
    internal class ReportSaveBackstagePage<T> : BackStagePage<T> where T : Control
    {
        private readonly IChecklistService checklistService;
        private ReportSaveViewModel _reportSaveViewModel;

        public ReportSaveBackstagePage(string header, ReportSaveViewModel reportSaveViewModel)
            : base(header)
        {
            checklistService = ChecklistService.Instance;
            ReportSaveViewModel = reportSaveViewModel;
            checklistService.CurrentChecklistChangedEvent += checklistService_CurrentChecklistChangedEvent;
        }

        /// <summary>
        /// Computed from the service on every read and never stored, so bindings pick up a change
        /// only when the handler below raises the notification.
        /// </summary>
        public override bool IsEnabled
        {
            get { return checklistService.HasActiveChecklist; }
        }

        public ReportSaveViewModel ReportSaveViewModel
        {
            get { return _reportSaveViewModel; }
            private set { _reportSaveViewModel = value; }
        }

        void checklistService_CurrentChecklistChangedEvent(object sender, ChecklistChangedEventArgs args)
        {
            // Only New and Reset can change whether a checklist is active. Other operations leave
            // IsEnabled alone.
            if (args.Operation == ChecklistChangedEventArgs.ListOperation.Reset ||
                args.Operation == ChecklistChangedEventArgs.ListOperation.New)
            {
                RaisePropertyChanged("IsEnabled");
            }
            // The refresh runs only on New, and is skipped when the page was built with a null
            // view model.
            if (args.Operation == ChecklistChangedEventArgs.ListOperation.New &&
                ReportSaveViewModel != null)
            {
                ReportSaveViewModel.Refresh();
            }
        }
    }
}

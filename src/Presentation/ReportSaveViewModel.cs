/*
 * Backs the report save view: it builds the list of export formats (PDF, Excel, XPS) from the
 * report profiles and the command-line report path, tracks the chosen format and template, and
 * runs the export. Choosing a template writes its name into the profile service's
 * ActiveProfileName, while the export itself passes the profile service's CurrentReportProfile.
 * Export either hands off to the application's RayFlow export, or writes a file to the
 * command-line path or to a path picked in a save dialog. The file is generated in a background
 * job started with WaitForCompletion, then optionally opened through the shell.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Core.Services.RayFlow;
using LorraVo.Core.Services.Report;
using LorraVo.Core.Services.Report.Enums;
using LorraVo.Plugins.Services;
using LorraVo.Services.CommandLine;
using LorraVo.Services.Dialogs;
using Calsafen.RaySuite.Common.Core.Services;
using Calsafen.RaySuite.Common.Localization.Localization;
using Calsafen.RaySuite.Common.Practises.Mvvm;
using Calsafen.RaySuite.Common.PresentationFramework;
using log4net;
using ZetaLongPaths;

namespace LorraVo.Presentation
    {
    public class ReportSaveViewModel : NotifyPropertyChangedImpl
        {
        #region Constructors and Destructors

        /// <summary>
        /// Throws ArgumentNullException for a null application. Refresh must stay last, because
        /// CreateExtensions reads the command-line and profile services assigned above it.
        /// </summary>
        public ReportSaveViewModel(RayApplication application)
            {
            _checklistService = ChecklistService.Instance;
            _profileService = ReportSettingsService.Instance;
            _rayFlowConnectorService = RayFlowConnectorService.Instance;
            _commandLineService = CommandLineService.Instance;

            if (application == null)
                {
                throw new ArgumentNullException("application");
                }

            _application = application;
            _application.EventAggregator.GetEvent<Messaging.RayFlowLoginEvent>().Subscribe(OnRayFlowLogin);
            Refresh();
            }

        /// <summary>
        /// The payload is ignored. The RayFlow flag is computed rather than stored, so the view
        /// keeps the value it read before login unless this handler re-raises it.
        /// </summary>
        private void OnRayFlowLogin(Messaging.RayFlowLoginPayLoad obj)
            {
            RaisePropertyChanged("IsRayFlowAuthenticatedAndNoPathSelected");
            }

        #endregion

        #region Public Properties

        /// <summary>
        /// True only when RayFlow is authenticated and no report path came from the command line,
        /// so a command-line path always forces a file export. It is computed on each read and
        /// reaches the view only through the login handler or RaiseAllPropertiesChanged.
        /// </summary>
        public bool IsRayFlowAuthenticatedAndNoPathSelected
            {
            get {
                return _rayFlowConnectorService.IsAuthenticated && string.IsNullOrEmpty(_commandLineService.ReportPath);
                }
            }

        /// <summary>
        /// CreateExtensions writes the backing field directly and raises the notifications itself,
        /// so this setter is not used on that path.
        /// </summary>
        public List<Extension> Extensions
            {
            get {
                return _extensions;
                }

            set {
                _extensions = value;
                RaisePropertyChanged("Extensions");
                }
            }

        /// <summary>
        /// Re-raising Templates makes the view read that getter again, which corrects
        /// SelectedTemplate for the newly chosen format.
        /// </summary>
        public Extension SelectedExtension
            {
            get {
                return _selectedExtension;
                }

            set {
                _selectedExtension = value;
                RaisePropertyChanged("SelectedExtension");
                RaisePropertyChanged("Description");
                RaisePropertyChanged("Templates");
                RaisePropertyChanged("SelectedTemplate");
                }
            }

        public string Description
            {
            get {
                if (SelectedExtension == null)
                    {
                    return String.Empty;
                    }

                return SelectedExtension.Description;
                }
            }

        /// <summary>
        /// Returns a new empty list when no format is selected; otherwise it returns the format's
        /// own list instance. For example, going from PDF with template "A" to Excel with templates
        /// "B" and "C" sets SelectedTemplate to "B".
        /// </summary>
        public List<string> Templates
            {
            get {
                var templates = new List<string>();

                if (SelectedExtension != null)
                    {
                    // Reading Templates has a side effect: it selects the first template when none
                    // is chosen yet or the chosen one is not a template of this format.
                    templates = SelectedExtension.Templates;

                    //| init with empty selection

                    if (string.IsNullOrEmpty(SelectedTemplate) || !templates.Contains(SelectedTemplate))
                        {
                        // FirstOrDefault yields null for an empty list, and a null template later
                        // makes ExportExecuted return without exporting.
                        SelectedTemplate = templates.FirstOrDefault();
                        }
                    }

                return templates;
                }
            }

        public string SelectedTemplate
            {
            get {
                return _selectedTemplate;
                }

            // Every assignment, including null, is pushed to ActiveProfileName, so the profile
            // service follows whatever the view or the Templates getter selects.
            set {
                _selectedTemplate = value;
                _profileService.ActiveProfileName = value;
                RaisePropertyChanged("SelectedTemplate");
                }
            }

        /// <summary>
        /// Tells the view whether any format qualified. CreateExtensions raises it after rebuilding
        /// the list.
        /// </summary>
        public bool IsAnyExtension
            {
            get {
                return this.Extensions.Any();
                }
            }

        /// <summary>
        /// This only requests a RayFlow export. ExportExecuted also requires
        /// IsRayFlowAuthenticatedAndNoPathSelected and otherwise writes a file.
        /// </summary>
        public bool IsExportToRayFlowSelected
            {
            get {
                return _isExportToRayFlowSelected;
                }

            set {
                _isExportToRayFlowSelected = value;
                RaisePropertyChanged("IsExportToRayFlowSelected");
                }
            }

        /// <summary>
        /// Raises no change notification, so setting it from code does not update the view. It is
        /// read only after a successful file export.
        /// </summary>
        public bool OpenAuto
            {
            get {
                return _openAuto;
                }

            set {
                _openAuto = value;
                }
            }

        /// <summary>
        /// The report file given on the command line, which the export writes without asking; null if none.
        /// </summary>
        public string FilePath
            {
            get {
                return string.IsNullOrEmpty(_commandLineService.ReportPath) ? null : _commandLineService.ReportPath;
                }
            }

        #endregion

        #region Commands

        /// <summary>
        /// Created on first read and reused afterwards. It is built with only the execute delegate,
        /// so ExportExecuted checks its own preconditions.
        /// </summary>
        public ICommand Export
            {
            get {
                return _exportCommand ?? (_exportCommand = new RelayCommand(ExportExecuted));
                }
            }

        #endregion

        #region Methods

        /// <summary>
        /// Probes the target by creating the file with DeleteOnClose so the stream is removed when
        /// the using block ends. Any exception from the creation counts as not writable.
        /// </summary>
        private bool IsWritable(string file)
            {
            try
                {
                using (File.Create(file, 1, FileOptions.DeleteOnClose))
                    {
                    return true;
                    }
                }
            catch
                {
                return false;
                }
            }

        /// <summary>
        /// Rebuilds the formats, which resets the selection to the first format. It then re-raises
        /// every property, so computed values such as the RayFlow flag refresh too.
        /// </summary>
        public void Refresh()
            {
            CreateExtensions();
            RaiseAllPropertiesChanged();
            }

        /// <summary>
        /// With a command-line report path, only the format matching that path's extension is
        /// listed, compared case-insensitively, and it is listed even if no profile selects it.
        /// Without such a path, a format is listed only when some profile selects it. For example,
        /// "report.PDF" yields only PDF, while "report.docx" yields nothing, so IsAnyExtension is
        /// false.
        /// </summary>
        private void CreateExtensions()
            {
            _extensions = new List<Extension>();
            // Stays empty when there is no command-line path, so none of the extension comparisons
            // below can match.
            string extension = string.Empty;

            if (!String.IsNullOrEmpty(_commandLineService.ReportPath))
                {
                extension = ZlpPathHelper.GetExtension(_commandLineService.ReportPath);
                }

            // PDF extension

            if ((_profileService.IsAnyProfileWithSelectedExtension(ReportExportType.PDF) && String.IsNullOrEmpty(_commandLineService.ReportPath)) || String.Equals(extension, ".pdf", StringComparison.InvariantCultureIgnoreCase))
                {
                _extensions.Add(new Extension
                    {
                        Name = "PDF Format (.pdf)",
                        ShortName = "pdf",
                        Description = "PDF Format (.pdf)",
                        Templates = _profileService.GetProfileNamesWithSelectedExtension(ReportExportType.PDF),
                        Type = ReportExportType.PDF
                    });
                }

            // Excel extension

            if ((_profileService.IsAnyProfileWithSelectedExtension(ReportExportType.Excel) && String.IsNullOrEmpty(_commandLineService.ReportPath)) || String.Equals(extension, ".xlsx", StringComparison.InvariantCultureIgnoreCase))
                {
                _extensions.Add(new Extension
                    {
                        Name = "Microsoft Excel (.xlsx)",
                        ShortName = "xlsx",
                        Description = "Microsoft Excel (.xlsx)",
                        Templates = _profileService.GetProfileNamesWithSelectedExtension(ReportExportType.Excel),
                        Type = ReportExportType.Excel
                    });
                }

            // XPS extension

            if ((_profileService.IsAnyProfileWithSelectedExtension(ReportExportType.Xps) && String.IsNullOrEmpty(_commandLineService.ReportPath)) || String.Equals(extension, ".xps", StringComparison.InvariantCultureIgnoreCase))
                {
                _extensions.Add(new Extension
                    {
                        Name = "XPS-Datei (.xps)",
                        ShortName = "xps",
                        Description = "XPS-Datei (.xps)",
                        Templates = _profileService.GetProfileNamesWithSelectedExtension(ReportExportType.Xps),
                        Type = ReportExportType.Xps
                    });
                }

            // Picks the first listed format, in the order PDF, Excel, XPS, or null when none
            // qualified. Going through the setter raises the description and template
            // notifications.
            SelectedExtension = Extensions.FirstOrDefault();

            // Needed because _extensions was assigned directly, which bypassed the notification in
            // the Extensions setter.
            RaisePropertyChanged("Extensions");
            RaisePropertyChanged("IsAnyExtension");
            }

        /// <summary>
        /// Returns silently when there is no current checklist, no format or no template.
        /// </summary>
        private void ExportExecuted(Object obj)
            {
            if (_checklistService.CurrentChecklist == null ||
                SelectedExtension == null ||
                SelectedTemplate == null)
                {
                return;
                }

            // The RayFlow branch skips the save dialog, the writability probe and the background
            // job, and OpenAuto has no effect on it.
            if (IsExportToRayFlowSelected && IsRayFlowAuthenticatedAndNoPathSelected) //export to ray flow
                {
                // The handoff only works for a LorraVoApplication. Any other application type
                // returns without writing any file.
                var application = _application as LorraVoApplication;

                if (application != null)
                    {
                    application.ExportReport();
                    }

                return;
                }

            // error stays null unless the catch below sets it; it then decides between the failure
            // box and opening the file.
            var filePath = string.Empty;
            string error = null;

            //ent. use commandline path

            if (!String.IsNullOrEmpty(_commandLineService.ReportPath))
                {
                // Used as given without a dialog. The format list was built from this path's
                // extension, so the selected format already matches it.
                filePath = _commandLineService.ReportPath;
                }
            else //ask user
                {
                string fileName = ReportFilenameHelper.GetReportFilename(_checklistService.CurrentChecklist);
                string filter = string.Empty;

                // Each format gets a filter holding only its own pattern, so the dialog offers
                // just the selected file type.
                if (SelectedExtension.Type == ReportExportType.PDF)
                    {
                    filter = "Portable Document Format (*.pdf)|*.pdf";
                    }

                if (SelectedExtension.Type == ReportExportType.Excel)
                    {
                    filter = "Microsoft Excel Dokument (*.xlsx)|*.xlsx";
                    }

                if (SelectedExtension.Type == ReportExportType.Xps)
                    {
                    filter = "XPS-Dokument (*.xps)|*.xps";
                    }

                var dialog = new SaveFileDialog
                    {
                        Filter = filter,
                        Title = "Report speichern unter"
                    };

                // The dialog starts in the folder of the checklist file, and a relative folder is
                // resolved against the executable's folder.
                string directory = ZlpPathHelper.GetDirectoryPathNameFromFilePath(_checklistService.CurrentChecklist.ChecklistFile);

                if (!ZlpPathHelper.IsAbsolutePath(directory))
                    {
                    directory = ZlpPathHelper.GetAbsolutePath(directory, ZlpPathHelper.GetDirectoryPathNameFromFilePath(System.Windows.Forms.Application.ExecutablePath));
                    }

                // Name and folder are preset only when a report filename was produced, and the
                // folder only when it exists.
                if (fileName != null)
                    {
                    dialog.FileName = fileName;

                    if (ZlpIOHelper.DirectoryExists(directory))
                        {
                        dialog.InitialDirectory = directory;
                        }
                    }

                var result = dialog.ShowDialog();

                // Cancelling or closing the dialog gives false or null, and both end the export
                // with nothing written.
                if (!result.HasValue || !result.Value)
                    {
                    return;
                    }

                filePath = dialog.FileName;
                }

            try
                {
                // A failed probe shows an access-denied error naming the target folder and returns
                // before any job starts, so neither the failure box nor auto-open follows.
                if (!IsWritable(filePath))
                    {
                    Log.Error(LocalizationHelper.GetLocalizedString("LorraVo.Localization.Resources", "Common_Error"));
                    DialogHelper.ShowError(_application.MessageBoxService, LocalizationHelper.GetLocalizedString("LorraVo.Localization.Resources", "Common_Error"), LocalizationHelper.GetLocalizedString("LorraVo.Localization.Resources", "Common_Error") + ": " + string.Format(LocalizationHelper.GetLocalizedString("LorraVo.Localization.Resources", "Dialogs_AccessDenied"), ZlpPathHelper.GetDirectoryPathNameFromFilePath(filePath)));
                    return;
                    }

                //| export

                var job = _application.BackgroundWorkService.NewJob(token =>
                    {
                    token.Message = LocalizationHelper.GetLocalizedString("LorraVo.Localization.Resources", "Exportvorgang...");
                    // The lambda captures filePath and reads the checklist and the current profile
                    // when the job runs.
                    ReportService.GenerateReport(_checklistService.CurrentChecklist, filePath, _profileService.CurrentReportProfile);
                    });

                // The job cannot be cancelled, and it is started with WaitForCompletion before the
                // code moves on to the open step.
                job.CancellingMode = CancellingMode.NotAllowed;
                job.Start(JobOptions.WaitForCompletion);
                }
            catch (Exception ex)
                {
                // The exception is logged and shown here, and it is also stored in error, so the
                // failure box below adds a second message.
                Log.Error(LocalizationHelper.GetLocalizedString("LorraVo.Localization.Resources", "Common_Error"), ex);
                DialogHelper.ShowError(_application.MessageBoxService, LocalizationHelper.GetLocalizedString("LorraVo.Localization.Resources", "Common_Error"), LocalizationHelper.GetLocalizedString("LorraVo.Localization.Resources", "Common_Error") + ": " + ex.Message);
                error = ex.Message;
                }

            //  error handling

            if (!string.IsNullOrEmpty(error))
                {
                // Reached only after an exception inside the try block.
                _application.MessageBoxService.Show("Report konnte nicht erstellt werden.", null, error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            else
                {
                // open file

                if (OpenAuto)
                    {
                    try
                        {
                        // Opens the report with its associated program through the shell. A
                        // failure here only shows a message, and the written report is kept.
                        Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
                        }
                    catch (Exception ex)
                        {
                        _application.MessageBoxService.Show(string.Format("Report ist erstellt, konnte aber nicht geöffnet werden."), null, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }

        #endregion

        #region Static Fields

        /// <summary>
        /// One logger shared by all instances of the view model.
        /// </summary>
        private readonly static ILog Log = LogManager.GetLogger(typeof(ReportSaveViewModel));

        #endregion
        #region Fields

        /// <summary>
        /// These four services are taken from their singletons in the constructor.
        /// </summary>
        private readonly IChecklistService _checklistService;
        private readonly IReportSettingsService _profileService;
        private readonly IRayFlowConnectorService _rayFlowConnectorService;
        private readonly ICommandLineService _commandLineService;

        private readonly RayApplication _application;
        private List<Extension> _extensions;
        private Extension _selectedExtension;
        private bool _isExportToRayFlowSelected;
        /// <summary>
        /// A single template name shared by all formats. The Templates getter replaces it whenever
        /// the selected format does not contain it.
        /// </summary>
        private string _selectedTemplate;

        private ICommand _exportCommand;

        private bool _openAuto;

        #endregion
        }
    }

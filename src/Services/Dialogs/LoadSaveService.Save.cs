using System;
using System.IO;
using System.Security;
using Microsoft.Win32;
using Calsafen.RaySuite.Common.Core.Services;
using Calsafen.RaySuite.Common.Localization.Localization;

namespace LorraVo.Services.Dialogs
{
    /// <summary>
    /// Load Save Service: saving.
    /// </summary>
    public partial class LoadSaveService
    {
        #region public members

        /// <summary>
        /// Saves the current checklist to its file, with its answers when <paramref name="includeState"/>.
        /// </summary>
        public SavingResult Save(IMessageBoxService messageBoxService, IBackgroundWorkService backgroundWorkService, bool includeState)
        {
            return SaveFile(messageBoxService, backgroundWorkService, _checklistService.CurrentChecklist.ChecklistFile, includeState, _checklistService.IsStructureReadOnly);
        }

        /// <summary>
        /// Asks for a project or checklist file and saves the current checklist to it; a project keeps the answers,
        /// a read-only checklist stays read-only.
        /// </summary>
        public SavingResult SaveAsDialog(IMessageBoxService messageBoxService, IBackgroundWorkService backgroundWorkService)
        {
            // Filter index 1 is the project type, 2 the checklist type.
            string path = ShowSaveFileDialog(Constants.DefaultSaveFilter, _checklistService.IsProject ? 1 : 2);
            if (path == null)
            {
                return SavingResult.Cancelled;
            }

            bool includeState = string.Equals(Path.GetExtension(path), ".rqcp", StringComparison.OrdinalIgnoreCase);
            return SaveFile(messageBoxService, backgroundWorkService, path, includeState, _checklistService.IsStructureReadOnly);
        }

        /// <summary>
        /// Asks for a checklist file and saves the current checklist to it without answers; an encrypted
        /// checklist is saved read-only (answers only, no editing).
        /// </summary>
        public SavingResult SaveAsChecklistDialog(IMessageBoxService messageBoxService, IBackgroundWorkService backgroundWorkService, bool encrypted)
        {
            string path = ShowSaveFileDialog(Constants.DefaultSaveChecklistFilter, 1);
            return path == null ? SavingResult.Cancelled : SaveFile(messageBoxService, backgroundWorkService, path, false, encrypted);
        }

        /// <summary>
        /// Asks for a project file and saves the current checklist with its answers to it; a read-only checklist stays read-only.
        /// </summary>
        public SavingResult SaveAsProjectDialog(IMessageBoxService messageBoxService, IBackgroundWorkService backgroundWorkService)
        {
            string path = ShowSaveFileDialog(Constants.DefaultSaveProjectFilter, 1);
            return path == null ? SavingResult.Cancelled : SaveFile(messageBoxService, backgroundWorkService, path, true, _checklistService.IsStructureReadOnly);
        }

        #endregion

        #region private members

        /// <summary>
        /// Shows the save dialog; returns the chosen file, or null when cancelled.
        /// </summary>
        private string ShowSaveFileDialog(string filter, int filterIndex)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = filter,
                FilterIndex = filterIndex,
                Title = LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "LoadSaveService.SaveAsDialog.Title"),
                FileName = Path.GetFileNameWithoutExtension(_checklistService.CurrentChecklist.ChecklistFile),
                InitialDirectory = GetWorkingLoadSaveDirectory()
            };

            return saveFileDialog.ShowDialog() == true ? saveFileDialog.FileName : null;
        }

        /// <summary>
        /// Saves the current checklist to the file, which becomes its file; signs it when signing on save is
        /// set or, for a signed checklist, when the user wants it.
        /// </summary>
        private SavingResult SaveFile(IMessageBoxService messageBoxService, IBackgroundWorkService backgroundWorkService, string path, bool includeState, bool structureReadOnly)
        {
            SecureString signingPassword = null;
            if (_configurationService.SignChecklistOnSaving || ShowSigningChecklistOnSaveDialog(messageBoxService))
            {
                signingPassword = DialogHelper.GetPasswordInput(
                    messageBoxService,
                    LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "Dialog.SaveChecklist.SigningPassword.Title"),
                    LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "Dialog.SaveChecklist.SigningPassword"));
                if (signingPassword == null)
                {
                    return SavingResult.Cancelled;
                }
            }

            IJob backgroundJob = backgroundWorkService.NewJob(token =>
            {
                token.Message = LocalizationHelper.GetLocalizedString(LocalizationConstants.Keys.LorraVo, "MainWindow.Service.Saving");
                _checklistService.SaveAs(path, includeState, true, signingPassword, structureReadOnly);
            });
            backgroundJob.CancellingMode = CancellingMode.None;

            try
            {
                backgroundJob.Start(JobOptions.WaitForCompletion);
                _recentFileService.AddRecentFile(path, _checklistService.CurrentChecklist.Title);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                DialogHelper.ShowError(messageBoxService, ex, false);
                return SavingResult.Error;
            }

            return includeState ? SavingResult.Project : SavingResult.Checklist;
        }

        #endregion
    }
}

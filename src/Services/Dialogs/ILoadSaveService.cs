using LorraVo.Core;
using Calsafen.RaySuite.Common.Core.Services;
using IMessageBoxService = Calsafen.RaySuite.Common.Core.Services.IMessageBoxService;

namespace LorraVo.Services.Dialogs
{
	/// <summary>
	/// Describes all dialogs that can be opened
	/// </summary>
	public interface ILoadSaveService
	{
		/// <summary>
		/// Opens the open file dialog to open a checklist
		/// </summary>
		/// <param name="messageBoxService">MsgBox Service</param>
		/// <param name="backgroundWorkerService">BG Worker Service</param>
		/// <param name="filter">Filter</param>
		/// <param name="title">Title</param>
		/// <returns>True if dialog has been opened and a checklist got loaded, otherwise false</returns>
		bool LoadDialog(
			IMessageBoxService messageBoxService,
			IBackgroundWorkService backgroundWorkerService,
			string filter,
			string title);

		/// <summary>
		/// Loads a file
		/// </summary>
		/// <param name="messageBoxService">MsgBox Service</param>
		/// <param name="backgroundWorkService">BG Worker Service</param>
		/// <param name="filename">Filename</param>
		void Load(
			IMessageBoxService messageBoxService,
			IBackgroundWorkService backgroundWorkService,
			string filename);

		/// <summary>
		/// Save file
		/// </summary>
		/// <param name="messageBoxService">MsgBox Service</param>
		/// <param name="backgroundWorkService">BG Worker Service</param>
		/// <param name="includeState">true to include the state for project, otherwise false</param>
		/// <returns>Result of saving</returns>
		SavingResult Save(IMessageBoxService messageBoxService,
		                  IBackgroundWorkService backgroundWorkService,
		                  bool includeState);

		/// <summary>
		/// Opens a Save As dialog
		/// </summary>
		/// <param name="messageBoxService">MsgBox Service</param>
		/// <param name="backgroundWorkService">BG Worker Service</param>
		/// <returns>Result of saving</returns>
		SavingResult SaveAsDialog(IMessageBoxService messageBoxService,
		                          IBackgroundWorkService backgroundWorkService);

		/// <summary>
		/// Open the save as checklist dialog
		/// </summary>
		/// <param name="messageBoxService">MsgBox Service</param>
		/// <param name="backgroundWorkService">BG Worker Service</param>
		/// <param name="encrypted">True to save file encrypted</param>
		/// <returns>Result of saving</returns>
		SavingResult SaveAsChecklistDialog(IMessageBoxService messageBoxService,
		                                   IBackgroundWorkService backgroundWorkService,
											bool encrypted);

		/// <summary>
		/// Open the save as project dialog
		/// </summary>
		/// <param name="messageBoxService">MsgBox Service</param>
		/// <param name="backgroundWorkService">BG Worker Service</param>
		/// <returns>Result of saving</returns>
		SavingResult SaveAsProjectDialog(IMessageBoxService messageBoxService,
		                                  IBackgroundWorkService backgroundWorkService);

		/// <summary>
		/// Check if the current checklist can be closed and open new one or exit program
		/// </summary>
		/// <param name="messageBoxService">MsgBox Service</param>
		/// <param name="backgroundWorkService">BG Worker Service</param>
		/// <returns>True if checklist can be closed otherwise false</returns>
		bool CanCloseCurrentChecklist(IMessageBoxService messageBoxService,
		                              IBackgroundWorkService backgroundWorkService);

		/// <summary>
		/// Handles the creation of a new checklist with a selected (or NewChecklistTemplate.xml) template
		/// </summary>
		/// <param name="messageBoxService">MsgBox Service</param>
		/// <param name="backgroundWorkerService">BG Worker Service</param>
		/// <returns>True if a checklist has been created</returns>
		bool CreateChecklistDialog(IMessageBoxService messageBoxService,
		                           IBackgroundWorkService backgroundWorkerService);
	}
}

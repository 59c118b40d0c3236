using System.Collections.Generic;
using Calsafen.RaySuite.Common.Core.Services;
using Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox;
using LorraVo.Presentation.Checklist.ViewModel;
using IMessageBoxService = Calsafen.RaySuite.Common.Core.Services.IMessageBoxService;

namespace LorraVo.Services.CommandLine
{
	#region ICommandLineService Interface in LorraVo.Services

	/// <summary>
	/// Interface that contains functionality for reading and interpreting command line arguments.
	/// </summary>
	public interface ICommandLineService
	{
		/// <summary>
		/// Reads and validates command line arguments and stores them into appropriate properties.
		/// </summary>
		/// <param name="cmd">Command line arguments.</param>
		void Parse(IEnumerable<string> cmd);

		/// <summary>
		/// Performes auto report on escaped checklist.
		/// </summary>
		/// <param name="checklist">Loaded escaped checklist.</param>
		/// <param name="messageBoxService">Service for showing error and question mesages.</param>
		void AutoReportMethod(ChecklistViewModel checklist, IMessageBoxService messageBoxService);

		/// <summary>
		/// Perform auto report on checklist and report will be saved on drive.
		/// </summary>
		/// <param name="checklistViewModel">Loaded checklist.</param>
		/// <param name="messageBoxService">Service for showing error and question mesages.</param>
		void AutoReportToDiskMethod(ChecklistViewModel checklistViewModel, IMessageBoxService messageBoxService);

		/// <summary>
		/// The name of machine where it is executed.
		/// </summary>
		string MachineName { get;  }

		/// <summary>
		/// Parameter that tells if checklist passed to application is valid.
		/// </summary>
		bool ValidChecklist { get;  }

		/// <summary>
		/// Parameter that tells if auto report is selected.
		/// </summary>
		bool AutoReport { get; }

		/// <summary>
		/// Parameter that tells if disk report is selected.
		/// </summary>
		bool DiskReport { get; }

		/// <summary>
		/// Checklist file path and name.
		/// </summary>
		string ChecklistFile { get; }

		/// <summary>
		/// Report template.
		/// </summary>
		string ReportProfile { get; }

		/// <summary>
		/// Message box result settings.
		/// </summary>
		MessageBoxTextData Result { get; }

		/// <summary>
		/// Parses condition parameters.
		/// </summary>
		/// <returns>Paramteres.</returns>
		Dictionary<string, string> GetElementParameters();

		/// <summary>
		/// Returns RayFlow package id into which QC package report should be uploaded
		/// </summary>
		string RayFlowPackageId { get; }

		/// <summary>
		/// Returns RayFlow project id corresponding to RayFlowPackageId variable
		/// </summary>
		string RayFlowProjectId { get; }

		/// <summary>
		/// Returns web application url.
		/// </summary>
		string RayFlowUrl { get; }

		/// <summary>
		/// Returns User which will be used for connection to the RayFlow web application
		/// </summary>
		string RayFlowUser { get; }

		/// <summary>
		/// Returns password which will be used for connection to the RayFlow web application
		/// </summary>
		string RayFlowPassword { get; }

		/// <summary>
		/// Automaticaly generated report path
		/// </summary>
		string ReportPath { get; set; }

		/// <summary>
		/// Paramater that tells if this is executing in silent mode 
		/// </summary>
		bool SilentMode { get; }
	}

	#endregion
}

using System.Collections.Generic;
using System.Collections.ObjectModel;
using Calsafen.RaySuite.Common.Controls.RecentItems;

namespace LorraVo.Services.RecentFile
{
	#region IRecentFileService Interface in LorraVo.Presentation.IRecentFileService

	/// <summary>
	/// Describes the Recent File Service
	/// </summary>
	public interface IRecentFileService : IRecentItemManager
	{
		/// <summary>
		/// Event is triggered when the list has been changed
		/// </summary>
		event Delegates.RecentFileListChangedHandler RecentFileListChangedEvent;

		/// <summary>
		/// List of recent files
		/// </summary>
		ObservableCollection<RecentItemProxy> RecentFiles { get;  }

		/// <summary>
		/// Clean up the recent file list and remove old entires
		/// </summary>
		void CleanUpRecentFileList();

		/// <summary>
		/// Adds a recent file
		/// </summary>
		/// <param name="path">Path to the recent file</param>
		/// <param name="title">Title</param>
		/// <returns>Proxy</returns>
		RecentItemProxy AddRecentFile(string path, string title);
	}

	#endregion
}

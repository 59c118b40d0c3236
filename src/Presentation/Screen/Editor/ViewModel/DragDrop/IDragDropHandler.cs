using Calsafen.RaySuite.Common.DragDrop;

namespace LorraVo.Presentation.Screen.Editor.ViewModel.DragDrop
{
	#region IDragDropHandler Interface in DragDropHandling

	/// <summary>
	/// Describes a handler for drag and drop operations
	/// </summary>
	internal interface IDragDropHandler
	{
		/// <summary>
		/// Checks if the dragged data can be dropped
		/// </summary>
		/// <param name="dropInfo">Drop information</param>
		/// <param name="dragInfo">Drag information</param>
		/// <returns>True if dropping is possible, otherwise false</returns>
		bool CanDrop(DragAndDropManager.DropInfo dropInfo, DragAndDropManager.DragInfo dragInfo);

		/// <summary>
		/// Handles the drag and drop operation
		/// </summary>
		/// <param name="dropInfo">Drop information</param>
		/// <param name="dragInfo">Drag information</param>
		void Handle(DragAndDropManager.DropInfo dropInfo, DragAndDropManager.DragInfo dragInfo);

		/// <summary>
		/// Performs the drop
		/// </summary>
		/// <param name="dropInfo">Drop information</param>
		/// <param name="dragInfo">Drag information</param>
		/// <returns>True if the drop has been performed, otherwise false</returns>
		bool DoDrop(DragAndDropManager.DropInfo dropInfo, DragAndDropManager.DragInfo dragInfo);
	}

	#endregion
}

namespace LorraVo.Services.Dialogs
{
	#region Public Enum in Class LorraVo.Services.Dialogs

	/// <summary>
	/// Describes the saving result
	/// </summary>
	public enum SavingResult
	{
		/// <summary>
		/// Saved as checklist
		/// </summary>
		Checklist,

		/// <summary>
		/// Saved as project
		/// </summary>
		Project,

		/// <summary>
		/// Cancelled
		/// </summary>
		Cancelled,

		/// <summary>
		/// Error while saving
		/// </summary>
		Error
	}

	#endregion
}

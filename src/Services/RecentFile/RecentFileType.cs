namespace LorraVo.Services.RecentFile
{
	#region Public Enum in Class LorraVo.Services.RecentFile-<RecentFileType>

	/// <summary>
	/// Enum definition describing the Recent File Type
	/// </summary>
	public enum RecentFileType
	{
		/// <summary>
		/// rqct - LorraVo Checklist
		/// </summary>
		Rqct,

		/// <summary>
		/// rqcp - LorraVo Project
		/// </summary>
		Rqcp

	}

	#endregion
}

namespace LorraVo.Messaging
{
	#region Public Enum in Class LorraVo.Messaging

	/// <summary>
	/// Describes the type of a supporting file
	/// </summary>
	public enum SupportingFileType
	{
		/// <summary>
		/// Help file
		/// </summary>
		Help,

		/// <summary>
		/// Image file
		/// </summary>
		Image,

		/// <summary>
		/// Resource file
		/// </summary>
		Resource
	}

	#endregion
}

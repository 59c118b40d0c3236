namespace LorraVo.Converters
{
	#region Public Enum in Class LorraVo.Converters

	/// <summary>
	/// Describes the direction when converting structure.
	/// </summary>
	public enum ConventerDirection
	{
		/// <summary>
		/// Converts from project to ui structure or vice versa.
		/// </summary>
		Normal,
		/// <summary>
		/// Converts value to boolean result and vice versa.
		/// </summary>
		Inverse
	}

	#endregion
}

namespace LorraVo.Presentation.Screen.Editor.View.Columns.Attributes
{
	#region Public Enum in Class LorraVo.Presentation.Editor.View.Columns.Attributes

	/// <summary>
	/// Describes the required information for different column types
	/// </summary>
	public enum RequiredInformation
	{
		/// <summary>
		/// Element name
		/// </summary>
		ElementName,

		/// <summary>
		/// Element index
		/// </summary>
		ElementIndex
	}

	#endregion
}

namespace LorraVo.Presentation.Screen.Editor.Helpers
{
	#region Public Enum in Class LorraVo.Presentation.Editor.Tabs

	/// <summary>
	/// Describes the Tabs in Editor
	/// </summary>
	public enum Tab
	{
		/// <summary>
		/// Conditions
		/// </summary>
		Conditions,

		/// <summary>
		/// Plugin
		/// </summary>
		Plugin
	}

	#endregion
}

using System;

namespace LorraVo.Presentation.Controls.PowerShellOutputWindow
{
	#region Public Enum in Class LorraVo.Presentation.PowerShellOutputEventArgs

	/// <summary>
	/// Enum definition describing the Power Shell Output Type
	/// </summary>
	public enum PowerShellOutputType
	{
		/// <summary>
		/// Debug
		/// </summary>
		Debug,

		/// <summary>
		/// Verbose
		/// </summary>
		Verbose,

		/// <summary>
		/// Warning
		/// </summary>
		Warning
	}

	#endregion
}

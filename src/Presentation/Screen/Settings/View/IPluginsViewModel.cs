using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace LorraVo.Presentation.Screen.Settings.View
{
	#region IPluginsViewModel Interface in LorraVo.Presentation.IPluginsViewModel

	/// <summary>
	/// Describes the view model of the plugin settings
	/// </summary>
	public interface IPluginsViewModel
	{
		/// <summary>
		/// List of all dll 3rd party plugins.
		/// </summary>
		ObservableCollection<string> DllPlugins { get; }

		/// <summary>
		/// List of all PowerShell plugins.
		/// </summary>
		ObservableCollection<string> PowerShellPlugins { get; }

		/// <summary>
		/// Selected dll 3rd party plugin.
		/// </summary>
		string SelectedDllPlugin { get; set; }

		/// <summary>
		/// Selected Power Shell plugin.
		/// </summary>
		string SelectedPowerShellPlugin { get; set; }

		/// <summary>
		/// Removes selected dll plugin from list.
		/// </summary>
		ICommand RemoveSelectedDllPluginCommand { get; }

		/// <summary>
		/// Opens fileDialog for adding of new dll plugin.
		/// </summary>
		ICommand AddDllPluginCommand { get; }

		/// <summary>
		/// Removes selected Power Shell plugin from list.
		/// </summary>
		ICommand RemoveSelectedPowerShellPluginCommand { get; }

		/// <summary>
		/// Opens fileDialog for adding of new dll Power Shell plugin
		/// </summary>
		ICommand AddPowerShellPluginCommand { get; }
	}

	#endregion
}

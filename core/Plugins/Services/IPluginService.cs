using System;
using System.Collections.Generic;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Plugin;
using LorraVo.Plugins.PowerShell;

namespace LorraVo.Plugins.Services
{
    /// <summary>
    /// The loaded plug-ins (built-in, and those of the plug-in folders of the program and of the current checklist),
    /// and the run of an element's function.
    /// </summary>
    public interface IPluginService
    {
        /// <summary>Raised after the loaded plug-ins changed.</summary>
        event EventHandler PluginsChanged;

        IEnumerable<IPlugin> Plugins { get; }

        /// <summary>Each plug-in read from a folder with its file (DLL) or folder (PowerShell) name.</summary>
        IEnumerable<KeyValuePair<IPlugin, string>> Filenames { get; }

        /// <summary>
        /// Reads the DLL and PowerShell plug-ins of the folder's plug-in folder; one already loaded under the same
        /// name and version throws a <see cref="DuplicatePluginException"/>.
        /// </summary>
        void ReadPluginsFromFolder(string folder);

        /// <summary>Drops the plug-ins read from folders; the built-in ones stay.</summary>
        void DiscardPlugins();

        /// <summary>
        /// A new function of the element: the named function (without a plug-in name, the first function of that
        /// name) with copies of its parameters at their defaults.
        /// </summary>
        FunctionCommunicationInfo GeneratePluginCommunicationInfo(BaseElement element, string pluginName, string version, string functionName);

        /// <summary>
        /// Runs the function of an element of the current checklist and lets its result answer the element; false
        /// (and the failure in HasError, ErrorMessage, Exception) when it did not run or failed.
        /// </summary>
        bool RunFunction(FunctionCommunicationInfo function);

        /// <summary>The PowerShell plug-ins that need a newer PowerShell than the given major version.</summary>
        List<PowerShellPlugin> GetPluginsInvalidForPowerShellVersion(int version);
    }
}

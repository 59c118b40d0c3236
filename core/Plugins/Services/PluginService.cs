/*
 * Keeps one list of loaded plug-ins, built-in ones first and then those read from plug-in folders,
 * and runs an element's function against that list. Folder plug-ins live in a dictionary that also
 * records the file or folder each came from. Opening or creating a checklist clears them and reads
 * the program's folder, then the working directory's. RunFunction resolves a function by plug-in
 * name and version, checks the licence callback, gathers the inputs from the current checklist and
 * writes the result back to the element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Calsafen.RaySuite.Common.Localization.Localization;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Core.Services.RayFlow;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Plugin;
using LorraVo.Plugins.Internal;
using LorraVo.Plugins.PowerShell;
using log4net;

namespace LorraVo.Plugins.Services
{
    /// <summary>
    /// The loaded plug-ins. When a checklist is opened or created, the plug-ins of the program's plug-in folder and of
    /// the checklist's own (in its working directory) are read anew.
    /// </summary>
    public class PluginService : IPluginService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PluginService));
        /// <summary>
        /// Built once per instance and never cleared, so DiscardPlugins cannot drop the built-in
        /// plug-ins.
        /// </summary>
        private readonly List<IPlugin> builtIn = BuiltInPlugins.Create();
        /// <summary>
        /// Holds only plug-ins read from folders, each with its DLL file name (extension included)
        /// or PowerShell folder name; its keys form the folder half of Plugins.
        /// </summary>
        private readonly Dictionary<IPlugin, string> filenames = new Dictionary<IPlugin, string>();

        private PluginService()
        {
            ChecklistService.Instance.CurrentChecklistChangedEvent += this.OnChecklistChanged;
        }

        public static PluginService Instance { get; } = new PluginService();

        public event EventHandler PluginsChanged;

        /// <summary>The licence's answer whether a plug-in may run; while unset, none may.</summary>
        public Func<IPlugin, bool> IsPluginLicensed { get; set; }

        /// <summary>The RayFlow connection the built-in RayFlow functions use.</summary>
        public IRayFlowConnectorService RayFlowConnectorService { get; set; }

        /// <summary>
        /// Each read builds a fresh list, so callers can enumerate it while plug-ins are added or
        /// discarded; built-in plug-ins come first and so win any first-match search.
        /// </summary>
        public IEnumerable<IPlugin> Plugins => this.builtIn.Concat(this.filenames.Keys).ToList();

        public IEnumerable<KeyValuePair<IPlugin, string>> Filenames => this.filenames.ToList();

        /// <summary>The highest minimum PowerShell version of the loaded PowerShell plug-ins; 0 without any.</summary>
        public int MinPowerShellVersion => this.Plugins.OfType<PowerShellPlugin>().Select(p => p.PowerShellVersion).DefaultIfEmpty(0).Max();

        /// <summary>False for the built-in plug-ins.</summary>
        public bool IsNativePlugin(IPlugin plugin)
        {
            return !(plugin is InternalPlugin);
        }

        public void ReadPluginsFromFolder(string folder)
        {
            var directory = FileHelper.GetPluginDirectory(folder);
            if (Directory.Exists(directory))
            {
                // DLLs are read before PowerShell folders, each group sorted by name ignoring
                // case, so the load order, and which of two clashing plug-ins throws, is the same
                // on every run.
                foreach (var file in Directory.GetFiles(directory, "*.dll").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    // A file that is no .NET assembly yields no plug-ins; a public plug-in type
                    // without a parameterless constructor throws out of this loop.
                    foreach (var plugin in LoadDllPlugins(file))
                    {
                        this.Add(plugin, Path.GetFileName(file));
                    }
                }
                foreach (var subfolder in Directory.GetDirectories(directory).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    this.Add(PowerShellPlugin.Read(subfolder), Path.GetFileName(subfolder));
                }
            }
            // Raised even when the plug-in directory is missing, but not when Add throws; plug-ins
            // added before a duplicate then stay loaded without the event.
            this.PluginsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void DiscardPlugins()
        {
            this.filenames.Clear();
            this.PluginsChanged?.Invoke(this, EventArgs.Empty);
        }

        public FunctionCommunicationInfo GeneratePluginCommunicationInfo(BaseElement element, string pluginName, string version, string functionName)
        {
            // Without a plug-in name, the first plug-in in Plugins order that has a function of
            // that name is taken, so a built-in function shadows a folder one; no such function
            // makes First throw.
            var plugin = pluginName == null
                ? this.Plugins.First(p => p.Functions.Any(f => f.Name == functionName))
                : this.Plugins.FindByNameAndVersion(pluginName, version);
            var function = plugin.Functions.First(f => f.Name == functionName);
            return new FunctionCommunicationInfo
            {
                PluginName = plugin.Name,
                PluginVersion = plugin.Version,
                PluginType = plugin.Type,
                FunctionName = function.Name,
                ExpectedRuntime = function.ExpectedRuntime,
                Parameters = function.Parameters.Select(p =>
                {
                    // Each element gets its own reset copy, so editing an element's inputs never
                    // touches the declared parameters or another element's.
                    var copy = p.Clone();
                    copy.Reset();
                    return copy;
                }).ToList()
            };
        }

        /// <summary>
        /// Each parameter passes its fixed text, or the answer of the element whose id it holds; the function's result
        /// answers the element that carries it.
        /// </summary>
        public bool RunFunction(FunctionCommunicationInfo function)
        {
            // The state of an earlier run is cleared first, so a run that now succeeds shows no
            // old error; AlreadyStarted stays set even when the run fails.
            function.AlreadyStarted = true;
            function.HasError = false;
            function.ErrorMessage = null;
            function.Exception = null;
            var plugin = this.Plugins.FindByNameAndVersion(function.PluginName, function.PluginVersion);
            var callee = plugin?.Functions.FirstOrDefault(f => string.Equals(f.Name, function.FunctionName, StringComparison.OrdinalIgnoreCase));
            if (callee == null)
            {
                return Fail(function, string.Format(Text("PluginFunctionNotFound"), function.PluginName, function.PluginVersion, function.FunctionName), null);
            }
            // Checked after the look-up, so an unknown function reports not found rather than
            // unlicensed; while no callback is set, every plug-in fails here, built-in ones
            // included.
            if (this.IsPluginLicensed == null || !this.IsPluginLicensed(plugin))
            {
                return Fail(function, string.Format(Text("PluginNotLicensed"), plugin.Name, plugin.Version), null);
            }
            try
            {
                // From here on, each failure lands in the catch below: no current checklist, two
                // parameters of one name (ToDictionary), a throwing function, or no element
                // carrying this function.
                var elements = ChecklistService.Instance.CurrentChecklist.AllElements.ToList();
                // A ChecklistItem parameter holds an element id and passes that element's first
                // value; an input naming an element answered "true" passes "true", and an id that
                // matches no element passes null.
                var values = function.Parameters.ToDictionary(p => p.Name, p => p.ParameterType == ParameterType.ChecklistItem
                    ? elements.FirstOrDefault(e => e.ElementId == p.Input)?.GetValues().FirstOrDefault()
                    : p.Input);
                var result = callee.Execute(values);
                // The carrier is found by reference to this very object, and its values are
                // replaced by the single result, which may be null.
                elements.First(e => e.Function == function).RestoreValues(new List<string> { result });
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Plug-in function " + function.PluginName + "." + function.FunctionName + " failed.", ex);
                return Fail(function, string.Format(Text("PluginFunctionFailed"), function.FunctionName), ex);
            }
        }

        public List<PowerShellPlugin> GetPluginsInvalidForPowerShellVersion(int version)
        {
            return this.Plugins.OfType<PowerShellPlugin>().Where(p => p.PowerShellVersion > version).ToList();
        }

        /// <summary>
        /// The plug-ins of an assembly: an instance of each public type implementing <see cref="IPlugin"/>. A shadow copy
        /// is loaded, each into a context of its own, so that the file stays free to be replaced; a file that is no .NET
        /// assembly has none.
        /// </summary>
        internal static List<IPlugin> LoadDllPlugins(string file)
        {
            Assembly assembly;
            try
            {
                // The context is named after the file path and loads the shadow copy, not the file
                // itself; only BadImageFormatException becomes an empty list, and any other load
                // error propagates.
                assembly = new AssemblyLoadContext(file).LoadFromAssemblyPath(ShadowCopyService.Instance.GetShadowCopy(file));
            }
            catch (BadImageFormatException ex)
            {
                Log.Warn(file + " is no plug-in assembly.", ex);
                return new List<IPlugin>();
            }
            return assembly.GetExportedTypes().Where(t => typeof(IPlugin).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                .Select(t => (IPlugin)Activator.CreateInstance(t)).ToList();
        }

        private static bool Fail(FunctionCommunicationInfo function, string message, Exception exception)
        {
            function.HasError = true;
            function.ErrorMessage = message;
            function.Exception = exception;
            return false;
        }

        private static string Text(string key)
        {
            return LocalizationHelper.GetLocalizedString("LorraVo", key);
        }

        private void Add(IPlugin plugin, string filename)
        {
            // Checked against built-in and folder plug-ins alike. The name ignores case and the
            // version must match exactly, so "Tools" 1.0 clashes with "tools" 1.0 but not with
            // "Tools" 1.00.
            if (this.Plugins.FindByNameAndVersion(plugin.Name, plugin.Version) != null)
            {
                throw new DuplicatePluginException(string.Format(Text("PluginDuplicate"), plugin.Name, plugin.Version, filename));
            }
            this.filenames.Add(plugin, filename);
        }

        /// <summary>
        /// A checklist was opened or created: its plug-ins and the program's are read anew.
        /// </summary>
        private void OnChecklistChanged(object sender, ChecklistChangedEventArgs args)
        {
            // Only a new current checklist reloads. The program's folder is read before the
            // working directory, so a checklist plug-in that clashes with a program one is the one
            // that throws.
            if (args.Operation == ChecklistChangedEventArgs.ListOperation.New)
            {
                this.DiscardPlugins();
                this.ReadPluginsFromFolder(DirectoryHelper.BaseDirectory);
                this.ReadPluginsFromFolder(DirectoryHelper.WorkingDirectory);
            }
        }
    }
}

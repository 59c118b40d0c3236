using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using LorraVo.Core.Helpers;
using LorraVo.Data.Definition.Plugin;
using LorraVo.Plugins.Model;

namespace LorraVo.Plugins.PowerShell
{
    /// <summary>
    /// A PowerShell plug-in: a folder holding <see cref="ManifestFile"/> (name, version, minimum PowerShell version,
    /// functions with their parameters and script files) and the scripts.
    /// </summary>
    [XmlRoot("PowerShellPlugin")]
    public class PowerShellPlugin : IPlugin
    {
        public const string ManifestFile = "Plugin.xml";

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        /// <summary>The lowest PowerShell major version the scripts run on.</summary>
        [XmlAttribute]
        public int PowerShellVersion { get; set; }

        [XmlElement("Function")]
        public List<PowerShellFunction> PowerShellFunctions { get; set; } = new List<PowerShellFunction>();

        [XmlIgnore]
        public PluginType Type => PluginType.PowerShell;

        [XmlIgnore]
        public IEnumerable<IFunction> Functions => this.PowerShellFunctions;

        /// <summary>The plug-in's folder.</summary>
        [XmlIgnore]
        public string Folder { get; private set; }

        /// <summary>
        /// Reads the plug-in of a folder; a manifest that cannot be read throws (InvalidOperationException from XML).
        /// </summary>
        public static PowerShellPlugin Read(string folder)
        {
            var plugin = XmlSerializationHelper.Deserialize<PowerShellPlugin>(Path.Combine(folder, ManifestFile));
            plugin.Folder = folder;
            plugin.PowerShellFunctions.ForEach(f => f.PlugIn = plugin);
            return plugin;
        }
    }
}

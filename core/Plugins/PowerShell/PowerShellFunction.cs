using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Xml.Serialization;
using LorraVo.Data.Definition.Element;
using LorraVo.Data.Definition.Plugin;
using LorraVo.Plugins.Model;
using LorraVo.Plugins.Model.Parameter;

namespace LorraVo.Plugins.PowerShell
{
    /// <summary>
    /// A function of a PowerShell plug-in: a script of the plug-in's folder, run in-process with the parameters as
    /// named script parameters; its last output object is the answer.
    /// </summary>
    public class PowerShellFunction : IFunction
    {
        [XmlAttribute]
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>The script file, relative to the plug-in's folder.</summary>
        [XmlAttribute]
        public string Script { get; set; }

        [XmlAttribute]
        public ElementType AllowedElementType { get; set; }

        [XmlAttribute]
        public ExpectedRuntime ExpectedRuntime { get; set; }

        [XmlElement("String", typeof(StringParameter))]
        [XmlElement("Number", typeof(NumberParameter))]
        [XmlElement("Boolean", typeof(BooleanParameter))]
        [XmlElement("MultiString", typeof(MultiStringParameter))]
        public List<FunctionParameter> Parameters { get; set; } = new List<FunctionParameter>();

        [XmlIgnore]
        public bool IsNative => true;

        [XmlIgnore]
        public PowerShellPlugin PlugIn { get; set; }

        /// <summary>The verbose, debug and warning records of the last run (shown when debugging).</summary>
        [XmlIgnore]
        public List<InformationalRecord> StreamRecords { get; private set; }

        /// <summary>
        /// Runs the script; an error record or a terminating error fails the run.
        /// </summary>
        public string Execute(IDictionary<string, string> parameters)
        {
            var state = InitialSessionState.CreateDefault();
            state.Variables.Add(new SessionStateVariableEntry("VerbosePreference", ActionPreference.Continue, null));
            state.Variables.Add(new SessionStateVariableEntry("DebugPreference", ActionPreference.Continue, null));
            using (var shell = System.Management.Automation.PowerShell.Create(state))
            {
                shell.AddScript(File.ReadAllText(Path.Combine(this.PlugIn.Folder, this.Script)));
                // An empty input is left out (so a script default holds); a yes/no input goes as a boolean.
                foreach (var parameter in parameters.Where(p => !string.IsNullOrEmpty(p.Value)))
                {
                    var isBoolean = this.Parameters.Any(p => p.Name == parameter.Key && p is BooleanParameter);
                    shell.AddParameter(parameter.Key, isBoolean && bool.TryParse(parameter.Value, out var flag) ? (object)flag : parameter.Value);
                }
                try
                {
                    var output = shell.Invoke();
                    if (shell.Streams.Error.Count > 0)
                    {
                        throw new RuntimeException(string.Join(" ", shell.Streams.Error.Select(e => e.ToString())), shell.Streams.Error[0].Exception);
                    }
                    return output.LastOrDefault(o => o != null)?.ToString();
                }
                finally
                {
                    this.StreamRecords = shell.Streams.Verbose.Cast<InformationalRecord>().Concat(shell.Streams.Debug).Concat(shell.Streams.Warning).ToList();
                }
            }
        }
    }
}

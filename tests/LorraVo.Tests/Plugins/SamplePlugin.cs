/*
 * Declares a controller plug-in with one native function that accepts only data-field elements and
 * returns whatever the dictionary it is given holds under the key "Text".
 */
using System.Collections.Generic;
using LorraVo.Data.Definition.Element;
using LorraVo.Data.Definition.Plugin;
using LorraVo.Plugins;
using LorraVo.Plugins.Model;
using LorraVo.Plugins.Model.Parameter;

namespace LorraVo.Tests.Plugins
{
    /// <summary>
    /// A DLL plug-in: the tests copy this assembly into a plug-in folder.
    /// </summary>
    public class SamplePlugin : IPlugin
    {
        public string Name => "SamplePlugin";

        public string Version => "2.0";

        public PluginType Type => PluginType.Controller;

        /// <summary>
        /// Functions is built once per plug-in instance, so every read of it yields the same
        /// EchoFunction object.
        /// </summary>
        public IEnumerable<IFunction> Functions { get; } = new IFunction[] { new EchoFunction() };

        /// <summary>Answers with its parameter "Text".</summary>
        public class EchoFunction : IFunction
        {
            public string Name => "Echo";

            public string Description => "Echoes its text.";

            public bool IsNative => true;

            public ElementType AllowedElementType => ElementType.DataField;

            public ExpectedRuntime ExpectedRuntime => ExpectedRuntime.Short;

            /// <summary>
            /// Each function instance owns one mutable list holding a single string parameter named
            /// "Text", the key Execute reads.
            /// </summary>
            public List<FunctionParameter> Parameters { get; } = new List<FunctionParameter> { new StringParameter { Name = "Text" } };

            public string Execute(IDictionary<string, string> parameters)
            {
                // For a standard Dictionary a missing "Text" key throws KeyNotFoundException;
                // there is no fallback value.
                return parameters["Text"];
            }
        }
    }
}

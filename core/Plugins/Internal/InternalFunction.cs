/*
 * Holds the built-in plug-ins in memory. An InternalPlugin is a plain set of properties, and each
 * InternalFunction wraps a delegate that Execute calls with the parameter values by name,
 * returning the delegate's answer unchanged. Creating a function registers it in its plug-in, so
 * the plug-in's Functions exposes every function built for it.
 */
using System;
using System.Collections.Generic;
using LorraVo.Data.Definition.Element;
using LorraVo.Data.Definition.Plugin;
using LorraVo.Plugins.Model;

namespace LorraVo.Plugins.Internal
{
    /// <summary>
    /// A built-in plug-in of the program.
    /// </summary>
    public class InternalPlugin : IPlugin
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public PluginType Type { get; set; }

        public List<InternalFunction> InternalFunctions { get; } = new List<InternalFunction>();

        public IEnumerable<IFunction> Functions => this.InternalFunctions;
    }

    /// <summary>
    /// A function of a built-in plug-in, run by the program's own code.
    /// </summary>
    public class InternalFunction : IFunction
    {
        private readonly Func<IDictionary<string, string>, string> body;

        public InternalFunction(InternalPlugin plugIn, string name, Func<IDictionary<string, string>, string> body)
        {
            this.PlugIn = plugIn;
            this.Name = name;
            this.body = body;
            // Registering here is the only way a function reaches InternalFunctions, so building a
            // function for a plug-in is enough to offer it, and building it twice lists it twice.
            plugIn.InternalFunctions.Add(this);
        }

        public InternalPlugin PlugIn { get; }

        public string Name { get; }

        public string Description { get; set; }

        public bool IsNative => false;

        public ElementType AllowedElementType { get; set; }

        public ExpectedRuntime ExpectedRuntime { get; set; }

        public List<FunctionParameter> Parameters { get; } = new List<FunctionParameter>();

        public string Execute(IDictionary<string, string> parameters)
        {
            return this.body(parameters);
        }
    }
}

using System.Collections.Generic;
using LorraVo.Data.Definition.Plugin;
using LorraVo.Plugins.Model;

namespace LorraVo.Plugins
{
    /// <summary>
    /// A plug-in: a named, versioned set of functions. A DLL plug-in is a public type implementing this interface.
    /// </summary>
    public interface IPlugin
    {
        string Name { get; }

        string Version { get; }

        PluginType Type { get; }

        IEnumerable<IFunction> Functions { get; }
    }
}

using System.Collections.Generic;
using LorraVo.Data.Definition.Element;
using LorraVo.Data.Definition.Plugin;

namespace LorraVo.Plugins.Model
{
    /// <summary>
    /// A plug-in function: what it is offered for, its parameters, and its run.
    /// </summary>
    public interface IFunction
    {
        string Name { get; }

        string Description { get; }

        /// <summary>False for the program's built-in functions.</summary>
        bool IsNative { get; }

        /// <summary>The element kinds the function can answer.</summary>
        ElementType AllowedElementType { get; }

        ExpectedRuntime ExpectedRuntime { get; }

        /// <summary>The declared parameters; an element's function gets copies.</summary>
        List<FunctionParameter> Parameters { get; }

        /// <summary>
        /// Runs with the parameter values by name; returns the answer of the element (for a checkpoint "true" or
        /// "false"). A failure throws.
        /// </summary>
        string Execute(IDictionary<string, string> parameters);
    }
}

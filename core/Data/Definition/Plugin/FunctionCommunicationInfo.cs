using System;
using System.Collections.Generic;

namespace LorraVo.Data.Definition.Plugin
{
    /// <summary>
    /// An element's plug-in function: which function, its parameters, and the state of its last run.
    /// </summary>
    public class FunctionCommunicationInfo
    {
        public string PluginName { get; set; }

        public string PluginVersion { get; set; }

        public PluginType PluginType { get; set; }

        public string FunctionName { get; set; }

        public List<FunctionParameter> Parameters { get; set; } = new List<FunctionParameter>();

        public ExpectedRuntime ExpectedRuntime { get; set; }

        public bool AlreadyStarted { get; set; }

        public bool HasError { get; set; }

        public string ErrorMessage { get; set; }

        public Exception Exception { get; set; }

        public bool HasException => this.Exception != null;
    }
}

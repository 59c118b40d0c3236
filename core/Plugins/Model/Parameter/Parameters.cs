using System.Collections.Generic;
using Calsafen.RaySuite.Common.Localization.Localization;
using LorraVo.Data.Definition.Plugin;

namespace LorraVo.Plugins.Model.Parameter
{
    /// <summary>
    /// A text parameter; its indexer gives the editor's error text of a column (IDataErrorInfo style).
    /// </summary>
    public class StringParameter : FunctionParameter
    {
        /// <summary>A required fixed text that is empty is an error; null when there is none.</summary>
        public string this[string column] =>
            column == nameof(this.Input) && !this.IsOptional && this.ParameterType == ParameterType.Text && string.IsNullOrEmpty(this.Input)
                ? LocalizationHelper.GetLocalizedString("LorraVo", "PluginParameterRequired")
                : null;
    }

    /// <summary>
    /// A number parameter.
    /// </summary>
    public class NumberParameter : FunctionParameter
    {
    }

    /// <summary>
    /// A yes/no parameter.
    /// </summary>
    public class BooleanParameter : FunctionParameter
    {
    }

    /// <summary>
    /// A parameter whose input is one of a list of texts (the editor fills the list with the checklist's resource files).
    /// </summary>
    public class MultiStringParameter : FunctionParameter
    {
        public List<string> StringList { get; set; } = new List<string>();
    }
}

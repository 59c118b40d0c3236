using LorraVo.Data.Definition.Element;

namespace LorraVo.Data.Definition.Plugin
{
    /// <summary>
    /// One parameter of a plug-in function: fixed text, or the id of an element whose answer is passed.
    /// </summary>
    public class FunctionParameter
    {
        public string Name { get; set; }

        public string GuiName { get; set; }

        public string Input { get; set; }

        public string Default { get; set; }

        public ParameterType ParameterType { get; set; }

        public bool IsOptional { get; set; }

        /// <summary>The element kinds a reference may name.</summary>
        public ElementType AllowedReferenceType { get; set; }

        /// <summary>
        /// Back to the default text.
        /// </summary>
        public virtual void Reset()
        {
            this.ParameterType = ParameterType.Text;
            this.Input = this.Default;
        }

        public virtual FunctionParameter Clone()
        {
            return (FunctionParameter)this.MemberwiseClone();
        }
    }
}

/*
 * Picks the input template for a function parameter row by the runtime type of its
 * FunctionParameter, returning one of four templates supplied through its properties.
 */
using System.Windows;
using System.Windows.Controls;
using LorraVo.Plugins.Model.Parameter;
using LorraVo.Presentation.Screen.Editor.ViewModel;

namespace LorraVo.Presentation.Screen.Editor.View.Columns.Attributes
{
    public class InputTemplateSelector : DataTemplateSelector
    {
        public DataTemplate String { get; set; }

        public DataTemplate MultiString { get; set; }

        public DataTemplate Boolean { get; set; }

        public DataTemplate Number { get; set; }


        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A non-null item of another type throws here; a null item passes the cast and gets
            // the String template.
            var functionParameter = (FunctionParameterViewModel) item;

            if (functionParameter == null || functionParameter.FunctionParameter is StringParameter)
            {
                return String;
            }

            if (functionParameter.FunctionParameter is NumberParameter)
            {
                return Number;
            }

            if (functionParameter.FunctionParameter is BooleanParameter)
            {
                return Boolean;
            }

            if (functionParameter.FunctionParameter is MultiStringParameter)
            {
                return MultiString;
            }

            // Parameter types matching none of the four checks defer to the base selector.
            return base.SelectTemplate(item, container);
        }
    }
}

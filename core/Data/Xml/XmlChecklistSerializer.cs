/*
 * Turns a Checklist, or one group or element, into the XML the deserializer reads back. Each ToXml
 * overload builds one level and recurses into nested content, relying on XElement ignoring null
 * content: Attr and Text return null for null values, so absent properties produce no attribute or
 * Text child. The withAnswers flag travels down the recursion and only decides whether Answer
 * elements are written.
 */
using System.Linq;
using System.Xml.Linq;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Condition;
using LorraVo.Data.Definition.Element;
using LorraVo.Data.Definition.Plugin;

namespace LorraVo.Core.Services.Xml
{
    /// <summary>
    /// Writes checklists (.rqct, structure only), projects (.rqcp, with answers) and the clipboard form of one group
    /// or element. Groups and elements are both written as <c>Element</c> (a group with <c>Type="Group"</c>).
    /// </summary>
    public static class XmlChecklistSerializer
    {
        /// <summary>
        /// Writes the checklist to the file, with its answers for a project.
        /// </summary>
        public static void Save(Checklist checklist, string path, bool withAnswers)
        {
            // The root Answer holds the bypass state and is left out of structure-only files;
            // groups follow as the root's Element children.
            new XElement("Checklist",
                Attr("Title", checklist.Title),
                Attr("ReportFileFormat", checklist.ReportFileFormat),
                Attr("BypassAllowed", checklist.BypassAllowed),
                Attr("BypassAdvice", checklist.BypassAdvice),
                Text(checklist.InternalText),
                withAnswers ? new XElement("Answer", Attr("Bypassed", checklist.Bypassed), Attr("BypassReason", checklist.BypassReason)) : null,
                checklist.Groups.Select(g => ToXml(g, withAnswers))).Save(path);
        }

        public static string GetXmlStringFromGroup(Group group)
        {
            // Clipboard text always includes answers, so a pasted group or element keeps its
            // values.
            return ToXml(group, true).ToString();
        }

        public static string GetXmlStringFromElement(BaseElement element)
        {
            return ToXml(element, true).ToString();
        }

        private static XElement ToXml(Group group, bool withAnswers)
        {
            // Groups write no Function and no Answer; their Type attribute is written as "Group",
            // which the deserializer uses to tell groups from elements.
            return new XElement("Element",
                Attr("Type", ElementType.Group),
                Attr("Id", group.GroupId),
                Attr("Title", group.Title),
                Attr("HelpFile", group.HelpFile),
                Text(group.InternalText),
                ToXml(group.Condition),
                group.Items.Select(e => ToXml(e, withAnswers)));
        }

        private static XElement ToXml(BaseElement element, bool withAnswers)
        {
            var xml = new XElement("Element",
                Attr("Type", element.Type),
                Attr("Id", element.ElementId),
                Attr("HelpFile", element.HelpFile),
                Text(element.InternalText),
                ToXml(element.Condition),
                ToXml(element.Function));
            // Only these three subtypes add extra settings; any other element writes just the
            // common part, and XML attribute order carries no meaning.
            switch (element)
            {
                case CheckpointElement checkpoint:
                    xml.Add(Attr("SwitchValue", checkpoint.SwitchValue), Attr("AllowException", checkpoint.AllowException), Attr("DontEvaluate", checkpoint.DontEvaluate));
                    break;
                case DataFieldElement dataField:
                    xml.Add(Attr("DefaultValue", dataField.DefaultValue), Attr("NoRestraint", dataField.NoRestraint));
                    break;
                case MultiOptionElement multiOption:
                    xml.Add(Attr("DefaultValue", multiOption.DefaultValue), multiOption.Options.Select(o => new XElement("Option", o)));
                    break;
            }
            if (withAnswers)
            {
                var values = element.GetValues();
                // Answers pair by position, the i-th ValueNames entry with values[i], so GetValues
                // must return at least as many entries as ValueNames.
                xml.Add(new XElement("Answer", element.ValueNames.Select((name, i) => Attr(name, values[i]))));
            }
            // Children go last and recurse with the same flag, so nested elements of any depth are
            // written.
            xml.Add(element.Children.Select(e => ToXml(e, withAnswers)));
            return xml;
        }

        private static XElement ToXml(ConditionTerm condition)
        {
            // Negate is a bool and so is always written, while a null ElementId or Option is
            // omitted.
            return condition == null ? null : new XElement("Condition", condition.Select(clause => new XElement("Clause",
                clause.Select(l => new XElement("Literal", Attr("ElementId", l.ElementId), Attr("Option", l.Option), Attr("Negate", l.Negate))))));
        }

        private static XElement ToXml(FunctionCommunicationInfo function)
        {
            return function == null ? null : new XElement("Function",
                Attr("Plugin", function.PluginName),
                Attr("Version", function.PluginVersion),
                Attr("PluginType", function.PluginType),
                Attr("Name", function.FunctionName),
                Attr("ExpectedRuntime", function.ExpectedRuntime),
                function.Parameters.Select(p => new XElement("Parameter",
                    Attr("Class", p.GetType().Name),
                    Attr("Name", p.Name),
                    Attr("GuiName", p.GuiName),
                    Attr("Input", p.Input),
                    Attr("Default", p.Default),
                    Attr("ParameterType", p.ParameterType),
                    Attr("IsOptional", p.IsOptional),
                    Attr("AllowedReferenceType", p.AllowedReferenceType))));
        }

        private static XAttribute Attr(string name, object value)
        {
            // Boxed bools and enums are never null, so they are always written; enums go out by
            // member name, e.g. ExpectedRuntime.Long as "Long".
            return value == null ? null : new XAttribute(name, value);
        }

        private static XElement Text(string text)
        {
            return text == null ? null : new XElement("Text", text);
        }
    }
}

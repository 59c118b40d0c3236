/*
 * Rebuilds a Checklist, or one group or element from clipboard text, from the XML the serializer
 * writes. Load reads the root's attributes, then treats each top-level Element as a group.
 * ReadGroup and ReadElement recurse through nested Element children, and ReadCondition,
 * ReadFunction and ReadParameter build the attached parts. Missing attributes fall back to null,
 * false or the enum's zero member, so checklist and project files take the same path; only the
 * presence of Answer elements decides whether values are restored or elements reset.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Condition;
using LorraVo.Data.Definition.Element;
using LorraVo.Data.Definition.Plugin;

namespace LorraVo.Core.Services.Xml
{
    /// <summary>
    /// Reads what <see cref="XmlChecklistSerializer"/> writes. Elements without saved answers start reset.
    /// </summary>
    public static class XmlChecklistDeserializer
    {
        /// <summary>
        /// Reads a checklist or project file.
        /// </summary>
        public static Checklist Load(string path)
        {
            var xml = XElement.Load(path);
            // The root's Answer child exists only in project files; without it Bypassed stays
            // false and BypassReason null.
            var answer = xml.Element("Answer");
            var checklist = new Checklist
            {
                ChecklistFile = path,
                Title = (string)xml.Attribute("Title"),
                ReportFileFormat = (string)xml.Attribute("ReportFileFormat"),
                BypassAllowed = (bool?)xml.Attribute("BypassAllowed") ?? false,
                BypassAdvice = (string)xml.Attribute("BypassAdvice"),
                InternalText = (string)xml.Element("Text"),
                Bypassed = (bool?)answer?.Attribute("Bypassed") ?? false,
                BypassReason = (string)answer?.Attribute("BypassReason")
            };
            foreach (var group in xml.Elements("Element"))
            {
                checklist.Groups.Add(ReadGroup(group, checklist));
            }
            return checklist;
        }

        /// <summary>
        /// Reads the clipboard form: a <see cref="Group"/> or an element.
        /// </summary>
        public static object DeserializeXmlItem(string xml)
        {
            var item = XElement.Parse(xml);
            // A missing Type reads as zero, which is not Group, so such text is read as an
            // element; a group read here has no Checklist set.
            return Enum<ElementType>(item.Attribute("Type")) == ElementType.Group ? ReadGroup(item, null) : ReadElement(item);
        }

        private static Group ReadGroup(XElement xml, Checklist checklist)
        {
            var group = new Group
            {
                Checklist = checklist,
                GroupId = (string)xml.Attribute("Id"),
                Title = (string)xml.Attribute("Title"),
                HelpFile = (string)xml.Attribute("HelpFile"),
                InternalText = (string)xml.Element("Text"),
                Condition = ReadCondition(xml.Element("Condition"))
            };
            foreach (var element in xml.Elements("Element"))
            {
                group.Items.Add(ReadElement(element));
            }
            return group;
        }

        private static BaseElement ReadElement(XElement xml)
        {
            BaseElement element;
            // Parsing throws on text that names no ElementType, which aborts the whole read.
            switch (Enum<ElementType>(xml.Attribute("Type")))
            {
                case ElementType.Checkpoint:
                    element = new CheckpointElement
                    {
                        SwitchValue = (bool?)xml.Attribute("SwitchValue") ?? false,
                        AllowException = (bool?)xml.Attribute("AllowException") ?? false,
                        DontEvaluate = (bool?)xml.Attribute("DontEvaluate") ?? false
                    };
                    break;
                case ElementType.DataField:
                    element = new DataFieldElement { DefaultValue = (string)xml.Attribute("DefaultValue"), NoRestraint = (bool?)xml.Attribute("NoRestraint") ?? false };
                    break;
                case ElementType.MultiOption:
                    element = new MultiOptionElement { DefaultValue = (string)xml.Attribute("DefaultValue"), Options = xml.Elements("Option").Select(o => o.Value).ToList() };
                    break;
                // Information, a missing Type (zero) and any unlisted value all produce an
                // InformationElement.
                default:
                    element = new InformationElement();
                    break;
            }
            element.SetElementId((string)xml.Attribute("Id"));
            element.HelpFile = (string)xml.Attribute("HelpFile");
            element.InternalText = (string)xml.Element("Text");
            element.Condition = ReadCondition(xml.Element("Condition"));
            element.Function = ReadFunction(xml.Element("Function"));
            var answer = xml.Element("Answer");
            if (answer != null)
            {
                // Answer attributes are looked up by ValueNames in order; one the serializer
                // omitted for a null value comes back as null at the same position, keeping the
                // list aligned with ValueNames.
                element.RestoreValues(element.ValueNames.Select(n => (string)answer.Attribute(n)).ToList());
            }
            else
            {
                // Without an Answer element, as in a structure-only file, the element is reset
                // instead of keeping its constructor values.
                element.Reset();
            }
            foreach (var child in xml.Elements("Element"))
            {
                element.Children.Add(ReadElement(child));
            }
            return element;
        }

        private static ConditionTerm ReadCondition(XElement xml)
        {
            // The shape is Condition, then Clause, then Literal; a missing Condition element gives
            // null, a missing Negate gives false.
            return xml == null ? null : new ConditionTerm(xml.Elements("Clause").Select(c => new ConjunctiveClause(c.Elements("Literal").Select(l =>
                new ConditionLiteral((string)l.Attribute("ElementId"), (string)l.Attribute("Option"), (bool?)l.Attribute("Negate") ?? false)))));
        }

        private static FunctionCommunicationInfo ReadFunction(XElement xml)
        {
            // Missing PluginType or ExpectedRuntime attributes become PowerShell and Short, the
            // zero members of those enums.
            return xml == null ? null : new FunctionCommunicationInfo
            {
                PluginName = (string)xml.Attribute("Plugin"),
                PluginVersion = (string)xml.Attribute("Version"),
                PluginType = Enum<PluginType>(xml.Attribute("PluginType")),
                FunctionName = (string)xml.Attribute("Name"),
                ExpectedRuntime = Enum<ExpectedRuntime>(xml.Attribute("ExpectedRuntime")),
                Parameters = xml.Elements("Parameter").Select(ReadParameter).ToList()
            };
        }

        private static FunctionParameter ReadParameter(XElement xml)
        {
            // The parameter's own class (e.g. a string or number parameter of the plug-in model), else the base class.
            var name = (string)xml.Attribute("Class");
            // Looks for a concrete FunctionParameter subtype whose simple name matches the Class
            // attribute, searching only the assembly that defines FunctionParameter; a missing or
            // unknown name gives null.
            var type = typeof(FunctionParameter).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(FunctionParameter).IsAssignableFrom(t) && !t.IsAbstract);
            // Falls back to the base class; the chosen type needs a public parameterless
            // constructor.
            var parameter = (FunctionParameter)Activator.CreateInstance(type ?? typeof(FunctionParameter));
            parameter.Name = (string)xml.Attribute("Name");
            parameter.GuiName = (string)xml.Attribute("GuiName");
            parameter.Input = (string)xml.Attribute("Input");
            parameter.Default = (string)xml.Attribute("Default");
            parameter.ParameterType = Enum<ParameterType>(xml.Attribute("ParameterType"));
            parameter.IsOptional = (bool?)xml.Attribute("IsOptional") ?? false;
            // AllowedReferenceType is a flags mask, so a written list such as "Checkpoint,
            // DataField" parses back to 5.
            parameter.AllowedReferenceType = Enum<ElementType>(xml.Attribute("AllowedReferenceType"));
            return parameter;
        }

        private static T Enum<T>(XAttribute attribute) where T : struct
        {
            // A null attribute gives default(T); Enum.Parse is case-sensitive and accepts a member
            // name, a comma list of names or a number.
            return attribute == null ? default(T) : System.Enum.Parse<T>(attribute.Value);
        }
    }
}

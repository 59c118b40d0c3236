/*
 * Exercises the checklist model and its XML form on one sample checklist. It covers saving as a
 * checklist (.rqct, without answers) or a project (.rqcp, with answers) and loading back, and
 * restoring answers from element results. It also covers visibility under conditions, setting
 * answers by id, finding duplicate and empty ids, renaming references, and clipboard copies of an
 * element or a group. Two checklists count as equal when the serializer writes the same text for
 * both.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorraVo.Core.Services.Xml;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Condition;
using LorraVo.Data.Definition.Element;
using LorraVo.Data.Definition.Plugin;
using LorraVo.Data.VirtualMachine;
using Xunit;

namespace LorraVo.Tests.Data
{
    public class ChecklistModelTests
    {
        /// <summary>
        /// Group "g1": checkpoint c1, multi-option m1 (a, b, c), data field d1 with a plug-in function whose parameter
        /// references c1, information i1 shown when c1 is Ok, with the indented checkpoint c2 under it.
        /// </summary>
        private static Checklist Sample()
        {
            // The bypass settings are filled so that the round trip also covers them.
            var checklist = new Checklist { Title = "T", InternalText = "text", BypassAllowed = true, BypassAdvice = "advice" };
            var group = new Group { GroupId = "g1", Title = "G", Checklist = checklist };
            checklist.Groups.Add(group);
            var multiOption = new MultiOptionElement { Options = new List<string> { "a", "b", "c" }, DefaultValue = "a" };
            var dataField = new DataFieldElement
            {
                DefaultValue = "x",
                Function = new FunctionCommunicationInfo
                {
                    PluginName = "P", PluginVersion = "1.0", FunctionName = "F", PluginType = PluginType.PowerShell, ExpectedRuntime = ExpectedRuntime.Long,
                    Parameters = { new FunctionParameter { Name = "p", Input = "c1", Default = "def", ParameterType = ParameterType.ChecklistItem, AllowedReferenceType = ElementType.Checkpoint | ElementType.MultiOption } }
                }
            };
            var information = new InformationElement { Condition = new ConditionTerm { new ConjunctiveClause { new ConditionLiteral("c1", ConditionLiteral.Ok) } } };
            // Added in this order, c1, m1, d1 and i1 become items 1.1 to 1.4 of the group.
            foreach (var element in new BaseElement[] { new CheckpointElement { AllowException = true }, multiOption, dataField, information })
            {
                group.Items.Add(element);
            }
            // c2 is a child of i1, so it comes right after i1 in AllElements and sits one indent
            // level down.
            information.Children.Add(new CheckpointElement { SwitchValue = true });
            var ids = new[] { "c1", "m1", "d1", "i1", "c2" };
            foreach (var (element, id) in checklist.AllElements.Zip(ids))
            {
                element.SetElementId(id);
                // Reset puts each element in its default state, so the sample starts unanswered.
                element.Reset();
            }
            return checklist;
        }

        private static T Get<T>(Checklist checklist, string id) where T : BaseElement
        {
            return (T)checklist.AllElements.Single(e => e.ElementId == id);
        }

        private static void Answer(Checklist checklist)
        {
            // Gives every kind of answer a non-default value: a failed c1 accepted as an exception
            // with a reason, option b, typed text, and a bypass with a reason.
            var c1 = Get<CheckpointElement>(checklist, "c1");
            c1.Selection = false;
            c1.IsException = true;
            c1.ExceptionReason = "why";
            Get<MultiOptionElement>(checklist, "m1").SelectedOption = "b";
            Get<DataFieldElement>(checklist, "d1").Data = "typed";
            checklist.Bypassed = true;
            checklist.BypassReason = "reason";
        }

        private static string Saved(Checklist checklist, bool withAnswers)
        {
            // Writes through a temporary file and returns the text, deleting the file first, so
            // two checklists can be compared as strings.
            var path = Path.GetTempFileName();
            XmlChecklistSerializer.Save(checklist, path, withAnswers);
            var text = File.ReadAllText(path);
            File.Delete(path);
            return text;
        }

        [Fact]
        public void ChecklistAndProjectFilesKeepStructureAndOnlyProjectsKeepAnswers()
        {
            var original = Sample();
            Answer(original);
            var dir = Directory.CreateTempSubdirectory().FullName;

            XmlChecklistSerializer.Save(original, Path.Combine(dir, "a.rqct"), false);
            var checklist = XmlChecklistDeserializer.Load(Path.Combine(dir, "a.rqct"));
            // Saved without answers, the loaded copy writes exactly the text of the original.
            Assert.Equal(Saved(original, false), Saved(checklist, false));
            Assert.Equal(Path.Combine(dir, "a.rqct"), checklist.ChecklistFile);
            // A .rqct holds no answers, so every element loads in its default state and d1 holds
            // its default x.
            Assert.True(checklist.AllElements.All(e => e.IsDefaultState));
            Assert.Equal("x", Get<DataFieldElement>(checklist, "d1").Data);
            var c2 = Get<CheckpointElement>(checklist, "c2");
            // 1.4.1 is group 1, its fourth item i1, and that item's first child.
            Assert.Equal("1.4.1", c2.Index);
            Assert.Equal(1, c2.IndentionLevel);
            // The loaded child is linked back to its group.
            Assert.Same(checklist.Groups[0], c2.Group);
            Assert.Equal(ParameterType.ChecklistItem, Get<DataFieldElement>(checklist, "d1").Function.Parameters.Single().ParameterType);

            XmlChecklistSerializer.Save(original, Path.Combine(dir, "a.rqcp"), true);
            var project = XmlChecklistDeserializer.Load(Path.Combine(dir, "a.rqcp"));
            Assert.Equal(Saved(original, true), Saved(project, true));
            // The project keeps c1's answer, which reports the status YesNo.
            Assert.Equal(CheckpointState.YesNo, Get<CheckpointElement>(project, "c1").Status);

            // Answers from a remote run restore the same state.
            foreach (var result in original.AllElements.Select(e => new ElementResult(e)))
            {
                // Each result carries an element id and its values and is restored into the
                // checklist that was loaded without answers; the bypass is set by hand afterwards
                // because it belongs to the checklist, not to an element.
                Get<BaseElement>(checklist, result.ElementId).RestoreValues(result.Values);
            }
            checklist.Bypassed = true;
            checklist.BypassReason = "reason";
            Assert.Equal(Saved(original, true), Saved(checklist, true));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ConditionsHideElements()
        {
            var checklist = Sample();
            var c1 = Get<CheckpointElement>(checklist, "c1");
            var m1 = Get<MultiOptionElement>(checklist, "m1");
            var d1 = Get<DataFieldElement>(checklist, "d1");
            var i1 = Get<InformationElement>(checklist, "i1");
            var c2 = Get<CheckpointElement>(checklist, "c2");
            // The third argument turns a literal around, as the asserts below show: m1 at b
            // satisfies it, m1 at a does not.
            d1.Condition = new ConditionTerm
            {
                new ConjunctiveClause { new ConditionLiteral("c1", ConditionLiteral.NotOk), new ConditionLiteral("m1", "a", true) },
                new ConjunctiveClause { new ConditionLiteral("m1", "c") }
            };

            // Unanswered: c1 is neither Ok nor NotOk, so i1 and its child c2 are hidden.
            Assert.Equal(new[] { true, true, false, false, false }, checklist.AllElements.Select(e => e.IsVisible));
            // With c1 Ok, i1's condition holds, and its child c2 becomes visible with it.
            c1.Selection = true;
            Assert.True(i1.IsVisible && c2.IsVisible);
            c1.Selection = false;
            Assert.False(i1.IsVisible || c2.IsVisible);
            // c1 is NotOk and m1 is not a, so the first clause holds.
            m1.SelectedOption = "b";
            Assert.True(d1.IsVisible);
            m1.SelectedOption = "a";
            Assert.False(d1.IsVisible);
            c1.Selection = null;
            // With c1 unanswered, the second clause alone makes d1 visible.
            m1.SelectedOption = "c";
            Assert.True(d1.IsVisible);
            // A group condition that fails hides every element, whatever the elements' own
            // conditions say.
            checklist.Groups[0].Condition = new ConditionTerm { new ConjunctiveClause { new ConditionLiteral("m1", "a") } };
            Assert.DoesNotContain(checklist.AllElements, e => e.IsVisible);
        }

        [Fact]
        public void ApplyElementsValuesSetsAnswersById()
        {
            var checklist = Sample();
            // Answers are given as strings keyed by element id; the unknown id none is ignored
            // without an error.
            checklist.ApplyElementsValues(new Dictionary<string, string> { ["d1"] = "file.pdf", ["m1"] = "c", ["c2"] = "true", ["none"] = "x" });
            Assert.Equal("file.pdf", Get<DataFieldElement>(checklist, "d1").Data);
            Assert.Equal("c", Get<MultiOptionElement>(checklist, "m1").SelectedOption);
            // c2, built with SwitchValue set, reports No for the text true.
            Assert.Equal(CheckpointState.No, Get<CheckpointElement>(checklist, "c2").Status);
        }

        [Fact]
        public void DuplicateAndEmptyIdsAreFound()
        {
            var checklist = Sample();
            Assert.Empty(checklist.GetElementsWithDuplicatedID());
            // FindDuplicatedId throws ArgumentException for an id already in use and returns
            // quietly for a free one.
            Assert.Throws<System.ArgumentException>(() => checklist.FindDuplicatedId("m1"));
            checklist.FindDuplicatedId("new");
            checklist.Groups[0].Items[1].SetElementId("c1");
            // A blank id counts as empty; the element is reported by its index 1.3.
            checklist.Groups[0].Items[2].SetElementId(" ");
            // Both elements that share c1 are listed.
            Assert.Equal(new[] { "c1", "c1" }, checklist.GetElementsWithDuplicatedID().Select(e => e.ElementId));
            Assert.Equal(new[] { "1.3" }, checklist.GetElementsWithEmptyID().Select(e => e.Index));
        }

        [Fact]
        public void RenamingAnElementRenamesItsReferences()
        {
            var checklist = Sample();
            // The rename also updates the condition literal and the parameter input that named the
            // old id.
            Get<CheckpointElement>(checklist, "c1").SetElementId("k1");
            Assert.Equal("k1", Get<InformationElement>(checklist, "i1").Condition.AllLiterals.Single().ElementId);
            Assert.Equal("k1", Get<DataFieldElement>(checklist, "d1").Function.Parameters.Single().Input);
        }

        [Fact]
        public void ClipboardCopiesComeBackEqual()
        {
            var checklist = Sample();
            Answer(checklist);
            var element = Get<InformationElement>(checklist, "i1");
            var xml = XmlChecklistSerializer.GetXmlStringFromElement(element);
            // The element copy carries its child with the child's id, and writing the copy again
            // gives identical XML.
            var copy = Assert.IsType<InformationElement>(XmlChecklistDeserializer.DeserializeXmlItem(xml));
            Assert.Equal(xml, XmlChecklistSerializer.GetXmlStringFromElement(copy));
            Assert.Equal("c2", copy.Children.Single().ElementId);

            xml = XmlChecklistSerializer.GetXmlStringFromGroup(checklist.Groups[0]);
            // The group is written as an Element node, yet it reads back as a Group.
            Assert.StartsWith("<Element", xml);
            Assert.Equal(xml, XmlChecklistSerializer.GetXmlStringFromGroup(Assert.IsType<Group>(XmlChecklistDeserializer.DeserializeXmlItem(xml))));
        }
    }
}

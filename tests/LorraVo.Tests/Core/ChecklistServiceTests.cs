/*
 * Exercises the shared ChecklistService singleton and the ChecklistFactory on real checklist
 * files, written into a temporary folder that each test instance makes for itself. The constructor
 * subscribes to the service's change event before any step runs, so every
 * ChecklistChangedEventArgs lands in the events list in order, and Last() can check the newest
 * operation and the element or group it names. Dispose undoes what the singleton would otherwise
 * keep: it unsubscribes, discards the current checklist, runs DirectoryHelper.CleanUpTempFiles and
 * deletes the folder. The next test therefore starts with no active checklist and no handler left
 * from this instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using Xunit;
using ListOperation = LorraVo.Core.Services.ChecklistManagement.ChecklistChangedEventArgs.ListOperation;

namespace LorraVo.Tests.Core
{
    /// <summary>
    /// The checklist service and factory; one collection, because the service is a singleton.
    /// </summary>
    [Collection("ChecklistService")]
    public class ChecklistServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own fresh folder, and
        /// Dispose deletes it with everything in it.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("lorravo-core-").FullName;
        private readonly IChecklistService service = ChecklistService.Instance;
        /// <summary>
        /// Holds every event raised while this instance is subscribed, oldest first; tests may
        /// clear it to count only the events of later steps.
        /// </summary>
        private readonly List<ChecklistChangedEventArgs> events = new List<ChecklistChangedEventArgs>();

        public ChecklistServiceTests()
        {
            this.service.CurrentChecklistChangedEvent += this.OnChanged;
        }

        /// <summary>
        /// The service is a singleton, so a handler left attached would keep recording events, and
        /// keep this instance alive, through later tests.
        /// </summary>
        public void Dispose()
        {
            this.service.CurrentChecklistChangedEvent -= this.OnChanged;
            this.service.DiscardCurrentChecklist();
            DirectoryHelper.CleanUpTempFiles();
            Directory.Delete(this.folder, true);
        }

        private void OnChanged(object sender, ChecklistChangedEventArgs args)
        {
            this.events.Add(args);
        }

        /// <summary>
        /// The factory writes a new checklist file at the path; the default name gives the title
        /// "Audit" that the first test expects after loading.
        /// </summary>
        private string NewChecklistFile(string name = "Audit.rqct")
        {
            var path = Path.Combine(this.folder, name);
            ChecklistFactory.Instance.CreateNewChecklist(path);
            return path;
        }

        /// <summary>The last event: its operation, and the element or group it names.</summary>
        private (ListOperation, object) Last()
        {
            var last = this.events.Last();
            // Element and Group have different types, so both are cast to object for ?? to pick
            // the element when there is one. The tuple then compares by object equality with the
            // expected (operation, item) pairs. Enumerable.Last throws if no event has been
            // recorded.
            return (last.Operation, (object)last.Element ?? last.Group);
        }

        [Fact]
        public void NewChecklistFromTheFactoryOpensWithOneGroup()
        {
            var path = this.NewChecklistFile();
            this.service.Load(path);

            Assert.True(this.service.HasActiveChecklist);
            Assert.Equal("Audit", this.service.CurrentChecklist.Title);
            Assert.Single(this.service.CurrentChecklist.Groups);
            Assert.Equal(path, this.service.CurrentChecklist.ChecklistFile);
            Assert.False(this.service.IsDirty);
            Assert.False(this.service.IsProject);
            // Loading a file reports New as its last event; nothing has been edited yet, so the
            // checklist is neither dirty nor a project.
            Assert.Equal(ListOperation.New, this.Last().Item1);
        }

        [Fact]
        public void ChangesMakeItDirtyUntilSavedAndReloadBringsThemBack()
        {
            var path = this.NewChecklistFile();
            this.service.Load(path);
            var group = this.service.CurrentChecklist.Groups[0];
            // Adding an element is a change to the structure, so IsDirty turns on while
            // IsStateDirty stays off.
            var checkpoint = (CheckpointElement)this.service.CreateElementInCurrentChecklist(group, ElementType.Checkpoint);
            Assert.True(this.service.IsDirty);
            Assert.False(this.service.IsStateDirty);

            // Saving back to its own file clears IsDirty; the third argument true is the form used
            // here and again for the project at 774.
            this.service.SaveAs(path, false, true, null);
            Assert.False(this.service.IsDirty);

            // A checkpoint selection and a group help file are state, not structure, so both set
            // IsStateDirty and HasStateInformation.
            checkpoint.Selection = true;
            var help = Path.Combine(this.folder, "manual.pdf");
            // The file starts with a PDF header, so IsPdfHeader holds for the copy the project
            // brings back under HelpDirectory.
            File.WriteAllText(help, "%PDF-1.4");
            // The help file is registered first, so the project save can carry it and the reload
            // can find it again by its bare name.
            FileHelper.AddHelpFile(help);
            group.HelpFile = "manual.pdf";
            Assert.True(this.service.IsStateDirty);
            Assert.True(this.service.HasStateInformation);

            // A copy for a remote run keeps the checklist on its own file and dirty.
            var copy = Path.Combine(this.folder, "copy.cqc");
            this.service.SaveAs(copy, true, false, null);
            Assert.Equal(path, this.service.CurrentChecklist.ChecklistFile);
            Assert.True(this.service.IsDirty);

            var project = Path.Combine(this.folder, "Audit.rqcp");
            // Saving as a project clears IsDirty, and its last event is TitleChanged rather than a
            // value or element event.
            this.service.SaveAs(project, true, true, null);
            Assert.False(this.service.IsDirty);
            Assert.Equal(ListOperation.TitleChanged, this.Last().Item1);

            this.service.DiscardCurrentChecklist();
            Assert.False(this.service.HasActiveChecklist);
            Assert.Equal(ListOperation.Reset, this.Last().Item1);

            // Reloading from the project restores the same element id and selection, marks the
            // checklist as a project and restores the help file, which is the only one in use.
            this.service.Load(project);
            var reloaded = (CheckpointElement)this.service.CurrentChecklist.AllElements.Single();
            Assert.Equal(checkpoint.ElementId, reloaded.ElementId);
            Assert.True(reloaded.Selection);
            Assert.True(this.service.IsProject);
            Assert.True(FileHelper.HelpFileExists("manual.pdf"));
            Assert.True(FileHelper.IsPdfHeader(Path.Combine(DirectoryHelper.HelpDirectory, "manual.pdf")));
            Assert.Equal(new[] { "manual.pdf" }, FileHelper.HelpFilesInUse(this.service.CurrentChecklist));

            // Resetting returns the selection to null (not false) and reports ValueChanged.
            this.service.ResetCurrentChecklist();
            Assert.Null(reloaded.Selection);
            Assert.Equal(ListOperation.ValueChanged, this.Last().Item1);
        }

        [Fact]
        public void ALoadFailureKeepsTheCurrentChecklist()
        {
            this.service.Load(this.NewChecklistFile());
            var current = this.service.CurrentChecklist;
            var broken = Path.Combine(this.folder, "broken.rqct");
            // The content is an unclosed element, so it cannot be parsed.
            File.WriteAllText(broken, "<Checklist>");

            var exception = Assert.Throws<ChecklistLoadException>(() => this.service.Load(broken));
            Assert.False(string.IsNullOrEmpty(exception.Details));
            // The failed load leaves the very same checklist instance current, so the broken file
            // is read before anything is replaced.
            Assert.Same(current, this.service.CurrentChecklist);
        }

        [Fact]
        public void EditingTheStructureRaisesTheOperationsTheScreensFollow()
        {
            this.service.Load(this.NewChecklistFile());
            var first = this.service.CurrentChecklist.Groups[0];
            var a = this.service.CreateElementInCurrentChecklist(first, ElementType.Checkpoint);
            // An element created straight into a group is reported as ResultReset and names the
            // new element.
            Assert.Equal((ListOperation.ResultReset, (object)a), this.Last());
            var b = this.service.CreateElementInCurrentChecklist(a, MoveType.Append, ElementType.DataField);
            var c = this.service.CreateElementInCurrentChecklist(b, MoveType.Append, ElementType.MultiOption);
            Assert.Equal(new[] { a, b, c }, first.Items);
            // The three created elements get three distinct ids.
            Assert.Equal(3, new HashSet<string>(first.Items.Select(e => e.ElementId)).Count);

            // Indenting b makes the element before it, a, its parent; this is reported as
            // ElementReset naming b.
            this.service.IncreaseIndention(b);
            Assert.Same(a, b.Parent);
            Assert.Equal((ListOperation.ElementReset, (object)b), this.Last());

            // c follows b under a; taking b out again takes c along, so the order stays.
            this.service.IncreaseIndention(c);
            this.service.DecreaseIndention(b);
            Assert.Equal(new[] { a, b }, first.Items);
            Assert.Same(b, c.Parent);
            // Traverse lists nested items depth first, each parent before its children: a, then b,
            // then b's child c.
            Assert.Equal(new[] { a, b, c }, first.Items.Traverse);

            // Inserting b before a moves its child c with it, so the order becomes b, c, a.
            this.service.MoveElement(b, a, MoveType.Insert);
            Assert.Equal(new[] { b, c, a }, first.Items.Traverse);
            Assert.Equal((ListOperation.ElementReset, (object)b), this.Last());

            var second = this.service.CreateGroupInCurrentChecklist(1);
            Assert.Equal((ListOperation.GroupInserted, (object)second), this.Last());
            // The group is inserted at the index passed in, and the event carries that index.
            Assert.Equal(1, this.events.Last().Index);

            // Into another group: both groups' lists are brought in line.
            this.events.Clear();
            this.service.MoveElement(a, b, MoveType.Append);
            var d = this.service.CreateElementInCurrentChecklist(second, ElementType.Information);
            this.service.MoveElement(b, d, MoveType.Into);
            Assert.Same(d, b.Parent);
            Assert.Equal(new[] { a }, first.Items);
            // After the clear the test expects exactly four events, the last two naming b and then
            // a.
            Assert.Equal(new object[] { b, a }, this.events.Skip(2).Select(e => e.Element));

            // Inserting second before first swaps the group order; this is reported as
            // GroupChanged naming the moved group.
            this.service.MoveGroup(second, first, MoveType.Insert);
            Assert.Equal(new[] { second, first }, this.service.CurrentChecklist.Groups);
            Assert.Equal((ListOperation.GroupChanged, (object)second), this.Last());

            // New groups are empty; an element moved into one becomes its first item.
            var third = this.service.CreateGroupInCurrentChecklist(2);
            // The overload without a move type puts a into the empty group as its only item, which
            // leaves first empty.
            this.service.MoveElement(a, third);
            Assert.Equal(new[] { a }, third.Items);
            Assert.Empty(first.Items);

            // b still holds c, so removing b takes c too and leaves only d. The event is
            // ElementReset naming d, the parent it was removed from.
            this.service.RemoveElement(b);
            Assert.Equal(new[] { d }, second.Items.Traverse);
            Assert.Equal((ListOperation.ElementReset, (object)d), this.Last());
            // first is empty by now; removing a group reports GroupRemoved naming it.
            this.service.RemoveGroup(first);
            Assert.Equal((ListOperation.GroupRemoved, (object)first), this.Last());
        }

        [Fact]
        public void RemovingAClausesLastLiteralDropsTheClauseAndAnEmptyCondition()
        {
            this.service.Load(this.NewChecklistFile());
            var group = this.service.CurrentChecklist.Groups[0];
            var question = this.service.CreateElementInCurrentChecklist(group, ElementType.Checkpoint);
            var shown = this.service.CreateElementInCurrentChecklist(group, ElementType.Information);
            this.service.AddClauseToCondition(shown);
            this.service.AddClauseToCondition(shown);
            var first = shown.Condition[0];
            var second = shown.Condition[1];
            this.service.AddLiteralToCondition(shown, first, question.ElementId);
            // Each of the two clauses now holds one literal, both pointing at the question's id.
            this.service.AddLiteralToCondition(shown, second, question.ElementId);

            // Removing a clause's only literal drops the whole clause, so only the second clause
            // is left.
            this.service.RemoveLiteralFromCondition(shown, first, first[0]);
            Assert.Equal(new[] { second }, shown.Condition);

            // Removing the last literal of the last clause removes the condition itself: Condition
            // becomes null, not an empty list.
            this.service.RemoveLiteralFromCondition(shown, second, second[0]);
            Assert.Null(shown.Condition);
            Assert.False(shown.HasCondition);
        }

        [Fact]
        public void CopiesGetNewIdsAndNoChildren()
        {
            this.service.Load(this.NewChecklistFile());
            var group = this.service.CurrentChecklist.Groups[0];
            var source = (CheckpointElement)this.service.CreateElementInCurrentChecklist(group, ElementType.Checkpoint);
            this.service.CreateElementInCurrentChecklist(source, MoveType.Into, ElementType.DataField);
            source.Selection = false;

            // With index -1 the copy lands as the group's last item, which the next assertion
            // checks.
            var copy = ChecklistFactory.Instance.CopyChecklistElement(source.ElementId, group, -1);

            Assert.Same(copy, group.Items.Last());
            Assert.NotEqual(source.ElementId, copy.ElementId);
            Assert.Empty(copy.Children);
            // The source has a DataField child and a selection set to false, yet the copy has a
            // new id, no children and the default state.
            Assert.True(copy.IsDefaultState);
        }
    }
}

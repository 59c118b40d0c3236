using System;
using System.Security;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Condition;
using LorraVo.Data.Definition.Element;

namespace LorraVo.Core.Services.ChecklistManagement
{
    /// <summary>
    /// Owns the current checklist: opening, saving, and the changes the editor and viewer make to it.
    /// </summary>
    public interface IChecklistService
    {
        /// <summary>Raised after every change, with the operation the screens react to.</summary>
        event EventHandler<ChecklistChangedEventArgs> CurrentChecklistChangedEvent;

        Checklist CurrentChecklist { get; }

        bool HasActiveChecklist { get; }

        /// <summary>Structure, answers or files differ from the file.</summary>
        bool IsDirty { get; }

        /// <summary>Answers differ from the file.</summary>
        bool IsStateDirty { get; }

        /// <summary>The file holds the answers (a project).</summary>
        bool IsProject { get; }

        /// <summary>Any answer is given.</summary>
        bool HasStateInformation { get; }

        /// <summary>The file was saved read-only: answers only, no editing.</summary>
        bool IsStructureReadOnly { get; }

        /// <summary>The checklist carries a signing certificate.</summary>
        bool HasCertificate { get; }

        void Load(string path);

        /// <summary>Writes a new checklist with one group to the file and makes it current.</summary>
        void CreateNew(string path);

        /// <summary>
        /// Writes the checklist to the file, with its answers when <paramref name="includeState"/>. With
        /// <paramref name="asCurrentFile"/> the file becomes the checklist's file (else a copy is written, e.g. for a
        /// remote run). A <paramref name="signingPassword"/> signs the file with the current signing profile.
        /// </summary>
        void SaveAs(string path, bool includeState, bool asCurrentFile, SecureString signingPassword, bool structureReadOnly = false);

        /// <summary>Closes the current checklist.</summary>
        void DiscardCurrentChecklist();

        /// <summary>Clears every answer and the bypass.</summary>
        void ResetCurrentChecklist();

        void SetTitle(string title);

        Group CreateGroupInCurrentChecklist(int index);

        /// <summary>Appends a new element to the group.</summary>
        BaseElement CreateElementInCurrentChecklist(Group group, ElementType type);

        /// <summary>Creates a new element before, after or under the reference element.</summary>
        BaseElement CreateElementInCurrentChecklist(BaseElement reference, MoveType moveType, ElementType type);

        /// <summary>Moves the element, with its children, before, after or under the target.</summary>
        void MoveElement(BaseElement element, BaseElement target, MoveType moveType);

        /// <summary>Appends the element, with its children, to the group's top-level items.</summary>
        void MoveElement(BaseElement element, Group target);

        /// <summary>Moves the group before (<see cref="MoveType.Insert"/>) or after the target group.</summary>
        void MoveGroup(Group group, Group target, MoveType moveType);

        void RemoveGroup(Group group);

        /// <summary>Removes the element with its children.</summary>
        void RemoveElement(BaseElement element);

        /// <summary>Puts the element under the sibling before it.</summary>
        void IncreaseIndention(BaseElement element);

        /// <summary>Puts the element after its parent; its following siblings become its children.</summary>
        void DecreaseIndention(BaseElement element);

        /// <summary>Appends an empty clause to the group's condition.</summary>
        void AddClauseToCondition(Group group);

        void AddClauseToCondition(BaseElement element);

        /// <summary>Adds a literal on the element of the id, testing its first option.</summary>
        void AddLiteralToCondition(Group group, ConjunctiveClause clause, string elementId);

        void AddLiteralToCondition(BaseElement element, ConjunctiveClause clause, string elementId);

        /// <summary>Removes the literal; a clause left empty is removed, and a condition left without clauses becomes null.</summary>
        void RemoveLiteralFromCondition(Group group, ConjunctiveClause clause, ConditionLiteral literal);

        void RemoveLiteralFromCondition(BaseElement element, ConjunctiveClause clause, ConditionLiteral literal);

        /// <summary>Has the screens bring every group and element list in line with the checklist.</summary>
        void RefreshOrder();

        /// <summary>Raises the change event for a change made elsewhere (results, post-process actions, auto report).</summary>
        void RaiseCurrentChecklistChanged(ChecklistChangedEventArgs args);
    }
}

/*
 * Keeps the program's single current checklist and its working folder, loads and saves checklist
 * files, and edits the checklist in place, reporting each change through
 * CurrentChecklistChangedEvent. Loading unpacks the embedded files into a new folder under the
 * temporary directory and makes the checklist current only after that succeeds. Saving packs the
 * folder's files back into the XML, signs it when asked, and replaces the target file in one move.
 * Dirty tracking compares a two-part text snapshot, taken at load and at save, with a fresh one.
 * Editing methods expect a current checklist and raise a change event after each edit so that
 * screens can follow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;
using Calsafen.RaySuite.Common.Localization.Localization;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services.Security;
using LorraVo.Core.Services.Xml;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Condition;
using LorraVo.Data.Definition.Element;
using log4net;
using ListOperation = LorraVo.Core.Services.ChecklistManagement.ChecklistChangedEventArgs.ListOperation;

namespace LorraVo.Core.Services.ChecklistManagement
{
    /// <summary>
    /// The current checklist. A checklist file is the checklist XML with its help, image and resource files embedded
    /// (<c>File</c> elements), a <c>ReadOnly</c> attribute and, when signed, an enveloped XML signature; while open, the
    /// files are in <see cref="DirectoryHelper.WorkingDirectory"/> and the signer's certificate in
    /// <see cref="DirectoryHelper.CertificateFile"/>.
    /// </summary>
    public class ChecklistService : IChecklistService
    {
        private const string FileElement = "File";
        private const string ReadOnlyAttribute = "ReadOnly";
        private static readonly ILog Log = LogManager.GetLogger(typeof(ChecklistService));

        /// <summary>
        /// The open checklist, or null when none is open; the state properties below return false
        /// while it is null.
        /// </summary>
        private Checklist current;
        /// <summary>
        /// True when the file that was loaded or saved carries answers (an Answer element under the
        /// root, or a save with includeState).
        /// </summary>
        private bool isProject;
        private bool structureReadOnly;
        /// <summary>
        /// The snapshot taken at the last load, create or current-file save: [0] is structure and
        /// files, [1] is answers.
        /// </summary>
        private string[] saved;

        #region lifecycle

        private ChecklistService()
        {
        }

        public static IChecklistService Instance { get; } = new ChecklistService();

        #endregion

        public event EventHandler<ChecklistChangedEventArgs> CurrentChecklistChangedEvent;

        #region state

        public Checklist CurrentChecklist => this.current;

        public bool HasActiveChecklist => this.current != null;

        /// <summary>
        /// Compares both parts of a fresh snapshot, so an edited title, a changed answer, or an
        /// added, resized or rewritten working file all count as changes.
        /// </summary>
        public bool IsDirty => this.current != null && !this.Snapshot().SequenceEqual(this.saved);

        /// <summary>
        /// Compares only the answers part; for example, answering a checkpoint sets this, but
        /// renaming a group does not.
        /// </summary>
        public bool IsStateDirty => this.current != null && this.Snapshot()[1] != this.saved[1];

        public bool IsProject => this.current != null && this.isProject;

        public bool HasStateInformation => this.current != null && (this.current.Bypassed || this.current.AllElements.Any(e => !e.IsDefaultState));

        public bool IsStructureReadOnly => this.current != null && this.structureReadOnly;

        public bool HasCertificate => this.current != null && File.Exists(DirectoryHelper.CertificateFile);

        #endregion

        #region files

        public void Load(string path)
        {
            // Only a path is chosen here; the folder is created once the signature check and the
            // parse have passed.
            var directory = NewWorkingDirectory();
            try
            {
                // Whitespace is kept so that the signature check reads the text exactly as it was
                // signed.
                var document = new XmlDocument { PreserveWhitespace = true };
                document.Load(path);
                // The certificate returned here, if any, is written into the new folder below as
                // the signer's certificate file.
                var certificate = CryptoService.Instance.CheckChecklistSignature(document);
                var checklist = XmlChecklistDeserializer.Load(path);
                var root = document.DocumentElement;
                Directory.CreateDirectory(directory);
                foreach (XmlElement file in root.SelectNodes(FileElement))
                {
                    // Only the last part of Name is used, and Folder is resolved against the new
                    // folder; a Folder leading outside it fails the check below, and the whole
                    // load fails with it.
                    var target = Path.GetFullPath(Path.Combine(directory, file.GetAttribute("Folder"), Path.GetFileName(file.GetAttribute("Name"))));
                    if (!target.StartsWith(Path.GetFullPath(directory) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                    {
                        throw new InvalidDataException(file.GetAttribute("Folder"));
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    // Each File element holds one file as base64; a Folder of "." puts the file
                    // directly in the working folder.
                    File.WriteAllBytes(target, Convert.FromBase64String(file.InnerText));
                }
                if (certificate != null)
                {
                    File.WriteAllBytes(Path.Combine(directory, Path.GetFileName(DirectoryHelper.CertificateFile)), certificate.RawData);
                }
                // The ReadOnly attribute counts as set only when it is exactly "true"; any other
                // value leaves the structure editable.
                this.SetCurrent(checklist, directory, path, root["Answer"] != null, root.GetAttribute(ReadOnlyAttribute) == "true");
            }
            catch (Exception ex)
            {
                Log.Error("Loading " + path + " failed.", ex);
                // If SetCurrent refused the checklist, it has already restored the earlier folder,
                // so deleting the new one leaves no trace of the failed load.
                DeleteDirectory(directory);
                var exception = new ChecklistLoadException(string.Format(LocalizationHelper.GetLocalizedString("LorraVo", "ChecklistLoadFailed"), path), ex);
                // The inner message is passed on as the only detail line shown with the localized
                // error.
                exception.SetDetails(new List<string> { ex.Message });
                throw exception;
            }
        }

        public void CreateNew(string path)
        {
            // The file is written first with a folder that does not exist yet, so it has no File
            // elements; if that write throws, the current checklist stays as it was.
            var checklist = ChecklistFactory.NewChecklist(path);
            var directory = NewWorkingDirectory();
            WriteFile(checklist, directory, path, false, false, null);
            this.SetCurrent(checklist, directory, path, false, false);
        }

        public void SaveAs(string path, bool includeState, bool asCurrentFile, SecureString signingPassword, bool structureReadOnly = false)
        {
            XmlDocument document;
            try
            {
                // Packs whatever is now in the working folder, so files added since the last save
                // go with it.
                document = WriteFile(this.current, DirectoryHelper.WorkingDirectory, path, includeState, structureReadOnly, signingPassword);
            }
            catch (Exception ex)
            {
                Log.Error("Saving " + path + " failed.", ex);
                var exception = new ChecklistSaveException(string.Format(LocalizationHelper.GetLocalizedString("LorraVo", "ChecklistSaveFailed"), path), ex);
                exception.SetDetails(new List<string> { ex.Message });
                throw exception;
            }
            // A save that is not the current file (an export) leaves the path, flags, certificate
            // and dirty state untouched.
            if (asCurrentFile)
            {
                SetCertificate(document);
                this.current.ChecklistFile = path;
                this.isProject = includeState;
                this.structureReadOnly = structureReadOnly;
                // A new baseline, so IsDirty and IsStateDirty are false right after this save.
                this.saved = this.Snapshot();
                this.Raise(ListOperation.TitleChanged);
            }
        }

        public void DiscardCurrentChecklist()
        {
            this.current = null;
            // The new folder is only a path and is not created; the old folder is deleted after
            // the switch.
            SwitchWorkingDirectory(NewWorkingDirectory());
            this.Raise(ListOperation.Reset);
        }

        /// <summary>
        /// Writes the checklist with the folder's files (not the certificate; a null folder has none) to the file; signs it when a password is given.
        /// </summary>
        internal static XmlDocument WriteFile(Checklist checklist, string directory, string path, bool includeState, bool readOnly, SecureString signingPassword)
        {
            // The checklist is written to a unique file in the temporary folder and moved onto the
            // target only at the end, so a failure partway leaves an existing target file as it
            // was.
            Directory.CreateDirectory(DirectoryHelper.TempDirectory);
            var temporary = Path.Combine(DirectoryHelper.TempDirectory, Guid.NewGuid().ToString("N") + ".xml");
            XmlChecklistSerializer.Save(checklist, temporary, includeState);
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(temporary);
            var root = document.DocumentElement;
            if (readOnly)
            {
                root.SetAttribute(ReadOnlyAttribute, "true");
            }
            // A null or missing folder gives an empty list, and no File elements are added.
            var files = Directory.Exists(directory) ? Directory.GetFiles(directory, "*", SearchOption.AllDirectories) : Array.Empty<string>();
            // Only the certificate at the top of the folder is left out, since a signature is
            // added anew on save; the same name in a subfolder is still packed.
            foreach (var file in files.Where(f => f != Path.Combine(directory, Path.GetFileName(DirectoryHelper.CertificateFile))))
            {
                var element = document.CreateElement(FileElement);
                // The path of the file's folder relative to the working folder: "Help" for
                // Help/a.pdf, "." for a top-level file.
                element.SetAttribute("Folder", Path.GetRelativePath(directory, Path.GetDirectoryName(file)));
                element.SetAttribute("Name", Path.GetFileName(file));
                element.InnerText = Convert.ToBase64String(File.ReadAllBytes(file));
                root.AppendChild(element);
            }
            // Signing comes after the File elements are added, so the embedded files are covered
            // by the signature.
            if (signingPassword != null)
            {
                CryptoService.Instance.SignChecklist(document, signingPassword);
            }
            document.Save(temporary);
            File.Move(temporary, path, true);
            return document;
        }

        /// <summary>
        /// Puts the certificate of the saved file's signature in the working directory (removes it when unsigned).
        /// </summary>
        private static void SetCertificate(XmlDocument document)
        {
            DirectoryHelper.RemoveFile(DirectoryHelper.CertificateFile);
            // Finds the signer certificate in the XML-DSig namespace; only the first one found is
            // written.
            var certificate = document.DocumentElement.GetElementsByTagName("X509Certificate", SignedXml.XmlDsigNamespaceUrl);
            if (certificate.Count > 0)
            {
                File.WriteAllBytes(DirectoryHelper.CertificateFile, Convert.FromBase64String(certificate[0].InnerText));
            }
        }

        private static string NewWorkingDirectory()
        {
            // A 32-digit hex GUID gives each checklist its own folder under this process's
            // temporary folder.
            return Path.Combine(DirectoryHelper.TempDirectory, Guid.NewGuid().ToString("N"));
        }

        private static void SwitchWorkingDirectory(string directory)
        {
            var old = DirectoryHelper.WorkingDirectory;
            // The helper points to the new folder before the old one is deleted.
            DirectoryHelper.WorkingDirectory = directory;
            DeleteDirectory(old);
        }

        private static void DeleteDirectory(string directory)
        {
            try
            {
                if (Directory.Exists(directory))
                {
                    // A failure here, for example a file that is still open, is logged and not
                    // thrown, so the folder may stay behind until the temporary files are cleaned
                    // up.
                    Directory.Delete(directory, true);
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Folder could not be removed: " + directory, ex);
            }
        }

        /// <summary>
        /// Makes the checklist current. When a subscriber refuses it (a plug-in of the checklist is
        /// also installed), the earlier checklist and its folder become current again, and the
        /// subscribers hear of it once more.
        /// </summary>
        private void SetCurrent(Checklist checklist, string directory, string path, bool withState, bool readOnly)
        {
            // The five values that the rollback below restores together.
            var earlier = (this.current, DirectoryHelper.WorkingDirectory, this.isProject, this.structureReadOnly, this.saved);
            // Set first, because the help and image lists just below are read from this folder.
            DirectoryHelper.WorkingDirectory = directory;
            checklist.ChecklistFile = path;
            checklist.HelpFiles = FileHelper.GetHelpFiles();
            checklist.ImageFiles = FileHelper.GetImageFiles();
            this.current = checklist;
            this.isProject = withState;
            this.structureReadOnly = readOnly;
            // The baseline for dirty tracking; it includes this folder's files, so an unchanged
            // new checklist is not dirty.
            this.saved = this.Snapshot();
            try
            {
                // A subscriber that throws here refuses the checklist.
                this.Raise(ListOperation.New);
            }
            catch
            {
                (this.current, DirectoryHelper.WorkingDirectory, this.isProject, this.structureReadOnly, this.saved) = earlier;
                // Subscribers that already switched to the new checklist are sent back: Reset when
                // there was no earlier checklist, New otherwise.
                this.Raise(this.current == null ? ListOperation.Reset : ListOperation.New);
                throw;
            }
            // Reached only on success; the earlier checklist's files are then deleted.
            DeleteDirectory(earlier.WorkingDirectory);
        }

        /// <summary>
        /// The checklist as text: structure and files, then the given answers; compared to tell whether it changed.
        /// </summary>
        private string[] Snapshot()
        {
            var checklist = this.current;
            var directory = DirectoryHelper.WorkingDirectory;
            // Structure, answers and a File entry per working file (relative path, length, last
            // write ticks) go into one XML tree that is split into two parts below.
            var root = new XElement("Checklist",
                new XAttribute("Title", checklist.Title ?? string.Empty),
                new XAttribute("Text", checklist.InternalText ?? string.Empty),
                new XAttribute("Format", checklist.ReportFileFormat ?? string.Empty),
                new XAttribute("BypassAllowed", checklist.BypassAllowed),
                new XAttribute("BypassAdvice", checklist.BypassAdvice ?? string.Empty),
                new XElement("Answer", new XAttribute("Bypassed", checklist.Bypassed), new XAttribute("BypassReason", checklist.BypassReason ?? string.Empty)),
                checklist.Groups.Select(g => XElement.Parse(XmlChecklistSerializer.GetXmlStringFromGroup(g))),
                Directory.Exists(directory)
                    ? Directory.GetFiles(directory, "*", SearchOption.AllDirectories).Select(f => new FileInfo(f))
                        .Select(f => new XElement("File", Path.GetRelativePath(directory, f.FullName), f.Length, f.LastWriteTimeUtc.Ticks))
                    : null);
            // Elements still in their default state are left out, so a freshly reset element and
            // one that was never answered give the same text; a null id counts as the empty
            // string.
            var answered = new HashSet<string>(checklist.AllElements.Where(e => !e.IsDefaultState).Select(e => e.ElementId ?? string.Empty));
            var answers = root.Descendants("Answer").ToList();
            // Keeps the checklist's own Answer, whose parent is the root, and the Answer elements
            // whose parent's Id names an answered element.
            var state = string.Concat(answers.Where(a => a.Parent == root || answered.Contains((string)a.Parent.Attribute("Id") ?? string.Empty))
                .Select(a => a.ToString(SaveOptions.DisableFormatting)));
            // All Answer elements are removed from the tree, answered or not, so the structure
            // part holds no answers.
            answers.Remove();
            return new[] { root.ToString(SaveOptions.DisableFormatting), state };
        }

        #endregion

        #region changes

        public void ResetCurrentChecklist()
        {
            foreach (var group in this.current.Groups)
            {
                group.Reset();
            }
            // Clears the checklist-level bypass, which the group resets do not touch.
            this.current.Bypassed = false;
            this.current.BypassReason = null;
            this.Raise(ListOperation.ValueChanged);
        }

        public void SetTitle(string title)
        {
            this.current.Title = title;
            this.Raise(ListOperation.TitleChanged);
        }

        public Group CreateGroupInCurrentChecklist(int index)
        {
            var group = ChecklistFactory.Instance.CreateChecklistGroup(this.current, index, null);
            // The event carries the index the group actually got, since the factory appends when
            // the index is out of range.
            this.Raise(ListOperation.GroupInserted, group, null, this.current.Groups.IndexOf(group));
            return group;
        }

        /// <summary>
        /// A new element gets an id from its type and the first free number, such as Checkpoint1
        /// and then Checkpoint2, and is added at the end of the group's top level.
        /// </summary>
        public BaseElement CreateElementInCurrentChecklist(Group group, ElementType type)
        {
            var element = this.NewElement(type);
            group.Items.Add(element);
            this.Raise(ListOperation.ResultReset, element.Group, element);
            return element;
        }

        public BaseElement CreateElementInCurrentChecklist(BaseElement reference, MoveType moveType, ElementType type)
        {
            var element = this.NewElement(type);
            Place(element, reference, moveType);
            this.Raise(ListOperation.ResultReset, element.Group, element);
            return element;
        }

        public void MoveElement(BaseElement element, BaseElement target, MoveType moveType)
        {
            // The element, or one of its descendants, as the target would place the element inside
            // its own subtree, so this is refused.
            if (target == element || element.Children.Traverse.Contains(target))
            {
                throw new ArgumentException(LocalizationHelper.GetLocalizedString("LorraVo", "MoveIntoItself"), nameof(target));
            }
            this.Move(element, () => Place(element, target, moveType));
        }

        public void MoveElement(BaseElement element, Group target)
        {
            this.Move(element, () => target.Items.Add(element));
        }

        /// <summary>
        /// Detaches the element before place() runs, so the target's index is read from the list
        /// without it. Example: [A, B, C] with A after C gives [B, C], then index 1 + 1 = 2 gives
        /// [B, C, A].
        /// </summary>
        private void Move(BaseElement element, Action place)
        {
            var oldGroup = element.Group;
            Siblings(element).Remove(element);
            place();
            this.Raise(ListOperation.ElementReset, element.Group, element);
            // A move to another group also brings the old group's list in line, since it lost the
            // element.
            if (oldGroup != element.Group)
            {
                this.RaiseGroupItemsChanged(oldGroup);
            }
        }

        public void MoveGroup(Group group, Group target, MoveType moveType)
        {
            if (group == target)
            {
                return;
            }
            // Removing before reading the target's index gives the correct slot. Example: [G1, G2,
            // G3] with G1 inserted before G3 gives [G2, G3], then index 1 gives [G2, G1, G3].
            var groups = this.current.Groups;
            groups.Remove(group);
            groups.Insert(groups.IndexOf(target) + (moveType == MoveType.Insert ? 0 : 1), group);
            this.Raise(ListOperation.GroupChanged, group);
        }

        public void RemoveGroup(Group group)
        {
            this.current.Groups.Remove(group);
            this.Raise(ListOperation.GroupRemoved, group);
        }

        public void RemoveElement(BaseElement element)
        {
            var group = element.Group;
            // The element's children stay under it and leave the list with it.
            Siblings(element).Remove(element);
            this.RaiseGroupItemsChanged(group);
        }

        public void IncreaseIndention(BaseElement element)
        {
            if (!element.CanIncreaseIndention)
            {
                return;
            }
            var siblings = Siblings(element);
            // The previous sibling becomes the parent, and the element goes to the end of its
            // children; CanIncreaseIndention is checked first.
            var previous = siblings[siblings.IndexOf(element) - 1];
            siblings.Remove(element);
            previous.Children.Add(element);
            this.Raise(ListOperation.ElementReset, element.Group, element);
        }

        public void DecreaseIndention(BaseElement element)
        {
            var parent = element.Parent;
            if (parent == null)
            {
                return;
            }
            // Taken before the removal: the siblings after the element move under it, so the
            // top-to-bottom order stays the same. Example: P has [a, b, c]; with b outdented, P
            // keeps [a], b follows P, and c joins the end of b's children.
            var following = parent.Children.Skip(parent.Children.IndexOf(element) + 1).ToList();
            parent.Children.Remove(element);
            Place(element, parent, MoveType.Append);
            foreach (var sibling in following)
            {
                parent.Children.Remove(sibling);
                element.Children.Add(sibling);
            }
            this.Raise(ListOperation.ElementReset, element.Group, element);
        }

        public void AddClauseToCondition(Group group)
        {
            (group.Condition ??= new ConditionTerm()).Add(new ConjunctiveClause());
            this.Raise(ListOperation.GroupChanged, group);
        }

        public void AddClauseToCondition(BaseElement element)
        {
            (element.Condition ??= new ConditionTerm()).Add(new ConjunctiveClause());
            this.Raise(ListOperation.ElementChanged, element.Group, element);
        }

        public void AddLiteralToCondition(Group group, ConjunctiveClause clause, string elementId)
        {
            // Literals have their own guard-free path; the referenced element's first option is
            // used when it has options.
            clause.Add(this.NewLiteral(elementId));
            this.Raise(ListOperation.GroupChanged, group);
        }

        public void AddLiteralToCondition(BaseElement element, ConjunctiveClause clause, string elementId)
        {
            clause.Add(this.NewLiteral(elementId));
            this.Raise(ListOperation.ElementChanged, element.Group, element);
        }

        public void RemoveLiteralFromCondition(Group group, ConjunctiveClause clause, ConditionLiteral literal)
        {
            group.Condition = WithoutLiteral(group.Condition, clause, literal);
            this.Raise(ListOperation.GroupChanged, group);
        }

        public void RemoveLiteralFromCondition(BaseElement element, ConjunctiveClause clause, ConditionLiteral literal)
        {
            element.Condition = WithoutLiteral(element.Condition, clause, literal);
            this.Raise(ListOperation.ElementChanged, element.Group, element);
        }

        /// <summary>
        /// Removes the literal, and the clause it leaves empty, since an empty clause counts as true;
        /// a condition without clauses becomes null.
        /// </summary>
        private static ConditionTerm WithoutLiteral(ConditionTerm condition, ConjunctiveClause clause, ConditionLiteral literal)
        {
            clause.Remove(literal);
            if (clause.Count == 0)
            {
                condition.Remove(clause);
            }
            return condition.Count == 0 ? null : condition;
        }

        public void RefreshOrder()
        {
            // GroupChanged without a group, then one element reset per group, so every list on
            // screen is rebuilt.
            this.Raise(ListOperation.GroupChanged);
            foreach (var group in this.current.Groups)
            {
                this.RaiseGroupItemsChanged(group);
            }
        }

        public void RaiseCurrentChecklistChanged(ChecklistChangedEventArgs args)
        {
            this.CurrentChecklistChangedEvent?.Invoke(this, args);
        }

        /// <summary>The list the element stands in.</summary>
        internal static IList<BaseElement> Siblings(BaseElement element)
        {
            // Top-level elements have no parent and stand in the group's item list.
            return element.Parent != null ? element.Parent.Children : element.Group.Items;
        }

        /// <summary>Puts a detached element before, after or under the target.</summary>
        internal static void Place(BaseElement element, BaseElement target, MoveType moveType)
        {
            // Into appends the element as the target's last child; otherwise it goes just before
            // (Insert) or just after the target among the target's siblings.
            if (moveType == MoveType.Into)
            {
                target.Children.Add(element);
                return;
            }
            var siblings = Siblings(target);
            siblings.Insert(siblings.IndexOf(target) + (moveType == MoveType.Insert ? 0 : 1), element);
        }

        private BaseElement NewElement(ElementType type)
        {
            BaseElement element;
            switch (type)
            {
                case ElementType.Checkpoint:
                    element = new CheckpointElement();
                    break;
                case ElementType.Information:
                    element = new InformationElement();
                    break;
                case ElementType.DataField:
                    element = new DataFieldElement();
                    break;
                case ElementType.MultiOption:
                    element = new MultiOptionElement();
                    break;
                default:
                    // Only the four listed element types can be created; any other value throws.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
            element.SetElementId(ChecklistFactory.NewId(this.current.AllElements.Select(e => e.ElementId), type.ToString()));
            return element;
        }

        private ConditionLiteral NewLiteral(string elementId)
        {
            // The literal's starting option is the first option of the referenced element, or null
            // when the id names no element or one without options.
            var reference = this.current.AllElements.FirstOrDefault(e => e.ElementId == elementId) as IOptionElement;
            return new ConditionLiteral(elementId, reference?.Options.FirstOrDefault());
        }

        /// <summary>
        /// Has the screens bring the group's element list in line (an element reset of its first element, none when it
        /// is empty).
        /// </summary>
        private void RaiseGroupItemsChanged(Group group)
        {
            this.Raise(ListOperation.ElementReset, group, group.Items.FirstOrDefault());
        }

        private void Raise(ListOperation operation, Group group = null, BaseElement element = null, int index = -1)
        {
            // Every change goes out through this one path, so subscribers see edits made here and
            // events raised from outside alike; index -1 means no index.
            this.RaiseCurrentChecklistChanged(new ChecklistChangedEventArgs(operation, group, element, index));
        }

        #endregion
    }
}

using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calsafen.RaySuite.Common.Localization.Localization;
using LorraVo.Core.Services.Xml;
using LorraVo.Data.Definition;

namespace LorraVo.Core.Services.ChecklistManagement
{
    /// <summary>
    /// Creates checklists, groups and copies of elements.
    /// </summary>
    public interface IChecklistFactory
    {
        /// <summary>Writes a new checklist with one group to the file.</summary>
        void CreateNewChecklist(string path);

        /// <summary>Inserts a copy of the element of the id (without its children) under the parent at the index (-1 appends).</summary>
        BaseElement CopyChecklistElement(string elementId, BaseElement parent, int index);

        /// <summary>Inserts a copy of the element of the id (without its children) into the group at the index (-1 appends).</summary>
        BaseElement CopyChecklistElement(string elementId, Group group, int index);

        BaseElement CopyChecklistElement(BaseElement element, Group group, int index);

        BaseElement CopyChecklistElementAlternative(BaseElement element, BaseElement parent, int index);

        /// <summary>Inserts a new empty group at the index; a null id gets a new one.</summary>
        Group CreateChecklistGroup(Checklist checklist, int index, string groupId);
    }

    public class ChecklistFactory : IChecklistFactory
    {
        private ChecklistFactory()
        {
        }

        public static IChecklistFactory Instance { get; } = new ChecklistFactory();

        public void CreateNewChecklist(string path)
        {
            ChecklistService.WriteFile(NewChecklist(path), null, path, false, false, null);
        }

        public BaseElement CopyChecklistElement(string elementId, BaseElement parent, int index)
        {
            return Insert(Copy(Find(parent.Checklist, elementId), parent.Checklist), parent.Children, index);
        }

        public BaseElement CopyChecklistElement(string elementId, Group group, int index)
        {
            return Insert(Copy(Find(group.Checklist, elementId), group.Checklist), group.Items, index);
        }

        public BaseElement CopyChecklistElement(BaseElement element, Group group, int index)
        {
            return Insert(Copy(element, group.Checklist), group.Items, index);
        }

        public BaseElement CopyChecklistElementAlternative(BaseElement element, BaseElement parent, int index)
        {
            return Insert(Copy(element, parent.Checklist), parent.Children, index);
        }

        public Group CreateChecklistGroup(Checklist checklist, int index, string groupId)
        {
            var group = new Group
            {
                Checklist = checklist,
                GroupId = groupId ?? NewId(checklist.Groups.Select(g => g.GroupId), "Group"),
                Title = LocalizationHelper.GetLocalizedString("LorraVo", "NewGroupTitle")
            };
            checklist.Groups.Insert(index < 0 || index > checklist.Groups.Count ? checklist.Groups.Count : index, group);
            return group;
        }

        /// <summary>A checklist named after the file, with one group.</summary>
        internal static Checklist NewChecklist(string path)
        {
            var checklist = new Checklist { Title = Path.GetFileNameWithoutExtension(path) };
            Instance.CreateChecklistGroup(checklist, 0, null);
            return checklist;
        }

        /// <summary>The prefix with the first number that makes an id not in use.</summary>
        internal static string NewId(IEnumerable<string> used, string prefix)
        {
            var ids = new HashSet<string>(used.Where(i => i != null));
            var number = 1;
            while (ids.Contains(prefix + number))
            {
                number++;
            }
            return prefix + number;
        }

        private static BaseElement Find(Checklist checklist, string elementId)
        {
            return checklist.AllElements.First(e => e.ElementId == elementId);
        }

        /// <summary>A reset copy of the element without its children, with a new id.</summary>
        private static BaseElement Copy(BaseElement element, Checklist checklist)
        {
            var copy = (BaseElement)XmlChecklistDeserializer.DeserializeXmlItem(XmlChecklistSerializer.GetXmlStringFromElement(element));
            copy.Children.Clear();
            copy.Reset();
            copy.SetElementId(NewId(checklist.AllElements.Select(e => e.ElementId), element.ElementId + "_"));
            return copy;
        }

        private static BaseElement Insert(BaseElement element, IList<BaseElement> list, int index)
        {
            list.Insert(index < 0 || index > list.Count ? list.Count : index, element);
            return element;
        }
    }
}

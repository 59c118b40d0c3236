/*
 * Static helpers for a checklist editor that check whether a group or element may be deleted, keep
 * view-model collections in step with their models, and validate references between elements and
 * groups. The removal checks put a localized message in the out parameter and return true only
 * while that message stays null. Both sync methods change the passed collections in place;
 * SynchronizeViewModelToModel pairs items through the private Equals below. The reference
 * validators return null when valid or a localized reason otherwise, and their ordering rule walks
 * Checklist.AllElements in sequence.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Calsafen.RaySuite.Common.Localization.Localization;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using LorraVo.Presentation.Checklist.ViewModel;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using LorraVo.Data.Definition.Plugin;

namespace LorraVo.Services
{
    public static class StructureHelper
    {
        public static bool CanRemoveGroup(Group group, out string message)
        {
            if (group == null) throw new ArgumentNullException("group");

            message = null;
            // Fewer than two groups means the given group is the only one, so deletion is refused;
            // with exactly one group the message is set and false is returned.
            if (group.Checklist.Groups.Count < 2)
                message = LocalizationHelper.GetLocalizedString("LorraVo.Data", "DeleteGroupMessageLastGroup");

            return message == null;
        }

        public static bool CanRemoveElement(BaseElement element, out string message)
        {
            if (element == null) throw new ArgumentNullException("element");

            message = null;
            // The element is removed together with everything under it, so a node with 2
            // descendants removes 3 items.
            var toRemove = element.Children.Traverse.Count + 1;
            // The group must keep at least one item: with 4 traversed items and 3 to remove, 1 is
            // left and deletion is allowed; with 3 items it is refused.
            if (element.Group.Items.Traverse.Count - toRemove < 1)
                message = LocalizationHelper.GetLocalizedString("LorraVo.Data", "DeleteGroupMessageTooFewChildren");

            return message == null;
        }

        /// <summary>
        /// Synchronizes observable collection with current checklist.
        /// </summary>
        /// <param name="checkList">Current checklist.</param>
        /// <param name="flatCollection">Observable collection to synchronize.</param>
        public static void SynchronizeTreeWithFlatList(ChecklistViewModel checkList, ObservableCollection<object> flatCollection)
        {
            if (checkList == null) throw new ArgumentNullException("checkList");
            if (flatCollection == null) throw new ArgumentNullException("flatCollection");

            // Builds the target flat order, where each group is followed directly by its own
            // items.
            var expectedCollection = new List<object>();
            foreach (var group in checkList.GroupViewModels)
            {
                expectedCollection.Add(group);
                expectedCollection.AddRange(group.Items);
            }

            // ToArray takes a snapshot first, because the Except query reads flatCollection lazily
            // and removing during that enumeration would change the collection underneath it.
            foreach (var toRemove in flatCollection.Except(expectedCollection).ToArray())
            {
                flatCollection.Remove(toRemove);
            }

            // New entries are appended at the end; the loop below moves them into place.
            foreach (var toAdd in expectedCollection.Except(flatCollection).ToArray())
            {
                flatCollection.Add(toAdd);
            }

            //correct order
            for (var i = 0; i < expectedCollection.Count - 1; i++)
            {
                // After the removals and additions both lists hold the same items, so once every
                // earlier position is fixed the last one is already correct, which is why the loop
                // stops one short.
                var element = expectedCollection[i];
                var currentIdx = flatCollection.IndexOf(element);
                if (currentIdx != i)
                {
                    flatCollection.Move(currentIdx, i);
                }
            }
        }

        /// <summary>
        /// Synchronizes both collection to have the same items and ordering in both collection.
        /// * New models will be inserted with viewmodels with the creator function
        /// * Viewmodels without models will be removed
        /// * Viewmodels will be reordered to fit models
        /// </summary>
        /// <typeparam name="TV">Type of viewmodel</typeparam>
        /// <typeparam name="TD">Type of model</typeparam>
        /// <param name="viewmodels">Modifiable collection of viewmodels</param>
        /// <param name="models">Collection of models</param>
        /// <param name="newElementCreator">Function to create new viewmodels from a model</param>
        public static void SynchronizeViewModelToModel<TV, TD>(IList<TV> viewmodels, List<TD> models, Func<TD, TV> newElementCreator = null)
        {
            if (viewmodels == null) throw new ArgumentNullException("viewmodels");
            if (models == null) throw new ArgumentNullException("models");

            // Equal counts are taken to mean the same set of items, so only the reordering below
            // runs and no creator is needed.
            if (viewmodels.Count != models.Count)
            {
                if (newElementCreator == null)
                    throw new Exception(LocalizationHelper.GetLocalizedString("LorraVo.Data", "CollectionsMustHaveTheSameLength"));

                // Missing models are handled in model order and inserted at their model index; for
                // models [A,B,C] and view models [a,c], B is missing and is inserted at 1, giving
                // [a,b,c].
                foreach (var m in models.Where(m => !viewmodels.Any(vm => Equals(vm, m))).ToArray())
                {
                    var index = models.IndexOf(m);
                    viewmodels.Insert(index, newElementCreator(m));
                }

                //delete child which are no longer in the collection
                for (var i = viewmodels.Count - 1; i >= 0; i--)
                {
                    // Iterating backwards keeps indices that are still unvisited valid after
                    // RemoveAt shifts the later items down.
                    if (models.Any(t => Equals(viewmodels[i], t)) == false)
                    {
                        viewmodels.RemoveAt(i);
                    }
                }
            }

            //synchronize ordering of copied list
            for (var i = 0; i < models.Count; i++)
            {
                // Positions before i already match their models when this index is read.
                var viewmodel = viewmodels[i];
                if (Equals(viewmodel, models[i]) == false)
                {
                    // Finds which model the misplaced view model belongs to, then brings the view
                    // model at that model's index to position i; First throws when no model
                    // matches.
                    var x = models.First(t => Equals(viewmodel, t));
                    var index = models.IndexOf(x);
                    var item = viewmodels[index];
                    viewmodels.RemoveAt(index);
                    viewmodels.Insert(i, item);
                    // The decrement makes the next pass re-check position i with its new occupant;
                    // for models [A,B,C] and view models [b,c,a], the passes give [c,b,a], then
                    // [a,c,b], then [a,b,c].
                    if (index > i) i--; //correct for loop
                }
            }
        }

        /// <summary>
        /// Within this class this overload is used in place of object.Equals; it pairs a
        /// GroupViewModel with a Group by Group.Equals and a BaseElementViewModel with a
        /// BaseElement by ==, and throws for any other pairing of types.
        /// </summary>
        private static bool Equals(object c, object d)
        {
            var cGrp = c as GroupViewModel;
            var dGrp = d as Group;
            if (cGrp != null && dGrp != null)
            {
                return cGrp.Group.Equals(dGrp);
            }

            var cChild = c as BaseElementViewModel;
            var dChild = d as BaseElement;
            if (cChild != null && dChild != null)
            {
                return cChild.BaseElement == dChild;
            }

            throw new ArgumentException(LocalizationHelper.GetLocalizedString("LorraVo.Data", "InvalidTypesToCompare"));
        }

        /// <summary>
        /// Validates the specified element can reference the other element.
        /// Elements can only reference elements above them.
        /// </summary>
        /// <param name="functionElement">The function element.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="reference">The reference.</param>
        public static string IsValidReference(BaseElement functionElement, FunctionParameter parameter, BaseElement reference)
        {
            if (functionElement == null) throw new ArgumentNullException("functionElement");
            if (reference == null) throw new ArgumentNullException("reference");
            if (!functionElement.HasPlugin) throw new ArgumentException(LocalizationHelper.GetLocalizedString("LorraVo.Data", "FuncMustRefFuncElement"), "functionElement");

            // AllowedReferenceType is a flag mask, so a zero bitwise AND means the referenced
            // element's type is not among the allowed ones.
            if ((parameter.AllowedReferenceType & reference.Type) == 0)
            {
                return string.Format(LocalizationHelper.GetLocalizedString("LorraVo.Data", "InvalidReferenceType"), GetElementType(parameter.AllowedReferenceType));
            }

            // A function may only point at an element that comes earlier in the checklist;
            // referencing itself also fails here.
            if (IsBeforeElement(reference, functionElement) == false)
                return LocalizationHelper.GetLocalizedString("LorraVo.Data", "MustReferencePrevCheck");

            return null;
        }

        /// <summary>
        /// Validates the specified element can reference the other element.
        /// Elements can only reference elements above them.
        /// </summary>
        /// <param name="conditionElement">The condition element.</param>
        /// <param name="reference">The reference.</param>
        public static string IsValidReference(BaseElement conditionElement, BaseElement reference)
        {
            if (conditionElement == null) throw new ArgumentNullException("conditionElement");
            if (reference == null) throw new ArgumentNullException("reference");

            // Conditions may only refer to elements that implement IOptionElement.
            if (!(reference is IOptionElement))
            {
                return LocalizationHelper.GetLocalizedString("LorraVo.Data", "RefMustBeOptionElement");
            }

            if (IsBeforeElement(reference, conditionElement) == false)
                return LocalizationHelper.GetLocalizedString("LorraVo.Data", "MustReferencePrevCheck");

            return null;
        }

        /// <summary>
        /// Validates the specified group can reference the element.
        /// Groups can only reference elements of groups above them.
        /// </summary>
        /// <param name="group">The group who is trying to reference.</param>
        /// <param name="reference">The reference.</param>
        public static string IsValidReference(Group group, BaseElement reference)
        {
            if (group == null) throw new ArgumentNullException("group");
            if (reference == null) throw new ArgumentNullException("reference");

            if (!(reference is IOptionElement))
            {
                return LocalizationHelper.GetLocalizedString("LorraVo.Data", "RefMustBeOptionElement");
            }

            // TakeWhile yields the checklist's elements until it meets the first element that
            // belongs to this group, so the reference must lie among the elements listed before
            // that point.
            if (group.Checklist.AllElements.TakeWhile(x => x.Group != group).Contains(reference) == false)
                return LocalizationHelper.GetLocalizedString("LorraVo.Data", "MustReferencePrevCheck");

            return null;
        }

        /// <summary>
        /// Turns a flag mask into a readable phrase of the allowed types for the error text.
        /// </summary>
        private static string GetElementType(ElementType type)
        {
            var parts = new List<string>();
            if ((type & ElementType.MultiOption) != 0)
                parts.Add(LocalizationHelper.GetLocalizedString("LorraVo.Data", "Option"));
            if ((type & ElementType.Checkpoint) != 0)
                parts.Add(LocalizationHelper.GetLocalizedString("LorraVo.Data", "Item"));
            if ((type & ElementType.Information) != 0)
                parts.Add(LocalizationHelper.GetLocalizedString("LorraVo.Data", "Loop"));
            if ((type & ElementType.DataField) != 0)
                parts.Add(LocalizationHelper.GetLocalizedString("LorraVo.Data", "Function"));
            // Parts are joined with the localized "or" text, then one of two endings is appended
            // depending on the count; MultiOption|Checkpoint yields two parts and the Ending3
            // suffix, while a mask with none of these bits gives an empty join followed by
            // Ending2.
            return string.Join(" " + LocalizationHelper.GetLocalizedString("LorraVo.Data", "OrWithSpaces") + " ", parts) + (parts.Count > 1 ? " " + LocalizationHelper.GetLocalizedString("LorraVo.Data", "Ending3") : " " + LocalizationHelper.GetLocalizedString("LorraVo.Data", "Ending2"));
        }

        /// <summary>
        /// Returns true when c appears strictly before d in the checklist's element order, and
        /// false when c and d are the same element.
        /// </summary>
        private static bool IsBeforeElement(BaseElement c, BaseElement d)
        {
            if (c == null) throw new ArgumentNullException("c");
            if (d == null) throw new ArgumentNullException("d");

            if (c.Checklist != d.Checklist)
                throw new ArgumentException(LocalizationHelper.GetLocalizedString("LorraVo.Data", "ElementsMustBeFromSameChecklist"));

            if (c == d)
                return false;

            // The first of the two met in the ordered walk decides the result.
            foreach (var e in c.Checklist.AllElements)
            {
                if (e == c)
                    return true;
                if (e == d)
                    return false;
            }

            // Reached only when neither element appears in AllElements of their checklist.
            throw new Exception(LocalizationHelper.GetLocalizedString("LorraVo.Data", "NotReachable"));
        }
    }
}

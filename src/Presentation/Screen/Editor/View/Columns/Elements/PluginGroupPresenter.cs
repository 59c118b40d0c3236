using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using LorraVo.Plugins.Model;

namespace LorraVo.Presentation.Screen.Editor.View.Columns.Elements
{
    /// <summary>
    /// Presents a plugin group whose functions can be filtered by a search string.
    /// </summary>
    public class PluginGroupPresenter : Control
    {
        /// <summary>
        /// Identifies the <see cref="PluginNameProperty"/> property.
        /// </summary>
        public static readonly DependencyProperty PluginNameProperty = DependencyProperty.Register(
          "PluginName",
          typeof(string),
          typeof(PluginGroupPresenter),
          new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="SearchStringProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SearchStringProperty = DependencyProperty.Register(
          "SearchString",
          typeof(string),
          typeof(PluginGroupPresenter),
          new PropertyMetadata(
            null,
            SearchStringChangedCallback));

        /// <summary>
        /// Identifies the <see cref="ItemsSourceProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
          "ItemsSource",
          typeof(object),
          typeof(PluginGroupPresenter),
          new PropertyMetadata(
            null,
            ItemsSourceChangedCallback));

        /// <summary>
        /// Identifies the <see cref="IsInternalProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsInternalProperty = DependencyProperty.Register("IsInternal", typeof(bool), typeof(PluginGroupPresenter), new PropertyMetadata(false));

        /// <summary>
        /// These are read-only to bindings and written only by OnUpdateSearch. The default of true
        /// lets a group match before any search runs.
        /// </summary>
        private static readonly DependencyPropertyKey MatchesSearchCriteriaPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "MatchesSearchCriteria",
                typeof(bool),
                typeof(PluginGroupPresenter),
                new PropertyMetadata(true));

        private static readonly DependencyPropertyKey MatchingResultsCountPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "MatchingResultsCount",
                typeof(int),
                typeof(PluginGroupPresenter),
                new PropertyMetadata(0));

        private static readonly DependencyPropertyKey NameMatchesSearchCriteriaPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "NameMatchesSearchCriteria",
                typeof(bool),
                typeof(PluginGroupPresenter),
                new PropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="NameMatchesSearchCriteriaProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NameMatchesSearchCriteriaProperty =
          NameMatchesSearchCriteriaPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="MatchesSearchCriteriaProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MatchesSearchCriteriaProperty =
          MatchesSearchCriteriaPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="MatchingResultsCountProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MatchingResultsCountProperty =
          MatchingResultsCountPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="IsExpandedProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
          "IsExpanded",
          typeof(bool),
          typeof(PluginGroupPresenter),
          new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets the plugin name.
        /// </summary>
        public string PluginName
        {
            get { return (string)GetValue(PluginNameProperty); }
            set { this.SetValue(PluginNameProperty, value); }
        }

        /// <summary>
        /// Gets whether the plugin name matches the search criteria.
        /// </summary>
        public bool NameMatchesSearchCriteria
        {
            get { return (bool)GetValue(NameMatchesSearchCriteriaProperty); }
            private set { this.SetValue(NameMatchesSearchCriteriaPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets whether this group is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { this.SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Gets or sets a collection used to generate the content of this control
        /// </summary>
        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { this.SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether this node, or any of its descendants, match the search criteria
        /// </summary>
        public bool MatchesSearchCriteria
        {
            get { return (bool)GetValue(MatchesSearchCriteriaProperty); }
            private set { SetValue(MatchesSearchCriteriaPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets whether this group contains internal functions.
        /// </summary>
        public bool IsInternal
        {
            get { return (bool)GetValue(IsInternalProperty); }
            set { SetValue(IsInternalProperty, value); }
        }

        /// <summary>
        /// Gets or sets the search string.
        /// </summary>
        public string SearchString
        {
            get { return (string)GetValue(SearchStringProperty); }
            set { this.SetValue(SearchStringProperty, value); }
        }

        /// <summary>
        /// Gets or sets the number of items matching the search criteria.
        /// </summary>
        public int MatchingResultsCount
        {
            get { return (int)GetValue(MatchingResultsCountProperty); }
            private set { this.SetValue(MatchingResultsCountPropertyKey, value); }
        }

        /// <summary>
        /// Moves the change subscription from the old collection to the new one. Only an
        /// ObservableCollection&lt;IFunction&gt; is observed. Other enumerables are searched here
        /// but later changes are not tracked.
        /// </summary>
        private static void ItemsSourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var myParentControl = (PluginGroupPresenter)d;
            var oldCollection = e.OldValue as ObservableCollection<IFunction>;

            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= myParentControl.ItemsSourceOnCollectionChanged;
            }

            var newCollection = e.NewValue as ObservableCollection<IFunction>;

            if (newCollection != null)
            {
                newCollection.CollectionChanged += myParentControl.ItemsSourceOnCollectionChanged;
            }

            // Re-evaluate now, since the new items may change whether the group matches.
            myParentControl.OnUpdateSearch();
        }

        private static void SearchStringChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var myParentControl = (PluginGroupPresenter)d;
            myParentControl.OnUpdateSearch();
        }

        private void ItemsSourceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Skip the cases where nothing can change. An add keeps a group matched by its name
            // matching, and a remove keeps a non-matching group non-matching. Reset, Replace and
            // Move always recompute, and so does an add to a group matched by its functions, whose
            // count may grow.
            if (MatchesSearchCriteria && NameMatchesSearchCriteria && notifyCollectionChangedEventArgs.Action == NotifyCollectionChangedAction.Add)
            {
                return;
            }

            if (!MatchesSearchCriteria && notifyCollectionChangedEventArgs.Action == NotifyCollectionChangedAction.Remove)
            {
                return;
            }

            OnUpdateSearch();
        }

        private void OnUpdateSearch()
        {
            // A null or empty search makes everything match and collapses the group.
            // MatchingResultsCount keeps its last value.
            if (string.IsNullOrEmpty(SearchString))
            {
                MatchesSearchCriteria = true;
                NameMatchesSearchCriteria = true;
                IsExpanded = false;
                return;
            }

            // A case-insensitive hit on the plugin name matches the whole group without scanning
            // functions. IsExpanded and MatchingResultsCount stay as they were.
            if (PluginName != null &&
               PluginName.IndexOf(SearchString, StringComparison.OrdinalIgnoreCase) != -1)
            {
                NameMatchesSearchCriteria = true;
                MatchesSearchCriteria = true;
                return;
            }

            NameMatchesSearchCriteria = false;

            if (ItemsSource != null)
            {
                var enumerableSource = ItemsSource as IEnumerable;
                if (enumerableSource != null)
                {
                    // Case-insensitive substring count, and non-IFunction items are ignored. A
                    // function with a null name never counts. For example, "sum" over Sum,
                    // CheckSum and Avg gives 2.
                    int count = enumerableSource.OfType<IFunction>().Count(c => c.Name != null && c.Name.IndexOf(SearchString, StringComparison.OrdinalIgnoreCase) != -1);

                    MatchesSearchCriteria = count > 0;
                    MatchingResultsCount = count;
                    // A hit expands the group, but this never collapses it. Collapsing happens
                    // only when the search is cleared.
                    if (count > 0)
                    {
                        IsExpanded = true;
                    }
                    return;
                }
            }

            // A null or non-enumerable source never matches. The count is not reset here.
            MatchesSearchCriteria = false;
        }
    }
}

using System.Windows;
using System.Windows.Controls;

namespace LorraVo.Presentation.Screen.Editor.View.Columns.Elements
{
    /// <summary>
    ///   A text block which allows to highlight sections of text
    /// </summary>
    internal class SearchHighlightControl : ContentControl
    {
        /// <summary>
        ///   Dependency property for <see cref="FunctionName" />
        /// </summary>
        public static readonly DependencyProperty FunctionNameProperty =
            DependencyProperty.Register("FunctionName", typeof(string), typeof(SearchHighlightControl), new PropertyMetadata(null, FunctionNameChangedCallback));

        /// <summary>
        ///   Dependency property for <see cref="IsFadedOut" />
        /// </summary>
        public static readonly DependencyProperty IsFadedOutProperty =
            DependencyProperty.Register("IsFadedOut", typeof(bool), typeof(SearchHighlightControl), new PropertyMetadata(false));

        /// <summary>
        ///   Dependency property for <see cref="SearchString" />
        /// </summary>
        public static readonly DependencyProperty SearchStringProperty =
            DependencyProperty.Register("SearchString", typeof(string), typeof(SearchHighlightControl), new PropertyMetadata(null, SearchStringChangedCallback));

        /// <summary>
        /// Dependency property for <see cref="PluginNameMatchesSearchCriteria"/>
        /// </summary>
        public static readonly DependencyProperty PluginNameMatchesSearchCriteriaProperty =
            DependencyProperty.Register("PluginNameMatchesSearchCriteria", typeof(bool), typeof(SearchHighlightControl), new PropertyMetadata(false, SearchCriteriaChangedCallback));
        
        /// <summary>
        /// Identifies the <see cref="MatchesSearchCriteria"/> dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey MatchesSearchCriteriaPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "MatchesSearchCriteria",
                typeof(bool),
                typeof(SearchHighlightControl),
                new PropertyMetadata(true));


        /// <summary>
        /// Identifies the <see cref="MatchesSearchCriteriaProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MatchesSearchCriteriaProperty = MatchesSearchCriteriaPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets or sets if this control is faded out.
        /// </summary>
        public bool IsFadedOut
        {
            get { return (bool)this.GetValue(SearchHighlightControl.IsFadedOutProperty); }
            set { this.SetValue(SearchHighlightControl.IsFadedOutProperty, value); }
        }

        /// <summary>
        /// Gets or sets the search string
        /// </summary>
        public string SearchString
        {
            get { return (string)this.GetValue(SearchHighlightControl.SearchStringProperty); }
            set { this.SetValue(SearchHighlightControl.SearchStringProperty, value); }
        }

        /// <summary>
        /// Gets whether this node, or any of its descendants, match the search criteria
        /// </summary>
        public bool MatchesSearchCriteria
        {
            // Defaults to true, so a function shows before any search has run.
            get { return (bool)this.GetValue(SearchHighlightControl.MatchesSearchCriteriaProperty); }
            private set { this.SetValue(MatchesSearchCriteriaPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets the function name.
        /// </summary>
        public string FunctionName
        {
            get { return (string)this.GetValue(SearchHighlightControl.FunctionNameProperty); }
            set { this.SetValue(SearchHighlightControl.FunctionNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets if PluginName matches search criteria
        /// </summary>
        public bool PluginNameMatchesSearchCriteria
        {
            get { return (bool)this.GetValue(PluginNameMatchesSearchCriteriaProperty); }
            set { this.SetValue(SearchHighlightControl.PluginNameMatchesSearchCriteriaProperty, value); }
        }

        private static void FunctionNameChangedCallback(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var myParentControl = (SearchHighlightControl)o;
            myParentControl.OnUpdateSearch();
        }

        private static void SearchStringChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var myParentControl = (SearchHighlightControl)d;
            myParentControl.OnUpdateSearch();
        }

        /// <summary>
        /// A plugin-name match turning on or off re-evaluates the control.
        /// </summary>
        private static void SearchCriteriaChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var myParentControl = (SearchHighlightControl)d;
            myParentControl.OnUpdateSearch();
        }

        private void OnUpdateSearch()
        {
            // An empty search or a matching plugin name shows every function of the group,
            // whatever its own name.
            if (string.IsNullOrEmpty(this.SearchString) || this.PluginNameMatchesSearchCriteria)
            {
                this.MatchesSearchCriteria = true;
                return;
            }

            // Case-insensitive substring, e.g. "avg" matches "MovingAvg". A null name never
            // matches, like the null-name rule in PluginGroupPresenter's count.
            this.MatchesSearchCriteria = this.FunctionName != null &&
                                         this.FunctionName.IndexOf(this.SearchString,
                                             System.StringComparison.OrdinalIgnoreCase) != -1;

        }
    }
}

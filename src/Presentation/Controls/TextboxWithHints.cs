/*
 * Text box that offers completion hints in a popup while typing. Typing '[' just before the caret
 * opens the list from ItemsSource, and a caret placed right after the TriggerForAdditionalHints
 * text switches the list to AdditionalHints, filtered by the word at the caret. Popup and list
 * come from the template in OnApplyTemplate, and most handlers do nothing until both exist.
 * Choosing an item by click, Tab or Return runs ExecuteCompletion to rewrite Text, then
 * CompleteAndPositionCaret places the caret and may reopen the additional list.
 */
using System;
using System.Collections;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace LorraVo.Presentation.Controls
{
    public class TextboxWithHints : TextBox
    {
        #region fields

        /// <summary>
        /// Suffix that, on a chosen item, keeps CompleteAndPositionCaret from placing the caret
        /// eight characters before the end of the text.
        /// </summary>
        private const string HintTerminator = "<hint-terminator>";
        /// <summary>
        /// When the chosen item followed by this marker already appears in Text,
        /// CompleteAndPositionCaret leaves the caret where ExecuteCompletion put it.
        /// </summary>
        private const string CompletedHintMarker = "<completed-hint-marker>";
        /// <summary>
        /// When Text ends with this, CompleteAndPositionCaret leaves the caret at the end and does
        /// not look for '==' or additional hints.
        /// </summary>
        private const string ClosedHintEnding = "<closed-hint-ending>";

        /// <summary>
        /// Template parts found in OnApplyTemplate; both stay null if the template lacks PART_Popup
        /// or PART_ListBox.
        /// </summary>
        private Popup _hintPopup;
        private ListBox _listBox;

        /// <summary>
        /// Text as last seen by OnTextChanged; an empty value there closes the popup.
        /// </summary>
        private string _oldContent = "";
        /// <summary>
        /// While true, OnTextChanged and OnLostFocus do nothing; OnPreviewKeyDown sets it while
        /// focus moves into the list, so the popup survives the focus loss.
        /// </summary>
        private bool _skipEvent;

        /// <summary>
        /// Shares ItemsControl's ItemsSource property; changes are forwarded to
        /// OnItemsSourceChanged.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = ItemsControl.ItemsSourceProperty.AddOwner(typeof(TextboxWithHints), new UIPropertyMetadata(null, ItemsSourcePropertyChanged));

        /// <summary>
        /// Secondary hint list shown when the trigger text precedes the caret; ExecuteCompletion
        /// treats it specially only when it is a List&lt;string&gt;.
        /// </summary>
        public static readonly DependencyProperty AdditionalHintsProperty =
           DependencyProperty.Register("AdditionalHints",
           typeof(IEnumerable), typeof(TextboxWithHints), new PropertyMetadata(null));


        /// <summary>
        /// Text that, ending right at the caret, switches the popup to AdditionalHints.
        /// </summary>
        public static readonly DependencyProperty TriggerForAdditionalHintsProperty =
           DependencyProperty.Register("TriggerForAdditionalHints",
           typeof(string), typeof(TextboxWithHints), new PropertyMetadata(null));


        /// <summary>
        /// Words of the text at the last Filter call, with brackets replaced by their Styles forms;
        /// empty until Filter runs on non-empty text, and left unchanged when Text is empty.
        /// </summary>
        private string[] _caretWords = new string[0];
        #endregion

        #region dependancyProperties

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public IEnumerable AdditionalHints
        {
            get { return (IEnumerable)GetValue(AdditionalHintsProperty); }
            set { SetValue(AdditionalHintsProperty, value); }
        }

        public string TriggerForAdditionalHints
        {
            get { return (string)GetValue(TriggerForAdditionalHintsProperty); }
            set { SetValue(TriggerForAdditionalHintsProperty, value); }
        }
        #endregion

        #region events

        private static void ItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextboxWithHints)d).OnItemsSourceChanged(e.NewValue as IEnumerable);
        }

        /// <summary>
        /// Does nothing before the template is applied; OnApplyTemplate calls it again once the
        /// list exists. An empty source closes the popup.
        /// </summary>
        protected void OnItemsSourceChanged(IEnumerable itemsSource)
        {
            if (_listBox == null)
            {
                return;
            }
            _listBox.ItemsSource = ItemsSource;
            if (_listBox.Items.Count == 0)
            {
                CloseHintPopup();
            }
        }

        /// <summary>
        /// Returns the word in _caretWords whose span reaches the caret, counting one separator
        /// after each word; a caret exactly at a word's end belongs to that word. With words "ab"
        /// and "cd" and caret 4, n becomes 2, is below 4 so becomes 3, then 5, which is not, so
        /// "cd" is returned. If the caret lies beyond every word the argument comes back unchanged,
        /// and with no words the result is null.
        /// </summary>
        private string FindCaretWord(string item)
        {
            if (_caretWords.Any())
            {
                int n = 0;
                int current = 0;
                foreach (string line in _caretWords)
                {
                    n += line.Length;
                    if (n < CaretIndex)
                    {
                        n++;
                    }
                    else
                    {
                        item = _caretWords[current];
                        break;
                    }
                    if (current < _caretWords.Length - 1)
                    {
                        current++;
                    }
                }
                return item;
            }
            else
            {
                return null;
            }
        }

        private void CloseHintPopup()
        {

            if (_hintPopup != null)
            {
                _hintPopup.IsOpen = false;
            }
        }


        /// <summary>
        /// Opens the popup and expects it to exist. A single item is preselected so Tab or Return
        /// completes it directly; otherwise the selection is cleared and Textbox_PreviewKeyDown
        /// falls back to matching the text after the last '*'.
        /// </summary>
        private void ShowHintPopup()
        {
            _hintPopup.IsOpen = true;
            if (_listBox != null)
            {
                if (_listBox.Items.Count == 1)
                {
                    _listBox.SelectedIndex = 0;
                }
                else
                {
                    _listBox.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Replaces the word at the caret with the chosen string item, then sets Text, the caret
        /// and the popup state; non-string items end the method at once. Text is split on spaces
        /// and n tracks each word's start offset; words ending more than one character before the
        /// caret are copied unchanged, and the first other word is rewritten, after which the loop
        /// stops.
        /// </summary>
        private void ExecuteCompletion(object parameter)
        {
            string text = (string)GetValue(TextProperty);
            string[] lines = text.Split(' ').ToArray();
            string newContent = string.Empty;
            int newCaretIndex = 0;
            var item = parameter as string;

            if (item == null)
            {
                return;
            }

            if (lines.Any())
            {
                int n = 0;
                bool isProperty = false;
                bool isOnTopOfItem = false;
                bool isAllreadyThere = false;
                foreach (string line in lines)
                {
                    // Words containing '/' count as properties, which later picks the
                    // correctEmptyEntry branch.
                    isProperty = line.Contains(@"/");
                    // Example: with words "ab" and "cd" and caret 5, 0+2+1 < 5 copies "ab " and
                    // sets n to 3; for "cd", 3+2+1 is not below 5, so "cd" is the word replaced.
                    if (n + line.Length + 1 < CaretIndex)
                    {
                        newContent += line + " ";
                        n += line.Length + 1;
                    }
                    else
                    {
                        string insert;
                        string addedInTheMiddle = string.Empty;
                        // On top of an item means the word starts with '*', contains '/' and the
                        // caret is more than eight characters from the word's end. Already there
                        // means the word contains '^' and the caret sits after "][" with another
                        // '[' following.
                        isOnTopOfItem = line.StartsWith("*") && Math.Abs(CaretIndex - (n + line.Length)) > 8 && isProperty;
                        isAllreadyThere = line.Contains("^") && Text.Length > CaretIndex + 1 && CaretIndex > 1 && Text[CaretIndex - 2] == ']' && Text[CaretIndex - 1] == '[' && Text[CaretIndex] == '[';

                        #region calc
                        // Half the item length rounded up, so 5 gives 3 and 4 gives 2; used to put
                        // the caret near the middle of an item that holds '^'.
                        var lengthOfItem = (item.Length % 2 == 0) ? item.Length / 2 : item.Length / 2 + 1;
                        if (item.StartsWith("*"))
                        {
                            if (isAllreadyThere)
                            {
                                // Removes the '[' just before the caret, takes the word's span
                                // from the result and inserts the item at the caret's offset
                                // within it; the caret ends lengthOfItem minus two past its old
                                // place.
                                addedInTheMiddle = Text.Remove(CaretIndex - 1, 1).Substring(n, line.Length - 1);
                                insert = addedInTheMiddle.Insert(CaretIndex - 1 - n, item);
                                newCaretIndex = CaretIndex + lengthOfItem - 2;
                            }

                            else if (isOnTopOfItem)
                            {
                                // Keeps everything after the word's leading '*' and puts the item
                                // in front.
                                addedInTheMiddle = line.Length > 1 ? line.Substring(1, line.Length - 1) : string.Empty;
                                insert = item + addedInTheMiddle;
                                newCaretIndex = item.Contains("^") ? n + lengthOfItem - 1 : n + item.Length;
                            }
                            else
                            {
                                // Drops the word's last character, normally the typed '[', and
                                // appends the item, unless the remainder starts with '*', in which
                                // case the item replaces it. With '^' in the item the caret lands
                                // lengthOfItem before the end of the insert, otherwise at its end.
                                addedInTheMiddle = (line.Length > 1) ? line.Substring(0, line.Length - 1) : string.Empty;
                                insert = addedInTheMiddle.StartsWith("*") ? item : addedInTheMiddle + item;
                                newCaretIndex = item.Contains("^") ? n + insert.Length - lengthOfItem : n + insert.Length;
                            }


                        }
                        else
                        {
                            // Plain items are inserted as they are; if one holds '/', the caret
                            // goes one character before that '/' counted from the word start, so
                            // "x/y" at n 10 puts the caret at 10.
                            insert = item;
                            if (insert.Contains('/'))
                            {
                                var pos = insert.IndexOf('/');
                                newCaretIndex = n + pos - 1;
                            }
                            else
                            {
                                newCaretIndex = n + insert.Length;
                            }
                        }
                        #endregion

                        // Only when the inserted text is one of the additional hints is the start
                        // of the word kept, cut one character before a '/'. With one '/' the cut
                        // is at that one, so "ab/c" keeps "a"; with two or more it is at the last
                        // '/', or the first when on top of an item; with none the whole word is
                        // kept.
                        var hintsList = AdditionalHints as List<string>;
                        bool wasAdditional = false;
                        if (hintsList != null && hintsList.Count > 0)
                        {
                            if (hintsList.Contains(insert))
                            {
                                wasAdditional = true;
                                int countSep = line.Count(s => s == '/');

                                #region PropertyCick
                                if (countSep == 1)
                                {
                                    newContent = newContent + line.Substring(0, line.IndexOf('/') - 1);
                                }
                                else if (countSep >= 2 && isProperty)
                                {
                                    // With the caret between "][" in a '^' word, the item goes
                                    // straight into the whole text at the caret and the loop ends,
                                    // skipping the steps after this block.
                                    if (line.Contains("^") && Text.Length > CaretIndex && CaretIndex > 0 && Text[CaretIndex - 1] == ']' && Text[CaretIndex] == '[')
                                    {
                                        newContent = Text.Insert(CaretIndex, item);
                                        break;
                                    }
                                    if (!isOnTopOfItem)
                                    {
                                        newContent = newContent + line.Substring(0, line.LastIndexOf('/') - 1);
                                    }
                                    else
                                    {
                                        newContent = newContent + line.Substring(0, line.IndexOf('/') - 1);
                                    }
                                }
                                else
                                {
                                    newContent = newContent + line;
                                }

                                #endregion
                            }
                        }

                        newContent = newContent + insert;

                        // The original text from the caret onward.
                        string rest = text.Substring(CaretIndex, text.Length - CaretIndex);
                        // After an additional hint, '==' plus the trigger without its first
                        // character is appended, unless the rest already begins with '=='.
                        if (wasAdditional && !rest.StartsWith("=="))
                        {

                            newContent = newContent + "==" + TriggerForAdditionalHints.Substring(1, TriggerForAdditionalHints.Length - 1);
                        }
                        // On top of an item, the rest of the text is dropped unless an additional
                        // hint was chosen.
                        if (!isOnTopOfItem || wasAdditional)
                        {
                            newContent += rest;
                        }
                        CaretIndex = newCaretIndex;
                        SelectionStart = newCaretIndex;

                        break;
                    }
                }

                #region correctEmptyEntry

                // Sets the final text in one of three ways. For a property word with a '*' item
                // not on top of an item, the last character of the current text gives way to the
                // item when the text has spaces, or to the new content otherwise. On top of an
                // item, with '==' in the first word, the item replaces the first character.
                // Otherwise the new content replaces the text.
                if (isProperty && Text.Length > 0 && item.StartsWith("*") && !isOnTopOfItem)
                {
                    if (Text.Contains(' '))
                    {
                        Text = Text.Substring(0, Text.Length - 1) + item;
                    }
                    else
                    {
                        Text = Text.Substring(0, Text.Length - 1) + newContent;
                    }
                }
                else if (isOnTopOfItem && Text.Contains(' ') && item.StartsWith("*") && !isAllreadyThere && lines.First() != null && lines.First().Contains("=="))
                {
                    this.Text = item + Text.Substring(1, Text.Length - 1);
                }
                else
                {
                    this.Text = newContent;
                }

                #endregion
            }
            _skipEvent = false;


            #region setHintBoxItem
            _listBox.SelectedIndex = -1; //to reset the layout
            #endregion


            // Text was reassigned after the caret was first placed, so the computed position is
            // applied again.
            SelectionStart = newCaretIndex;
            SelectionLength = 0;
            if (_hintPopup != null)
            {
                // '*' items leave the popup open for further choices; focus returns to the text
                // box through the dispatcher, since a click or key in the list may have moved it
                // there.
                if (!item.StartsWith("*"))
                {
                    CloseHintPopup();
                }
                this.Dispatcher.Invoke((Action)SetFocus, DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Runs the completion, then places the caret in this order. It stays put when the item
        /// plus CompletedHintMarker is in the text or the caret sits between "][". If the
        /// additional list was active, its popup is closed and the item lacks HintTerminator, the
        /// caret goes eight characters before the end. Otherwise it goes to the end and then,
        /// unless the text ends with NeuOpen or ClosedHintEnding, back to the last '==' past
        /// position 0, and the additional hints are offered again if the trigger precedes it.
        /// </summary>
        private void CompleteAndPositionCaret(object item)
        {
            ExecuteCompletion(item);
            string selected = item as string ?? string.Empty;
            bool endsWithTerminator = selected.EndsWith(HintTerminator, StringComparison.OrdinalIgnoreCase);
            bool alreadyCompleted = Text.Contains(selected + CompletedHintMarker);
            bool betweenBrackets = CaretIndex > 0 && Text.Length > CaretIndex && Text[CaretIndex - 1] == ']' && Text[CaretIndex] == '[';
            if (alreadyCompleted || betweenBrackets)
            {
                return;
            }
            // Delegate equality holds when the filter is ItemMatches on this instance, i.e. the
            // additional list was active.
            if (!_hintPopup.IsOpen && _listBox.Items.Filter == new Predicate<object>(ItemMatches) && _listBox.ItemsSource.Equals(AdditionalHints) && !endsWithTerminator)
            {
                SelectionStart = Text.Length - 8;
                SelectionLength = 0;
                return;
            }
            SelectionStart = Text.Length;
            SelectionLength = 0;
            if (Text.EndsWith(Styles.NeuOpen) || Text.EndsWith(ClosedHintEnding))
            {
                return;
            }
            int comparisonIndex = Text.LastIndexOf("==", StringComparison.Ordinal);
            if (comparisonIndex > 0)
            {
                SelectionStart = comparisonIndex;
            }
            ShowAdditionalHintIfNeccessary();
        }

        private void SetFocus()
        {
            this.Focus();
        }

        #endregion

        #region overriden

        /// <summary>
        /// Every caret move may switch the popup to the additional hints when the trigger ends at
        /// the caret.
        /// </summary>
        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            base.OnSelectionChanged(e);
            ShowAdditionalHintIfNeccessary();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_skipEvent || _hintPopup == null || _listBox == null)
            {
                return;
            }
            // A single edit leaving '[' before the caret opens the full ItemsSource list: the
            // TextMatches filter keeps every string while that '[' precedes the caret.
            if (e.Changes.Count == 1 && Text.Length > 0 && CaretIndex - 1 >= 0 && Text[CaretIndex - 1] == '[')
            {
                Filter();
                _oldContent = (Text ?? "");
                if (_listBox != null && !object.Equals(_listBox.ItemsSource, ItemsSource))
                {
                    _listBox.ItemsSource = ItemsSource;
                }

                ShowHintPopup();
                return;
            }
            // When the trigger ends at the caret, nothing is changed, leaving the additional list
            // that OnSelectionChanged set up.
            if (TriggerForAdditionalHints != null && ((Text.Length - TriggerForAdditionalHints.Length) > 0) && (CaretIndex - TriggerForAdditionalHints.Length) > 0 && Text.Substring(CaretIndex - TriggerForAdditionalHints.Length, TriggerForAdditionalHints.Length) == TriggerForAdditionalHints)
            {
            }
            else
            {
                // Otherwise the main source is restored; an empty text closes the popup, and so
                // does a filter that leaves no items.
                _listBox.ItemsSource = ItemsSource;
                _oldContent = (Text ?? "");
                if (_hintPopup != null && (_oldContent == ""))
                {
                    CloseHintPopup();
                    return;
                }
                if (_listBox != null)
                {
                    Filter();
                    if (_hintPopup != null)
                    {
                        if (_listBox.Items.Count == 0)
                        {
                            CloseHintPopup();
                            return;
                        }
                        ShowHintPopup();
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes _caretWords and sets TextMatches as the filter; assigning Filter makes the
        /// list re-evaluate its items.
        /// </summary>
        private void Filter()
        {

            if (!string.IsNullOrEmpty(Text))
            {
                _caretWords = (Text.Replace(Styles.OpenBracket, Styles.NeuOpen).Replace(Styles.ClosingBracket, Styles.NeuClosed).Split(' ').ToArray());
            }

            _listBox.Items.Filter = TextMatches;
        }

        /// <summary>
        /// Keeps every string item while the character before the caret is '[', and hides all items
        /// otherwise.
        /// </summary>
        private bool TextMatches(object item)
        {
            FindCaretWord(_oldContent);
            if (item is string && CaretIndex - 1 >= 0 && Text[CaretIndex - 1] == '[')
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The list gets its handlers, its source and the TextMatches filter at once, so it is
        /// ready before the first keystroke.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _hintPopup = Template.FindName("PART_Popup", this) as Popup;
            _listBox = Template.FindName("PART_ListBox", this) as ListBox;
            if (_listBox != null)
            {
                _listBox.PreviewMouseDown += listbox_PreviewMouseDown;
                _listBox.PreviewKeyDown += listBox_PreviewKeyDown;
                OnItemsSourceChanged(ItemsSource);
                _listBox.Items.Filter = TextMatches;
            }
            PreviewKeyDown += Textbox_PreviewKeyDown;
        }

        /// <summary>
        /// Tab and Return complete from the open popup and are then marked handled. With the popup
        /// closed, no item visible or none matching, the key passes on.
        /// </summary>
        void Textbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key != Key.Tab) && (e.Key != Key.Return))
            {
                return;
            }
            if (_hintPopup != null && _hintPopup.IsOpen)
            {
                var items = _listBox.Items.OfType<string>();
                if (!items.Any())
                {
                    return;
                }

                object item = null;
                if (_listBox.SelectedItem == null)
                {
                    // With nothing selected, the text from the last '*' to the end is the prefix,
                    // and the first item starting with it is used; without a '*' nothing matches.
                    int indexStart = this.Text.LastIndexOf(@"*", StringComparison.Ordinal);
                    if (indexStart < 0)
                    {
                        return;
                    }
                    string str = this.Text.Substring(indexStart);
                    // The default StartsWith compares case-sensitively using the current culture.
                    var first = items.FirstOrDefault(t => t.StartsWith(str));
                    if (string.IsNullOrEmpty(first))
                    {
                        return;
                    }
                    item = first;
                }
                else
                {
                    item = _listBox.SelectedItem;
                }
                CompleteAndPositionCaret(item);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Losing focus closes the popup, except while OnPreviewKeyDown moves focus into the list.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            if (_skipEvent)
            {
                return;
            }
            if (_hintPopup != null)
            {
                CloseHintPopup();
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // Focus is read first so Down moves into the list only when the text box itself has
            // focus.
            var focus = FocusManager.GetFocusedElement(FocusManager.GetFocusScope(this));
            if (e.Key == Key.Escape)
            {
                CloseHintPopup();
                this.Focus();
                return;
            }
            if ((e.Key == Key.Down) && (_listBox != null) && object.Equals(focus, this))
            {
                // The flag spans the focus change so OnLostFocus keeps the popup open.
                _skipEvent = true;
                _listBox.Focus();
                _skipEvent = false;
            }
        }


        /// <summary>
        /// Climbs from the clicked visual to its ListBoxItem; clicks outside any item, such as on a
        /// scrollbar, find none and are ignored.
        /// </summary>
        private void listbox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var clickedItem = (DependencyObject)e.OriginalSource;
            while ((clickedItem != null) && !(clickedItem is ListBoxItem))
            {
                clickedItem = VisualTreeHelper.GetParent(clickedItem);
            }
            if (clickedItem == null)
            {
                return;
            }
            object item = _listBox.ItemContainerGenerator.ItemFromContainer(clickedItem);
            if (item == null)
            {
                return;
            }
            CompleteAndPositionCaret(item);
        }


        /// <summary>
        /// Return or Tab in the list completes the selected item and stops the key there; with
        /// nothing selected ExecuteCompletion leaves the text unchanged, though the caret is still
        /// placed.
        /// </summary>
        private void listBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Return) || (e.Key == Key.Tab))
            {
                CompleteAndPositionCaret(_listBox.SelectedItem);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Zeigt die passende Box bei Cursor ueberfahren des Verbindungselementesn
        /// </summary>
        private bool ShowAdditionalHintIfNeccessary()
        {
            // Checks that the trigger text ends exactly at the caret, for instance trigger "=x"
            // with text "a=x" and caret 3. Then the list shows AdditionalHints filtered by
            // ItemMatches and the popup opens; the result tells whether that happened.
            if (TriggerForAdditionalHints != null && ((Text.Length - TriggerForAdditionalHints.Length) > 0) && (CaretIndex - TriggerForAdditionalHints.Length) >= 0 && Text.Substring(CaretIndex - TriggerForAdditionalHints.Length, TriggerForAdditionalHints.Length) == TriggerForAdditionalHints)
            {
                _listBox.ItemsSource = AdditionalHints;
                _listBox.Items.Filter = ItemMatches;
                ShowHintPopup();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps hints that start with the word at the caret; a word equal to NeuOpen counts as
        /// empty, so every hint shows. If the caret lies past all words FindCaretWord returns Text
        /// itself, so hints must then start with the whole text.
        /// </summary>
        private bool ItemMatches(object item)
        {
            string currentValue = FindCaretWord(Text) ?? string.Empty;
            var suggestion = item as string;
            if (currentValue.Equals(Styles.NeuOpen))
            {
                currentValue = string.Empty;
            }
            return suggestion != null && suggestion.StartsWith(currentValue);
        }

        #endregion
    }
}

/*
 * Scrollable vertical list of suggestion items for one field. SetSuggestions replaces the contents
 * with one item per suggestion, with 10 units of space above every item except the first. Choosing
 * an item raises SuggestionChosen with this control as sender. Removing an item filters it out of
 * the field's column suggestions and off the panel, then resets the new first item's top margin.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Suggestions;
using Morph.FSContracts;

namespace Views
{
    internal sealed class SuggestionListControl : UserControl {
        private StackPanel suggestionPanel;
        private ScrollContainer wrapper;
        private Field currentField;

        public SuggestionListControl() {
            // Create the UI
            suggestionPanel = new StackPanel() { Margin = new Thickness(10) };
            
            wrapper = new ScrollContainer() {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Focusable = false,
                Content = suggestionPanel
            };

            this.Content = wrapper;
        }

        public void SetSuggestions(SuggestionBase[] suggestions, Field currentField) {
            this.currentField = currentField;
            ClearSuggestions();

            // Runs for i from 0 to Length-1, so an empty array leaves the panel empty after the
            // clear.
            for (int i=0; i<=(suggestions.Length-1); i++) {
                AddSuggestion(i, suggestions);
            }
        }

        private void AddSuggestion(int i, SuggestionBase[] suggestions) {
            // Each element is cast to Suggestion; an element of any other SuggestionBase subtype
            // throws InvalidCastException.
            Suggestion s = (Suggestion)suggestions[i];
            // Index 0 gets no top margin; index 1 and later get 10, which spaces the items apart
            // without padding the top of the list.
            double upperMargin = i > 0 ? 10 : 0;

            SuggestionItem sc = new SuggestionItem(s, currentField.Name) {
                Margin = new Thickness(0.0, upperMargin, 0.0, 0.0)
            };

            // Resolve clicks are re-raised with this control as sender and the item's event args.
            sc.ResolveClick(delegate(object sender1, EventArgs e1) {
                OnSuggestionChosen(e1);
            });

            sc.RemoveClick(new EventHandler(sc_RemoveClick));

            suggestionPanel.Children.Add(sc);
        }

        void sc_RemoveClick(object sender, EventArgs e) {
            RemoveSuggestion((SuggestionItem)sender);
        }

        void RemoveSuggestion(SuggestionItem sender) {
            Suggestion item = sender.GetSuggestion();

            if (currentField != null) {
                // The column's suggestions are filtered only when the option holds a value. The
                // Where keeps every element not equal to the removed suggestion.
                if (currentField.Column.Suggestions != FSharpOption<SuggestionBase[]>.None) {
                    SuggestionBase[] suggestions = currentField.Column.Suggestions.Value;

                    currentField.Column.Suggestions =
                        suggestions.Where(s1 => s1 != item).ToArray();
                }

                // The panel is changed only when currentField is non-null, so a list shown without
                // a field keeps its items.
                int index = suggestionPanel.Children.IndexOf(sender);
                suggestionPanel.Children.RemoveAt(index);

                // After the first child is removed, the new first child still has the 10-unit
                // margin from AddSuggestion, so it is reset to zero to match the first-item rule.
                if (index == 0 && suggestionPanel.Children.Count > 0) {
                    ((SuggestionItem)suggestionPanel.Children[0]).Margin = new Thickness(0.0);
                }
            }
        }

        public void ClearSuggestions() {
            suggestionPanel.Children.Clear();
        }

        private EventHandler suggestionChosen;
        protected void OnSuggestionChosen(EventArgs e) {
            if (suggestionChosen != null) { suggestionChosen(this, e); }
        }
        public event EventHandler SuggestionChosen {
            add { suggestionChosen += value; }
            remove { suggestionChosen -= value; }
        }
    }
}

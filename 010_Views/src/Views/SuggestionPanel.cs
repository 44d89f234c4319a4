/*
 * Shows a vertically scrolling list of SuggestionItem buttons for one field's suggestions.
 * SetSuggestions stores the field and rebuilds the list; each button's changed event is forwarded
 * as this panel's Changed event, and its removed event drops the suggestion from the field's
 * column and removes the button. The first button has no top margin and later ones have 10 px, and
 * removing the first button keeps that layout.
 */
#nullable enable
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.FSContracts;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Suggestions;


namespace Views
{
    internal sealed class SuggestionPanel
    : UserControl
    {
        private StackPanel stackPanel;
        private AutoScrollViewer scrollViewer;
        /// <summary>
        /// Set by SetSuggestions; while it is null, a removal request changes nothing.
        /// </summary>
        private Field? column = null;

        public event EventHandler? Changed;

        public SuggestionPanel()
        {
            stackPanel = new StackPanel() {
                Margin = new Thickness(10),
            };
            // Only vertical scrolling is enabled, and the viewer itself cannot take focus.
            scrollViewer = new AutoScrollViewer() {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Focusable = false,
                Content = stackPanel
            };

            this.Content = scrollViewer;

        }

        public void SetSuggestions(SuggestionBase[] suggestionBases, Field column)
        {
            // Automatically render all the insert buttons.
            this.column = column;

            // The list is cleared before adding, so each call replaces the previous buttons
            // instead of appending to them.
            ClearItems();
            for (int i = 0; i < suggestionBases.Length; i++)
            {
                this.AddSuggestionButton(i, suggestionBases);
            }
        }

        void AddSuggestionButton(int index, SuggestionBase[] suggestionBases)
        {
            var suggesiton = (Suggestion)suggestionBases[index];

            // Add a margin above all but the first button.
            var topMargin = index > 0 ? 10 : 0;
            // Each item receives the name of the field stored by SetSuggestions.
            var button = new SuggestionItem(suggesiton, column.Name)
            {
                // Left, Top, Right, Bottom [px]
                Margin = new Thickness(0, topMargin, 0, 0)
            };

            // A change in any item is raised as this panel's own Changed event.
            button.AddChangedHandler(new EventHandler((o, args) => this.OnChanged(args)));
            button.AddRemovedHandler(new EventHandler((o, args) => this.RemoveSuggestionButton((SuggestionItem)o)));

            stackPanel.Children.Add(button);
        }


        void RemoveSuggestionButton(SuggestionItem button)
        {
            //removing already inserted suggestion button also from repository
            var suggestion = button.GetSuggestion();
            if (column is not null) {
                // With no suggestions on the column there is nothing to filter, and only the
                // button is removed.
                if (column.Column.Suggestions != FSharpOption<SuggestionBase[]>.None)
                {
                    SuggestionBase[] comparisonSuggestions = column.Column.Suggestions.Value;
                    // The column keeps every suggestion not equal to the removed one.
                    column.Column.Suggestions = comparisonSuggestions.Where(s => s != (SuggestionBase)suggestion).ToArray();
                }
                int index = this.stackPanel.Children.IndexOf(button);

                this.stackPanel.Children.RemoveAt(index);

                // For example, removing the first of three buttons leaves the former second button
                // first with its 10 px top margin, which is reset to 0 here.
                if (index == 0 && this.stackPanel.Children.Count > 0)
                {
                    // First child now has the top margin removed.
                    ((SuggestionItem)this.stackPanel.Children[0]).Margin = new Thickness(0);
                }
            }
        }

        public void ClearItems()
        {
            stackPanel.Children.Clear();
        }

        protected void OnChanged(EventArgs e)
        {
            Changed?.Invoke(this, e);
        }
    }
}

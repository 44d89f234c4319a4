/*
 * Shows a vertical, scrollable list of suggestion items for one field. SetSuggestions stores the
 * field, clears the panel and adds one item per suggestion. When an item is applied, the control
 * raises SuggestionsChanged. When an item is dismissed, that suggestion is removed from both the
 * field's column suggestion array and the panel. Only the second and later items get a top gap,
 * and this spacing is restored after a removal.
 */
namespace Views
{
    internal sealed class SuggestionListControl : global::System.Windows.Controls.UserControl
    {
        readonly global::System.Windows.Controls.StackPanel itemsPanel;
        
        readonly global::Views.EmptyStatePanel scrollHost;
        
        /// <summary>
        /// Set by SetSuggestions and read by both item creation and item removal.
        /// </summary>
        private global::Morph.FSContracts.Field field;
        
        public SuggestionListControl()
        {
            this.itemsPanel = ControlFactory.CreateStackPanel(global::System.Windows.Controls.Orientation.Vertical, new global::System.Windows.Thickness(10D), null, global::System.Windows.HorizontalAlignment.Stretch, global::System.Windows.VerticalAlignment.Stretch);
            this.scrollHost = ControlFactory.CreateScrollViewer(this.itemsPanel, false, null, global::System.Windows.Controls.ScrollBarVisibility.Disabled, global::System.Windows.Controls.ScrollBarVisibility.Auto, null);
            // Padding of 10 comes from the stack panel; vertical scrolling is automatic and
            // horizontal scrolling is disabled.
            base.Content = this.scrollHost;
        }
        
        public void SetSuggestions(global::Morph.FSContracts.SuggestionBase[] suggestions, global::Morph.FSContracts.Field field)
        {
            this.field = field;
            this.ClearSuggestions();
            // A null or empty array leaves the panel cleared, but the field is still replaced.
            if ((global::Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(suggestions) == false))
            {
                for (int i = 0; (i <= (suggestions.Length - 1)); i = (i + 1))
                {
                    this.AddSuggestionItem(i, suggestions);
                }
            }
        }
        
        private void AddSuggestionItem(int index, global::Morph.FSContracts.SuggestionBase[] suggestions)
        {
            // Each element is cast to Suggestion, so the array must hold only that type. The field
            // must be non-null here because its Name is read.
            global::Morph.CSContracts.Suggestions.Suggestion suggestion = ((global::Morph.CSContracts.Suggestions.Suggestion)(suggestions[index]));
            // The first item gets no top gap and later ones get 10, so indexes 0, 1, 2 have top
            // margins 0, 10, 10.
            double margin = ((index > 0) ? 10 : 0);
            global::SuggestionItem p = new global::SuggestionItem(suggestion, this.field.Name);
            p.Margin = new System.Windows.Thickness(0D, margin, 0D, 0D);
            p.AddAppliedHandler(new global::System.EventHandler(delegate (object s, global::System.EventArgs args)
            {
                this.RaiseSuggestionsChanged(args);
            }));
            p.AddDismissedHandler(new global::System.EventHandler(delegate (object s, global::System.EventArgs args)
            {
                // The sender is cast to SuggestionItem so the dismissed item can be found in the
                // panel by reference.
                this.RemoveSuggestionItem((global::SuggestionItem)s);
            }));
            this.itemsPanel.Children.Add(p);
        }
        
        private void RemoveSuggestionItem(global::SuggestionItem sender)
        {
            global::Morph.CSContracts.Suggestions.Suggestion selectedSuggestion = sender.GetSuggestion();
            // With no field stored, the item stays both in the data and on screen.
            if ((this.field != null))
            {
                if ((this.field.Column.Suggestions != global::Microsoft.FSharp.Core.FSharpOption<global::Morph.FSContracts.SuggestionBase[]>.None))
                {
                    global::Morph.FSContracts.SuggestionBase[] suggestions0 = this.field.Column.Suggestions.Value;
                    // Rebuilds the column's array without the dismissed suggestion, compared with
                    // the != operator.
                    this.field.Column.Suggestions = global::System.Linq.Enumerable.ToArray(global::System.Linq.Enumerable.Where(suggestions0, delegate (global::Morph.FSContracts.SuggestionBase suggestion)
                    {
                        return (suggestion != selectedSuggestion);
                    }));
                }
                int panelIndex = this.itemsPanel.Children.IndexOf(sender);
                this.itemsPanel.Children.RemoveAt(panelIndex);
                // If the top item was removed, the new first item loses its 10 top margin. For
                // example, removing item 0 from three items makes the old item 1 first with margin
                // 0.
                if (((panelIndex == 0) 
                            && (this.itemsPanel.Children.Count > 0)))
                {
                    ((global::SuggestionItem)(this.itemsPanel.Children[0])).Margin = new System.Windows.Thickness(0D);
                }
            }
        }
        
        public void ClearSuggestions()
        {
            this.itemsPanel.Children.Clear();
        }
        
        public event global::System.EventHandler SuggestionsChanged;
        
        protected void RaiseSuggestionsChanged(global::System.EventArgs e)
        {
            // Copying to a local keeps the handler from becoming null between the check and the
            // call.
            var handler = this.SuggestionsChanged;
            if ((handler != null))
            {
                handler(this, e);
            }
        }
    }
}

/*
 * Shows a vertical, scrollable stack of SuggestionItem controls for one Field, and lets each item
 * be removed. ShowSuggestions stores the field and rebuilds the stack, so it must run before any
 * item's handlers fire. An item's delete handler removes its suggestion from the field column's
 * optional Suggestions array and removes the control from the stack. An item's close handler only
 * forwards the event as SuggestionRemoved from this panel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Suggestions;
using Morph.FSContracts;

namespace Views
{
    /// <summary>
    /// Suggestionsliste, die in der Datentabelle am einem Header angezeigt wird
    /// </summary>
    internal sealed class SuggestionsPanel : UserControl
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public SuggestionsPanel()
        {
            // The stack has 10 units of padding and sits in a scroll host with one scroll bar
            // disabled and the other shown automatically.
            SuggestionArt = ControlFactory.CreateStackPanel(Orientation.Vertical, new Thickness(10), null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
            _scrollHost = ControlFactory.CreateScrollHost(SuggestionArt, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);
            Content = _scrollHost;
        }

        private readonly StackPanel SuggestionArt;
        private readonly ScrollHost _scrollHost;
        private Field _belongingField;

        /// <summary>
        /// Initialisieren des SuggestionsControl
        /// </summary>
        /// <param name="suggestions"></param>
        /// <param name="belongingField"></param>
        public void ShowSuggestions(SuggestionBase[] suggestions, Field belongingField)
        {
            _belongingField = belongingField;
            // Clearing first makes repeated calls replace the items instead of appending; an empty
            // array leaves the panel empty.
            ClearItems();
            for (var i = 0; i <= suggestions.Length - 1; i++)
            {
                AddRecord(i, suggestions);
            }
        }

        private void AddRecord(int row, SuggestionBase[] suggestions)
        {
            // Only the first item has no top margin; every later one is spaced 10 units below its
            // predecessor.
            double margin = row > 0 ? 10 : 0;
            // An entry that is not a Suggestion is passed as null, because of the as cast.
            var srControl = new SuggestionItem(suggestions[row] as Suggestion, _belongingField.Name)
            {
                Margin = new Thickness(0, margin, 0, 0)
            };
            srControl.AddCloseHandler(SuggestionItem_Close);
            srControl.AddDeleteHandler(SuggestionItem_Delete);
            SuggestionArt.Children.Add(srControl);
        }

        private void DeleteRow(SuggestionItem row)
        {
            var s = row.Suggestion();
            // Without a field, nothing is removed, neither from the column nor from the stack.
            if (_belongingField != null)
            {
                //Löschen der Datensätze in der Field.Suggestions
                var itmpSgsArray1 = _belongingField.Column.Suggestions;
                // The array is filtered only when the option holds a value; a None option is left
                // untouched.
                if (itmpSgsArray1 != FSharpOption<Morph.FSContracts.SuggestionBase[]>.None)
                {
                    var existing = itmpSgsArray1.Value;
                    // Builds a new array without the deleted entry; for example [a, s, b] becomes
                    // [a, b], and every entry equal to s is dropped.
                    _belongingField.Column.Suggestions = existing.Where(t => t != s).ToArray();
                }

                //Löschen der Datensätze in der Stack page control
                var ri = SuggestionArt.Children.IndexOf(row);
                SuggestionArt.Children.RemoveAt(ri);
                //Den Abstand ganz oben wieder auf null setzen
                if (ri == 0 && SuggestionArt.Children.Count > 0)
                {
                    // After the first item is removed, its successor takes row 0 and loses its top
                    // margin, matching the spacing rule in AddRecord.
                    var present = SuggestionArt.Children[0] as SuggestionItem;
                    present.Margin = new Thickness(0);
                }
            }
        }

        /// <summary>
        /// Event handler for the Hide suggestions button
        /// </summary>
        public event EventHandler SuggestionRemoved;




        #region Click-Events an den SuggestionsHilfe-Buttons

        private void SuggestionItem_Close(object sender, EventArgs e)
        {
            // Nothing is removed here; the panel re-raises the item's event arguments with itself
            // as sender.
            RaiseSuggestionRemoved(e);
        }

        private void SuggestionItem_Delete(object sender, EventArgs e)
        {
            DeleteRow((SuggestionItem)sender);
        }

        /// <summary>
        /// Removes only the displayed controls; the column's Suggestions array is unchanged.
        /// </summary>
        public void ClearItems() { SuggestionArt.Children.Clear(); }

        /// <summary>
        /// Event für Schließen-Knopf im SuggestionsControl
        /// </summary>
        /// <param name="e"></param>
        private void RaiseSuggestionRemoved(EventArgs e)
        {
            SuggestionRemoved?.Invoke(this, e);
        }

        #endregion


    }
}

/*
 * Shows a field's suggestions as a vertical stack of rows inside a scroller that scrolls only
 * vertically. Populate stores the field, clears the old rows and adds one row per suggestion. When
 * a suggestion in a row is selected, that suggestion is dropped from the field's column suggestion
 * array and its row is removed. Actions invoked inside any row are passed on as this panel's
 * Changed event.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Suggestions;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Views;

internal sealed class SuggestionListPanel : UserControl
{
    #region MEMBERS

    private readonly StackPanel _panel;
    private readonly ScrollHost _scrollViewer;
    private Field _field;

    public event EventHandler Changed;

    #endregion

    #region CONSTRUCTORS

    public SuggestionListPanel()
    {
        _panel = ControlFactory.CreateStackPanel(
            Orientation.Vertical,
            new Thickness(10),
            null,
            HorizontalAlignment.Stretch,
            VerticalAlignment.Stretch);

        _scrollViewer = ControlFactory.CreateContentScroller(
            _panel,
            false,
            null,
            ScrollBarVisibility.Disabled,
            ScrollBarVisibility.Auto, 
            null);
        Content = _scrollViewer;
    }

    #endregion

    #region METHODS

    public void Populate(SuggestionBase[] suggestionList, Field field)
    {

        // The field is stored before the empty-list check, so later removals work against the
        // field passed most recently.
        _field = field;
        Clear();

        if (CollectionUtil.IsListNullOrEmpty(suggestionList))
        {
            return;
        }


        for (int i = 0; i <= suggestionList.Length - 1; i++)
        {
            AddSuggestionControl(i, suggestionList);
        }

    }

    private void AddSuggestionControl(int index, SuggestionBase[] suggestionList)
    {
        // Each entry must be a Suggestion; the cast fails for any other SuggestionBase subtype.
        Suggestion suggestion = (Suggestion)suggestionList[index];
        // Only rows after the first get a 10-unit top margin, so the gap appears between rows and
        // not above the list. For example, index 0 gets 0 and index 2 gets 10.
        double offsetY = index > 0 ? 10 : 0;
        SuggestionRow item = new(suggestion, _field.Name)
        {
            Margin = new Thickness(0, offsetY, 0, 0)
        };
        item.AddActionInvoked(item_SuggestionControlChanged);
        item.AddSuggestionSelected(item_SuggestionSelected);

        _panel.Children.Add(item);

    }

    private void RemoveSuggestion(SuggestionRow sender)
    {
        var suggestion = sender.GetSuggestion();
        // Without a field, as before any Populate call, nothing is removed and the row stays
        // visible.
        if (_field == null)
        {
            return;
        }

        // The column's array is rebuilt only when it holds a value, keeping every entry except the
        // selected row's suggestion.
        if (_field.Column.Suggestions != FSharpOption<SuggestionBase[]>.None)
        {
            var allSuggestions = _field.Column.Suggestions.Value;
            _field.Column.Suggestions = allSuggestions.Where(s => s != suggestion).ToArray();
        }

        // The position is read before removal so the code can tell whether the first row was
        // removed.
        var index = _panel.Children.IndexOf(sender);
        _panel.Children.RemoveAt(index);

        // zero all margins for first element
        if (index == 0)
        {
            // This check is needed because removing the only row leaves no child whose margin
            // could be reset.
            if (_panel.Children.Count > 0)
            {
                ((SuggestionRow)_panel.Children[0]).Margin = new Thickness(0);
            }
        }
    }

    private void item_SuggestionControlChanged(object sender, EventArgs e)
    {
        OnChanged(e);
    }

    private void item_SuggestionSelected(object sender, EventArgs e)
    {
        RemoveSuggestion((SuggestionRow)sender);
    }

    public void Clear()
    {
        _panel.Children.Clear();
    }

    protected void OnChanged(EventArgs e)
    {
        if (Changed != null)
        {
            Changed(this, e);
        }
    }

    #endregion

}

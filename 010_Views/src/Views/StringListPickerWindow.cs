using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Views;

/// <summary>
///     Represents a window that allows a user to select multiple items.
/// </summary>
internal sealed partial class StringListPickerWindow : DialogWindowBase
{
    #region Fields

    /// <summary>
    /// Stays null until SetItems runs; LoadCheckBoxes and GetSearchedItems expect it to be set
    /// before the window loads.
    /// </summary>
    private List<string> _fullList;

    /// <summary>
    /// Holds the caller's list itself, not a copy, so checking or unchecking items changes that
    /// list even when the dialog is cancelled.
    /// </summary>
    private List<string> _checked = new();

    private string _caption = string.Empty;

    /// <summary>
    /// Defaults to shown. ShowPicker always overwrites it, and it is read only once, in
    /// Window_Loaded.
    /// </summary>
    private bool _hintVisible = true;

    #endregion

    #region Accessors

    /// <summary>
    ///     Gets the full list.
    /// </summary>
    /// <returns>The full list.</returns>
    public List<string> GetItems()
    {
        return _fullList;
    }

    /// <summary>
    ///     Sets the full list.
    /// </summary>
    /// <param name="items">The full list.</param>
    public void SetItems(List<string> items)
    {
        _fullList = items;
    }

    /// <summary>
    ///     Gets the checked items.
    /// </summary>
    /// <returns>The checked items.</returns>
    public List<string> GetSelectedItems()
    {
        return _checked;
    }

    /// <summary>
    ///     Sets the checked items.
    /// </summary>
    /// <param name="items">The checked items.</param>
    public void SetSelectedItems(List<string> items)
    {
        _checked = items;
    }

    /// <summary>
    ///     Gets the caption.
    /// </summary>
    /// <returns>The caption.</returns>
    public string GetInitialValue()
    {
        return _caption;
    }

    /// <summary>
    ///     Sets the caption.
    /// </summary>
    /// <param name="value">The caption.</param>
    public void SetInitialValue(string value)
    {
        _caption = value;
    }

    /// <summary>
    ///     Gets a value indicating whether the header panel is shown.
    /// </summary>
    /// <returns><c>true</c> if the header panel is shown; otherwise, <c>false</c>.</returns>
    public bool GetHintVisible()
    {
        return _hintVisible;
    }

    /// <summary>
    ///     Sets a value indicating whether the header panel is shown.
    /// </summary>
    /// <param name="value">if set to <c>true</c> the header panel is shown.</param>
    private void SetHintVisible(bool value)
    {
        _hintVisible = value;
    }

    /// <summary>
    ///     Gets a value indicating whether [show select all].
    /// </summary>
    /// <returns><c>true</c> if [show select all]; otherwise, <c>false</c>.</returns>
    public bool GetSelectAllEnabled()
    {
        // Select-all is stored on the check list's IsSelectionRequired flag, so the same flag also
        // controls ValidateSelection in Control_Select.
        return CheckBoxListUserControl.IsSelectionRequired;
    }

    /// <summary>
    ///     Sets a value indicating whether [show select all].
    /// </summary>
    /// <param name="value">if set to <c>true</c> [show select all].</param>
    public void SetSelectAllEnabled(bool value)
    {
        CheckBoxListUserControl.IsSelectionRequired = value;
    }

    /// <summary>
    ///     Gets a value indicating whether this instance has search.
    /// </summary>
    /// <returns><c>true</c> if this instance has search; otherwise, <c>false</c>.</returns>
    public bool IsSearchVisible()
    {
        return searchBox.Visibility == Visibility.Visible;
    }

    /// <summary>
    ///     Shows or hides the search box.
    /// </summary>
    /// <param name="visible">if set to <c>true</c> the search box is shown.</param>
    public void SetSearchVisible(bool visible)
    {
        WpfUtil.SetVisibility(visible, searchBox);
    }

    #endregion

    #region Methods

    /// <summary>
    ///     Initializes a new instance of the <see cref="StringListPickerWindow" /> class.
    /// </summary>
    public StringListPickerWindow()
    {
        // This runs before InitializeComponent, so it relies only on LocalizeText. ShowPicker
        // replaces the caption only when a non-empty caption is passed.
        SetInitialValue(LocalizeText("FactoryCheckBoxListSearchHint_ef6ec230"));
        InitializeComponent();
    }

    /// <summary>
    ///     Raises the <see cref="E:System.Windows.Window.Initialized" /> event. This method is invoked whenever
    ///     <see cref="P:System.Windows.Window.IsInitialized" /> is set to true internally.
    /// </summary>
    /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs" /> that contains the event data.</param>
    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);

        // The XAML sets a fixed 400x500 size. Manual sizing and a resize grip let the user enlarge
        // the list instead of the window shrinking to fit its content.
        SizeToContent = SizeToContent.Manual;
        ResizeMode = ResizeMode.CanResizeWithGrip;
    }

    /// <summary>
    ///     Handles the Loaded event of the Window control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // With the header hidden, the list's right margin drops to zero, replacing the uniform 10
        // margin set in XAML.
        if (!GetHintVisible())
        {
            WpfUtil.SetVisibility(false, SearchBoxHeader);
            CheckBoxListUserControl.Margin = new Thickness(10, 10, 0, 10);
        }

        if (IsSearchVisible())
        {
            searchBox.Focus();
        }

        // The list is built on Loaded rather than in the constructor, because the items and
        // checked list are set after construction, in ShowPicker.
        LoadCheckBoxes();
    }

    /// <summary>
    ///     Loads the check boxes.
    /// </summary>
    private void LoadCheckBoxes()
    {
        // hide and show check boxes based on search box
        var searchedItems = GetSearchedItems(GetItems(), searchBox.Text);
        // Every rebuild starts from an empty control. The checked state comes from _checked, so
        // selections survive filtering, including those of rows that are currently hidden.
        CheckBoxListUserControl.Clear();

        foreach (var item in searchedItems)
        {
            // Contains is a linear scan per item, so each rebuild costs items × checked
            // comparisons.
            CheckBoxListUserControl.AddItem(item, GetSelectedItems().Contains(item), null, null);
        }
    }

    /// <summary>
    ///     Handles the Checked event of the check box list.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="StringEventArgs" /> instance containing the event data.</param>
    private void CheckBoxListUserControl_Checked(object sender, StringEventArgs e)
    {
        // The guard keeps _checked free of duplicates when a Checked event repeats for an item
        // already recorded.
        if (!_checked.Contains(e.Value))
        {
            _checked.Add(e.Value);
        }
    }

    /// <summary>
    ///     Handles the Unchecked event of the check box list.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="StringEventArgs" /> instance containing the event data.</param>
    private void CheckBoxListUserControl_Unchecked(object sender, StringEventArgs e)
    {
        if (_checked.Contains(e.Value))
        {
            _checked.Remove(e.Value);
        }
    }

    /// <summary>
    ///     Handles the TextChanged event of the search box.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="TextChangedEventArgs" /> instance containing the event data.</param>
    private void SearchBox_TextChanged(object? sender, TextChangedEventArgs? e)
    {
        LoadCheckBoxes();
    }

    /// <summary>
    ///     Checks all items.
    /// </summary>
    private void CheckBoxListUserControl_btnSelectAll_Click(object sender, RoutedEventArgs e)
    {
        CheckBoxListUserControl.CheckAll();
    }

    /// <summary>
    ///     Unchecks all items.
    /// </summary>
    private void CheckBoxListUserControl_btnUnselectAll_Click(object sender, RoutedEventArgs e)
    {
        CheckBoxListUserControl.UncheckAll();
    }

    /// <summary>
    ///     Closes the dialog with a positive result when the selection is valid.
    /// </summary>
    private void Control_Select()
    {
        // The caption is passed as the validation message; on failure the dialog stays open and
        // DialogResult is left unset.
        if (!CheckBoxListUserControl.ValidateSelection(GetInitialValue()))
        {
            return;
        }

        // Setting DialogResult on a modal window closes it and makes ShowDialog return true.
        DialogResult = true;
    }

    /// <summary>
    ///     Handles the Click event of the confirm button.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void Control_Click(object sender, RoutedEventArgs e)
    {
        Control_Select();
    }

    /// <summary>
    ///     Select the specified list items.
    /// </summary>
    /// <param name="fullList">The full list.</param>
    /// <param name="checked">The checked.</param>
    /// <param name="caption">The caption.</param>
    /// <param name="title">The title.</param>
    /// <param name="selectAllEnabled">if set to <c>true</c> [show select all].</param>
    /// <param name="hintVisible">if set to <c>true</c> the header panel is shown.</param>
    /// <param name="searchVisible">if set to <c>true</c> the search box is shown.</param>
    /// <param name="owner">The owner.</param>
    /// <returns>bool.</returns>
    public static bool ShowPicker(List<string> fullList, ref List<string> @checked, string? caption,
        string? title, bool selectAllEnabled, bool hintVisible, bool searchVisible, Window owner)
    {
        var dialog = new StringListPickerWindow { Owner = owner };
        dialog.SetItems(fullList);
        dialog.SetSelectedItems(@checked);
        // An empty or null title falls back to the application product name.
        dialog.Title = !string.IsNullOrEmpty(title) ? title : AppUtil.GetApplicationProductName(null);
        dialog.SetSelectAllEnabled(selectAllEnabled);
        dialog.SetHintVisible(hintVisible);
        dialog.SetSearchVisible(searchVisible);

        if (!string.IsNullOrEmpty(caption))
        {
            dialog.SetInitialValue(caption);
        }

        var dialogResult = dialog.ShowDialog();
        // ShowDialog returns a non-null value once a modal window closes, so Value does not throw
        // here. Cancel yields false and leaves @checked unassigned, although the list it points to
        // may already have been changed.
        if (dialogResult.Value)
        {
            @checked = dialog.GetSelectedItems();
        }

        return dialogResult.Value;
    }

    /// <summary>
    ///     Gets the searched items.
    /// </summary>
    /// <param name="items">The items.</param>
    /// <param name="str">The string.</param>
    /// <returns>List&lt;System.String&gt;.</returns>
    private static List<string> GetSearchedItems(List<string> items, string str)
    {
        // An empty search returns the original list, whitespace-only entries included. A non-empty
        // search drops blank and whitespace-only entries even if they would otherwise match.
        if (string.IsNullOrEmpty(str))
        {
            return items;
        }

        List<string> searchedItems = new();
        foreach (var item in items)
        {
            if (string.IsNullOrWhiteSpace(item))
            {
                continue;
            }

            // Example: the search text "ab" matches "Tab" and "ABC" but not "a b".
            if (StringUtil.StringContainsCaseInsensitive(item.ToString(), str))
            {
                searchedItems.Add(item);
            }
        }

        return searchedItems;
    }

    #endregion
}

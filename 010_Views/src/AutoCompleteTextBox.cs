/*
 * A text box that lists a grid's columns in a popup as the user types and marks the chosen column
 * in the grid. Typing or focusing calls ShowPopup, which filters the columns by a case-insensitive
 * substring, opens the popup when any match, and raises MatchSelected or NoMatchFound. Arrow keys
 * move the list selection, and each selection change rewrites the grid's highlight and raises
 * ColumnSelected. Enter, Tab or a click copies the chosen column name into the text. Escape and
 * CommitText put back the default text or empty text. The _updatingSelectedItem flag is set while
 * the control writes its own text, so that change does not reopen the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Views;
using Morph.Controls.DataGrid;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

internal abstract class AutoCompleteTextBox : TextBox
{
    #region New Code

    /// <summary>
    /// Holds the popup's entries; every item is cast to DataGridColumn when read, so ItemsSource
    /// must only ever hold columns.
    /// </summary>
    private readonly CheckableListBox _list;

    private readonly Popup _popup;

    private Border     _border;
    private Image      _buttonImage;
    private TextBlock  _searchLabelBlock;
    /// <summary>
    /// True only while the control itself changes Text or the grid highlight; OnTextChanged and
    /// OnGotKeyboardFocus skip ShowPopup while it is set, and every setter clears it again right
    /// after.
    /// </summary>
    private bool       _updatingSelectedItem;
    /// <summary>
    /// Read through HasNoMatch; true when the last evaluation found text that ContainsColumn
    /// rejected.
    /// </summary>
    private bool       _columnDoesntExist;
    /// <summary>
    /// Kept so Unloaded unsubscribes from the same window Loaded subscribed to, even if the control
    /// has been moved since.
    /// </summary>
    private Window     _parentWindow;

    /// <summary>
    /// May return null; ShowPopup, ShowColumns and CommitText return early or fall back when it
    /// does.
    /// </summary>
    protected abstract GridHostControl GetColumnSource ();
    /// <summary>
    /// The text CommitText restores, used only when it is non-empty and the grid's header row count
    /// is -1.
    /// </summary>
    protected abstract string          GetDefaultText ();

    public AutoCompleteTextBox () {
        Height = 24;
        Template = (ControlTemplate)FindResource("FilterAutoCompleteTextBoxTemplate");
        VerticalContentAlignment = VerticalAlignment.Center;

        // Create the container to hold the autocomplete list
        _list = new CheckableListBox
        {
            Style = (Style)FindResource("HideSelectionListBoxStyle"),
            OuterBorderThickness = new(0),
        };
        _list.Configure(false, ResourceStrings.ResolveString(548613903), null, null, null, null);
        // Selection changes drive the grid highlight, while a mouse-up on an item accepts it and
        // closes the popup.
        _list.SelectionChanged += OnListSelectionChanged;
        _list.AddItemMouseUpHandler(OnListItemMouseUp);

        var listBorder = ControlFactory.CreateBorder(_list, ResourceStrings.ResolveString(548603395), ResourceStrings.ResolveString(548603512), new Thickness(1), null, null, null);

        // Create the popup window
        _popup = new()
        {
            MinWidth = 200,
            MaxHeight = 160,
            PlacementTarget = this,
            Placement = PlacementMode.Bottom,
            StaysOpen = true,
            Child = listBorder,
        };

        _popup.Opened += PopupOnOpened;
        _popup.Closed += PopupOnClosed;

        Loaded += AutoCompleteTextBoxOnLoaded;
        Unloaded += AutoCompleteTextBoxOnUnloaded;
    }

    private void AutoCompleteTextBoxOnLoaded (object sender, RoutedEventArgs e) {
        FocusManager.SetIsFocusScope(this, true);
        var parentWindow = Window.GetWindow(this);
        if (parentWindow is null) {
            return;
        }

        // A WPF popup does not follow its owner window when that window moves, so the popup is
        // closed instead of being left floating.
        parentWindow.LocationChanged += OnParentWindowLocationChanged;
        _parentWindow = parentWindow;
    }

    private void AutoCompleteTextBoxOnUnloaded (object sender, RoutedEventArgs e) {
        // The field is cleared before unsubscribing, so a second Unloaded without a Loaded does
        // nothing.
        var parentWindow = _parentWindow;
        _parentWindow = null;
        if (parentWindow is null) {
            return;
        }

        parentWindow.LocationChanged -= OnParentWindowLocationChanged;
    }

    private void OnParentWindowLocationChanged (object sender, EventArgs e) {
        // Close the popup when the parent window moves
        if (_popup.IsOpen) {
            _popup.IsOpen = false;
        }
    }

    public override void OnApplyTemplate () {
        // Any template part may be absent; each one is null-checked here or where it is used.
        _border = (Border)GetTemplateChild("PART_SearchModeBorder");
        if (_border is not null) {
            _border.MouseLeftButtonDown += OnPartSearchModeBorderMouseLeftButtonDown;
        }

        _buttonImage = (Image)GetTemplateChild("PART_Image");
        _searchLabelBlock = (TextBlock)GetTemplateChild("PART_LabelTextBlock");
        // Runs once the label part exists, so the placeholder matches the current text and focus.
        ShowLabel();
        base.OnApplyTemplate();
    }

    #endregion

    protected override void OnGotKeyboardFocus (KeyboardFocusChangedEventArgs e) {
        ShowLabel();

        // Focus that arrives while the control is updating its own selection does not reopen the
        // popup.
        if (!_updatingSelectedItem) {
            ShowPopup();
        }

        base.OnGotKeyboardFocus(e);
    }

    protected override void OnLostKeyboardFocus (KeyboardFocusChangedEventArgs e) {
        // The popup stays open when focus moved into it, for example onto the list itself.
        if (_popup.IsOpen && !_popup.IsKeyboardFocusWithin) {
            _popup.IsOpen = false;
        }

        ShowLabel();
        base.OnLostKeyboardFocus(e);
    }

    protected override void OnPreviewKeyDown (KeyEventArgs e) {
        base.OnPreviewKeyDown(e);

        // Handle (up/down) arrow key
        if (e.Key is Key.Down) {
            if (_popup.IsOpen) {
                // With no selection the index is -1, so Down selects the first item; on the last
                // item nothing changes, but the key is still handled so the caret does not move.
                var selectedIndex = _list.SelectedIndex + 1;
                if (selectedIndex < _list.Items.Count) {
                    _list.SelectAndScrollTo(selectedIndex);
                }

                e.Handled = true;
            }
        }
        else if (e.Key is Key.Up) {
            if (_popup.IsOpen) {
                // From index 0 this gives -1, which is ignored, so Up can never clear the
                // selection.
                var selectedIndex = _list.SelectedIndex - 1;
                if (selectedIndex >= 0) {
                    _list.SelectAndScrollTo(selectedIndex);
                }

                e.Handled = true;
            }
        }
        // Handle enter and tab (accepting a selected item)
        else if (e.Key.IsOneOf(Key.Enter, Key.Tab)) {
            // Enter and Tab are only taken while the popup is open; otherwise Tab moves focus as
            // usual.
            if (_popup.IsOpen) {
                // Update the search text with the selected item
                AcceptSelectedItem();

                // Close the drop down
                _popup.IsOpen = false;

                e.Handled = true;
            }
        }
        else if (e.Key is Key.Escape) {
            if (_popup.IsOpen) {
                _popup.IsOpen = false;
            }

            // Restore the committed text
            CommitText();

            // Escape is always handled, even when the popup was already closed.
            e.Handled = true;
        }
        else if (e.Key is Key.F4 && !_popup.IsOpen) {
            // Show the drop down
            ShowColumns();
            e.Handled = true;
        }
    }

    protected override void OnTextChanged (TextChangedEventArgs e) {
        base.OnTextChanged(e);
        // Every user edit refilters the list; text written by AcceptSelectedItem or
        // HandleFocusFromParent does not.
        if (!_updatingSelectedItem) {
            ShowPopup();
        }

        ShowLabel();
        ShowClearButton();
    }

    private void OnPartSearchModeBorderMouseLeftButtonDown (object sender, MouseButtonEventArgs e) {
        // A click cycles three ways: text present clears it, empty text with a closed popup lists
        // all columns, and an open popup closes.
        if (!string.IsNullOrEmpty(Text)) {
            Clear();
        }
        else if (!_popup.IsOpen) {
            ShowColumns();
        }
        else {
            _popup.IsOpen = false;
        }
    }

    private void OnListSelectionChanged (object sender, SelectionChangedEventArgs e) {
        // The flag stays set during the grid update, so focus or text changes raised meanwhile do
        // not rerun ShowPopup.
        _updatingSelectedItem = true;
        var selectedIndex = -1;
        if (_list.SelectedItem is not null) {
            // The index is taken in the full column list, not the filtered one. For example, the
            // filter "na" may list Name (index 2) and Surname (index 5); choosing the second entry
            // gives 5. No selection leaves -1, which clears the highlight.
            var col = (DataGridColumn)_list.SelectedItem;
            selectedIndex = GetColumnSource().Columns.IndexOf(col);
        }

        SetSearchCriteriaAndHighlightColumn(selectedIndex);
        _updatingSelectedItem = false;

        OnColumnSelected(EventArgs.Empty);
    }

    private void OnListItemMouseUp (object sender, ObjectEventArgs e) {
        AcceptSelectedItem();
        _popup.IsOpen = false;
    }

    private void PopupOnOpened (object sender, EventArgs e) { }

    private void PopupOnClosed (object sender, EventArgs e) {
        // Closing the popup while focus is outside the box hands focus to the grid.
        if (!IsKeyboardFocusWithin) {
            GetColumnSource()?.FocusGrid();
        }
    }

    private void ShowLabel () {
        if (_searchLabelBlock is not null) {
            // The placeholder shows only when the box lacks focus, the popup is closed, and the
            // text is empty or whitespace.
            WpfUtil.SetVisibility(!IsKeyboardFocusWithin && !_popup.IsOpen && string.IsNullOrWhiteSpace(Text), _searchLabelBlock);
        }
    }

    private void ShowClearButton () {
        var hasText = !string.IsNullOrEmpty(Text);
        if (_buttonImage is not null) {
            _buttonImage.Source = hasText ? ResourceLoader.GetImage(ResourceStrings.ResolveString(548578027)) : ResourceLoader.GetImage(ResourceStrings.ResolveString(548659040));
        }

        if (_buttonImage is not null) {
            _buttonImage.ToolTip = hasText ? ResourceStrings.ResolveString(548578027) : ResourceStrings.ResolveString(548428512);
        }
    }

    /// <summary>
    /// Without a selected item, Enter, Tab or a click leave the text unchanged.
    /// </summary>
    private void AcceptSelectedItem () {
        if (_list.SelectedItem is not null) {
            _updatingSelectedItem = true;
            var selectedColumn = (DataGridColumn)_list.SelectedItem;
            Text = selectedColumn.Name;
            // Text is written under the flag, so accepting an item neither refilters nor reopens
            // the list.
            CaretIndex = Text.Length; // Place the cursor after the end of the text
            _updatingSelectedItem = false;
        }
    }

    private void ShowPopup () {
        if (GetColumnSource() is null) {
            return;
        }

        IEnumerable<DataGridColumn> result = null;

        var hasText = !string.IsNullOrEmpty(Text);
        if (hasText) {
            // An empty text skips filtering and lists every column.
            result = GetColumnSource().Columns.Where(col => StringUtil.StringContainsCaseInsensitive(col.Name, Text));
        }
        else {
            result = GetColumnSource().Columns;
        }

        // Execute a new search
        _list.SelectionChanged -= OnListSelectionChanged;
        _list.ItemsSource = result;
        _list.SelectionChanged += OnListSelectionChanged;

        // An empty filter result closes the popup instead of showing an empty list.
        _popup.IsOpen = !result.IsEnumerableNullOrEmpty();

        // The outcome depends on ContainsColumn with the whole text, not on the filtered list.
        // Text "Na" can list "Name" yet raise NoMatchFound if ContainsColumn("Na") is false. Empty
        // text always raises MatchSelected with an empty string.
        var columnExists = GetColumnSource().Columns.ContainsColumn(Text);
        if (hasText && !columnExists) {
            ListHasNoSelection(true);
            OnNoMatchFound(Text);
        }
        else {
            ListHasNoSelection(false);
            OnMatchSelected(Text);
        }
    }

    private void ShowColumns () {
        if (GetColumnSource() is null) {
            return;
        }

        var cols = GetColumnSource().Columns;
        if (!cols.IsEnumerableNullOrEmpty()) {
            // Setting null first forces the list to rebind even when the same column collection is
            // assigned again.
            _list.ItemsSource = null;
            _list.ItemsSource = cols;

            if (!string.IsNullOrWhiteSpace(Text)) {
                // Preselects the first column whose name starts with the text. Unlike ShowPopup
                // this match is case-sensitive, and because the selection handler is attached it
                // also highlights that column in the grid.
                _list.SelectedItem = cols.FirstOrDefault(c => c.Name.StartsWith(Text));
            }
        }
        else {
            _list.ItemsSource = null;
        }

        _popup.IsOpen = _list.ItemsSource is not null;

        if (_list.SelectedItem is not null) {
            _list.ScrollIntoView(_list.SelectedItem);
        }
    }

    private void HandleFocusFromParent (string text) {
        // Only acts when the text really changes and the user is not choosing from an open popup.
        if (Text != text && !_popup.IsOpen) {
            _updatingSelectedItem = true;
            Text = text;
            _updatingSelectedItem = false;
            // The no-match state is reset first; with no grid or empty text it stays false and no
            // event is raised.
            ListHasNoSelection(false);
            if (GetColumnSource() is not null && !string.IsNullOrEmpty(text)) {
                if (GetColumnSource().Columns.ContainsColumn(text)) {
                    OnMatchSelected(Text);
                }
                else {
                    ListHasNoSelection(true);
                    OnNoMatchFound(Text);
                }
            }
        }
    }

    protected void CommitText () {
        _popup.IsOpen = false;
        if (GetColumnSource() is not null) {
            // The default applies only while the header row count is -1, which
            // SetSearchCriteriaAndHighlightColumn sets whenever it runs.
            if (!string.IsNullOrEmpty(GetDefaultText()) && GetColumnSource().GetHeaderRowCount() == -1) {
                HandleFocusFromParent(GetDefaultText());
                return;
            }
        }

        HandleFocusFromParent(string.Empty);
    }

    public bool HasNoMatch () {
        return _columnDoesntExist;
    }

    private void ListHasNoSelection (bool b) {
        _columnDoesntExist = b;
    }

    /// <summary>
    /// Highlighting is stored in the grid's header and footer row counts. The header is set to -1,
    /// and the footer holds the chosen column index, which is also the column the grid scrolls to. For
    /// example, column 3 gives selected rows [3], footer 3, and a scroll to column 3.
    /// </summary>
    private void SetSearchCriteriaAndHighlightColumn (int columnIndex) {
        // -1 means no column is chosen: the footer, the header and the selection are all cleared.
        if (columnIndex is -1) {
            GetColumnSource().SetFooterRowCount(-1);
            GetColumnSource().SetHeaderRowCount(-1);
            GetColumnSource().SetSelectedRows([]);
        }
        else {
            GetColumnSource().SetSelectedRows([columnIndex]);
            GetColumnSource().SetHeaderRowCount(-1);
            // The footer is read back from the selection just set, so it equals columnIndex.
            GetColumnSource().SetFooterRowCount(GetColumnSource().GetSelectedRows().First());
            GetColumnSource().ScrollToColumn(GetColumnSource().GetFooterRowCount());
        }

        // One refresh after all counts are set, so the grid redraws once with the final state.
        GetColumnSource().Refresh();
    }

    public event EventHandler                                                                     ColumnSelected;
    public event StringEventHandler                                                               MatchSelected;
    public event StringEventHandler                                                               NoMatchFound;

    protected virtual void OnColumnSelected (EventArgs e) {
        ColumnSelected?.Invoke(this, e);
    }

    protected virtual void OnMatchSelected (StringEventArgs e) {
        MatchSelected?.Invoke(this, e);
    }

    /// <summary>
    /// These overloads wrap the text in StringEventArgs so callers can pass a plain string.
    /// </summary>
    protected virtual void OnMatchSelected (string text) {
        OnMatchSelected(new StringEventArgs(text));
    }

    protected virtual void OnNoMatchFound (StringEventArgs e) {
        NoMatchFound?.Invoke(this, e);
    }

    protected virtual void OnNoMatchFound (string text) {
        OnNoMatchFound(new StringEventArgs(text));
    }
}

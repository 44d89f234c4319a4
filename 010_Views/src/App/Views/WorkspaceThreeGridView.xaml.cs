/*
 * Provides an autocomplete text box for choosing a column of the data grid in a given workspace
 * table, plus a small option editor class. SetWorkspaceTable supplies the table and shows its
 * active column's name. Typing filters the grid's columns into a popup list by case-insensitive
 * substring. F4 or a click on the dropdown border lists all columns instead. Selecting a list
 * entry selects that column in the grid and raises ColumnSelected. Up/Down move the list
 * selection, Return or Tab commit the name, and Escape restores the active column's name.
 * suppressTextChanged keeps text set by code from refiltering the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using Morph.CSContracts;
using Morph.CSContracts.Util;

using Morph.Controls.Workspace;

using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace App.Views
{
    internal sealed class ExistingColumnPicker : ToggleOptionsEditorBase
    {
        public ExistingColumnPicker()
        {
            bxd(true);
            bxf(true);
        }
    }

    internal sealed class ColumnAutoCompleteTextBox : TextBox
    {
        private FieldGrid columnList;
        private Popup popup;
        private Border dropdownBorder;
        private Path dropdownArrow;
        private TextBlock placeholderText;
        private WorkspaceTableControl workspaceTable;
        private Window hostWindow;
        private bool suppressTextChanged;

        public event EventHandler ColumnSelected;

        public ColumnAutoCompleteTextBox()
        {
            // In the designer the constructor stops here, leaving popup and list null.
            if (WpfUtil.IsDesignMode())
                return;

            Height = 24d;
            Template = (ControlTemplate)FindResource(StringLookup.ehv(1634168667));
            VerticalContentAlignment = VerticalAlignment.Center;

            columnList = new FieldGrid { Style = (Style)FindResource(StringLookup.ehv(1634168641)) };
            columnList.osx(false, StringLookup.ehv(1634178178), null, null, null, null);
            columnList.SelectionChanged += OnColumnListSelectionChanged;
            columnList.ots(new ObjectEventHandler(OnColumnListItemActivated));

            Border border = ControlFactory.fyu(columnList, StringLookup.ehv(1634182326), StringLookup.ehv(1634182222),
                new Thickness(1d), null, null, null);

            // StaysOpen is true, so outside clicks don't close the popup; it is closed explicitly
            // on focus loss, window moves, key commands and item activation.
            popup = new Popup
            {
                MinWidth = 200d,
                MaxHeight = 150d,
                PlacementTarget = this,
                Placement = PlacementMode.Bottom,
                StaysOpen = true,
                Child = border
            };
            popup.Closed += OnPopupClosed;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            FocusManager.SetIsFocusScope(this, true);
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                // Unsubscribing first prevents a double subscription when Loaded fires again;
                // hostWindow is kept so Unloaded can detach from the same window.
                window.LocationChanged -= OnWindowLocationChanged;
                window.LocationChanged += OnWindowLocationChanged;
                hostWindow = window;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (hostWindow != null)
            {
                hostWindow.LocationChanged -= OnWindowLocationChanged;
                hostWindow = null;
            }
        }

        public override void OnApplyTemplate()
        {
            // Template parts are optional; each is null-checked here or where it is used.
            dropdownBorder = GetTemplateChild(StringLookup.ehv(1634168738)) as Border;
            if (dropdownBorder != null)
                dropdownBorder.MouseLeftButtonDown += OnDropdownBorderMouseDown;

            dropdownArrow = GetTemplateChild(StringLookup.ehv(1634168714)) as Path;
            placeholderText = GetTemplateChild(StringLookup.ehv(1634168827)) as TextBlock;
            UpdatePlaceholder();
            base.OnApplyTemplate();
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            UpdatePlaceholder();
            base.OnGotKeyboardFocus(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Focus moving into the popup, such as a click on the list, keeps it open.
            if (popup.IsOpen && !popup.IsKeyboardFocusWithin)
                popup.IsOpen = false;
            UpdatePlaceholder();
            base.OnLostKeyboardFocus(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            if (e.Key == Key.Down)
            {
                if (popup.IsOpen)
                {
                    // With no selection, SelectedIndex is -1, so Down selects item 0; at the last
                    // item, the selection stays put.
                    int next = columnList.SelectedIndex + 1;
                    if (next < columnList.Items.Count)
                        columnList.ota(next);
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Up)
            {
                if (popup.IsOpen)
                {
                    int previous = columnList.SelectedIndex - 1;
                    // From item 0, previous is -1, so the selection stays on the first item.
                    if (previous >= 0)
                        columnList.ota(previous);
                    e.Handled = true;
                }
            }
            else if (HelperUtil.IsOneOf(e.Key, new object[] { Key.Return, Key.Tab }))
            {
                if (popup.IsOpen)
                {
                    ApplySelectedColumnText();
                    popup.IsOpen = false;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Escape)
            {
                if (popup.IsOpen)
                    popup.IsOpen = false;
                // Reapplying the current table closes the popup and restores the active column's
                // name, discarding typed text.
                SetWorkspaceTable(workspaceTable);
                e.Handled = true;
            }
            else if (e.Key == Key.F4 && !popup.IsOpen)
            {
                ShowAllColumns();
                e.Handled = true;
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (!suppressTextChanged)
                FilterColumns();
            UpdatePlaceholder();
        }

        private void OnColumnListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            suppressTextChanged = true;
            int columnIndex = -1;
            if (columnList.SelectedItem != null)
            {
                var column = (DataGridColumn)columnList.SelectedItem;
                // The index is taken from the grid's full column collection, not the position in
                // the possibly filtered list; with no selection it stays -1.
                columnIndex = GetDataGrid().abod().IndexOf(column);
            }
            SelectColumn(columnIndex);
            suppressTextChanged = false;
            OnColumnSelected(EventArgs.Empty);
        }

        private void OnColumnListItemActivated(object sender, ObjectEventArgs e)
        {
            ApplySelectedColumnText();
            popup.IsOpen = false;
        }

        private void OnPopupClosed(object sender, EventArgs e)
        {
            // The grid call is skipped while focus is still inside this control; the
            // null-conditional covers the case of no table.
            if (!IsKeyboardFocusWithin)
                GetDataGrid()?.absj();
            UpdateArrowFill();
        }

        private dje_zSB85445K6B3DP9FQC96V3BSYP7TWYT9WSA_ejd GetDataGrid()
        {
            if (workspaceTable != null)
                return workspaceTable.DataGrid;
            return null;
        }

        private void UpdatePlaceholder()
        {
            if (placeholderText != null)
            {
                WpfUtil.SetVisibility(!IsKeyboardFocusWithin && !popup.IsOpen && string.IsNullOrWhiteSpace(Text),
                    new UIElement[] { placeholderText });
            }
        }

        /// <summary>
        /// Relies on GetDataGrid returning non-null; -1 clears the grid's column selection, and any
        /// other value selects just that column.
        /// </summary>
        private void SelectColumn(int columnIndex)
        {
            var grid = GetDataGrid();
            if (columnIndex == -1)
            {
                grid.aboo(-1);
                grid.abom(-1);
                grid.aboq(new SortedSet<int>());
            }
            else
            {
                grid.aboq(new SortedSet<int> { columnIndex });
                grid.abom(-1);
                grid.aboo(grid.abop().First());
                grid.aboa(grid.abon());
            }
            grid.abnw();
        }

        private void ApplySelectedColumnText()
        {
            if (columnList.SelectedItem != null)
            {
                suppressTextChanged = true;
                var column = (DataGridColumn)columnList.SelectedItem;
                Text = column.Name;
                CaretIndex = Text.Length;
                suppressTextChanged = false;
            }
        }

        private void FilterColumns()
        {
            if (GetDataGrid() == null)
                return;

            IEnumerable<DataGridColumn> columns = null;
            // For example, with columns Name, Surname and Age, typing "name" leaves Name and
            // Surname, and the popup opens; typing "xyz" leaves none, and it closes.
            if (!string.IsNullOrEmpty(Text))
                columns = GetDataGrid().abod().Where(MatchesText);
            else
                columns = GetDataGrid().abod();

            // SelectionChanged is detached while ItemsSource is swapped, so refreshing the list
            // never selects a grid column or raises ColumnSelected.
            columnList.SelectionChanged -= OnColumnListSelectionChanged;
            columnList.ItemsSource = columns;
            columnList.SelectionChanged += OnColumnListSelectionChanged;

            popup.IsOpen = !CollectionUtil.IsEnumerableNullOrEmpty(columns);
            UpdateArrowFill();
        }

        private void ShowAllColumns()
        {
            if (GetDataGrid() == null)
                return;

            IEnumerable<DataGridColumn> columns = GetDataGrid().abod();
            if (!CollectionUtil.IsEnumerableNullOrEmpty(columns))
            {
                // Clearing ItemsSource first forces a refresh even when the same column collection
                // is assigned again.
                columnList.ItemsSource = null;
                columnList.ItemsSource = columns;
                if (!string.IsNullOrWhiteSpace(Text))
                    columnList.SelectedItem = columns.FirstOrDefault(column => column.Name.StartsWith(Text));
            }
            else
            {
                columnList.ItemsSource = null;
            }

            // ItemsSource is non-null only when there were columns, so an empty grid leaves the
            // popup closed.
            popup.IsOpen = columnList.ItemsSource != null;
            if (columnList.SelectedItem != null)
                columnList.ScrollIntoView(columnList.SelectedItem);
            UpdateArrowFill();
        }

        private void UpdateArrowFill()
        {
            if (dropdownArrow == null)
                return;

            if (popup.IsOpen)
            {
                dropdownArrow.Fill = (Brush)FindResource(StringLookup.ehv(1634168812));
                return;
            }
            dropdownArrow.Fill = (Brush)FindResource(StringLookup.ehv(1634168789));
        }

        private void SetTextSilently(string text)
        {
            // Skipped while the popup is open so the user's typing isn't overwritten;
            // SetWorkspaceTable closes the popup first, so its calls always apply when the text
            // differs.
            if (Text != text && !popup.IsOpen)
            {
                suppressTextChanged = true;
                Text = text;
                suppressTextChanged = false;
            }
        }

        public void SetWorkspaceTable(WorkspaceTableControl table)
        {
            workspaceTable = table;
            popup.IsOpen = false;
            if (workspaceTable != null && workspaceTable.ActiveTableColumn != null)
            {
                SetTextSilently(workspaceTable.ActiveTableColumn.Name);
                return;
            }
            SetTextSilently(string.Empty);
        }

        protected void OnColumnSelected(EventArgs e)
        {
            ColumnSelected?.Invoke(this, e);
        }

        private void OnWindowLocationChanged(object sender, EventArgs e)
        {
            if (popup.IsOpen)
                popup.IsOpen = false;
        }

        private void OnDropdownBorderMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click while the list is already open leaves it as is.
            if (!popup.IsOpen)
                ShowAllColumns();
        }

        private bool MatchesText(DataGridColumn column)
        {
            return StringUtil.StringContainsCaseInsensitive(column.Name, Text);
        }
    }
}

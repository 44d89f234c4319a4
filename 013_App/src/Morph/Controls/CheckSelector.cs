/*
 * A WPF user control that shows a bordered, scrollable two-column grid with one checkbox per row
 * and an optional image beside it. Each AddItem call appends one grid row and one checkbox, so
 * list position and row number stay in step. Selection can be read or set as item strings, using
 * each checkbox's Tag, or as positions. The handlers given to the checkbox factory raise
 * SelectionChanged once per toggle, while SelectAll and UnselectAll set a suppression flag so that
 * a bulk change raises at most one event. Validate uses IsRequired to demand at least one checked
 * item.
 */
using Microsoft.Win32;
using Morph.CSContracts.Util;
using Morph.Util;
using Morph.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Morph.Controls
{
    /// <summary>
    /// Control used to display a scrollable list of items where one or more can be checked
    /// </summary>
    class CheckSelector : UserControl
    {

        /// <summary>
        /// Only Validate reads this; when true, Validate fails while no item is checked.
        /// </summary>
        public bool IsRequired { get; set; } = false;
       
        private ScrollViewerEx _scrollViewer;
        private Border _border;
        /// <summary>
        /// AddItem reads this when it creates each row, so changing it later leaves existing rows
        /// as they are. Null gives Auto-height rows and also adds a trailing space to each label.
        /// </summary>
        public int? RowHeight { get; set; } = null;

        /// <summary>
        /// Index i here matches grid row i, because AddItem appends one row and one checkbox
        /// together; SelectedIndexes depends on this.
        /// </summary>
        private List<CheckBoxEx> _checkBoxes = new List<CheckBoxEx>();
        private Grid _grid;

        /// <summary>
        /// AddItem reads this for each new checkbox, so ShowBorder only changes the margin of items
        /// added after it is set.
        /// </summary>
        private Thickness _checkMargin = new Thickness(5, 0, 0, 0);

        /// <summary>
        /// While true, the per-checkbox handlers stay silent so a bulk change does not raise one
        /// event per box.
        /// </summary>
        private bool _suppressSelectionChanged = false;

        public CheckSelector() : base()
        {
            
            _grid = new Grid();

            // Column 0 sizes to its optional image and column 1 takes the remaining width for the
            // checkbox.
            _grid.AddGridColumns(new System.Windows.GridLength[] { new System.Windows.GridLength(0, System.Windows.GridUnitType.Auto),
                                                                    new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            
            _scrollViewer = ControlFactories.CreateScrollViewerEx(_grid, false, new Thickness(1),
                                                                 ScrollBarVisibility.Auto, ScrollBarVisibility.Auto);

            // create the border around the scrollviewer
            _border = ControlFactories.CreateBorder(_scrollViewer, "NormalBackgroundBrush", "NormalBorderBrush",
                                                    null, null, new CornerRadius(2));

            this.Content = _border;            
        }
  
        public void AddItem(string text, Boolean isSelected = false, string additionalText = null, ImageSource image = null)                                     
        {

            // The row is added first so that RowDefinitions.Count - 1 is this item's row index for
            // both columns below.
            _grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = RowHeight.HasValue ? new GridLength(RowHeight.Value) : GridLength.Auto
            });

            // Label example: text "Red", additionalText "(default)" and no RowHeight give "Red
            // (default) ". Whitespace-only additionalText is dropped.
            CheckBoxEx chk = 
                              ControlFactories.CreateCheckBox(
                                ControlFactories.CreateTextBlock(text + (string.IsNullOrWhiteSpace(additionalText) ? string.Empty : " " + additionalText) + ((RowHeight != null) ? string.Empty : " "), margin: new Thickness(3)
                                                                                                ),  
                                                                isSelected, _checkMargin, text, 
                                                                HorizontalAlignment.Left, VerticalAlignment.Center
                                                                , checkBox_Checked, checkBox_Unchecked);
            _checkBoxes.Add(chk);

            //add to RHS grid
            _grid.AddToGrid(chk, _grid.RowDefinitions.Count - 1, 1);

            // The image is placed at its own Width and Height in the left column of the same row.
            if (image!=null)
            {
                //to lhs grid
                _grid.AddToGrid(ControlFactories.CreateImage(image, image.Width, image.Height, new Thickness(0, 0, 3, 0), HorizontalAlignment.Left , VerticalAlignment.Center),
                                _grid.RowDefinitions.Count - 1, 0);
            }

        }

        /// <summary>
        /// Adds multiple items
        /// </summary>
        /// <param name="items"></param>
        public void AddItems(IEnumerable<string> items)
        {
            foreach (string item in items)
                AddItem(item);
        }

        void checkBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!_suppressSelectionChanged)
                OnSelectionChanged(EventArgs.Empty);
        }

        void checkBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!_suppressSelectionChanged)
                OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Clears all items from the control
        /// </summary>
        public void Clear()
        {
            _grid.Children.Clear();
            _grid.RowDefinitions.Clear();
            _checkBoxes = new List<CheckBoxEx>();
        }

        /// <summary>
        /// Sets all the items in the check selector to be checked
        /// </summary>
        public void SelectAll()
        {
            _suppressSelectionChanged = true;

            // This is computed before any box changes, so the event fires only if at least one box
            // was unchecked. With no items, or all already checked, no event fires.
            bool changed = _checkBoxes.Any(chk => !chk.IsChecked.Value);

            _checkBoxes.ForEach(chk => chk.IsChecked = true);
            
            if (changed)
                OnSelectionChanged(EventArgs.Empty);

            _suppressSelectionChanged = false;
        }

        /// <summary>
        /// Sets all the items in the check selector to be unchecked
        /// </summary>
        public void UnselectAll()
        {
            _suppressSelectionChanged = true;

            // Same pattern as SelectAll: the event fires only if at least one box was checked
            // beforehand.
            bool changed = _checkBoxes.Any(chk => chk.IsChecked.Value);

            _checkBoxes.ForEach(chk => chk.IsChecked = false);

            if (changed)
                OnSelectionChanged(EventArgs.Empty);

            _suppressSelectionChanged = false;
        }

        /// <summary>
        /// Returns all selected items
        /// </summary>
        public List<string> SelectedItems
        {
            get
            {
                List<string> selected = new List<string>();
                foreach (CheckBoxEx chk in _checkBoxes)
                {
                    // Comparing with true counts an indeterminate (null) state as unchecked.
                    if (chk.IsChecked == true)
                        selected.Add((string)chk.Tag);
                }

                return selected;
            }
            set
            {
                // Every box is set, so boxes whose Tag is not in the value become unchecked. The
                // flag is not set here, so each box that changes raises its own SelectionChanged.
                foreach (CheckBoxEx chk in _checkBoxes)
                {
                    string tag = chk.Tag.ToString();
                    chk.IsChecked = value.Contains(tag);
                }
            }
        }

        /// <summary>
        /// Gets selected items as a list of indexes
        /// </summary>
        public List<int> SelectedIndexes
        {
            get
            {
                List<int> indexes = new List<int>();
                for (int i = 0; i <= _checkBoxes.Count - 1; i++)
                {
                    if (_checkBoxes[i].IsChecked == true)
                        indexes.Add(i);
                }

                return indexes;
            }
            set
            {
                // This only checks boxes and never unchecks any. For example, with {0} checked,
                // setting {2} leaves {0, 2} checked. Indexes outside the list have no effect.
                for (int i = 0; i <= _checkBoxes.Count - 1; i++)
                {
                    if (value.Contains(i))
                        _checkBoxes[i].IsChecked = true;
                }
            }
        }
        
        /// <summary>
        /// Validates the control.  Displays a messagebox if it fails.
        /// </summary>
        /// <param name="fieldName">The name of the field (for msgbox)</param>
        public bool Validate(string fieldName)
        {
            // SelectedItems always returns a list, so this test is true exactly when no box is
            // checked.
            if (IsRequired && SelectedItems.IsListNullOrEmpty())
            {
                // Focus moves first so that after the message box closes, the user is at the first
                // checkbox.
                Focus();
                MessageBoxHelper.ErrorMessageBox("At least one " + fieldName + " has to be selected.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets focus on the control
        /// </summary>
        public new void Focus()
        {
            // The new keyword hides the inherited Focus, so a caller holding a base-class
            // reference gets the base behaviour instead.
            if (HasItems)
                _checkBoxes.First().Focus();
            else
                base.Focus();
        }

        /// <summary>
        /// Indicates whether the checkselector has items
        /// </summary>
        public bool HasItems
        {
            get
            {
                return !_checkBoxes.IsListNullOrEmpty();
            }
        }

        /// <summary>
        /// Shows or hides the border around the checkselector. Essentially allows it to 
        /// flow into surrounding controls, or appear separate to them
        /// </summary>
        public bool ShowBorder
        {
            set
            {
                // This property has no getter. Dropping the border also removes the scroll viewer
                // margin, so the list lines up with the controls around it.
                _border.BorderThickness = value ? new Thickness(1) : new Thickness(0);
                _scrollViewer.Margin = value ? new Thickness(2) : new Thickness(0);
                _checkMargin = value ? new Thickness(5, 0, 0, 0): new Thickness(0);
            }
        }        

        /// <summary>
        /// Called when some items are checked or unchecked
        /// </summary>
        public event EventHandler SelectionChanged;

        protected virtual void OnSelectionChanged(EventArgs e)
        {
            // The null check covers the case where nothing has subscribed.
            if (SelectionChanged != null)
                SelectionChanged(this, e);
        }
    }
}

/*
 * Shows a dialog that lists each field of a dataset as a grid row and fills the rows with profile
 * statistics as a background calculator reports them. On load, the grid columns are set up, one
 * item per field is created and indexed by name, and optional extra metadata is awaited. Only then
 * does the calculation start, so the progress handler finds the name index already built. Progress
 * events are moved to the UI thread, where the items are updated and a progress bar advances; once
 * all fields are counted, the name filter and sorting are turned on. In select mode, clicks toggle
 * names in SelectedItems, and a double-click on a statistic cell sets Filter and closes the
 * dialog; closing cancels the calculation and saves the window placement.
 */
using Morph.Controls.DataGrid;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;
using Morph.DataServices.Profiling;
using Morph.FSContracts;
using Morph.FSContracts.Profiling.Views;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Views;

namespace Morph.Filters {
    /// <summary>
    /// Interaction logic for TableMetadataDialog.xaml
    /// </summary>
    internal partial class TableMetadataDialog: DialogWindowBase {
        #region Members

        /// <summary>
        /// Starting size, set in the constructor before ReadSettings, so a saved location and size
        /// overrides it.
        /// </summary>
        public const int DefaultWidth = 800;
        public const int DefaultHeight = 500;

        /// <summary>
        /// Header texts shown in the grid, one for each statistic column added in
        /// InitializeObjectGrid.
        /// </summary>
        private const string ColumnNameColumnName = "Column name";
        private const string UniqueCountColumnName = "Distinct";
        private const string UniquenessColumnName = "Uniqueness";
        private const string AllUniqueColumnName = "All unique";
        private const string NullCountColumnName = "Empty";
        private const string ErrorCountColumnName = "Errors";
        private const string TextCountColumnName = "Text";
        private const string NumCountColumnName = "Number";
        private const string IntegerCountColumnName = "Integer";
        private const string NonIntegerCountColumnName = "Non-integer";
        private const string MaxNumberColumnName = "Max number";
        private const string MinNumberColumnName = "Min number";
        private const string MaxTextLengthColumnName = "Max txt len";
        private const string MinTextLengthColumnName = "Min txt len";

        /// <summary>
        /// Item property names that the grid binds to. RenderCellBackground and
        /// HandleCellDoubleClick also switch on them to choose a bar brush or a selection kind, so
        /// they must match the item's real property names.
        /// </summary>
        private const string ColumnNamePropertyName = "ColumnName";
        private const string UniqueCountPropertyName = "UniqueCount";
        private const string UniquenessPropertyName = "Uniqueness";
        private const string FormattedUniquenessPropertyName = "FormattedUniqueness";
        private const string AllUniquePropertyName = "AllUnique";
        private const string NullCountPropertyName = "NullCount";
        private const string ErrorCountPropertyName = "ErrorCount";
        private const string TextCountPropertyName = "TextCount";
        private const string NumCountPropertyName = "NumCount";
        private const string IntegerCountPropertyName = "IntegerCount";
        private const string NonIntegerCountPropertyName = "NonIntegerCount";
        private const string MaxNumberPropertyName = "MaxNumber";
        private const string MinNumberPropertyName = "MinNumber";
        private const string MaxTextLengthPropertyName = "MaxTextLength";
        private const string MinTextLengthPropertyName = "MinTextLength";

        private readonly Dataset _ds;

        /// <summary>
        /// Every item in field order, kept whole while the grid may show a filtered subset of it.
        /// </summary>
        private List<TableMetadataItem> _items;
        /// <summary>
        /// The same items keyed by column name, used by the profile handler to find the row for
        /// each calculated field.
        /// </summary>
        private Dictionary<string, TableMetadataItem> _dict;
        private FullTableProfileCalculator _calculator;
        /// <summary>
        /// Created for each profile run and cancelled in OnClosing, so the calculator stops when
        /// the dialog closes.
        /// </summary>
        private CancellationTokenSource _cts;
        #endregion


        /// <summary>
        /// The dialog over the dataset's fields, at the location and size saved under locationAndSize (none: the
        /// default size). Its page names no handlers: the load, the filter box and the remove-all link are hooked here.
        /// </summary>
        public TableMetadataDialog(Dataset ds, LocationAndSize locationAndSize) {
            InitializeComponent();
            _ds = ds;
            this.LocationAndSize = locationAndSize;
            // Set before ReadSettings so that stored values, when present, replace these defaults.
            this.Width = DefaultWidth;
            this.Height = DefaultHeight;
            ReadSettings();

            this.Loaded += window_Loaded;
            ctlFilter.TextChanged += ctlFilter_TextChanged;
            lnkRemoveAll.Click += lnkRemoveAll_Click;
        }

        #region Public properties

        /// <summary>
        /// Turns on selection, the filter panel, the Cancel button and double-click filtering;
        /// window_Loaded reads it, so it must be set before the window loads.
        /// </summary>
        public bool CanSelectAndFilter { get; set; }
        public List<string> SelectedItems { get; set; }
        public ColumnSelectionOption Filter { get; private set; }
        public LocationAndSize LocationAndSize { get; private set; }
        #endregion


        #region Event handling

        /// <summary>
        /// The order matters: columns before items, items and the name dictionary before the
        /// calculator starts, and extra metadata awaited before profiling. Without selection, the
        /// single OK button also acts as Cancel, so Esc closes the dialog.
        /// </summary>
        private async void window_Loaded(object sender, RoutedEventArgs e) {
            WpfUtil.SetVisibility(CanSelectAndFilter, btnCancel, pnlFilters, tbDoubleClickInfo);
            if (!CanSelectAndFilter) {
                btnOK.Content = "Ok";
                btnOK.IsCancel = true;
            }

            InitializeObjectGrid();
            ShowDatasetInfo();
            CreateItemsSource();
            await GetColumnMetadata();
            CalculateProfile();
        }

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            // Manual sizing keeps the width and height from the constructor or the settings
            // instead of fitting the window to its content.
            this.SizeToContent = SizeToContent.Manual;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            // Null when the window closes before loading finished and no profile run was started.
            if (_cts != null) {
                _cts.Cancel();
            }

            SaveSettings();
            base.OnClosing(e);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e) {
            // Sets a true result but leaves Filter unset; only a double-click on a cell sets it.
            this.DialogResult = true;
        }

        private void CalculateProfile() {
            // A fresh source for each run; its token is passed to the calculator and cancelled
            // when the dialog closes.
            _cts = new CancellationTokenSource();
            try {
                _calculator = new FullTableProfileCalculator(_ds, TimeSpan.FromMilliseconds(10));
                // The handler is attached before Start, so no progress event is missed. Failures
                // thrown while starting are shown in the error label, and cancellation is ignored.
                _calculator.ProfileCalculated += calculator_ProfileCalculated;
                _calculator.Start(_cts.Token);
            } catch (OperationCanceledException) {
                // ignore this
            } catch (Exception ex) {
                SetError("Failed to calculate profile: " + ex.Message);
            }
        }

        /// <summary>
        /// Raised by the calculator with the fields counted so far. Dispatcher.Invoke blocks the
        /// calculator's thread until the items are updated; the UI refresh that follows is only
        /// queued.
        /// </summary>
        private void calculator_ProfileCalculated(object sender, ProfileCalculatedEventArgs e) {
            TableMetadataItem item;
            ColumnProfile cProfile;
            // Fields whose name is not in the dictionary, or that have no profile yet, are skipped
            // and keep their previous values. The items are written on the dispatcher thread, so
            // the grid never draws or reads a row while it is being written.
            Dispatcher.Invoke(() => {
            foreach (Field f in e.CalculatedFields) {
                if (_dict.ContainsKey(f.Name)) {
                    item = _dict[f.Name];
                    if (item != null && OptionExt.IsSome(f.Column.Profile)) {
                        cProfile = f.Column.Profile.Value;
                        item.IsCalculated = true;
                        item.Count = f.Column.Length;
                        item.UniqueCount = cProfile.UniqueCount;
                        item.Uniqueness = cProfile.Uniqueness;
                        item.MaxCount = cProfile.MaxCount;
                        item.TextCount = cProfile.TextCount;
                        item.NumCount = cProfile.NumCount;
                        item.IntegerCount = cProfile.IntegerCount;
                        item.NonIntegerCount = cProfile.NonIntegerCount;
                        item.DateCount = cProfile.DateCount;
                        item.DateTimeCount = cProfile.DateTimeCount;
                        item.NullCount = cProfile.NullCount;
                        item.ErrorCount = cProfile.ErrorCount;
                        // Number bounds are kept only when the column has at least one number, and
                        // text-length bounds only when it has text; otherwise they are null, so
                        // the cells show nothing.
                        if (item.NumCount > 0) {
                            item.MinNumber = cProfile.MinNumber;
                            item.MaxNumber = cProfile.MaxNumber;
                        } else {
                            item.MinNumber = null;
                            item.MaxNumber = null;
                        }

                        if (item.TextCount > 0) {
                            item.MinTextLength = cProfile.MinTextLength;
                            item.MaxTextLength = cProfile.MaxTextLength;
                        } else {
                            item.MinTextLength = null;
                            item.MaxTextLength = null;
                        }

                        item.NumSum = cProfile.NumSum;
                        item.NumAvg = cProfile.NumAvg;

                        // Re-calculate percentages etc
                        item.Calculate();
                    }
                }
            }
            });

            // All control access is queued to the dispatcher so it runs on the UI thread.
            Dispatcher.BeginInvoke(() => {
                // Integer arithmetic runs before the result becomes a double. For example, 3 of 8
                // fields gives 300 / 8 = 37, which is stored as 37.0. The bar only moves forward,
                // so a late event with a lower count changes nothing. When the count reaches the
                // total, the handler detaches itself, hides the progress bar, and shows the filter
                // and sorting again.
                int total = _ds.Fields.Length;
                if (e.CalculatedCount < total) {
                    double newVal = e.CalculatedCount * 100 / total;
                    if (ctlProgress.Value < newVal) {
                        ctlProgress.Value = newVal;
                        ctlProgress.Text = $"{e.CalculatedCount}/{total}";
                        // optimize performance: do not call the following functions on every call
                        // it is not necessary!
                        WpfUtil.SetVisibility(true, tbProgress, ctlProgress);
                        WpfUtil.SetVisibility(false, tbFilter, ctlFilter);
                        grdItems.SortEnabled = false;
                    }
                } else {
                    _calculator.ProfileCalculated -= calculator_ProfileCalculated;
                    WpfUtil.SetVisibility(false, tbProgress, ctlProgress);
                    WpfUtil.SetVisibility(true, tbFilter, ctlFilter);
                    grdItems.SortEnabled = true;
                }
                // Runs on every progress event, so subclasses can copy extra values into the items
                // before the grid redraws.
                FillData(_dict);
                grdItems.Refresh();
            });
        }

        private void ShowDatasetInfo() {
            tbRowCount.Text = _ds.Length.ToString();
            tbColumnCount.Text = _ds.Fields.Length.ToString();
        }

        private void InitializeObjectGrid() {
            // The row header is drawn slightly wider in select mode.
            grdItems.ShowSelectionHighlight = CanSelectAndFilter;
            grdItems.RowHeaderWidth = CanSelectAndFilter ? 21 : 19;
            grdItems.SetItemType(TableMetadataItemType);
            // The name property is the text that grid search matches against.
            grdItems.SetSearchText(ColumnNamePropertyName);

            grdItems.AddColumn(ColumnNameColumnName, ColumnNamePropertyName, 200, TextAlignment.Left, string.Empty);
            grdItems.AddColumn(UniqueCountColumnName, UniqueCountPropertyName, 80, TextAlignment.Right, string.Empty);
            // Displays the formatted uniqueness text, while the last argument names the raw
            // Uniqueness property; every other column passes an empty string there.
            grdItems.AddColumn(UniquenessColumnName, FormattedUniquenessPropertyName, 80, TextAlignment.Right, UniquenessPropertyName);
            grdItems.AddColumn(AllUniqueColumnName, AllUniquePropertyName, 80, TextAlignment.Left, string.Empty);
            grdItems.AddColumn(NullCountColumnName, NullCountPropertyName, 80, TextAlignment.Right, string.Empty);
            grdItems.AddColumn(ErrorCountColumnName, ErrorCountPropertyName, 80, TextAlignment.Right, string.Empty);
            grdItems.AddColumn(TextCountColumnName, TextCountPropertyName, 80, TextAlignment.Right, string.Empty);
            grdItems.AddColumn(NumCountColumnName, NumCountPropertyName, 80, TextAlignment.Right, string.Empty);
            grdItems.AddColumn(IntegerCountColumnName, IntegerCountPropertyName, 80, TextAlignment.Right, string.Empty);
            grdItems.AddColumn(NonIntegerCountColumnName, NonIntegerCountPropertyName, 80, TextAlignment.Right, string.Empty);
            grdItems.AddColumn(MaxNumberColumnName, MaxNumberPropertyName, 80, TextAlignment.Right, string.Empty);
            grdItems.AddColumn(MinNumberColumnName, MinNumberPropertyName, 80, TextAlignment.Right, string.Empty);
            grdItems.AddColumn(MaxTextLengthColumnName, MaxTextLengthPropertyName, 80, TextAlignment.Right, string.Empty);
            grdItems.AddColumn(MinTextLengthColumnName, MinTextLengthPropertyName, 80, TextAlignment.Right, string.Empty);
            // Hook for subclasses to append their own columns after the built-in ones.
            AddColumns(grdItems);
            // Sorting stays off until the calculation has reported all fields.
            grdItems.SortEnabled = false;

            grdItems.SetItemActivated(HandleItemSelectedUnselected);
            grdItems.SetCellRenderer(RenderCellBackground);
            if (CanSelectAndFilter) {
                // The double-click handler is attached only when selecting and filtering is
                // allowed.
                grdItems.SetUnloadedHandler(HandleCellDoubleClick);
            }
        }

        /// <summary>
        /// The item type the grid is told about before any items exist; subclasses can replace it.
        /// </summary>
        protected virtual Type TableMetadataItemType => typeof(TableMetadataItem);

        protected virtual void AddColumns(SortableObjectGrid grdItems) { }

        /// <summary>
        /// Awaited in window_Loaded after the items exist and before profiling starts, so a
        /// subclass can load extra data into the items first.
        /// </summary>
        protected virtual Task GetColumnMetadata() {
            // no further metadata to retrieve
            return Task.CompletedTask;
        }

        /// <summary>
        /// Draws a bar, anchored to the right edge of a count cell, whose length is the cell width
        /// times the item's percentage for that column. The cell is first shrunk by 2 units at the
        /// top and at the bottom. For example, a value of 0.25 on an 80-wide cell gives a 20-wide
        /// bar starting 60 units in. The width is clamped to the cell, so values above 1 fill the
        /// cell, and columns without a percentage, or with zero or null, get no bar.
        /// </summary>
        private void RenderCellBackground(DrawingContext dc, int col, int row, Rect cellRect) {
            ObjectGridColumn column = (ObjectGridColumn)grdItems.Columns[col];
            TableMetadataItem item = (TableMetadataItem)grdItems.GetItems()[row];
            double? width = null;
            Brush brush = null;

            switch (column.PropertyName) {
                case UniqueCountPropertyName: width = item.UniquesPercentage; brush = UniquesBrush; break;
                case NullCountPropertyName: width = item.NullPercentage; brush = NullCountBrush; break;
                case ErrorCountPropertyName: width = item.ErrorPercentage; brush = ErrorCountBrush; break;
                case TextCountPropertyName: width = item.TextPercentage; brush = TextCountBrush; break;
                case NumCountPropertyName: width = item.NumPercentage; brush = NumberCountBrush; break;
                case IntegerCountPropertyName: width = item.IntegerPercentage; brush = NumberCountBrush; break;
                case NonIntegerCountPropertyName: width = item.NonIntegerPercentage; brush = NumberCountBrush; break;
            }

            if (width.HasValue && width.Value > 0) {
                cellRect.Inflate(0, -2);
                double wdth = cellRect.Width * width.Value;
                NumberUtil.MakeBetween(ref wdth, 0, cellRect.Width);

                dc.DrawRectangle(
                    brush,
                    null,
                    new Rect(cellRect.Left + cellRect.Width - wdth, cellRect.Top, wdth, cellRect.Height));
            }
        }

        /// <summary>
        /// Toggles the item's name in SelectedItems: added when missing, removed when present. With
        /// no list, nothing is stored, but the remove-all link is still updated.
        /// </summary>
        private void HandleItemSelectedUnselected(object item) {
            TableMetadataItem tmItem = item as TableMetadataItem;
            if (tmItem != null && SelectedItems != null) {
                if (!SelectedItems.Contains(tmItem.ColumnName)) {
                    SelectedItems.Add(tmItem.ColumnName);
                } else {
                    SelectedItems.Remove(tmItem.ColumnName);
                }
            }

            SetAvailabilityOfControls();
        }

        private void HandleCellDoubleClick() {
            // Reads the column index from GetFooterRowCount and the row index from
            // GetHeaderRowCount, and does nothing unless both fall inside the current column and
            // row ranges.
            if (!NumberUtil.IsBetween(grdItems.GetFooterRowCount(), 0, grdItems.Columns.Count - 1)
                || !NumberUtil.IsBetween(grdItems.GetHeaderRowCount(), 0, grdItems.GetRowCount() - 1)) {
                return;
            }

            ObjectGridColumn column = (ObjectGridColumn)grdItems.Columns[grdItems.GetFooterRowCount()];
            TableMetadataItem item = (TableMetadataItem)grdItems.GetItems()[grdItems.GetHeaderRowCount()];
            // Holding Ctrl while double-clicking makes the filter select the inverse.
            bool inverted = Keyboard.Modifiers == ModifierKeys.Control;
            TableMetadataSelection sel = null;

            switch (column.PropertyName) {
                case UniqueCountPropertyName: sel = TableMetadataSelection.Distinct; break;
                case AllUniquePropertyName: sel = TableMetadataSelection.AllUnique; break;
                case NullCountPropertyName: sel = TableMetadataSelection.Empty; break;
                case ErrorCountPropertyName: sel = TableMetadataSelection.Error; break;
                case TextCountPropertyName: sel = TableMetadataSelection.Text; break;
                case NumCountPropertyName: sel = TableMetadataSelection.Number; break;
                case IntegerCountPropertyName: sel = TableMetadataSelection.Integer; break;
                case NonIntegerCountPropertyName: sel = TableMetadataSelection.NonInteger; break;
                case MaxNumberPropertyName: sel = TableMetadataSelection.MaxNumber; break;
                case MinNumberPropertyName: sel = TableMetadataSelection.MinNumber; break;
                case MaxTextLengthPropertyName: sel = TableMetadataSelection.MaxTxtLength; break;
                case MinTextLengthPropertyName: sel = TableMetadataSelection.MinTxtLength; break;
            }

            // Columns with no selection kind, such as the name or uniqueness column, leave the
            // dialog open.
            if (sel != null) {
                Filter = new ColumnSelectionOption(item.ColumnName, sel, inverted ? TableMetadataSelectionMode.Inverted : TableMetadataSelectionMode.Direct);
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Factory hook so subclasses can create their own item type for each field.
        /// </summary>
        protected virtual TableMetadataItem CreateTableMetadataItem(string columnName) {
            return new TableMetadataItem(columnName);
        }

        protected virtual void FillData(Dictionary<string, TableMetadataItem> dict) { }

        protected void SetError(string msg) {
            lblError.Text = msg;
            // The label is hidden again when the message is empty.
            WpfUtil.SetVisibility(lblError.HasText(), lblError);
        }

        private void CreateItemsSource() {
            _items = new List<TableMetadataItem>();

            for (int i = 0; i <= _ds.Fields.Length - 1; i++) {
                string name = _ds.Fields[i].Name;
                _items.Add(CreateTableMetadataItem(name));
            }

            grdItems.SetItems(_items);
            // ToDictionary throws if two fields share a name, so field names are expected to be
            // unique.
            _dict = _items.ToDictionary(item => item.ColumnName);
            // Restores any names passed in through SelectedItems as grid selections.
            ShowSelectedItems();
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Filtering is a case-insensitive substring match on the column name; an empty filter
        /// shows every item again. SelectedItems is left untouched, and the matching rows are
        /// reselected afterwards.
        /// </summary>
        private void FilterItems(string filter = "") {
            if (string.IsNullOrEmpty(filter)) {
                grdItems.SetItems(_items);
            } else {
                var filteredItems = new List<TableMetadataItem>();

                for (int i = 0; i <= _items.Count - 1; i++) {
                    if (StringUtil.StringContainsCaseInsensitive(_items[i].ColumnName, filter)) {
                        filteredItems.Add(_items[i]);
                    }
                }

                grdItems.SetItems(filteredItems);
            }

            ShowSelectedItems();
            SetAvailabilityOfControls();
        }

        private void ShowSelectedItems() {
            if (!CollectionUtil.IsListNullOrEmpty(this.SelectedItems)) {
                for (int i = 0; i <= _items.Count - 1; i++) {
                    if (SelectedItems.Contains(_items[i].ColumnName)) {
                        // Selections are taken from the full list, so names hidden by the current
                        // filter are also added to the grid's selection.
                        grdItems.GetSelectedItems().Add(_items[i]);
                    }
                }

                grdItems.Refresh();
            }
        }

        private void lnkRemoveAll_Click(object sender, RoutedEventArgs e) {
            // Clears both the grid's selection and the shared name list.
            grdItems.ClearSelection2();
            SelectedItems.Clear();
            SetAvailabilityOfControls();
        }

        private void SetAvailabilityOfControls() {
            // The remove-all link is shown only while the grid has a selection.
            WpfUtil.SetVisibility(grdItems.HasSelection(), lnkRemoveAll);
        }

        private void ctlFilter_TextChanged(object sender, TextChangedEventArgs e) {
            FilterItems(ctlFilter.Text);
        }

        private void ReadSettings() {
            if (this.LocationAndSize != null) {
                ConfigurationUtil.ReadWindowLocationAndSize(this, this.LocationAndSize);
            }
        }

        private void SaveSettings() {
            if (this.LocationAndSize != null) {
                ConfigurationUtil.SaveWindowLocationAndSize(this, this.LocationAndSize);
            }
        }
        #endregion


        #region Brushes
        private Brush TextCountBrush { get; } = Colors.Blue.MakeBrush(.14);

        /// <summary>
        /// Shared by the number, integer and non-integer columns.
        /// </summary>
        private Brush NumberCountBrush { get; } = Colors.DarkGoldenrod.MakeBrush(.2);

        private Brush UniquesBrush { get; } = Colors.Blue.MakeBrush(.1);

        private Brush NullCountBrush { get; } = Colors.Red.MakeBrush(.14);

        private Brush ErrorCountBrush { get; } = Colors.Red.MakeBrush(.3);
        #endregion


        #region Public methods

        /// <summary>
        /// Opens the dialog in select mode. On a true result, filter is the double-clicked choice,
        /// or null after OK, and selectedItems gets the dialog's list. That list is the same object
        /// that was passed in and toggled in place, so it may change even when the result is false.
        /// ShowDialog returns false when the window closes without a true result.
        /// </summary>
        public static bool ShowTableMetadataDialog(Dataset ds, ref List<string> selectedItems, out ColumnSelectionOption filter, LocationAndSize locationAndSize, Window owner) {
            var dialog = new TableMetadataDialog(ds, locationAndSize) {
                CanSelectAndFilter = true,
                SelectedItems = selectedItems,
                Owner = owner
            };

            filter = null;
            var res = dialog.ShowDialog().Value;
            if (res) {
                filter = dialog.Filter;
                selectedItems = dialog.SelectedItems;
            }

            return res;
        }

        /// <summary>
        /// Opens the dialog read-only: no selection, no filter, and the result is discarded.
        /// </summary>
        public static void ShowTableMetadataDialog(Dataset ds, LocationAndSize locationAndSize, Window owner) {
            _ = new TableMetadataDialog(ds, locationAndSize) {
                CanSelectAndFilter = false,
                Owner = owner
            }.ShowDialog();
        }
        #endregion
    }
}

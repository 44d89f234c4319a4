/*
 * Shows a Dataset in a custom DataGridControl. SetDataset resets the grid, adds one column per
 * field using the field's name and width, and sets the row count. Cell text, alignment and brushes
 * are not stored in the grid: GetCellTextAlignmentColor supplies them through a callback that the
 * grid consults. Focus changes switch the grid between active and inactive highlight colours,
 * Ctrl+C copies the current cell, and most other members forward directly to the inner grid.
 */
namespace Morph.Controls
{
    using Morph.Controls.DataGrid;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    using Morph.Util;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for DatasetGrid.xaml
    /// </summary>
    internal partial class DatasetGrid : UserControl
    {
        /// <summary>
        /// Both brushes are looked up and frozen once in the constructor, then passed with every
        /// cell request to the ContractsUtil formatter.
        /// </summary>
        Brush _nullCellBrush;
        Brush _errorTextBrush;


        public DatasetGrid()
        {
            InitializeComponent();
            InitializeBrushes();
            // The grid starts with inactive colours because it has no focus yet. The GotFocus and
            // LostFocus handlers switch the colours afterwards.
            SetInactiveAppearance(dataGrid);

            dataGrid.GetCellTextAlignmentColorCallback = GetCellTextAlignmentColor;
        }


        public void Update()
        {
            dataGrid.Update();
        }

        public void Clear()
        {
            // Once Dataset is null, GetCellTextAlignmentColor returns the empty fallback for any
            // cell requested.
            Dataset = null;
            dataGrid.Clear(true, true);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Handling the key in the tunnelling preview phase lets the copy run before
            // descendants see Ctrl+C. Marking it handled stops further processing. When
            // CanCopyCell is false, the key passes on untouched.
            if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control && ClipboardExportHelper.CanCopyCell(dataGrid))
            {
                ClipboardExportHelper.CopyCell(dataGrid);
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        private void dataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            SetActiveAppearance(dataGrid);
        }

        private void dataGrid_LostFocus(object sender, RoutedEventArgs e)
        {
            SetInactiveAppearance(dataGrid);
        }

        private void mnuCellCopy_Click(object sender, RoutedEventArgs e)
        {
            ClipboardExportHelper.CopyCell(dataGrid);
        }
        
        /// <summary>
        /// A per-cell format from GetCellFormatCallback takes priority over the column's metadata
        /// format. No dataset, an empty dataset, or coordinates outside it give empty left-aligned
        /// text with two null brushes. For example, with Width 3 the column bound passed to
        /// IsBetween is 0 to 2.
        /// </summary>
        Tuple<string, System.Windows.TextAlignment, Brush, Brush> GetCellTextAlignmentColor(int col, int row)
        {
            // The Width and Length checks come first so the upper bounds Width - 1 and Length - 1
            // are never -1 for an empty dataset.
            if (Dataset != null && Dataset.Width > 0 && Dataset.Length > 0 && NumberUtil.IsBetween(col, 0, Dataset.Width - 1) && NumberUtil.IsBetween(row, 0, Dataset.Length - 1))
            {
                var format = ColumnFormat.None;
                if (GetCellFormatCallback != null)
                    format = GetCellFormatCallback(col, row);
                else
                    format = Dataset.Fields[col].MetaColumn.Format;

                return ContractsUtil.GetCellTextAndAlignmentColorWithFormat(Dataset, format, col, row, _nullCellBrush, _errorTextBrush);
            }

            return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
        }

        #region Wrapper properties
        public DataGridColumnCollection Columns
        {
            get
            {
                return dataGrid.Columns;
            }
        }

        public string NoDataMessage
        {
            get
            {
                return dataGrid.NoDataMessage;
            }
            set
            {
                dataGrid.NoDataMessage = value;
            }
        }

        public void FitColumns(int limitWidth = 1000)
        {
            dataGrid.FitColumns(limitWidth);
        }

        public void FitColumn(int col, int limitWidth = 1000)
        {
            dataGrid.FitColumn(col, limitWidth);
        }

        public int ActiveRow { get { return dataGrid.ActiveRow; } }

        public int ActiveColumn { get { return dataGrid.ActiveColumn; } }

        public void ActivateColumnAndRow(int col, int row)
        {
            dataGrid.ActivateColumnAndRow(col, row);
        }

        /// <summary>
        /// Only the left edge is read back, which matches the uniform thickness the setter writes.
        /// True means a 1-unit border.
        /// </summary>
        public bool ShowBorder
        {
            get
            {
                return border.BorderThickness.Left > 0;
            }
            set
            {
                border.BorderThickness = new Thickness(value ? 1 : 0);
            }
        }

        /// <summary>
        /// This is optional. When it is null, every row in a column uses that column's
        /// MetaColumn.Format.
        /// </summary>
        public Func<int, int, ColumnFormat> GetCellFormatCallback { get; set; }

        public Action<int, int> ColumnResizingCallback
        {
            get
            {
                return dataGrid.ColumnResizingCallback;
            }
            set
            {
                dataGrid.ColumnResizingCallback = value;
            }
        }

        public Action ActiveCellChangedCallback
        {
            get
            {
                return dataGrid.ActiveCellChangedCallback;
            }
            set
            {
                dataGrid.ActiveCellChangedCallback = value;
            }
        }
        #endregion Wrapper properties

        /// <summary>
        /// Dataset is set only through SetDataset and Clear, and null means no data.
        /// </summary>
        public Dataset Dataset { get; private set; }

        /// <summary>
        /// Clear resets the previous dataset and the grid before the new dataset is stored. Columns
        /// are then added in field order, and a null dataset leaves zero rows.
        /// </summary>
        public void SetDataset(Dataset dataset)
        {
            Clear();

            Dataset = dataset;

            if (Dataset != null)
            {
                for (int i = 0; i <= Dataset.Fields.Length - 1; i++)
                {
                    var field = Dataset.Fields[i];
                    dataGrid.Columns.Add(new DataGridColumn(field.Name, field.MetaColumn.Width));
                }

                // Only the row count is given to the grid. Cell contents come on demand from
                // GetCellTextAlignmentColor.
                dataGrid.RowCount = Dataset.Length;
            }
            else
            {
                dataGrid.RowCount = 0;
            }
        }

        void InitializeBrushes()
        {
            _nullCellBrush = (Brush)FindResource("NullCellBrush");
            // A frozen brush is read-only and usable across threads. Freeze throws if the resource
            // cannot be frozen.
            _nullCellBrush.Freeze();
            _errorTextBrush = (Brush)FindResource("ErrorTextBrush");
            _errorTextBrush.Freeze();
        }

        /// <summary>
        /// This is static and takes the grid as a parameter, so it works for any DataGridControl.
        /// Each call reads four colour resources, which must exist, and then repaints with Update.
        /// </summary>
        public static void SetActiveAppearance(DataGridControl dataGrid)
        {
            dataGrid.ActiveColumnBackColor = (Color)dataGrid.FindResource("ActiveColumnBackgroundColor");
            dataGrid.SelectedColumnBackColor = (Color)dataGrid.FindResource("SelectedColumnBackgroundColor");
            dataGrid.ActiveCellBackColor = (Color)dataGrid.FindResource("ActiveCellBackgroundColor");
            dataGrid.SelectedCellBackColor = (Color)dataGrid.FindResource("SelectedCellBackgroundColor");
            dataGrid.Update();
        }

        public static void SetInactiveAppearance(DataGridControl dataGrid)
        {
            dataGrid.ActiveColumnBackColor = (Color)dataGrid.FindResource("InactiveColumnBackgroundColor");
            dataGrid.SelectedColumnBackColor = (Color)dataGrid.FindResource("InactiveSelectedColumnBackgroundColor");
            dataGrid.ActiveCellBackColor = (Color)dataGrid.FindResource("InactiveCellBackgroundColor");
            dataGrid.SelectedCellBackColor = (Color)dataGrid.FindResource("InactiveSelectedCellBackgroundColor");
            dataGrid.Update();
        }
    }
}

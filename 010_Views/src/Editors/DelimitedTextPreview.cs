/*
 * Previews how a delimited text column will be split. A status or error text goes in a text box,
 * and the resulting rows go in a virtual data grid. Preview checks its inputs in a fixed order and
 * stops at the first failure, showing that message through ShowMessage. If all checks pass, a
 * split driver loads the preview text and, when column names are given, a preview dataset. The
 * grid reads cells through FormatCell from the shared previewDataset field, which ShowMessage
 * resets to null.
 */
namespace Editors {
    using System;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Morph.Controls.DataGrid;
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Util;
    using Morph.DataDrivers.Text;
    using Morph.FSContracts;

    /// <summary>
    /// Interaction logic for DelimitedTextPreview.xaml
    /// </summary>
    internal sealed partial class DelimitedTextPreview : System.Windows.Controls.UserControl {
        private Dataset previewDataset = null;

        public DelimitedTextPreview() {
            this.InitializeComponent();
            // The grid pulls each cell's text, alignment and colours through this callback instead
            // of holding the data itself.
            grid.SetCellFormatter(FormatCell);
        }

        public void ShowMessage(string message) {
            // Clearing the dataset keeps FormatCell from reading rows of an earlier preview.
            previewDataset = null;
            previewBox.Text = message;
            grid.ApplyDisplayFlags(true, true);
        }

        public void Preview(string columnName, ColumnFormat columnFormat, TextSeparator separator,
            DecimalSeparator decimalSeparator, ThousandSeparator thousandSeparator, bool firstFlag, bool secondFlag,
            StringCollection columnNames, bool thirdFlag, string extraText, MetaDataset metaDataset) {

            UpdateLayout();

            try {
                // The order matters. The metadata must be calculated and a column chosen before
                // the separator settings are checked, so only the first problem found is reported.
                if (!MetaDataset.IsCalculated(metaDataset)) {
                    ShowMessage(Localize(StringTable.Get(1647270391)));
                    return;
                }

                if (string.IsNullOrEmpty(columnName)) {
                    ShowMessage(Localize(StringTable.Get(1647270434)));
                    return;
                }

                // Equal decimal and thousand separators are rejected with a message naming the
                // decimal separator.
                if (ContractsUtil.AreDecimalAndThousandSeparatorsEqual(decimalSeparator, thousandSeparator)) {
                    ShowMessage(string.Format(StringTable.Get(1647283897), EnumUtil.GetEnumDescription(decimalSeparator)));
                    return;
                }

                var validationError = separator.Validate();
                if (!string.IsNullOrEmpty(validationError)) {
                    ShowMessage(validationError);
                    return;
                }

                var driver = new DelimitedTextSplitDriver(metaDataset.Dataset,
                    new DelimitedTextSplitDriverOptions(columnName, columnFormat, separator, decimalSeparator, thousandSeparator, firstFlag, secondFlag, columnNames, thirdFlag, extraText),
                    CancellationToken.None);
                previewBox.Text = driver.LoadPreview();

                // Without column names, only the text preview is shown and the grid displays an
                // explanatory empty message.
                if (!columnNames.Any()) {
                    previewDataset = null;
                    grid.SetEmptyMessage(Localize(StringTable.Get(1647270467)));
                    grid.ApplyDisplayFlags(true, true);
                } else {
                    grid.SetEmptyMessage(DataGridHost.LocalizedTitle);
                    // Columns are cleared first so repeated previews do not pile up columns from
                    // earlier runs.
                    grid.GetColumns().Clear();
                    previewDataset = driver.LoadPreviewDataset();
                    if (previewDataset != null) {
                        foreach (var fieldName in previewDataset.FieldNames) {
                            grid.GetColumns().Add(new Morph.Controls.DataGrid.DataGridColumn() { Name = fieldName });
                        }

                        // Setting the row count makes the grid request cells from FormatCell for
                        // rows 0 to Length - 1.
                        grid.SetRowCount(previewDataset.Length);
                    }
                    else {
                        // A null dataset leaves the grid with the new, empty column set and zero
                        // rows.
                        grid.SetRowCount(0);
                    }

                    grid.ClearSelection();
                }
            }
            catch (Exception exception) {
                // Any failure while building the preview becomes a localized message that includes
                // the exception text, and the grid is reset.
                ShowMessage(string.Format(Localize(StringTable.Get(1647270524)), exception.Message));
            }
        }

        private Tuple<string, TextAlignment, Brush, Brush> FormatCell(int rowIndex, int columnIndex) {
            return ContractsUtil.GetCellTextAlignmentColor(previewDataset, rowIndex, columnIndex, null, null);
        }

        private string Localize(string text) {
            return Localizer.Localize(this, text);
        }
    }
}

/*
 * Previews how one column of an input dataset splits into delimited-text fields, showing raw text
 * in a text box and parsed rows in a grid. UpdatePreview runs a chain of checks, and any failure
 * goes through ShowMessage, which clears the stored dataset and resets the grid. When all checks
 * pass, a DelimitedTextSplitDriver produces the text preview and, if column names exist, a preview
 * dataset. The grid keeps no data of its own and asks GetCellInfo for each cell, so previewDataset
 * must be set before the row count is set and the grid refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;

namespace Views
{
    internal sealed partial class DelimitedTextPreviewControl : UserControl
    {
        /// <summary>
        /// Backs every grid cell through GetCellInfo; it is null whenever no parsed preview is on
        /// screen.
        /// </summary>
        private Morph.FSContracts.Dataset previewDataset;

        public DelimitedTextPreviewControl()
        {
            InitializeComponent();
            // The grid pulls text, alignment and two brushes per cell from GetCellInfo on demand
            // instead of storing values.
            previewGrid.SetCellValueProvider(new Func<int, int, Tuple<string, TextAlignment, Brush, Brush>>(GetCellInfo));
        }

        public void ShowMessage(string message)
        {
            // Cleared before the reset so the grid cannot request cells from a stale dataset.
            previewDataset = null;
            previewTextBox.Text = message;
            previewGrid.Reset(true, true);
        }

        public void UpdatePreview(string columnName, Morph.FSContracts.ColumnFormat format, TextSeparator separator, DecimalSeparator decimalSeparator, bool hasHeader, StringCollection columnNames, bool keepOriginal, string prefix, MetaDataset input)
        {
            UpdateLayout();
            try
            {
                if (!MetaDataset.IsCalculated(input))
                {
                    ShowMessage(StringTable.Lookup(1419690955));
                    return;
                }
                if (string.IsNullOrEmpty(columnName))
                {
                    ShowMessage(StringTable.Lookup(1419690998));
                    return;
                }
                // The separator and decimal separator are compared as strings; if they are equal,
                // the shared character could not tell a field break from a decimal mark.
                if (separator.ToString() == TextUtil.DecimalSeparatorToString(decimalSeparator))
                {
                    ShowMessage(StringTable.Lookup(1419700370));
                    return;
                }
                // A non-empty result is itself the message shown to the user.
                string validationError = separator.Validate();
                if (!string.IsNullOrEmpty(validationError))
                {
                    ShowMessage(validationError);
                    return;
                }
                DelimitedTextSplitDriver driver = new DelimitedTextSplitDriver(columnName, format, separator, decimalSeparator, hasHeader, columnNames, keepOriginal, prefix, input.Dataset);
                // The text preview is loaded even when no column names are given.
                previewTextBox.Text = driver.LoadPreview();
                // With no column names, only the text preview is shown and the grid is reset with
                // a status line.
                if (!((IEnumerable<string>)columnNames).Any())
                {
                    previewDataset = null;
                    previewGrid.SetStatusText(StringTable.Lookup(1419690903));
                    previewGrid.Reset(true, true);
                }
                else
                {
                    previewGrid.SetStatusText(StringTable.Lookup(1419659632));
                    // Old columns are removed before rebuilding, so a previous preview's fields do
                    // not linger.
                    previewGrid.GetColumns().Clear();
                    previewDataset = driver.LoadPreviewDataset();
                    if (previewDataset != null)
                    {
                        foreach (string fieldName in (IEnumerable<string>)previewDataset.FieldNames)
                        {
                            previewGrid.GetColumns().Add(new Morph.Controls.DataGrid.DataGridColumn { Name = fieldName });
                        }
                        previewGrid.SetRowCount(previewDataset.Length);
                    }
                    else
                    {
                        // A null dataset leaves zero rows and the just-cleared, empty column list.
                        previewGrid.SetRowCount(0);
                    }
                    previewGrid.Refresh(true);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the checks or the driver becomes a looked-up prefix followed
                // by the exception text, and the grid is cleared.
                ShowMessage(StringTable.Lookup(1419691072) + ex.Message);
            }
        }

        private Tuple<string, TextAlignment, Brush, Brush> GetCellInfo(int row, int column)
        {
            return ContractsUtil.GetCellTextAlignmentColor(previewDataset, row, column, null, null);
        }
    }
}

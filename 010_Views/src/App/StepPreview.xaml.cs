/*
 * Shows a preview of how delimited text will be split into fields: the raw source preview goes in
 * a text box and the tokenized rows go in a grid. The grid does not receive rows directly; it asks
 * for each cell through a callback that reads _dataset. LoadSplitPreview sets _dataset after
 * validating its inputs, and Clear resets it to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.CSContracts.Transformations;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace App
{
    /// <summary>
    /// Interaction logic for StepPreview.xaml
    /// </summary>
    internal sealed partial class StepPreview : UserControl
    {
        /// <summary>
        /// Data behind the grid's cell callback. It is null whenever nothing is shown.
        /// </summary>
        Dataset _dataset;
        public StepPreview()
        {
            this.InitializeComponent();
            // The grid pulls cells on demand through this callback, so _dataset must be set before
            // the grid is filled.
            gridPreview.GetCellValue = GetCellValue;
            return;
        }

        public void Clear(string message)
        {
            // The dataset is dropped before the grid is cleared, so later cell requests cannot see
            // old rows.
            this._dataset  =  null;
            textSourcePreview.Text = message;
            gridPreview.Clear(true, true);
        }

        public void LoadSplitPreview(string source, ColumnFormat format, TextSeparator separator, DecimalSeparator decSeparator, bool hasHeader, StringCollection header, bool trim, string nullRefinement, MetaDataset dataset)
        {
            this.UpdateLayout();
            try
            {
                // The checks run in order, and the first one that fails replaces the preview with
                // its message and stops.
                if (!MetaDataset.IsCalculated(dataset))
                {
                    Clear("No data available to separate. Set the Delimited Format property in the File step");
                    return;
                }

                if (String.IsNullOrEmpty(source))
                {
                    Clear("Source not available. Set Delimited Format property in the File step.");
                    return;
                }

                // The two separators are compared by their string forms.
                if (separator.ToString() == TextUtil.DecimalSeparatorToString(decSeparator))
                {
                    Clear("The decimal separator and the delimiter cannot be the same character");
                    return;
                }

                string error = separator.Validate();
                if (!String.IsNullOrEmpty(error))
                {
                    Clear(error);
                    return;
                }

                DelimitedTextSplitDriver driver = new DelimitedTextSplitDriver(source, format, separator, decSeparator, hasHeader, header, trim, nullRefinement, dataset.Dataset);
                // The source text preview stays visible even if the header check below stops the
                // grid from filling.
                this.textSourcePreview.Text = driver.LoadPreview();
                if (((IEnumerable<string>)header).Any() == false)
                {
                    this._dataset = null;
                    this.gridPreview.SetHeader("Set at least one field");
                    this.gridPreview.Clear(true, true);
                    return;
                }

                this.gridPreview.SetHeader("Tokenized Text:");
                // Grid columns are rebuilt on every load, one per field name in the dataset.
                this.gridPreview.Columns.Clear();
                this._dataset = driver.LoadPreviewDataset();
                if (_dataset != null)
                {
                    foreach (string field in _dataset.FieldNames)
                        gridPreview.Columns.Add(new Morph.Controls.DataGridColumn() { Name = field });
                    // With no dataset, the source count is zero, so the fill below draws no rows.
                    gridPreview.SetSourceCount(_dataset.Length);
                }
                else
                    gridPreview.SetSourceCount(0);
                gridPreview.FillPreview(true);
            }
            catch (Exception ex)
            {
                // Any exception from the driver or the grid ends in Clear, with its message after
                // a fixed prefix.
                Clear("Unable to load Preview: " + ex.Message);
            }
        }

        private Tuple<string, System.Windows.TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush> GetCellValue(int row, int col)
        {
            return PreviewSupport.GetCellValue(this._dataset, row, col, null, null);
        }

    }
}

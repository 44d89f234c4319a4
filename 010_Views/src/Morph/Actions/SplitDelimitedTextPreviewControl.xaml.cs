/*
 * Builds a live preview for a split of one delimited-text column. ShowPreview checks the settings
 * in a fixed order and builds a split driver from them. The driver's raw-text preview goes to
 * txtPreview and its split dataset to grdPreview. The grid draws cells on demand through a
 * callback that reads _dataset, so each path that changes the preview also sets or clears that
 * field. Any invalid setting or thrown exception falls back to ClearPreview with a message.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System;
using Morph.Controls;
using System.Windows.Controls.Primitives;
using Morph.Controls.DataGrid;
using System.Linq;
using Morph.Wpf.Common.Utils;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using System.Threading;
using Morph.DataDrivers.Text;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Engine;
using Views;

namespace Morph.Actions
{
    /// <summary>
    /// Interaction logic for SplitDelimitedTextPreviewControl.xaml
    /// </summary>
    internal partial class SplitDelimitedTextPreviewControl : UserControl, IActionEditor
    {
        #region Construction

        public SplitDelimitedTextPreviewControl()
        {
            InitializeComponent();

            // The grid calls this for each visible cell, and the callback reads _dataset, so cells
            // always reflect whatever dataset the latest ShowPreview or ClearPreview left there.
            grdPreview.SetCellStyleProvider(GetCellTextAlignmentColor);
        }

        /// <summary>
        /// Clears the shown preview.
        /// </summary>
        public void ClearPreview(string text = "")
        {
            // Clearing _dataset stops the cell callback from reading rows of an earlier preview,
            // and the text box shows the reason instead.
            _dataset = null;

            txtPreview.Text = text;
            grdPreview.ApplyOptions(true, true);
        }
        #endregion

        #region Private Methods

        private IDelimitedTextSplitDriver _CreateDriverInstance(MetaDataset input, DelimitedTextSplitDriverOptions options, CancellationToken cancellationToken)
        {
            // The feature flag picks the legacy or the new parser, and both are built from the
            // input's Dataset with the same options.
            if (!Morph.Engine.FeatureFlags.UseLegacyCsvParser)
            {
                return new NewDelimitedTextSplitDriver(input.Dataset, options, CancellationToken.None);
            }
            else
            {
                return new DelimitedTextSplitDriver(input.Dataset, options, CancellationToken.None);
            }
        }

        /// <summary>
        /// Shows the preview.
        /// </summary>
        public void ShowPreview(string columnName, ColumnFormat format,
            TextSeparator textSeparator, DecimalSeparator decimalSeparator, ThousandSeparator thousandSeparator, bool ignoreQuoting,
            bool keepOriginalColumn, StringCollection splitColumnNames, bool putRemainingSymbolsIntoColumn, string remainingSymbolsColumnName,
            MetaDataset input)
        {
            this.UpdateLayout();

            try
            {
                // Each check returns on its first failure, so no driver is built and only the
                // first problem is shown.
                if (!MetaDataset.IsCalculated(input))
                {
                    ClearPreview(Localizer.Localize(LocalizationConstants.ExecutionIsRequiredMessage));

                    return;
                }

                if (string.IsNullOrEmpty(columnName))
                {
                    ClearPreview(Localizer.Localize(LocalizationConstants.ColumnIsNotSelectedMessage));

                    return;
                }

                // When the decimal and thousand separators clash, the message names the decimal
                // separator through its enum description.
                if (ContractsUtil.AreDecimalAndThousandSeparatorsEqual(decimalSeparator, thousandSeparator))
                {
                    ClearPreview(string.Format(Localizer.Localize(LocalizationConstants.SeparatorsAreTheSameMessageTemplate),
                        EnumUtil.GetEnumDescription(decimalSeparator)));

                    return;
                }

                // Validate returns an empty or null string when the separator is usable; otherwise
                // its text is shown as is.
                string error = textSeparator.Validate();
                if (!string.IsNullOrEmpty(error))
                {
                    ClearPreview(error);

                    return;
                }


                var options = new DelimitedTextSplitDriverOptions(columnName, format, textSeparator, decimalSeparator, thousandSeparator, ignoreQuoting,
                    keepOriginalColumn, splitColumnNames, putRemainingSymbolsIntoColumn, remainingSymbolsColumnName);

                var driver = _CreateDriverInstance(input, options, CancellationToken.None);

                // The text preview is loaded before the column-name check, so the raw text still
                // shows when no target columns are given.
                txtPreview.Text = driver.LoadPreview();

                // With no target column names the grid gets its own placeholder and no dataset,
                // while the text preview stays.
                if (!splitColumnNames.Any())
                {
                    _dataset = null;

                    grdPreview.SetPlaceholderText(Localizer.Localize(LocalizationConstants.ColumnNamesToSplitInitoAreNotSpecifiedMessage));
                    grdPreview.ApplyOptions(true, true);
                    return;
                }

                grdPreview.SetPlaceholderText(GridHostControl.DefaultNoDataMessage);

                // Old columns are removed before reloading so fields of a previous preview don't
                // linger; each field name then becomes one grid column and the dataset's Length
                // sets the row count.
                grdPreview.Columns.Clear();

                _dataset = driver.LoadPreviewDataset();

                if (_dataset != null)
                {
                    foreach (var fieldName in _dataset.FieldNames)
                    {
                        grdPreview.Columns.Add(new Morph.Controls.DataGrid.DataGridColumn(fieldName));
                    }
                    grdPreview.SetRowCount(_dataset.Length);
                }
                else
                {
                    // A null dataset leaves an empty grid with the default no-data placeholder set
                    // above.
                    grdPreview.SetRowCount(0);
                }

                grdPreview.Refresh();
            }

            catch (Exception e)
            {
                // Any exception, including one from the driver, replaces both the text and the
                // grid with the formatted failure message.
                ClearPreview(string.Format(Localizer.Localize(LocalizationConstants.FailedToPreviewTemplate), e.Message));
            }
        }

        private Tuple<string, TextAlignment, Brush, Brush> GetCellTextAlignmentColor(int col, int row)
        {
            return CellFormatting.GetCellTextAlignmentColor(_dataset, col, row, null, null);
        }

        #endregion

        #region Data
        private Dataset _dataset;

        private FontSizeSetting _tableFontSize;

        public FontSizeSetting TableFontSize
        {
            get { return _tableFontSize; }
            set
            {
                _tableFontSize = value;

                // Setting the font size resizes the grid at once through the size preset.
                GridSizeHelper.ApplySizePreset(grdPreview, _tableFontSize);
            }
        }
        #endregion
    } // partial class
} // namespace

/*
 * Previews how delimited text splits into fields. LoadPreview runs its checks in order (chain
 * calculated, source text present, decimal and thousand separators distinct, separator valid) and
 * stops at the first one that fails, showing that check's message. If every check passes, it
 * builds a DelimitedTextSplitDriver, shows its text preview and, when custom separators exist,
 * loads a preview dataset into the grid. The grid pulls each cell through
 * GetCellValueWithAlignment from oDataset, so every path that leaves the grid without rows also
 * sets oDataset to null. Any exception is turned into a message.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.CSContracts.Localization;
using Morph.DataDrivers.Text;
using Morph.FSContracts;

namespace AnalysisViews
{
    internal sealed partial class DelimitedTextPreviewControl : UserControl
    {
        /// <summary>
        /// Source for the grid's per-cell callback; null whenever only a message or text is shown.
        /// </summary>
        private Dataset oDataset;

        public DelimitedTextPreviewControl()
        {
            InitializeComponent();
            PreviewGrid.SetCellStyleProvider(GetCellValueWithAlignment);
        }

        public void ShowMessage(string Msg)
        {
            // Cleared first so the grid's cell callback cannot read a dataset from an earlier
            // preview.
            oDataset = null;

            PreviewText.Text = Msg;
            PreviewGrid.ApplyOptions(true, true);
        }

        public void LoadPreview(string SourceText, ColumnFormat columnFormat, TextSeparator separator, DecimalSeparator decimalSeparator, ThousandSeparator thousandSeparator, bool IncludeFieldNames, bool OmitEmptyFieldNames, StringCollection customSeparators, bool optionFlag, string optionText, MetaDataset Src)
        {
            UpdateLayout();

            try
            {
                if (MetaDataset.IsCalculated(Src) == false)
                {
                    ShowMessage(Localize("The processing chain is not calculated yet.\r\nPreview is not available."));
                    return;
                }

                if (string.IsNullOrEmpty(SourceText))
                {
                    ShowMessage(Localize("Please set the source text"));
                    return;
                }

                // For example, if both separators are set to the same character, the message
                // quotes that setting's enum description and no driver is built.
                if (ContractsUtil.AreDecimalAndThousandSeparatorsEqual(decimalSeparator, thousandSeparator))
                {
                    ShowMessage(string.Format("Decimal Separator and Thousand Separator are both set to '{0}' in Text Foundation Options", EnumUtil.GetEnumDescription(decimalSeparator)));
                    return;
                }

                // Validate returns a non-empty message when the separator settings are unusable.
                string msg = separator.Validate();
                if (string.IsNullOrEmpty(msg) == false)
                {
                    ShowMessage(msg);
                    return;
                }

                DelimitedTextSplitDriverOptions options = new DelimitedTextSplitDriverOptions(SourceText, columnFormat, separator, decimalSeparator, thousandSeparator, IncludeFieldNames, OmitEmptyFieldNames, customSeparators, optionFlag, optionText);
                // CancellationToken.None means the preview cannot be cancelled once it starts.
                var driver = new DelimitedTextSplitDriver(Src.Dataset, options, CancellationToken.None);

                PreviewText.Text = driver.LoadPreview();

                // Without custom separators, there is nothing to split into columns, so the grid
                // is left empty with a placeholder.
                if (!customSeparators.Any())
                {
                    oDataset = null;
                    PreviewGrid.SetPlaceholderText(Localize("(All text will be shown in the source text box.)"));
                    PreviewGrid.ApplyOptions(true, true);
                }
                else
                {
                    PreviewGrid.SetPlaceholderText(AnalysisViews.Resources.GetString(-1667720927));

                    // Columns are cleared before loading so field names from an earlier preview do
                    // not linger. Each field name becomes one column, and the row count equals the
                    // dataset length, or zero when no dataset comes back.
                    PreviewGrid.Columns.Clear();
                    oDataset = driver.LoadPreviewDataset();

                    if (oDataset != null)
                    {
                        foreach (string field in oDataset.FieldNames)
                        {
                            PreviewGrid.Columns.Add(new Morph.Controls.DataGrid.DataGridColumn() { Name = field });
                        }
                        PreviewGrid.SetRowCount(oDataset.Length);
                    }
                    else
                        PreviewGrid.SetRowCount(0);

                    PreviewGrid.Refresh();
                }
            }
            catch (Exception Ex)
            {
                // The exception message is substituted after localization, so only the surrounding
                // text is localized.
                ShowMessage(Localize("An error has occurred: %1").Replace("%1", Ex.Message));
            }
        }

        /// <summary>
        /// Called by the grid for each visible cell, using the current oDataset and null for the
        /// two remaining arguments.
        /// </summary>
        private Tuple<string, System.Windows.TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush> GetCellValueWithAlignment(int row, int col)
        {
            return Morph.Wpf.Common.Utils.CellFormatting.GetCellTextAlignmentColor(oDataset, row, col, null, null);
        }

        protected string Localize(string en)
        {
            // A null result from the localizer becomes an empty string, so callers never receive
            // null.
            return Morph.CSContracts.Localization.Localizer.Localize(this, en) ?? string.Empty;
        }
    }
}

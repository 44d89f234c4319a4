/*
 * Previews a delimited text file as raw text plus a grid, or shows one message instead when the
 * input can't be previewed. LoadPreview checks its inputs in turn, builds import options and a
 * driver, writes the text preview and fills the grid from the preview dataset. The dataset field
 * is shared with the grid's cell style callback, which reads it on each call; ShowMessage clears
 * it.
 */
namespace Views
{

    internal sealed partial class DelimitedTextPreview : global::System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Null whenever no preview dataset is shown.
        /// </summary>
        private global::Morph.FSContracts.Dataset dataset;

        public DelimitedTextPreview()
        {
            this.InitializeComponent();
            // The callback reads the field at call time, so cells are styled against whichever
            // dataset was set last, null included.
            this.previewGrid.SetCellStyleProvider(new global::System.Func<int, int, global::System.Tuple<string, global::System.Windows.TextAlignment, global::System.Windows.Media.Brush, global::System.Windows.Media.Brush>>
            (
                delegate (int row, int column) {
                    return global::Morph.Wpf.Common.Utils.CellFormatting.GetCellTextAlignmentColor(this.dataset, row, column, null, null);
                }
            ));
        }

        public void ShowMessage(string message)
        {
            this.dataset = null;
            this.previewTextBox.Text = message;
            this.previewGrid.ApplyOptions(true, true);
        }

        public void LoadPreview(
            global::Morph.CSContracts.Project project, 
            global::Morph.CSContracts.Actions.InputFileDefinition inputFile, 
            global::Morph.CSContracts.Actions.TextSeparator textSeparator, 
            global::Morph.CSContracts.DecimalSeparator decimalSeparator, 
            global::Morph.CSContracts.ThousandSeparator thousandSeparator, 
            global::Morph.CSContracts.Actions.TextEncoding encoding, 
            global::System.Nullable<int> rowLimit, 
            global::Morph.CSContracts.TypifiedNumber requiredNumber, 
            global::Morph.CSContracts.TypifiedNumber optionalNumber, 
            bool firstOption, 
            bool secondOption, 
            bool thirdOption, 
            bool fourthOption, 
            global::System.Collections.Generic.List<string> extraValues)
        {
            // Forces a pending layout pass to finish before the file is read.
            this.UpdateLayout();
            try
            {
                string filePath = inputFile.GetFirstFile(project, project.Parameters);
                if (string.IsNullOrEmpty(filePath))
                {
                    // HasFiles separates an empty first path from no files at all, and each case
                    // gets its own looked-up message.
                    if (inputFile.HasFiles(project, project.Parameters))
                    {
                        this.ShowMessage(ResourceStrings.Lookup(1419700432));
                    }
                    else
                    {
                        this.ShowMessage(ResourceStrings.Lookup(1419658575));
                    }

                    return;
                }

                global::System.Nullable<int> requiredValue = requiredNumber.GetIntValue(project.Parameters);
                // The required number must resolve to an integer against the project parameters;
                // the optional one, read later, may stay null.
                if (!requiredValue.HasValue)
                {
                    this.ShowMessage(ResourceStrings.Lookup(1419702388));
                    return;
                }
                // Separators are compared as strings, because the same character could not split
                // both fields and decimals.
                if (textSeparator.ToString() == global::Morph.CSContracts.Util.TextUtil.DecimalSeparatorToString(decimalSeparator))
                {
                    this.ShowMessage(ResourceStrings.Lookup(1419700370));
                    return;
                }

                string validationError = textSeparator.Validate();
                if (!string.IsNullOrEmpty(validationError))
                {
                    this.ShowMessage(validationError);
                    return;
                }

                global::System.Nullable<int> optionalValue = optionalNumber.GetIntValue(project.Parameters);
                // thirdOption becomes columnsDontHaveHeaders and fourthOption becomes
                // loadAllColumns.
                global::Morph.DataDrivers.Text.DelimitedTextImportDriverOptions options = new global::Morph.DataDrivers.Text.DelimitedTextImportDriverOptions(textSeparator, decimalSeparator, thousandSeparator, encoding, requiredValue.Value, optionalValue, firstOption, secondOption, columnsDontHaveHeaders: thirdOption, loadAllColumns: fourthOption, columnNames: extraValues);
                global::Morph.DataDrivers.Text.NewDelimitedTextFileImportDriver driver = new global::Morph.DataDrivers.Text.NewDelimitedTextFileImportDriver(filePath, options, global::System.Threading.CancellationToken.None);

                // If loading the dataset then throws, the catch replaces this text with its
                // message.
                this.previewTextBox.Text = driver.LoadPreview();

                // Old columns go first; each field name then gets one column, and the row count
                // follows the dataset length, or is 0 when no dataset comes back.
                this.previewGrid.Columns.Clear();
                this.dataset = driver.LoadPreviewDataset();
                if (this.dataset != null)
                {
                    foreach (string fieldName in this.dataset.FieldNames)
                    {
                        this.previewGrid.Columns.Add(new global::Morph.Controls.DataGrid.DataGridColumn() { Name = fieldName });
                    }

                    this.previewGrid.SetRowCount(this.dataset.Length);
                }
                else
                {
                    this.previewGrid.SetRowCount(0);
                }

                this.previewGrid.Refresh();
            }
            catch (global::System.Exception exception)
            {
                // Any exception, the driver's included, becomes a looked-up prefix plus the
                // exception text.
                this.ShowMessage(ResourceStrings.Lookup(1419700579) + exception.Message);
            }
        }
    }
}

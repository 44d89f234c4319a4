/*
 * Shows a preview of the first input file of a delimited text import, both as raw text and as a
 * parsed dataset, or else a message saying why no preview is possible. LoadPreviewAsync cancels
 * any earlier load and checks the inputs. It then runs the import driver's two preview reads on a
 * background task, under a new cancellation source kept in the field. That field is the shared
 * state: a newer load, ShowMessage or CancelPreview cancels the older token, and the older load
 * then drops its results instead of overwriting newer output.
 */
namespace App
{
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Util;
    using Morph.DataDrivers.Text;
    using Morph.FSContracts;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Controls;
    using System.Windows.Input;

    internal sealed partial class DelimitedPreviewControl : UserControl
    {
        /// <summary>
        /// Source of the latest load that passed the checks; null until the first such load, and
        /// replaced by each later one.
        /// </summary>
        private CancellationTokenSource cancellationSource;

        public DelimitedPreviewControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Cancels any running load first so its late results cannot replace this message, then
        /// clears both the text and the dataset view.
        /// </summary>
        public void ShowMessage(string whyNoPreview)
        {
            this.CancelPreview();
            this.previewText.Text = whyNoPreview;
            this.datasetPreview.ClearData();
        }

        /// <summary>
        /// Results reach the view only if this call's token is still uncancelled after the
        /// background work; cancellation is swallowed, and any other exception is shown as a
        /// message.
        /// </summary>
        public async Task LoadPreviewAsync(Project project, ParameterCollection parameters, InputFileDefinition inputFile, TextSeparator columnSeparator, DecimalSeparator decimalSeparator, TextEncoding encoding, int? skipRows, TypifiedNumber toSkipLines, TypifiedNumber toSetColumnNamesFromRow, bool doTrim, bool doSkipEmptyLines, bool newlinesInLiterals, bool doConvertValues, bool doAddNullAborts, List<string> nullsSpecification)
        {
            this.CancelPreview();
            this.UpdateLayout();
            // Stays null when a check returns early, and the finally treats null as ownership, so
            // the cursor is still reset.
            CancellationTokenSource source = null;
            try
            {
                try
                {
                    string firstFile = inputFile.GetFirstFile(project, parameters);
                    if (string.IsNullOrEmpty(firstFile))
                    {
                        if (inputFile.HasFiles(project, parameters))
                        {
                            this.ShowMessage("There are no file");
                        }
                        else
                        {
                            this.ShowMessage("There are no filenames for the selected location pattern");
                        }
                        return;
                    }

                    // A null result means the value could not be resolved from the parameters, and
                    // the preview stops rather than assuming zero.
                    int? rowsToSkip = toSkipLines.GetIntValue(parameters);
                    if (!rowsToSkip.HasValue)
                    {
                        this.ShowMessage("The number of rows to skip is unspecified");
                        return;
                    }

                    // Compared as strings; for example, a comma for both would make a value like
                    // "1,5" split into two columns.
                    if (columnSeparator.ToString() == TextUtil.DecimalSeparatorToString(decimalSeparator))
                    {
                        this.ShowMessage("Column separator cannot be the same as decimal separator");
                        return;
                    }

                    string validationError = columnSeparator.Validate();
                    if (!string.IsNullOrEmpty(validationError))
                    {
                        this.ShowMessage(validationError);
                        return;
                    }

                    // Set only after all checks pass. The outer finally resets it, including on
                    // early return or cancellation, unless a newer load has taken over.
                    Mouse.OverrideCursor = Cursors.Wait;
                    int? columnNamesRow = toSetColumnNamesFromRow.GetIntValue(parameters);
                    DelimitedTextImportDriverOptions options = new DelimitedTextImportDriverOptions(columnSeparator, decimalSeparator, encoding, rowsToSkip.Value, columnNamesRow, doTrim, doSkipEmptyLines, NumericValuesTreatmentOption.PreserveType, doConvertValues, doAddNullAborts, newlinesInLiterals, nullsSpecification);
                    // The local keeps this call's own source, so the finally can tell whether a
                    // newer load has since replaced the field.
                    this.cancellationSource = source = new CancellationTokenSource();
                    DelimitedTextImportDriver importDriver = new DelimitedTextImportDriver(firstFile, options, this.cancellationSource.Token);
                    string previewContent = string.Empty;
                    Dataset previewDataset = null;
                    await TaskUtil.AddCancellationAndRun(() =>
                    {
                        previewContent = importDriver.LoadPreview();
                        previewDataset = importDriver.LoadPreviewDataset();
                    }, this.cancellationSource.Token, TaskCreationOptions.None, 0);
                    // If a newer load cancelled this one during the await, this throws and the
                    // silent catch leaves the newer output untouched.
                    source.Token.ThrowIfCancellationRequested();
                    this.previewText.Text = previewContent;
                    this.datasetPreview.SetDataset(previewDataset);
                    this.datasetPreview.RefreshView();
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception exception)
                {
                    this.ShowMessage("An error has occured reading the text file [sql]\r\n\r\n" + exception.Message);
                }
            }
            finally
            {
                // Example: load A stores source A, then load B replaces the field with B; when A
                // finishes, A differs from the field, so the wait cursor stays until B's finally
                // clears it.
                if (source == null || source == this.cancellationSource)
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        public void CancelPreview() =>
            this.cancellationSource?.Cancel();
    }
}

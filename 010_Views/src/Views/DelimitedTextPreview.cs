/*
 * Shows a delimited file both as raw text and as a table in a grid. LoadPreviewAsync cancels any
 * earlier load and checks the resolved file path, the row limit and the separators, stopping at
 * the first problem with a message shown through ShowMessage. If all checks pass, it builds the
 * driver options, picks an import driver by feature flag, and runs both preview loads off the UI
 * thread. The results are then written into statusText and the grid. The loadCancellation field is
 * shared by all calls: each load replaces it, ShowMessage and CancelLoad cancel it, and a load
 * applies its results only if its own token was not cancelled in the meantime.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;

namespace Views {
    /// <summary>defining the user control for displaying the content of a delimited file as text and as a table, using the given delimiter, encoding, etc.</summary>
    internal sealed partial class DelimitedTextPreview : UserControl, IPreviewHost {
        /// <summary>Cancels the preview load that is still running</summary>
        private System.Threading.CancellationTokenSource loadCancellation;

        public DelimitedTextPreview() {
            InitializeComponent();
        }

        /// <summary>
        /// Cancelling first means a load that is still running fails its check after the await and
        /// never overwrites this message.
        /// </summary>
        public void ShowMessage(string message) {
            CancelLoad();
            statusText.Text = message;
            dataGrid.qes();
        }

        /// <summary>Load the content of a data file to view or define import setup</summary>
        /// <param name="maxRowsParameter">typified maximum number of rows</param>
        /// <param name="maxColumnsParameter">typified maximum number of columns</param>
        public async System.Threading.Tasks.Task LoadPreviewAsync(Project project, ParameterCollection parameterValues, InputFileDefinition fileDefinition, MetaDataset sessionData
            , TextSeparator separator, DecimalSeparator decimalSeparator, ThousandSeparator thousandSeparator, TextEncoding encoding, TypifiedNumber maxRowsParameter
            , TypifiedNumber maxColumnsParameter
            , bool textIsQualified, bool treatConsecutiveDelimitersAsOne, bool hasHeader, NumericValuesTreatmentOption numericValuesTreatmentOption
            , bool isUntidyHeader, bool hasTooManyColumns, System.Collections.Generic.List<string> allfields) {
            //1. Reset everything in UI user control and cancel action:
            CancelLoad();
            UpdateLayout();
            // Kept local so that, after awaiting, this call can still tell its own token apart
            // from the one a newer call may have stored in loadCancellation; it stays null if
            // validation returns early.
            System.Threading.CancellationTokenSource source = null;
            try {
                //2a. Input argument validation:
                var resolvedFilePath = fileDefinition.GetFirstFile(project, parameterValues, sessionData);
                // An empty path is reported in one of two ways: as not available yet when the
                // definition has files, or as not specified when it has none.
                if (string.IsNullOrEmpty(resolvedFilePath)) {
                    if (fileDefinition.HasFiles(project, parameterValues, sessionData)) {
                        ShowMessage(Localizer.Localize("Input file not available (yet)."));
                    }
                    else {
                        ShowMessage(Localizer.Localize("No input file specified in action."));
                    }

                    return;
                }

                // GetIntValue yields a nullable result, and a missing value is reported as not a
                // whole number.
                var maximumRows = maxRowsParameter.GetIntValue(parameterValues, sessionData);
                if (!maximumRows.HasValue) {
                    ShowMessage(Localizer.Localize("Maximum number of rows is not a whole number."));
                    return;
                }

                if (ContractsUtil.AreDecimalAndThousandSeparatorsEqual(decimalSeparator, thousandSeparator)) {
                    ShowMessage(string.Format("You cannot use {0} for both decimal and thousand separators.", decimalSeparator.GetEnumDescription()));
                    return;
                }

                // Validate returns error text, and a null or empty result means the separator is
                // valid.
                var textSeparatorValidationError = separator.Validate();
                if (!string.IsNullOrEmpty(textSeparatorValidationError)) {
                    ShowMessage(textSeparatorValidationError);
                    return;
                }

                // Set only after all validation passes; the finally block clears it again, including
                // after an early return, unless a newer load has taken over.
                Mouse.OverrideCursor = Cursors.Wait;

                // Unlike the row limit, the column limit is not checked, and the nullable value
                // goes into the options as it is.
                var maximumColumns = maxColumnsParameter.GetIntValue(parameterValues, sessionData);
                var options = new DelimitedTextImportDriverOptions(separator, decimalSeparator, thousandSeparator, encoding
                    , maximumRows.Value, maximumColumns, textIsQualified, treatConsecutiveDelimitersAsOne, numericValuesTreatmentOption
                    , isUntidyHeader, hasTooManyColumns, hasHeader, allfields);

                // 2b. Async loading:
                loadCancellation = source = new System.Threading.CancellationTokenSource();
                Morph.DataDrivers.Text.IDelimitedTextImportDriver importDriver = null;
                // Both drivers get the same options and token, and the feature flag alone decides
                // which one parses the file.
                if (!Morph.Engine.FeatureFlags.UseLegacyCsvParser) {
                    importDriver = new NewDelimitedTextFileImportDriver(resolvedFilePath, options: options, cancellationToken: loadCancellation.Token);
                }
                else {
                    importDriver = new DelimitedTextImportDriver(resolvedFilePath, options, cancellationToken: loadCancellation.Token);
                }

                var textPreview = string.Empty;
                Morph.FSContracts.Dataset tabularPreviewDataset = null;
                // Both previews are produced inside the delegate and captured by the closure, so
                // they can be read only after the await finishes.
                await TaskUtil.AddCancellationAndRun(() => {
                    textPreview = importDriver.LoadPreview();
                    tabularPreviewDataset = importDriver.LoadPreviewDataset();
                }, loadCancellation.Token);
                // Uses the local source rather than loadCancellation, because a newer call may
                // already have replaced the field; a cancelled token sends these stale results to
                // the OperationCanceledException handler instead of the UI.
                source.Token.ThrowIfCancellationRequested();

                // Update UI controls
                statusText.Text = textPreview;
                dataGrid.qhs(tabularPreviewDataset);
                dataGrid.qer();
            }
            catch (OperationCanceledException) {
                // not problem, old cancelled job who cares
            }
            catch (Exception ex) {
                // Any other failure is shown with its exception message, and ShowMessage also
                // cancels this call's own source.
                ShowMessage(string.Format(Localizer.Localize("Cannot load file content preview. {0}"), ex.Message));
            }
            finally {
                // The wait cursor is cleared only if this call never created a source or still
                // owns the current one, so a newer load keeps its cursor until it finishes.
                if (source == null || source == loadCancellation) {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Only signals the token and leaves the field set, so a later call may cancel an already
        /// cancelled source, which has no further effect.
        /// </summary>
        public void CancelLoad() {
            loadCancellation?.Cancel();
        }

        public ColumnCollection TableFontSize {
            get => dataGrid.qge();
            set => dataGrid.qgf(value);
        }
    }
}

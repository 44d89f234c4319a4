using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Threading;
using Morph.Actions;
using Morph.AdvancedOptions;
using Morph.Util;
using Views;

namespace Morph.Controls.Transformations
{
    internal partial class ImportFixedWidthTextActionControl : ActionEditorBase
    {
        private FixedWidthTextImportDriver _driver;
        private ImportFixedWidthTextExtenderControl _ctlExtender = new ImportFixedWidthTextExtenderControl();
        private ImportFixedWidthTextOptionsControl _ctlOptions = new ImportFixedWidthTextOptionsControl();
        private string _prevFullPath = string.Empty;
        private string _saveRemainingSymoblsColumnName = string.Empty;

        public ImportFixedWidthTextActionControl()
        {
            InitializeComponent();
        }

        public ImportFixedWidthTextAction CastedTransformation
        {
            get
            {
                return (ImportFixedWidthTextAction)this.Action;
            }
        }

        public override void ShowPropertiesOverride()
        {
            _ctlOptions.Action = this.Action;
            _ctlOptions.ShowProperties();

            // The settings are cloned, so edits in the panel do not touch the transformation until
            // Apply runs.
            InputFileDefinition = CastedTransformation.InputFileDefinition.Clone();
            // The encoding handler is detached while the stored encoding is loaded, so filling the
            // panel does not rebuild the driver and preview for an intermediate state. It is
            // attached again right after.
            ctlEncoding.RemoveEncodingChangedHandler(ctlEncoding_PropertyChanged);
            Encoding = CastedTransformation.Encoding.Clone();
            ctlEncoding.AddEncodingChangedHandler(ctlEncoding_PropertyChanged);
            Columns = CastedTransformation.Columns.Clone();
            Columns.CollectionChanged += columns_CollectionChanged;
            Columns.PropertyChanged += columns_PropertyChanged;
            // The same detach and reattach pattern keeps the checkbox handlers from firing while
            // the stored values are loaded. They would otherwise refresh the columns and preview
            // before the remaining fields are set.
            chkFirstLineContainsHeaders.Checked -= chkFirstLineContainsHeaders_CheckedUnchecked;
            chkFirstLineContainsHeaders.Unchecked -= chkFirstLineContainsHeaders_CheckedUnchecked;
            FirstLineContainsHeaders = CastedTransformation.FirstLineContainsHeaders;
            chkFirstLineContainsHeaders.Checked += chkFirstLineContainsHeaders_CheckedUnchecked;
            chkFirstLineContainsHeaders.Unchecked += chkFirstLineContainsHeaders_CheckedUnchecked;
            chkPutRemainingSymbolsIntoColumn.Checked -= chkPutRemainingSymbolsIntoColumn_CheckedUnchecked;
            chkPutRemainingSymbolsIntoColumn.Unchecked -= chkPutRemainingSymbolsIntoColumn_CheckedUnchecked;
            PutRemainingSymbolsIntoColumn = CastedTransformation.PutRemainingSymbolsIntoColumn;
            chkPutRemainingSymbolsIntoColumn.Checked += chkPutRemainingSymbolsIntoColumn_CheckedUnchecked;
            chkPutRemainingSymbolsIntoColumn.Unchecked += chkPutRemainingSymbolsIntoColumn_CheckedUnchecked;
            RemainingSymbolsColumnName = CastedTransformation.RemainingSymbolsColumnName;
            // This keeps the name typed by the user, so it can be restored when the header option
            // is turned off again. While headers are used, the name is replaced with the last
            // header.
            _saveRemainingSymoblsColumnName = RemainingSymbolsColumnName;
            // The columns editor switches its view to match the header option before the columns
            // are refreshed and shown.
            ctlColumns.SetAlternateView(FirstLineContainsHeaders);
            ctlColumns.RefreshColumns();
            ShowColumnsAndPreview();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (!this.InputFileDefinition.Equals(CastedTransformation.InputFileDefinition))
            {
                propertyChanges.Add(nameof(ImportFixedWidthTextAction.InputFileDefinition), CastedTransformation.InputFileDefinition, this.InputFileDefinition);
            }
            if (!this.Encoding.Equals(CastedTransformation.Encoding))
            {
                propertyChanges.Add(nameof(ImportFixedWidthTextAction.Encoding), CastedTransformation.Encoding, this.Encoding);
            }
            if (this.FirstLineContainsHeaders != CastedTransformation.FirstLineContainsHeaders)
            {
                propertyChanges.Add(nameof(ImportFixedWidthTextAction.FirstLineContainsHeaders), CastedTransformation.FirstLineContainsHeaders, this.FirstLineContainsHeaders);
            }
            // Columns are compared element by element with FixedWidthColumnComparer, so equal
            // copies count as unchanged.
            if (!this.Columns.SequenceEqual(CastedTransformation.Columns, new FixedWidthColumnComparer()))
            {
                propertyChanges.Add(nameof(ImportFixedWidthTextAction.Columns), CastedTransformation.Columns, this.Columns);
            }
            if (this.PutRemainingSymbolsIntoColumn != CastedTransformation.PutRemainingSymbolsIntoColumn)
            {
                propertyChanges.Add(nameof(ImportFixedWidthTextAction.PutRemainingSymbolsIntoColumn), CastedTransformation.PutRemainingSymbolsIntoColumn, this.PutRemainingSymbolsIntoColumn);
            }
            if (this.RemainingSymbolsColumnName != CastedTransformation.RemainingSymbolsColumnName)
            {
                propertyChanges.Add(nameof(ImportFixedWidthTextAction.RemainingSymbolsColumnName), CastedTransformation.RemainingSymbolsColumnName, this.RemainingSymbolsColumnName);
            }
        }

        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            _ctlOptions.GetPropertyChanges(propertyChanges);
        }

        public override void Apply()
        {
            CastedTransformation.InputFileDefinition = InputFileDefinition;
            CastedTransformation.Encoding = Encoding;
            CastedTransformation.FirstLineContainsHeaders = FirstLineContainsHeaders;
            CastedTransformation.Columns = Columns;
            CastedTransformation.PutRemainingSymbolsIntoColumn = PutRemainingSymbolsIntoColumn;
            CastedTransformation.RemainingSymbolsColumnName = RemainingSymbolsColumnName;

            _ctlOptions.Apply();
        }

        public override bool Validate()
        {
            if (!this.ctlInputFile.ValidateSource())
            {
                return false;
            }
            // At least one column is required unless leftover text goes into its own column. In
            // that case, an empty column list is accepted.
            if (!PutRemainingSymbolsIntoColumn && Columns.IsListNullOrEmpty())
            {
                ctlColumns.FocusAddButton();
                MessageService.ShowError("ASpecifiedListOfColumnsMustBeProvided", null);
                return false;
            }
            // When the leftover column is used, its name must be filled. The check runs against
            // the text box so that focus can be moved to it.
            if (PutRemainingSymbolsIntoColumn)
            {
                if (!DesktopValidationUtil.ValidateRequiredTextBox(txtRemainingSymbolsColumnName, "ASpecifiedRemainingSymbolsColumnNameMustBeProvided", false, null))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool ValidateRelativePath()
        {
            return ctlInputFile.IsRelativePathValid();
        }

        public override bool HasExtender
        {
            get
            {
                return true;
            }
        }

        public override void ShowExtender(bool isExpanded)
        {
            if (isExpanded)
            {
                // Expanding places the preview panel in the extender area and builds a fresh
                // driver before loading data.
                this.Container.GetSideBar().SetCurrentContent(_ctlExtender);
                InitializeDriver();
                ShowPreview();
            }
            else
            {
                _ctlExtender.Clear();
            }
        }

        public override string ShowExtenderText
        {
            get
            {
                return "ShowColumns";
            }
        }

        public override string HideExtenderText
        {
            get
            {
                return "HideColumns";
            }
        }

        public override int ExtenderButtonWidth
        {
            get
            {
                return 110;
            }
        }

        private bool TryGetEncoding()
        {
            TextEncodingType foundEncoding;
            // Detection reads the first file of the definition. The selected encoding changes only
            // when detection succeeds, so a failed guess keeps the current choice.
            bool foundFromFile = Morph.DataDrivers.Util.DataDriversUtil.TryGetEncoding(this.ctlInputFile.GetSafeFirstFile(), out foundEncoding);
            if (foundFromFile)
            {
                ctlEncoding.SetSelectedEncodingType(foundEncoding);
            }
            return foundFromFile;
        }

        private InputFileDefinition InputFileDefinition
        {
            get
            {
                return ctlInputFile.GetDefinition();
            }
            set
            {
                ctlInputFile.SetDefinition(value);
            }
        }

        private TextEncoding Encoding
        {
            get
            {
                return ctlEncoding.GetEncoding();
            }
            set
            {
                ctlEncoding.SetEncoding(value);
            }
        }

        private bool FirstLineContainsHeaders
        {
            get
            {
                // IsChecked is nullable. Reading Value requires the checkbox to hold true or
                // false, and a null state would throw.
                return chkFirstLineContainsHeaders.IsChecked.Value;
            }
            set
            {
                chkFirstLineContainsHeaders.IsChecked = value;
            }
        }

        private FixedWidthColumnCollection Columns
        {
            get
            {
                return this.ctlColumns.GetColumns();
            }
            set
            {
                this.ctlColumns.SetColumns(value);
                // The preview panel receives the collection read back from the columns editor
                // after it was set.
                this._ctlExtender.Columns = Columns;
            }
        }

        private bool PutRemainingSymbolsIntoColumn
        {
            get
            {
                return chkPutRemainingSymbolsIntoColumn.IsChecked.Value;
            }
            set
            {
                chkPutRemainingSymbolsIntoColumn.IsChecked = value;
            }
        }

        private string RemainingSymbolsColumnName
        {
            get
            {
                return txtRemainingSymbolsColumnName.Text;
            }
            set
            {
                txtRemainingSymbolsColumnName.Text = value;
            }
        }

        #region Events

        private void columns_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ctlColumns.UpdateEmptyState();
            // Adding or removing columns changes the parameter layout, so the container fits its
            // height to the editor again before the preview is rebuilt.
            this.Container.Resize();
            ShowColumnsAndPreview();
            RaisePropertyChanged(EventArgs.Empty);
        }

        private void columns_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change to StaysFixed does not affect the preview and skips the rebuild, but it is
            // still reported as a change.
            if(e.PropertyName != "StaysFixed")
            {
                ShowColumnsAndPreview();
            }
            RaisePropertyChanged(EventArgs.Empty);
        }

        private void ctlInputFile_PropertyChanged(object sender, EventArgs e)
        {
            string newFullPath = this.ctlInputFile.GetSafeFirstFile();
            // The comparison ignores case. Encoding detection and the preview rerun only when the
            // first file path really changes, so a manual encoding choice survives edits that keep
            // the same file.
            if (!StringUtil.AreStringsEqualCaseInsensitive(_prevFullPath, newFullPath))
            {
                TryGetEncoding();
                ShowColumnsAndPreview();
            }
            // The path is recorded every time, so the next change is compared against the latest
            // value.
            _prevFullPath = newFullPath;
        }

        private void ctlInputFile_LayoutChanged(object sender, EventArgs e)
        {
            this.Container.Resize();
        }

        private void ctlEncoding_PropertyChanged(object sender, EventArgs e)
        {
            ShowColumnsAndPreview();
        }

        private void numSkip_ValueOrTypeChanged(object sender, EventArgs e)
        {
            ShowColumnsAndPreview();
        }

        private void chkFirstLineContainsHeaders_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            ctlColumns.SetAlternateView(FirstLineContainsHeaders);
            ctlColumns.RefreshColumns();
            ShowColumnsAndPreview();

        }

        private void ctlColumns_ColumnRemoving(object sender, ObjectEventArgs<FixedWidthColumn> e)
        {
            // The split position is adjusted only while the preview panel is shown.
            if (this.Container.GetSideBar().GetCurrentContent() == null)
            {
                return;
            }

            // Removing a column shifts the preview split position. For example, with a split at 3,
            // removing the column at index 1 moves the split to 2. Removing index 3 clears the
            // split to -1, and removing index 5 leaves it unchanged.
            int removingIndex = Columns.IndexOf(e.Object);
            if (removingIndex == _ctlExtender.SelectedColumn)
            {
                _ctlExtender.SelectedColumn = -1;
            }
            else if (removingIndex < _ctlExtender.SelectedColumn)
            {
                _ctlExtender.SelectedColumn = _ctlExtender.SelectedColumn - 1;
            }
        }

        private void ctlColumns_HandleNameChangeRequest(object sender, EventArgs e)
        {
            ShowColumnsAndPreview();
        }

        private void chkPutRemainingSymbolsIntoColumn_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (!PutRemainingSymbolsIntoColumn)
            {
                // Turning the option off clears the name, so a hidden, stale name is not applied
                // or reported as a change.
                RemainingSymbolsColumnName = string.Empty;
            }

            ShowColumnsAndPreview();
            // Switching the leftover column on or off changes the output layout (the name box shows
            // or hides), so the container fits its height to the editor again after the preview.
            this.Container.Resize();
        }

        private void txtRemainingSymbolsColumnName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the name box rebuilds the driver and preview without recalculating the
            // names. This keeps the typed text from being overwritten on blur.
            InitializeDriver();
            ShowPreview();
        }

        private void txtRemainingSymbolsColumnName_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Return applies the typed name and also recalculates the column names.
            if (e.Key == Key.Return)
            {
                ShowColumnsAndPreview();
            }
        }

        private void txtRemainingSymbolsColumnName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The name is remembered only while headers are off. With headers on,
            // ShowCalculatedColumnNames overwrites the text with the last header, and that value
            // must not replace the user's own name.
            if (!FirstLineContainsHeaders)
            {
                _saveRemainingSymoblsColumnName = RemainingSymbolsColumnName;
            }
        }

        private void btnOptions_Click(object sender, RoutedEventArgs e)
        {
            if (AdvancedOptionsDialog.ShowDialog(_ctlOptions, string.Empty, Window.GetWindow(this)))
            {
                NamedItemCollection propertyChanges = new NamedItemCollection();
                _ctlOptions.GetPropertyChanges(propertyChanges);
                if (propertyChanges.HasItems())
                {
                    // The columns and preview are rebuilt only when the options dialog was
                    // confirmed and actually produced changes.
                    ShowColumnsAndPreview();
                    RaisePropertyChanged(EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Logic

        private void ShowColumnsAndPreview()
        {
            InitializeDriver();
            ShowCalculatedColumnNames();
            ShowPreview();
        }

        private void ShowCalculatedColumnNames()
        {
            WpfUtil.SetVisibility(PutRemainingSymbolsIntoColumn, this.txtRemainingSymbolsColumnName, this.tbRemainingSymbolsColumnName);
            // The name box is editable only when the header line does not supply the name.
            txtRemainingSymbolsColumnName.IsEnabled = PutRemainingSymbolsIntoColumn && !FirstLineContainsHeaders;
            if (_driver == null)
            {
                return;
            }
            try
            {
                if (this.FirstLineContainsHeaders)
                {
                    // With headers on, the header line supplies the column texts. When leftover
                    // text has its own column, the last header names it.
                    List<string> headers = _driver.GetColumnNames();
                    ctlColumns.PopulateColumnTexts(headers, PutRemainingSymbolsIntoColumn);
                    // An empty header list leaves the current name untouched.
                    if (PutRemainingSymbolsIntoColumn && !headers.IsListNullOrEmpty())
                    {
                        RemainingSymbolsColumnName = headers.Last();
                    }
                }
                else
                {
                    RemainingSymbolsColumnName = _saveRemainingSymoblsColumnName;
                }
            }
            catch (Exception ex)
            {
                // Failures while reading headers are shown in the preview panel instead of being
                // raised.
                _ctlExtender.ShowError("ErrorDuringCalculatingPreview" + ex.Message);
            }
        }

        private void ShowPreview()
        {
            if (_driver == null)
            {
                return;
            }
            try
            {
                // Both preview loads run inside the try, so a failure in either is shown as an
                // error and not raised.
                _ctlExtender.ShowPreview(_driver.LoadPreview(), _driver.LoadPreviewDataset());
            }
            catch (Exception ex)
            {
                _ctlExtender.ShowError("ErrorDuringCalculatingPreview" + ex.Message);
            }
        }

        private void InitializeDriver()
        {
            try
            {
                // The driver is cleared first, so any early return or exception leaves it null.
                // ShowCalculatedColumnNames and ShowPreview then skip their work instead of using
                // a driver built for stale settings.
                _driver = null;

                string firstFullPath = this.ctlInputFile.GetSafeFirstFile();
                if (string.IsNullOrEmpty(firstFullPath))
                {
                    if (InputFileDefinition.HasFiles(GetProject(), GetProject().Parameters))
                    {
                        _ctlExtender.ShowError("InvalidFile");
                    }
                    else
                    {
                        _ctlExtender.ShowError("NoInputFile");
                    }
                    return;
                }

                // A missing skip-lines count is raised as an exception. The catch below turns it
                // into an error shown in the preview panel, and the driver stays null.
                int? skipFirstLinesNumber = _ctlOptions.SkipLines.GetIntValue(GetProject().Parameters);
                if (skipFirstLinesNumber == null)
                {
                    throw new Exception("AValidNumberOfSkippingFirstLinesIsReq");
                }

                int? previewPercent = _ctlOptions.MaxLines.GetIntValue(GetProject().Parameters);
                // Out-of-range preview percentages fall back to the full file. For example, null,
                // 0 or 150 becomes 100, while 40 stays 40.
                if (previewPercent == null || previewPercent == 0 || previewPercent > 100)
                {
                    previewPercent = 100;
                }

                FixedWidthTextImportDriverOptions driverOptions = new FixedWidthTextImportDriverOptions(
                    this.Encoding.ToEncoding(false),
                    _ctlOptions.DecimalSeparator,
                    _ctlOptions.ThousandSeparator,
                    skipFirstLinesNumber.Value,
                    previewPercent,
                    _ctlOptions.NumericValuesTreatmentOption,
                    this.FirstLineContainsHeaders,
                    this.Columns,
                    this.PutRemainingSymbolsIntoColumn,
                    this.RemainingSymbolsColumnName);
                // No cancellation token is passed, so building the preview driver cannot be
                // cancelled from here.
                _driver = new FixedWidthTextImportDriver(firstFullPath, driverOptions, CancellationToken.None);
            }
            catch (Exception ex)
            {
                _ctlExtender.ShowError("ErrorDuringCalculatingPreview" + ex.Message);
            }
        }

        #endregion
    }
}

/*
 * Edits an ImportDelimitedTextAction through WPF child controls. ShowPropertiesOverride loads the
 * action's settings into the controls, and GetPropertyChangesOverride records each setting that
 * now differs as a name with its old and new value. Apply writes every setting back, then lets the
 * advanced options control apply its own settings. Changes to file, encoding, separator, decimal
 * separator, skip count, header flag or column mode re-read the column names from the first input
 * file and refresh the side-bar preview. The options control is shared by the Options dialog, the
 * preview and the column read.
 */
namespace Morph.Controls.Transformations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
#pragma warning disable IDE0005
    using CSContracts;
    using CSContracts.Actions;
    using CSContracts.Util;
    using DataDrivers;
    using DataDrivers.Text;
    using DataDrivers.Util;
    using Morph.Actions;
    using Morph.AdvancedOptions;
    using Views;

    /// <summary>
    /// Used to import delimited text files.
    /// </summary>
    internal partial class ImportDelimitedTextActionControl : ActionEditorBase
    {
        /// <summary>
        /// Last file path seen by ctlInputFile_PropertyChanged. It starts as null and is compared
        /// case-insensitively, so a change that keeps the same file neither re-detects the encoding
        /// nor reloads the columns.
        /// </summary>
        private string _prevFullPath;

        /// <summary>
        /// Created once with the editor and reused: each time the extender is expanded, this same
        /// instance is placed in the side bar.
        /// </summary>
        private DelimitedTextPreview _ctlPreview = new DelimitedTextPreview();

        /// <summary>
        /// Holds the advanced options. Its MaxLines, IgnoreQuoting and ShowParsingErrors feed the
        /// preview, and IgnoreQuoting also feeds the column read in ShowColumns.
        /// </summary>
        private ImportDelimitedTextOptionsControl _ctlOptions = new ImportDelimitedTextOptionsControl();

        public ImportDelimitedTextActionControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Casts the base Action. The cast throws InvalidCastException if an action of another type
        /// is set.
        /// </summary>
        public ImportDelimitedTextAction CastedTransformation
        {
            get { return (ImportDelimitedTextAction)this.Action; }
        }

        public override void ShowPropertiesOverride()
        {
            // The action's values are cloned before they go into the controls, so the controls
            // never hold the action's own instances, and those instances stay the baseline for
            // GetPropertyChangesOverride.
            this.InputFileDefinition = this.CastedTransformation.InputFileDefinition.Clone();
            // The three change handlers are detached while encoding, separator and decimal
            // separator are loaded, so loading does not trigger a column read for each value. They
            // are reattached once all three are set, and ShowColumns then runs once below.
            this.ctlEncoding.RemoveEncodingChangedHandler(this.ctlEncoding_PropertyChanged);
            this.ctlSeparator.ValueChanged -= this.ctlSeparator_PropertyChanged;
            this.cboDecimalSeparator.SelectionChanged -= this.cboDecimalSeparator_SelectionChanged;
            this.Encoding = this.CastedTransformation.Encoding.Clone();
            // The excluded separator types are set before the separator value, so the stored
            // separator is loaded under the restricted list. The type this editor hid
            // (MultipleColumns) is no separator type of the built TextSeparatorType, so none is
            // hidden.
            this.ctlSeparator.SetSeparatorTypes(new TextSeparatorType[0]);
            this.Separator = this.CastedTransformation.Separator.Clone();
            this.cboDecimalSeparator.Initialize(this.CastedTransformation.DecimalSeparator);
            this.ctlEncoding.AddEncodingChangedHandler(this.ctlEncoding_PropertyChanged);
            this.ctlSeparator.ValueChanged += this.ctlSeparator_PropertyChanged;
            this.cboDecimalSeparator.SelectionChanged += this.cboDecimalSeparator_SelectionChanged;
            this.SkipLines = this.CastedTransformation.SkipLines.Clone();
            this.ColumnsDontHaveHeaders = this.CastedTransformation.ColumnsDontHaveHeaders;
            this.LoadAllColumns = this.CastedTransformation.LoadAllColumns;
            // Reads the column list with every value loaded; its bool result is not used here. The
            // same-separator label is then set from the loaded separators.
            this.ShowColumns();
            this.SetVisibilityOfControls();
            // The options dialog is initialised from the same action and loads its settings here.
            // Its changes are reported through GetPropertyChanges and saved in Apply.
            this._ctlOptions.Action = this.Action;
            this._ctlOptions.ShowProperties();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Reference-type settings are compared with Equals and enum or bool settings with !=.
            // Each difference is added as property name, action value (old), control value (new).
            if (!this.InputFileDefinition.Equals(this.CastedTransformation.InputFileDefinition))
            {
                propertyChanges.Add(nameof(ImportDelimitedTextAction.InputFileDefinition), this.CastedTransformation.InputFileDefinition, this.InputFileDefinition);
            }

            if (!this.Encoding.Equals(this.CastedTransformation.Encoding))
            {
                propertyChanges.Add(nameof(ImportDelimitedTextAction.Encoding), this.CastedTransformation.Encoding, this.Encoding);
            }

            if (!this.Separator.Equals(this.CastedTransformation.Separator))
            {
                propertyChanges.Add(nameof(ImportDelimitedTextAction.Separator), this.CastedTransformation.Separator, this.Separator);
            }

            if (this.DecimalSeparator != this.CastedTransformation.DecimalSeparator)
            {
                propertyChanges.Add(nameof(ImportDelimitedTextAction.DecimalSeparator), this.CastedTransformation.DecimalSeparator, this.DecimalSeparator);
            }

            if (!this.SkipLines.Equals(this.CastedTransformation.SkipLines))
            {
                propertyChanges.Add(nameof(ImportDelimitedTextAction.SkipLines), this.CastedTransformation.SkipLines, this.SkipLines);
            }

            if (this.ColumnsDontHaveHeaders != this.CastedTransformation.ColumnsDontHaveHeaders)
            {
                propertyChanges.Add(nameof(ImportDelimitedTextAction.ColumnsDontHaveHeaders), this.CastedTransformation.ColumnsDontHaveHeaders, this.ColumnsDontHaveHeaders);
            }

            if (this.LoadAllColumns != this.CastedTransformation.LoadAllColumns)
            {
                propertyChanges.Add(nameof(ImportDelimitedTextAction.LoadAllColumns), this.CastedTransformation.LoadAllColumns, this.LoadAllColumns);
            }

            // Column names count only once ctlColumns reports initialized items. They are compared
            // with CollectionUtil.AreSetsEqual, and the new value is a StringCollection copied
            // from the current selection.
            if (this.ctlColumns.AreItemsInitialized && !CollectionUtil.AreSetsEqual<string>(this.CastedTransformation.ColumnNames, this.ctlColumns.SelectedItems, null))
            {
                propertyChanges.Add(nameof(ImportDelimitedTextAction.ColumnNames), this.CastedTransformation.ColumnNames, new StringCollection(this.ctlColumns.SelectedItems));
            }
        }

        /// <summary>
        /// This overload collects changes to the advanced options into a separate
        /// NamedItemCollection by delegating to the options control.
        /// </summary>
        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            this._ctlOptions.GetPropertyChanges(propertyChanges);
        }

        public override void Apply()
        {
            this.CastedTransformation.InputFileDefinition = this.InputFileDefinition;
            this.CastedTransformation.Encoding = this.Encoding;
            this.CastedTransformation.Separator = this.Separator;
            this.CastedTransformation.DecimalSeparator = this.DecimalSeparator;
            this.CastedTransformation.SkipLines = this.SkipLines;
            this.CastedTransformation.ColumnsDontHaveHeaders = this.ColumnsDontHaveHeaders;
            this.CastedTransformation.LoadAllColumns = this.LoadAllColumns;

            // Column names are copied from the current selection into a new StringCollection; the
            // options control then writes its own settings to the same action.
            this.CastedTransformation.ColumnNames = new StringCollection(this.ctlColumns.SelectedItems);
            this._ctlOptions.Apply();
        }

        public override bool Validate()
        {
            // Checks run in order: file source, separator, skip lines, column selection. The first
            // failure returns false, and the later checks are not run.
            if (!this.ctlInputFile.ValidateSource())
            {
                return false;
            }

            if (!this.ctlSeparator.Validate(null))
            {
                return false;
            }

            // Validate is called with the property name to check numSkip. A false result stops
            // validation before the column check.
            if (!this.numSkip.Validate("SkipLines", null))
            {
                return false;
            }

            // The column selection is checked only in the chosen-columns mode; when LoadAllColumns
            // is set, the selection is not validated.
            if (!this.LoadAllColumns && !this.ctlColumns.Validate())
            {
                return false;
            }

            return true;
        }

        public override bool ValidateRelativePath()
        {
            return this.ctlInputFile.IsRelativePathValid();
        }

        /// <summary>
        /// Returning true enables the side-bar extender. Its button uses the show and hide texts
        /// and the width defined below.
        /// </summary>
        public override bool HasExtender
        {
            get { return true; }
        }

        public override void ShowExtender(bool isExpanded)
        {
            // Expanding puts the preview in the side bar and loads it. Collapsing only clears the
            // preview's message.
            if (isExpanded)
            {
                this.Container.GetSideBar().SetCurrentContent(this._ctlPreview);
                this.ShowPreview();
            }
            else
            {
                this._ctlPreview.ShowMessage(string.Empty);
            }
        }

        public override string ShowExtenderText
        {
            get { return "Show column values"; }
        }

        public override string HideExtenderText
        {
            get { return "Hide column values"; }
        }

        public override int ExtenderButtonWidth
        {
            get { return 110; }
        }

        /// <summary>
        /// Each get asks ctlInputFile for its definition again, so callers always see the control's
        /// current state rather than a cached copy.
        /// </summary>
        private InputFileDefinition InputFileDefinition
        {
            get { return this.ctlInputFile.GetDefinition(); }
            set { this.ctlInputFile.SetDefinition(value); }
        }

        private TextEncoding Encoding
        {
            get { return this.ctlEncoding.GetEncoding(); }
            set { this.ctlEncoding.SetEncoding(value); }
        }

        private TextSeparator Separator
        {
            get { return this.ctlSeparator.TextSeparator; }
            set { this.ctlSeparator.TextSeparator = value; }
        }

        /// <summary>
        /// Read-only. The combo box is filled through cboDecimalSeparator.Initialize in
        /// ShowPropertiesOverride.
        /// </summary>
        private DecimalSeparator DecimalSeparator
        {
            get { return this.cboDecimalSeparator.SelectedEnumValue<DecimalSeparator>(); }
        }

        private TypifiedNumber SkipLines
        {
            get { return this.numSkip.TypifiedNumber; }
            set { this.numSkip.TypifiedNumber = value; }
        }

        private bool ColumnsDontHaveHeaders
        {
            // IsChecked is a nullable bool, so .Value throws InvalidOperationException if the box
            // is ever in its indeterminate (null) state.
            get { return this.chkColumnsDontHaveHeaders.IsChecked.Value; }
            set { this.chkColumnsDontHaveHeaders.IsChecked = value; }
        }

        private bool LoadAllColumns
        {
            // Index 0 means all columns and index 1 means chosen columns. For example, setting
            // LoadAllColumns to false selects index 1, and the getter then returns false.
            get { return this.rsColumns.SelectedIndex == 0; }
            set { this.rsColumns.SelectedIndex = value ? 0 : 1; }
        }

        private void SetVisibilityOfControls()
        {
            // lblSameSeparator is shown only when the field separator's text equals the text of
            // the decimal separator, so the user sees that both would split on the same character.
            Morph.CSContracts.Util.WpfUtil.SetVisibility(this.Separator.ToString() == TextUtil.DecimalSeparatorToString(this.DecimalSeparator), this.lblSameSeparator);
            this.Container.Resize();
        }

        private void ShowColumnsAndPreview()
        {
            // The preview message is cleared and the columns are re-read before the preview loads,
            // so the preview uses the refreshed column selection.
            this._ctlPreview.ShowMessage(string.Empty);
            this.ShowColumns();
            this.ShowPreview();
            this.Container.Resize();
        }

        /// <summary>
        /// Returns false when no file is defined or reading fails. Returns true when LoadAllColumns
        /// makes the list unnecessary, or when the read completes, even if it found no columns.
        /// </summary>
        private bool ShowColumns()
        {
            this.ctlColumns.Clear();

            try
            {
                // Without an input file, both the message label and the column list are hidden.
                if (this.InputFileDefinition.IsEmpty)
                {
                    Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.lblNoColumns, this.ctlColumns);
                    return false;
                }

                if (this.LoadAllColumns)
                {
                    Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.lblNoColumns, this.ctlColumns);
                    return true;
                }

                // Only the first file of the definition is read for column names.
                string filepath = this.ctlInputFile.GetFirstFile2();

                // SkipLines may be resolved through the project's parameters. A null number, or
                // one that resolves to no value, throws; the catch then shows the message in the
                // label.
                int? skip = this.SkipLines == null ? null : this.SkipLines.GetIntValue(this.GetProject().Parameters);
                if (!skip.HasValue)
                {
                    throw new Exception("The SkipLines cannot be empty.");
                }

                // An invalid separator throws here, so the user sees the separator error instead
                // of a column list.
                this.ctlSeparator.ThrowIfInvalid();
                // The thousand separator comes from the action itself, because this editor has no
                // control for it.
                var driverOptions = Morph.DataDrivers.Text.DelimitedTextImportDriverOptions.CreateForColumnsList(
                    this.Separator,
                    this.DecimalSeparator,
                    this.CastedTransformation.ThousandSeparator,
                    this.Encoding,
                    skip.Value,
                    this._ctlOptions.IgnoreQuoting,
                    this.ColumnsDontHaveHeaders);

                // The read runs synchronously and cannot be cancelled, so a large or slow file
                // holds up the calling event handler.
                List<string> columnNames = new Morph.DataDrivers.Text.NewDelimitedTextFileImportDriver(filepath, driverOptions, CancellationToken.None).GetColumnNames();

                // A null or empty result switches the list to limited mode with no available
                // names. The action's stored names are still passed in, so the saved selection is
                // kept.
                if (CollectionUtil.IsListNullOrEmpty(columnNames))
                {
                    this.lblNoColumns.Text = "[Unable to distinguish the individual columns until the file is bigger.]";
                    Morph.CSContracts.Util.WpfUtil.SetVisibility(true, this.lblNoColumns, this.ctlColumns);
                    this.ctlColumns.LimitedMode = true;
                    this.ctlColumns.Initialize(null, this.CastedTransformation.ColumnNames, false);
                }
                else
                {
                    this.lblNoColumns.Visibility = Visibility.Collapsed;
                    this.ctlColumns.Visibility = Visibility.Visible;
                    this.ctlColumns.LimitedMode = false;
                    this.ctlColumns.Initialize(columnNames, this.CastedTransformation.ColumnNames, false);
                }

                return true;
            }
            catch (Exception exc)
            {
                // The exception text is added to the label and ends with a period. For example, a
                // message "Bad quote" becomes "... parses correctly. Bad quote.]", and a message
                // that already ends with "." is left unchanged.
                this.lblNoColumns.Text = string.Format("[Unable to distinguish the individual columns until the file parses correctly. {0}]", Morph.CSContracts.Util.StringUtil.AppendIfNotEndsWith(exc.Message, "."));
                Morph.CSContracts.Util.WpfUtil.SetVisibility(true, this.lblNoColumns, this.ctlColumns);
                this.ctlColumns.LimitedMode = true;
                this.ctlColumns.Initialize(null, this.CastedTransformation.ColumnNames, false);
                return false;
            }
            finally
            {
                // Runs on every path, including the early returns and the catch, so the container
                // always resizes after the visibility changes.
                this.Container.Resize();
            }
        }

        private void ShowPreview()
        {
            // While the extender is collapsed, a refresh does not read the file. ShowExtender
            // calls ShowPreview again when the extender is expanded.
            if (this.Container.GetSideBar().IsExtenderShown())
            {
                // The preview gets the editor's unsaved values, the action's thousand separator
                // and three advanced options, so it shows what Apply would save.
                this._ctlPreview.LoadPreview(this.GetProject(), this.InputFileDefinition, this.Separator, this.DecimalSeparator, this.CastedTransformation.ThousandSeparator, this.Encoding, this.Encoding.CodePage, this.SkipLines, this._ctlOptions.MaxLines, this._ctlOptions.IgnoreQuoting, this._ctlOptions.ShowParsingErrors, this.ColumnsDontHaveHeaders, this.LoadAllColumns, this.ctlColumns.SelectedItems);
            }
        }

        /// <summary>
        /// Sets the encoding selection only when detection from the first file succeeds; otherwise
        /// the current selection stays. Returns whether detection succeeded.
        /// </summary>
        private bool TryGetEncoding()
        {
            TextEncodingType encodingType;
            bool wasAbleToDetect = DataDriversUtil.TryGetEncoding(this.ctlInputFile.GetSafeFirstFile(), out encodingType);
            if (wasAbleToDetect)
            {
                this.ctlEncoding.SetSelectedEncodingType(encodingType);
            }
            return wasAbleToDetect;
        }

        private void ctlInputFile_PropertyChanged(object sender, EventArgs e)
        {
            string filepath = this.ctlInputFile.GetSafeFirstFile();
            // A new path re-detects the encoding and reloads. For example, changing "data.csv" to
            // "DATA.CSV" counts as the same file and reloads nothing.
            if (!StringUtil.AreStringsEqualCaseInsensitive(this._prevFullPath, filepath))
            {
                this.TryGetEncoding();
                this.ShowColumnsAndPreview();
            }

            // Stored on every call, so the next change is compared with this path.
            this._prevFullPath = filepath;
        }

        private void ctlInputFile_LayoutChanged(object sender, EventArgs e)
        {
            this.Container.Resize();
        }

        private void ctlEncoding_PropertyChanged(object sender, EventArgs e)
        {
            this.ShowColumnsAndPreview();
        }

        /// <summary>
        /// The separator affects both the same-separator label and how lines split, so both are
        /// refreshed.
        /// </summary>
        private void ctlSeparator_PropertyChanged(object sender, EventArgs e)
        {
            this.SetVisibilityOfControls();
            this.ShowColumnsAndPreview();
        }

        private void cboDecimalSeparator_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.SetVisibilityOfControls();
            this.ShowColumnsAndPreview();
        }

        private void numSkip_ValueOrTypeChanged(object sender, EventArgs e)
        {
            this.ShowColumnsAndPreview();
        }

        private void chkColumnsDontHaveHeaders_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            this.ShowColumnsAndPreview();
        }

        private void rsColumns_SelectionChanged(object sender, ConnectorErrorEventArgs e)
        {
            this.ShowColumnsAndPreview();
        }

        /// <summary>
        /// A selection change only reloads the preview; the available column names do not depend on
        /// which ones are selected.
        /// </summary>
        private void ctlColumns_SelectionChanged(object sender, EventArgs e)
        {
            this.ShowPreview();
        }

        private void btnOptions_Click(object sender, RoutedEventArgs e)
        {
            // Changes are examined only when the options dialog returns true.
            if (AdvancedOptionsDialog.ShowDialog(this._ctlOptions, string.Empty, Window.GetWindow(this)))
            {
                // Changes from the dialog are gathered into a fresh collection. PropertyChanged is
                // raised only if the collection has at least one change.
                NamedItemCollection propertyChanges = new NamedItemCollection();
                this._ctlOptions.GetPropertyChanges(propertyChanges);
                if (propertyChanges.HasItems())
                {
                    this.RaisePropertyChanged(EventArgs.Empty);
                }

                // Among the options only an IgnoreQuoting change affects how columns are split
                // (the column read takes it), so only it re-reads the column list. Other option
                // changes just mark the action as changed.
                if (propertyChanges.SelectNames().Contains(nameof(ImportDelimitedTextAction.IgnoreQuoting)))
                {
                    this.ShowColumnsAndPreview();
                }
            }
        }
    }
}

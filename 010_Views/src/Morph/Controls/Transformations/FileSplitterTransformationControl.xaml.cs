/*
 * Edits a file-splitting action through WPF child controls, which hold all working values, since
 * each private property below reads and writes a control directly. ShowPropertiesOverride loads
 * the action's settings into the controls, GetPropertyChangesOverride lists which ones differ from
 * the action, and Apply writes them back. A mode choice picks between splitting by row count,
 * which uses ChunkSize, and splitting by column value, which uses a column name and a separator.
 * Only the active mode's settings are compared, validated and applied. In column mode, edits to
 * the file, encoding, separator or skip count reload the column list from the file through
 * FileSplitterDriver.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers;
using Morph.DataDrivers.FileSplitter;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for FileSplitterActionControl.xaml
    /// </summary>
    internal partial class FileSplitterActionControl : ActionEditorBase
    {
        public FileSplitterActionControl()
        {
            InitializeComponent();

            // The open button of the file picker is set up on Loaded, after InitializeComponent
            // has created ctlFileName, using the project, module and first input.
            this.Loaded += control_Loaded;
        }

        private void control_Loaded(object sender, EventArgs e)
        {
            this.ctlFileName.ShowOpenButton(UiStrings.FileExplorer, this.GetProject(), this.GetModule(), this.GetFirstInput(), null);
        }

        /// <summary>
        /// Last resolved input path. It starts empty, so the first non-empty path counts as a
        /// change and triggers encoding detection and a column reload.
        /// </summary>
        private string _prevFullPath = string.Empty;

        /// <summary>
        /// Direct cast, so an Action of any other type throws InvalidCastException on first use.
        /// </summary>
        public Morph.CSContracts.Actions.FileSplitterAction CastedTransformation => (Morph.CSContracts.Actions.FileSplitterAction)(this.Action);

        public override void ShowPropertiesOverride()
        {
            // Controls receive Clone() results, and GetPropertyChangesOverride later compares the
            // controls against the action's own values to detect edits.
            FileName = CastedTransformation.FileName.Clone();
            OutputFolderPath = CastedTransformation.OutputFolderPath.Clone();

            // The encoding handler is detached while the stored value is set, so loading triggers
            // no ShowColumns call of its own. The call at the end of this method covers it.
            ctlEncoding.RemoveEncodingChangedHandler(ctlEncoding_PropertyChanged);
            this.Encoding = CastedTransformation.Encoding.Clone();
            ctlEncoding.AddEncodingChangedHandler(ctlEncoding_PropertyChanged);
            this.SkipLines = CastedTransformation.SkipLines.Clone();
            // The Mode setter toggles panels and, in column mode, already calls ShowColumns, at a
            // point where the separator has not been loaded yet.
            this.Mode = CastedTransformation.Mode;
            this.ChunkSize = CastedTransformation.ChunkSize.Clone();

            // The separator handler is detached for the same reason, and the choice of types is
            // limited to comma before the stored separator is assigned.
            ctlSeparator.ValueChanged -= ctlSeparator_PropertyChanged;
            this.ctlSeparator.SetSeparatorTypes(new TextSeparatorType[] { TextSeparatorType.Comma });
            this.Separator = CastedTransformation.Separator.Clone();
            ctlSeparator.ValueChanged += ctlSeparator_PropertyChanged;

            // Runs last, so the column list reflects the final encoding, skip count and separator
            // together.
            this.ShowColumns();
        }

        /// <summary>
        /// Adds one entry per edited setting, with the old and new value. Settings of the inactive
        /// mode are skipped: for example, a ChunkSize edit made before switching to column mode is
        /// not reported.
        /// </summary>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (!FileName.Equals(this.CastedTransformation.FileName))
            {
                propertyChanges.Add(nameof(FileSplitterAction.FileName), CastedTransformation.FileName, FileName);
            }
            if (!OutputFolderPath.Equals(this.CastedTransformation.OutputFolderPath))
            {
                propertyChanges.Add(nameof(FileSplitterAction.OutputFolderPath), CastedTransformation.OutputFolderPath, OutputFolderPath);
            }
            if (!this.Encoding.Equals(CastedTransformation.Encoding))
            {
                propertyChanges.Add(nameof(FileSplitterAction.Encoding), CastedTransformation.Encoding, this.Encoding);
            }
            if (!SkipLines.Equals(CastedTransformation.SkipLines))
            {
                propertyChanges.Add(nameof(FileSplitterAction.SkipLines), CastedTransformation.SkipLines, SkipLines);
            }
            if (Mode != CastedTransformation.Mode)
            {
                propertyChanges.Add("Mode", CastedTransformation.Mode, Mode);
            }
            if (Mode == Morph.CSContracts.FileSplitterMode.SplitByColumnValue)
            {
                // Plain string comparison, so a null selection and an empty stored name count as
                // different.
                if (ColumnName != this.CastedTransformation.ColumnName)
                {
                    propertyChanges.Add(nameof(FileSplitterAction.ColumnName), CastedTransformation.ColumnName, ColumnName);
                }
                if (!this.Separator.Equals(CastedTransformation.Separator))
                {
                    propertyChanges.Add(nameof(FileSplitterAction.Separator), CastedTransformation.Separator, this.Separator);
                }
            }
            if (Mode == Morph.CSContracts.FileSplitterMode.SplitByRowCount)
            {
                if (!this.ChunkSize.Equals(this.CastedTransformation.ChunkSize))
                {
                    propertyChanges.Add(nameof(FileSplitterAction.ChunkSize), CastedTransformation.ChunkSize, this.ChunkSize);
                }
            }
        }

        /// <summary>
        /// Only the active mode's settings are written. The other mode's ChunkSize, or ColumnName
        /// and Separator, keep whatever the action already held.
        /// </summary>
        public override void Apply()
        {
            CastedTransformation.FileName = FileName;
            CastedTransformation.OutputFolderPath = OutputFolderPath;
            CastedTransformation.Encoding = Encoding;
            CastedTransformation.SkipLines = SkipLines;
            CastedTransformation.Mode = Mode;
            if (Mode == Morph.CSContracts.FileSplitterMode.SplitByRowCount)
            {
                CastedTransformation.ChunkSize = ChunkSize;
            }
            if (Mode == Morph.CSContracts.FileSplitterMode.SplitByColumnValue)
            {
                CastedTransformation.ColumnName = ColumnName;
                CastedTransformation.Separator = Separator;
            }
        }

        /// <summary>
        /// Checks the controls in display order and returns false at the first failure. The
        /// mode-specific controls are checked only for the active mode.
        /// </summary>
        public override bool Validate()
        {
            if (!this.ctlFileName.Validate(null, null))
            {
                return false;
            }
            if (!this.ctlOutputFolderPath.Validate(null, null))
            {
                return false;
            }
            if (!this.numSkip.Validate(UiStrings.SkipRows, null))
            {
                return false;
            }
            if (Mode == Morph.CSContracts.FileSplitterMode.SplitByRowCount &&
                !this.numChunkSize.Validate(UiStrings.ChunkSize, null))
            {
                return false;
            }
            if (Mode == Morph.CSContracts.FileSplitterMode.SplitByColumnValue)
            {
                if (!this.cboColumnName.ValidateSelection(UiStrings.ColumnName, null))
                {
                    return false;
                }
                if (!this.ctlSeparator.Validate(null))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool ValidateRelativePath()
        {
            return this.ctlFileName.ValidateRelativePath();
        }

        /// <summary>
        /// Asks the data driver to detect the file's encoding from the resolved path. On success it
        /// selects that encoding in the control; on failure it leaves the current selection
        /// unchanged.
        /// </summary>
        private bool TryGetEncoding()
        {
            TextEncodingType enc;
            bool suc = Morph.DataDrivers.Util.DataDriversUtil.TryGetEncoding(FileName, this.GetProject(), this.GetModule().Parameters, out enc);
            if (suc)
            {
                ctlEncoding.SetSelectedEncodingType(enc);
            }
            return suc;
        }

        /// <summary>
        /// Returns false when not in column mode or when reading fails, and true when the file was
        /// read, even if it had no columns. The early return happens before the try, so that path
        /// raises no PropertyChanged.
        /// </summary>
        private bool ShowColumns()
        {
            if (Mode != Morph.CSContracts.FileSplitterMode.SplitByColumnValue)
            {
                WpfUtil.SetVisibility(false, this.lblNoColumns);
                return false;
            }
            // The combo is cleared first, so a failed read never leaves columns from an earlier
            // file.
            this.cboColumnName.Clear();

            try
            {
                string fullPath = this.FileName.GetTypifiedPathValue(this.GetProject(), this.GetModule().Parameters, true);
                // A missing skip count, or one that does not resolve to an int against the project
                // parameters, is turned into an exception so the catch shows the invalid-values
                // message.
                int? skip = (this.SkipLines != null ? this.SkipLines.GetIntValue(this.GetProject().Parameters) : null);
                if (skip is null)
                {
                    throw new Exception(UiStrings.InvalidValues);
                }
                // Raises an exception for an invalid separator, which the catch reports in the
                // same way as a file error.
                this.ctlSeparator.ThrowIfInvalid();
                // IgnoreQuoting is taken from the action itself, not from a control, so this
                // editor reads the header with whatever quoting setting is stored.
                List<string> columnNames = FileSplitterDriver.GetColumnNames(
                    fullPath, Separator, Encoding, skip.Value, this.CastedTransformation.IgnoreQuoting, System.Threading.CancellationToken.None);
                if (CollectionUtil.IsListNullOrEmpty(columnNames))
                {
                    this.lblNoColumns.Text = UiStrings.ColumnsNotFound;
                    WpfUtil.SetVisibility(true, this.lblNoColumns);

                    // Every branch initializes the combo with the action's saved ColumnName, not
                    // the cleared current selection.
                    this.cboColumnName.Initialize(null, this.CastedTransformation.ColumnName);
                    return true;

                }
                WpfUtil.SetVisibility(false, this.lblNoColumns);
                this.cboColumnName.Initialize(columnNames, this.CastedTransformation.ColumnName);
                return true;
            }
            catch (Exception ex)
            {
                // The message gets a trailing dot only if it lacks one: "File not found" becomes
                // "File not found.", while "Bad path." stays as it is.
                this.lblNoColumns.Text = string.Format(UiStrings.ColumnRetrievalErrorMessageFormat,
                    ex.Message.AppendIfNotEndsWith(CharConstants.Dot.ToString()));
                WpfUtil.SetVisibility(true, this.lblNoColumns);

                this.cboColumnName.Initialize(null, this.CastedTransformation.ColumnName);
                return false;
            }
            finally
            {
                // Signals a change after every read attempt, whether it succeeded, found nothing
                // or failed.
                RaisePropertyChanged(EventArgs.Empty);
            }
        }

        private void ctlFileName_ValueOrTypeChanged(object sender, EventArgs e)
        {
            // Uses the Safe variant for path resolution, unlike ShowColumns, whose resolution
            // exceptions go to its catch block.
            string newFullPath = this.FileName.SafeGetTypifiedPathValue(this.GetProject(), this.GetModule().Parameters, true);
            // Compared case-insensitively, so a retyped path that differs only in letter case does
            // not reload anything.
            if (!StringUtil.AreStringsEqualCaseInsensitive(this._prevFullPath, newFullPath))
            {
                TryGetEncoding();
                ShowColumns();
            }
            // Stored on every call, so the next comparison is always against the most recent path.
            this._prevFullPath = newFullPath;
        }

        private void ctlEncoding_PropertyChanged(object sender, EventArgs e)
        {
            ShowColumns();
        }

        private void ctlSeparator_PropertyChanged(object sender, EventArgs e)
        {
            ShowColumns();
        }

        private void numSkip_ValueOrTypeChanged(object sender, EventArgs e)
        {
            ShowColumns();
        }

        /// <summary>
        /// Assigning Mode runs the full setter, including the visibility changes and, for column
        /// mode, a column reload.
        /// </summary>
        private void rbModeRowCount_Checked(object sender, RoutedEventArgs e)
        {
            Mode = Morph.CSContracts.FileSplitterMode.SplitByRowCount;
        }

        private void rbModeColumnValue_Checked(object sender, RoutedEventArgs e)
        {
            Mode = Morph.CSContracts.FileSplitterMode.SplitByColumnValue;
        }

        #region Properties

        private TypifiedPath FileName
        {
            get { return ctlFileName.TypifiedPath; }
            set { ctlFileName.TypifiedPath = value; }
        }

        private TypifiedPath OutputFolderPath
        {
            get { return ctlOutputFolderPath.TypifiedPath; }
            set { ctlOutputFolderPath.TypifiedPath = value; }
        }

        private TextEncoding Encoding
        {
            get { return ctlEncoding.GetEncoding(); }
            set { ctlEncoding.SetEncoding(value); }
        }

        private TypifiedNumber SkipLines
        {
            get { return this.numSkip.TypifiedNumber; }
            set { this.numSkip.TypifiedNumber = value; }
        }

        private FileSplitterMode Mode
        {
            get
            {
                // IsChecked is a nullable bool and .Value throws on null. Any state other than row
                // count checked is read as column mode.
                if (this.rbModeRowCount.IsChecked.Value)
                {
                    return Morph.CSContracts.FileSplitterMode.SplitByRowCount;
                }
                return Morph.CSContracts.FileSplitterMode.SplitByColumnValue;
            }
            set
            {
                if (value == Morph.CSContracts.FileSplitterMode.SplitByRowCount)
                {
                    this.rbModeRowCount.IsChecked = true;
                }
                else
                {
                    this.rbModeColumnValue.IsChecked = true;
                }

                // Only the active mode's inputs stay visible, so hidden values are neither
                // validated nor applied.
                WpfUtil.SetVisibility((value == Morph.CSContracts.FileSplitterMode.SplitByRowCount), pnlChunkSize);
                WpfUtil.SetVisibility((value == Morph.CSContracts.FileSplitterMode.SplitByColumnValue), tbColumnName, cboColumnName, tbSeparator, ctlSeparator);

                // In row-count mode the no-columns message is hidden, because ShowColumns returns
                // early there and would not update it.
                if (value == Morph.CSContracts.FileSplitterMode.SplitByRowCount)
                {
                    WpfUtil.SetVisibility(false, this.lblNoColumns);

                }
                if (value == Morph.CSContracts.FileSplitterMode.SplitByColumnValue)
                {
                    ShowColumns();
                }
                RaisePropertyChanged(EventArgs.Empty);
            }
        }

        private TypifiedNumber ChunkSize
        {
            get { return this.numChunkSize.TypifiedNumber; }
            set { this.numChunkSize.TypifiedNumber = value; }
        }

        /// <summary>
        /// The selected value in the combo, or whatever the combo returns when nothing is selected.
        /// </summary>
        public string ColumnName => this.cboColumnName.SelectedValue;

        private TextSeparator Separator
        {
            get { return this.ctlSeparator.TextSeparator; }
            set { this.ctlSeparator.TextSeparator = value; }
        }
    }

    #endregion
}

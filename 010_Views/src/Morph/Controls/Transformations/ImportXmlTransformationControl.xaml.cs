using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Xml;
using Views;
using XmlDocument = Morph.DataDrivers.Xml.XmlDocument;

namespace Morph.Controls.Transformations
{
    // ReSharper disable once RedundantExtendsListEntry
    internal partial class ImportXmlActionControl : ActionEditorBase
    {
        #region Data

        private XmlDocument _xmlDocument;
        private bool _isShowingPathsAndColumns;

        #endregion

        #region Constructors
        /// <summary> Constructs the object
        /// </summary>
        public ImportXmlActionControl()
        {
            InitializeComponent();
        }

        #endregion

        #region ITransformationControl Members
        /// <summary> Gets the underlying transformation
        /// </summary>
        /// <value>Underlying transformation</value>
        public ImportXmlAction CastedTransformation
        {
            get { return (ImportXmlAction)Action; }
        }

        /// <summary>
        /// Shows transformation properties on the design surface
        /// </summary>
        public override async void ShowPropertiesOverride()
        {
            // Check for null input file definition or change of input file definition below since after the first call to ShowProperties (causes 
            // all column names to be written), subsequent calls to ShowProperties can potentially clear all the column names if this if 
            // statement is not here. Note that in the below, using .Equals since == is the same as ReferenceEquals (reference rather than value testing)
            var isInputDefinitionEmptyOrDifferent = InputFileDefinition == null ||
                                                    InputFileDefinition.IsEmpty ||
                                                    !InputFileDefinition.Equals(CastedTransformation.InputFileDefinition);
            // Both flags compare the editor against the transformation, so they must be computed
            // before the assignment below overwrites the editor's input file definition with the
            // saved one.
            var isPathChanged = Path != CastedTransformation.Path.Value;
            var isLoadAllColumnsOrAnyColumnsChanged =
                LoadAllColumns != CastedTransformation.LoadAllColumns ||
                !CollectionUtil.AreSetsEqual<string>(CastedTransformation.ColumnNames, ctlColumns.SelectedItems);

            // The editor works on a clone, so changes made in the panel reach the transformation
            // only through Apply.
            InputFileDefinition = CastedTransformation.InputFileDefinition.Clone();
            LoadAllColumns = CastedTransformation.LoadAllColumns;

            cboDecimalSeparator.Initialize(CastedTransformation.DecimalSeparator);
            cboDtdProcessing.Initialize(CastedTransformation.DtdProcessing);

            // ShowPathsAndColumns awaits background work. If this method runs again during that
            // wait, it does not start a second load on top of the running one.
            if (!_isShowingPathsAndColumns)
            {
                // The cached document was parsed from the file the editor showed, not from the
                // saved one restored above, so the paths are read from the saved file again.
                if (isInputDefinitionEmptyOrDifferent)
                    _xmlDocument = null;
                // A new file or a new path can change both the path list and the columns. When
                // only the column choice differs, reloading the columns is enough.
                if (isInputDefinitionEmptyOrDifferent || isPathChanged)
                    await ShowPathsAndColumns();
                else if (isLoadAllColumnsOrAnyColumnsChanged)
                    await ShowColumns();
            }
        }

        /// <summary>
        /// Sets the initial focus for the control
        /// </summary>
        public override void SetInitialFocus()
        {
            ctlInputFile.Focus();
        }

        /// <summary>
        /// Gets the changes (at the property level) that whould occur if 
        /// the visual layer were committed to the underlying transformation
        /// </summary>
        /// <param name="propertyChanges">Changes</param>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (!InputFileDefinition.Equals(CastedTransformation.InputFileDefinition))
                propertyChanges.Add(nameof(ImportXmlAction.InputFileDefinition), CastedTransformation.InputFileDefinition, InputFileDefinition);

            if (Path != CastedTransformation.Path.Value)
                propertyChanges.Add(nameof(ImportXmlAction.Path), CastedTransformation.Path, new TypifiedText(Path));
            if (DecimalSeparator != CastedTransformation.DecimalSeparator)
                propertyChanges.Add(nameof(ImportXmlAction.DecimalSeparator), CastedTransformation.DecimalSeparator, DecimalSeparator);
            if (DtdProcessing != CastedTransformation.DtdProcessing)
                propertyChanges.Add(nameof(ImportXmlAction.DtdProcessing), CastedTransformation.DtdProcessing, DtdProcessing);

            if (LoadAllColumns != CastedTransformation.LoadAllColumns)
                propertyChanges.Add(nameof(ImportXmlAction.LoadAllColumns), CastedTransformation.LoadAllColumns, LoadAllColumns);
            // Column sets are compared only when the picker reports pending changes. Otherwise no
            // column change is recorded, even if the sets differ.
            if (ctlColumns.AreItemsInitialized)
                if (!CollectionUtil.AreSetsEqual(CastedTransformation.ColumnNames, ctlColumns.SelectedItems))
                    propertyChanges.Add(nameof(ImportXmlAction.ColumnNames), CastedTransformation.ColumnNames,
                        new StringCollection(ctlColumns.SelectedItems));
        }

        /// <summary>
        /// Commits visual layer changes to underlying transformation
        /// </summary>
        public override void Apply()
        {
            CastedTransformation.InputFileDefinition = InputFileDefinition;
            CastedTransformation.Path = new TypifiedText(Path);
            CastedTransformation.DecimalSeparator = DecimalSeparator;
            CastedTransformation.DtdProcessing = DtdProcessing;
            CastedTransformation.LoadAllColumns = LoadAllColumns;
            CastedTransformation.ColumnNames = new StringCollection(ctlColumns.SelectedItems);
        }


        /// <summary>
        /// Validates that input in the visual layer would result in a valid underlying transformation
        /// </summary>
        /// <returns>True if the input is valid, false otherwise</returns>
        public override bool Validate()
        {
            if (!ctlInputFile.ValidateSource())
                return false;
            // Chosen columns are validated only when they are used. With all columns chosen, the
            // picker's content does not matter.
            if (!LoadAllColumns)
                if (!ctlColumns.Validate())
                    return false;
            return true;
        }

        /// <summary>
        /// Validates the relative path of the control if validation is not disabled in the UI. Not all transformations need path validation, but
        /// child classes that do should override this method.
        /// </summary>
        /// <returns>True if valid, false otherwise</returns>
        public override bool ValidateRelativePath()
        {
            return ctlInputFile.IsRelativePathValid();
        }


        /// <summary>
        /// Dispose of the control
        /// </summary>
        public override void Dispose()
        {
            _xmlDocument = null;
            base.Dispose();
        }

        #endregion

        #region Private Methods

        /// <summary> Populate the column-related control
        /// </summary>
        private async Task ShowPathsAndColumns()
        {
            try
            {
                _isShowingPathsAndColumns = true;

                WpfUtil.SetVisibility(false, lblNoPaths);
                // The handler is detached so Initialize does not fire ShowColumns. The combo first
                // holds only the saved path, so that value stays visible while the real list is
                // read.
                cboPath.SelectionChanged -= cboPath_SelectionChanged;
                cboPath.Initialize(new[] {CastedTransformation.Path.Value}, CastedTransformation.Path.Value);
                cboPath.SelectionChanged += cboPath_SelectionChanged;

                var pathList = await GetPaths();

                var isPathListEmpty = CollectionUtil.IsListNullOrEmpty(pathList);
                // When no path is saved, the first path found becomes the default. This writes
                // straight to the transformation, not through Apply.
                if (!CastedTransformation.Path.HasValue && !isPathListEmpty)
                    CastedTransformation.Path = new TypifiedText(pathList[0]);
                // An empty list is only reported when a file is actually named. With no file, an
                // empty list is expected and shows no message.
                var shouldShowNoPaths = !string.IsNullOrWhiteSpace(ctlInputFile.GetSafeFirstFile()) && isPathListEmpty;
                WpfUtil.SetVisibility(shouldShowNoPaths, lblNoPaths);

                cboPath.SelectionChanged -= cboPath_SelectionChanged;
                cboPath.Initialize(pathList, CastedTransformation.Path.Value);
                cboPath.SelectionChanged += cboPath_SelectionChanged;

                // The columns depend on the selected path, so they are read only after the combo
                // holds the final path list.
                await ShowColumns();
            }
            finally
            {
                // The flag is cleared in finally. If an exception left it set, later
                // ShowPropertiesOverride calls would never reload paths or columns.
                _isShowingPathsAndColumns = false;
            }
        }

        /// <summary> Gets the list of paths
        /// </summary>
        /// <returns>List of path strings</returns>
        private async Task<List<string>> GetPaths()
        {
            try
            {
                List<string> result;

                // In these modes the file cannot be read until a folder path is given. The saved
                // path is returned so the combo keeps showing it.
                if (InputFileDefinition.Mode.IsOneOf(InputFileDefinitionMode.MultipleSelect,
                        InputFileDefinitionMode.MultipleSearch) &&
                    !InputFileDefinition.FolderPath.HasValue)
                {
                    lblMsgFile.Text = Constants.StrEnterFileToLoadPaths;
                    WpfUtil.SetVisibility(true, lblMsgFile);
                    result = new List<string> {CastedTransformation.Path.Value};
                }
                else
                {
                    var inputFilePath = ctlInputFile.GetFirstFile2();
                    if (string.IsNullOrWhiteSpace(inputFilePath))
                    {
                        // This would happen if the mode was a multiple-file mode and they were specifying the input file path 
                        // in another transformation
                        WpfUtil.SetVisibility(false, lblMsgFile, tbPath, cboPath, rsColumns, lblNoColumns, ctlColumns);
                        // A null result is treated as empty by the caller, so the "no paths" label
                        // is not shown here, because no file is named.
                        result = null;
                    }
                    else
                    {
                        List<string> list = null;
                        if (!string.IsNullOrEmpty(inputFilePath))
                        {
                            // DtdProcessing reads a WPF combo box. It is captured here on the UI
                            // thread because the lambda below runs on a worker thread.
                            var dtdProcessing = DtdProcessing;
                            // The wait cursor shows while the file is read (after a short delay);
                            // the scope ends on every exit, errors included.
                            using (BusyCursorScope.Begin())
                            {
                                await Task.Run(() =>
                                {
                                    // The parsed document is cached across calls. The input file and
                                    // DTD handlers set it to null, so the next call parses again with
                                    // the current file and settings.
                                    if (_xmlDocument == null)
                                        _xmlDocument = XmlDocument.ReadFile(inputFilePath, dtdProcessing);
                                    list = _xmlDocument.GetPaths();
                                });
                            }
                        }
                        else
                            list = new List<string> {CastedTransformation.Path.Value};

                        WpfUtil.SetVisibility(false, lblMsgFile);
                        WpfUtil.SetVisibility(true, tbPath, cboPath, rsColumns);

                        result = list;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                lblMsgFile.Text = string.Format(Constants.StrFileErrors, ex.Message.AppendIfNotEndsWith(".", false));
                WpfUtil.SetVisibility(true, lblMsgFile);
                WpfUtil.SetVisibility(false, tbPath, cboPath, rsColumns);
                // The saved path is returned so the combo still shows it while the error message
                // is visible.
                return new List<string> {CastedTransformation.Path.Value};
            }
            finally
            {
                // Every branch above changes the visibility of some controls, so the layout is
                // refreshed in all cases, including errors.
                Container?.Resize();
            }
        }

        /// <summary> Populate the column-related control
        /// </summary>
        private async Task ShowColumns()
        {
            // The picker is cleared before the early return, so columns from an earlier file or
            // path never stay on screen.
            ctlColumns.Clear();
            // With no file named, or with all columns chosen, there is no list to pick from, so
            // the picker and its message are hidden.
            if (string.IsNullOrEmpty(ctlInputFile.GetSafeFirstFile()) || LoadAllColumns)
            {
                WpfUtil.SetVisibility(false, lblNoColumns, ctlColumns);
                Container?.Resize();
                return;
            }

            try
            {
                WpfUtil.SetVisibility(false, lblNoColumns);

                // Path reads the combo on the UI thread. It is captured before the worker lambda
                // uses it.
                var path = Path;
                List<string> columns = null;
                // The document is null when no path read has succeeded since the last reset. In
                // that case columns stays null and the branch for no columns is taken.
                if (_xmlDocument != null)
                {
                    using (BusyCursorScope.Begin())
                        await Task.Run(() => columns = _xmlDocument.GetColumnsListForPath(path));
                }

                if (CollectionUtil.IsListNullOrEmpty(columns))
                {
                    lblNoColumns.Text = Constants.StrNoColumnsCheckSelectedPath;
                    WpfUtil.SetVisibility(true, lblNoColumns, ctlColumns);
                    ctlColumns.LimitedMode = true;
                    // The saved column names are still loaded, so the user's earlier choice is not
                    // lost when the file gives no columns for this path.
                    ctlColumns.Initialize(null, CastedTransformation.ColumnNames, false);
                }
                else
                {
                    WpfUtil.SetVisibility(false, lblNoColumns);
                    WpfUtil.SetVisibility(true, ctlColumns);
                    ctlColumns.LimitedMode = false;
                    ctlColumns.Initialize(columns, CastedTransformation.ColumnNames, false);
                }
            }
            catch (Exception ex)
            {
                lblNoColumns.Text = Constants.StrErrorsStart +
                                    ex.Message.AppendIfNotEndsWith(".", false) +
                                    Constants.StrErrorsEnd;
                WpfUtil.SetVisibility(true, lblNoColumns, ctlColumns);
                ctlColumns.LimitedMode = true;
                // On error the saved column names are kept in the picker, the same way as when no
                // columns are found.
                ctlColumns.Initialize(null, CastedTransformation.ColumnNames, false);
            }
            finally
            {
                Container?.Resize();
            }
       }

        #endregion

        #region Event Handlers

        private async void ctlInputFile_PropertyChanged(object sender, EventArgs e)
        {
            if (!isRefreshing)
            {
                // A changed input file makes the cached document stale. Dropping it forces a new
                // parse.
                _xmlDocument = null;
                await ShowPathsAndColumns();
            }
        }

        private void ctlInputFile_LayoutChanged(object sender, EventArgs e)
        {
            Container?.Resize();
        }

        private async void rsColumns_SelectionChanged(object sender, ConnectorErrorEventArgs e)
        {
            if (!isRefreshing)
                await ShowColumns();
        }

        private async void cboPath_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isRefreshing)
                await ShowColumns();
        }

        private async void cboDtdProcessing_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isRefreshing)
            {
                // Recreating the document and showing paths also shows columns
                _xmlDocument = null;
                await ShowPathsAndColumns();
            }
         }
 
        #endregion

        #region Properties

        // ReSharper disable UnusedMember.Local

        /// <summary>
        /// Gets or sets the input file definition
        /// </summary>
        /// <value>The input definition</value>
        private InputFileDefinition InputFileDefinition
        {
            get { return ctlInputFile.GetDefinition(); }
            set { ctlInputFile.SetDefinition(value); }
        }

        public string Path
        {
            get { return cboPath.SelectedValue; }
        }

        private DecimalSeparator DecimalSeparator
        {
            get { return cboDecimalSeparator.SelectedEnumValue<DecimalSeparator>(); }
        }

        private DtdProcessing DtdProcessing
        {
            get { return cboDtdProcessing.SelectedEnumValue<DtdProcessing>(); }
        }

        private bool LoadAllColumns
        {
            // Index 0 means all columns. Any other index, including none selected (-1), counts as
            // chosen columns only.
            get { return rsColumns.SelectedIndex == 0; }
            set { rsColumns.SelectedIndex = value ? 0 : 1; }
        }

        // ReSharper restore UnusedMember.Local

        #endregion
    }
}

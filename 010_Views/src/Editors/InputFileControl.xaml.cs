/*
 * Edits an InputFileDefinition through three modes picked in ModeSelector. Index 0 is a single
 * file (File), index 1 is multiple files (Folder or ApiList), and index 2 takes file paths from a
 * column of the action's first input (Links). SetDefinition stores the definition, takes the
 * filter and extensions from actions that implement IActionWithInputFile, and calls InitPage to
 * fill the controls. User changes are written straight back to the definition, and then
 * PreviewDataRequested is raised. Switching modes shows the matching editors and raises
 * VisibilityChanged. Two flags keep IncludeFilePaths separately for the index 1 and Links modes,
 * so switching back and forth restores each mode's own setting.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Definitions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Windows.Controls.Primitives;
using Morph.Controls;

namespace Editors
{
    internal sealed partial class InputFileControl : UserControl
    {
        /// <summary>
        /// The definition being edited; it stays null until SetDefinition is called, and most
        /// members below dereference it.
        /// </summary>
        private InputFileDefinition _inputFileDefinition;

        /// <summary>
        /// Passed to InputFileDialog when the multiple-file form is opened.
        /// </summary>
        private String _searchExtensions = String.Empty;

        /// <summary>
        /// IncludeFilePaths remembered for the index 1 modes (Folder or ApiList); the next field
        /// holds the value for Links mode.
        /// </summary>
        private Boolean _singleIncludeFilePaths;
        private Boolean _multipleIncludeFilePaths;

        /// <summary>
        /// The index 1 mode to restore when the user picks index 1 again; it starts as Folder until
        /// a definition or the dialog sets it.
        /// </summary>
        private InputFileDefinitionMode _lastMode = InputFileDefinitionMode.Folder;

        public InputFileControl()
        {
            InitializeComponent();

            // Default filter until SetDefinition supplies the action's own filter.
            SetFilter("csv|*.csv|txt|*.txt|All|*.*");
            SetNewParameterName(LanguageManager.Gm(this, LanguageKeys.MESSAGE_FILE_PATH_INDICATION));
            SetIsRequired(true);
        }

        public string GetSearchExtensions()
        {
            return _searchExtensions;
        }

        public void SetSearchExtensions(String v)
        {
            _searchExtensions = v;
        }

        public void ShowOpenDialog(Project p, Module m)
        {
            FilePathEditor.ShowOpenButton(FolderIcons.FilesCsv, p, m);
        }

        private void InitPage()
        {
            // Without a definition or its action there is nothing to show, so the controls are
            // left as they are.
            if (_inputFileDefinition == null || _inputFileDefinition.Action == null)
            {
                return;
            }
            
            // Keeps the definition's current values in the slot for its mode group, so a later
            // mode switch can restore them.
            if (!HelperUtil.IsOneOf(_inputFileDefinition.Mode, InputFileDefinitionMode.File, InputFileDefinitionMode.Links))
            {
                _lastMode = _inputFileDefinition.Mode;
                _singleIncludeFilePaths = _inputFileDefinition.IncludeFilePaths;
            }
            else if (_inputFileDefinition.Mode == InputFileDefinitionMode.Links)
            {
                _multipleIncludeFilePaths = _inputFileDefinition.IncludeFilePaths;
            }

            if (_inputFileDefinition.Mode == InputFileDefinitionMode.File)
            {
                ModeSelector.SelectedIndex = 0;
            }
            else if (HelperUtil.IsOneOf(_inputFileDefinition.Mode, InputFileDefinitionMode.ApiList, InputFileDefinitionMode.Folder))
            {
                ModeSelector.SelectedIndex = 1;
            }
            else if (_inputFileDefinition.Mode == InputFileDefinitionMode.Links)
            {
                ModeSelector.SelectedIndex = 2;
            }

            SetTypifiedPath(_inputFileDefinition.FileName);

            // The checkbox handlers are detached while its value is loaded, so loading does not
            // write back to the definition or raise PreviewDataRequested.
            IncludePathsCheckBox.Checked -= chbMultipleIncludeFilePaths_Click;
            IncludePathsCheckBox.Unchecked -= chbMultipleIncludeFilePaths_Click;
            SetIncludeFilePaths(_inputFileDefinition.IncludeFilePaths);
            IncludePathsCheckBox.Checked += chbMultipleIncludeFilePaths_Click;
            IncludePathsCheckBox.Unchecked += chbMultipleIncludeFilePaths_Click;

            // The same detach and reattach keeps Initialize from firing
            // cboColumnName_SelectionChanged. Column names come from the action's first input,
            // together with the stored column name.
            cboColumnName.SelectionChanged -= cboColumnName_SelectionChanged;
            cboColumnName.Initialize(GridMath.GetColumnNames(_inputFileDefinition.Action.FirstInput, _inputFileDefinition.ColumnName), _inputFileDefinition.ColumnName, false);
            cboColumnName.SelectionChanged += cboColumnName_SelectionChanged;

            UpdateUI();
            UpdateExplanation();
        }

        private void UpdateUI()
        {
            // Needs a definition with an action, because the notice below reads
            // Action.IsFirstInputCalculated.
            WpfUtil.SetVisibility(ModeSelector.SelectedIndex == 0, FilePathEditor);
            WpfUtil.SetVisibility(ModeSelector.SelectedIndex == 1, MultipleFilesEditor);
            WpfUtil.SetVisibility(ModeSelector.SelectedIndex == 2, cboColumnName, IncludePathsCheckBox);
            // The notice shows only in Links mode when the first input is not calculated.
            WpfUtil.SetVisibility(ModeSelector.SelectedIndex == 2 && !_inputFileDefinition.Action.IsFirstInputCalculated, CalculatedNotice);

            RaiseVisibilityChanged();
        }

        private void UpdateExplanation()
        {
            // Index 0 gets the single-file text; indices 1 and 2 share the column text.
            lblExplanation.Text = ModeSelector.SelectedIndex == 0 ? LanguageManager.Gm(this, LanguageKeys.MESSAGE_DB_SOURCE_SINGLE_FILE_INDICATION) : LanguageManager.Gm(this, LanguageKeys.MESSAGE_DATA_IN_COLUMN_INDICATION);
        }

        public Boolean IsFilePathValid()
        {
            // Modes other than File pass without checks; only a single file path is checked as a
            // relative path.
            return GetDefinition().Mode != InputFileDefinitionMode.File || FilePathEditor.ValidateRelativePath();
        }

        public Boolean ValidateInput()
        {
            // File checks the path editor, Folder fails with a message when it holds no files, and
            // Links needs a chosen column. ApiList and any other mode pass.
            if (GetDefinition().Mode == InputFileDefinitionMode.File)
            {
                return FilePathEditor.Validate(LanguageManager.Gm(this, LanguageKeys.MESSAGE_FILE_PATH_INDICATION));
            }
            else if (GetDefinition().Mode == InputFileDefinitionMode.Folder)
            {
                if (GetDefinition().IsEmptyMultiple)
                {
                    MultipleFilesEditor.Focus();
                    MessageService.ShowErrorMessageBox(LanguageManager.Gm(this, LanguageKeys.MESSAGE_ERROR_NO_FILES_IN_SOURCE), this);
                    return false;
                }
            }
            else if (GetDefinition().Mode == InputFileDefinitionMode.Links)
            {
                return cboColumnName.Validate(LanguageManager.Fm(this, LanguageKeys.TOOLTIP_LINKS_FILE_PATH));
            }

            return true;
        }

        public InputFileDefinition GetDefinition()
        {
            return _inputFileDefinition;
        }

        public void SetDefinition(InputFileDefinition v)
        {
            // Setting the same instance again does nothing, so the page is not reloaded.
            if (_inputFileDefinition == v)
            {
                return;
            }

            _inputFileDefinition = v;

            if (_inputFileDefinition != null && _inputFileDefinition.Action is IActionWithInputFile)
            {
                var iaif = (IActionWithInputFile)_inputFileDefinition.Action;

                SetFilter(iaif.Filter);
                SetDefaultExtension(iaif.DefaultExtension);
                SetSearchExtensions(iaif.SearchExtensions);
            }

            InitPage();
        }

        public String GetDefaultExtension()
        {
            return FilePathEditor.DefaultExt;
        }

        public void SetDefaultExtension(String v)
        {
            FilePathEditor.DefaultExt = v;
        }

        public String GetFilter()
        {
            return FilePathEditor.Filter;
        }

        public void SetFilter(String v)
        {
            FilePathEditor.Filter = v;
        }

        public String GetNewParameterName()
        {
            return FilePathEditor.NewParameterName;
        }

        public void SetNewParameterName(String v)
        {
            FilePathEditor.NewParameterName = v;
        }

        public Boolean GetIsRequired()
        {
            return FilePathEditor.IsRequired;
        }

        public void SetIsRequired(Boolean v)
        {
            FilePathEditor.IsRequired = v;
        }

        private TypifiedPath GetTypifiedPath()
        {
            return FilePathEditor.TypifiedPath;
        }

        private void SetTypifiedPath(TypifiedPath v)
        {
            FilePathEditor.TypifiedPath = v;
        }

        public String ColumnName
        {
            get { return cboColumnName.SelectedValue; }
        }

        public Boolean GetIncludeFilePaths()
        {
            return IncludePathsCheckBox.IsChecked.Value;
        }

        public void SetIncludeFilePaths(Boolean v)
        {
            IncludePathsCheckBox.IsChecked = v;
        }

        /// <summary>
        /// Index 0 only sets the mode. Index 1 restores the remembered multi-file mode and its
        /// flag. Index 2 restores the Links flag and sets the checkbox with its handlers detached,
        /// so the change is reported only once, by OnChanged at the end.
        /// </summary>
        private void cboDataSourceCase_SelectionChanged(object sender, EventArgs e)
        {
            if (ModeSelector.SelectedIndex == 0)
            {
                GetDefinition().Mode = InputFileDefinitionMode.File;
            }
            else if (ModeSelector.SelectedIndex == 1)
            {
                GetDefinition().Mode = _lastMode;
                GetDefinition().IncludeFilePaths = _singleIncludeFilePaths;
            }
            else if (ModeSelector.SelectedIndex == 2)
            {
                GetDefinition().Mode = InputFileDefinitionMode.Links;
                GetDefinition().IncludeFilePaths = _multipleIncludeFilePaths;

                IncludePathsCheckBox.Checked -= chbMultipleIncludeFilePaths_Click;
                IncludePathsCheckBox.Unchecked -= chbMultipleIncludeFilePaths_Click;
                SetIncludeFilePaths(GetDefinition().IncludeFilePaths);
                IncludePathsCheckBox.Checked += chbMultipleIncludeFilePaths_Click;
                IncludePathsCheckBox.Unchecked += chbMultipleIncludeFilePaths_Click;
            }

            UpdateUI();
            UpdateExplanation();

            OnChanged(EventArgs.Empty);
        }

        private void ucMultipleFilesPath_PreviewDataRequested(object sender, EventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        private void ucMultipleFilesPath_Click(object sender, RoutedEventArgs e)
        {
            TryShowMultipleFileForm();
        }

        private void cboColumnName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GetDefinition().ColumnName = ColumnName;

            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Also saves the value as the Links flag, so it comes back after a switch to another mode
        /// and back to Links.
        /// </summary>
        private void chbMultipleIncludeFilePaths_Click(object sender, RoutedEventArgs e)
        {
            GetDefinition().IncludeFilePaths = GetIncludeFilePaths();
            _multipleIncludeFilePaths = GetDefinition().IncludeFilePaths;

            OnChanged(EventArgs.Empty);
        }

        private void TryShowMultipleFileForm()
        {
            try
            {
                // A true result means the dialog changed the definition. The mode and flag it
                // leaves behind become the values restored for index 1. Any exception goes to
                // CommandContext.Handle instead of reaching the caller.
                if (InputFileDialog.ShowForDefinition(GetDefinition(), GetSearchExtensions(), Window.GetWindow(this)))
                {
                    _lastMode = GetDefinition().Mode;
                    _singleIncludeFilePaths = GetDefinition().IncludeFilePaths;

                    OnChanged(EventArgs.Empty);                    
                }
            }
            catch (Exception ex)
            {
                CommandContext.Handle(ex);
            }
        }

        public String GetFirstFile2(Project p, ParameterCollection pc)
        {
            return GetDefinition().GetFirstFile(p, pc);
        }

        public String SafeGetFirstFile2(Project p, ParameterCollection pc)
        {
            return GetDefinition().SafeGetFirstFile(p, pc);
        }

        public int LabelColumnWidth
        {
            // The given width covers both label columns; for example, 150 with col2 at 50 makes
            // LabelColumn 100 pixels. A value below col2's width gives a negative length, which
            // GridLength rejects.
            set { LabelColumn.Width = new GridLength(value - col2.Width.Value, GridUnitType.Pixel); }
        }

        public event EventHandler PreviewDataRequested;

        public event EventHandler VisibilityChanged;

        /// <summary>
        /// Every edit made through this control ends here and raises PreviewDataRequested.
        /// </summary>
        protected void OnChanged(EventArgs e)
        {
            if (PreviewDataRequested != null)
            {
                PreviewDataRequested(this, e);
            }
        }

        protected void OnVisibilityChanged(EventArgs e)
        {
            if (VisibilityChanged != null)
            {
                VisibilityChanged(this, e);
            }
        }

        protected void RaiseVisibilityChanged()
        {
            OnVisibilityChanged(EventArgs.Empty);
        }
    }

}

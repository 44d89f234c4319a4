/*
 * A WPF control for editing an InputFileDefinition in place. A selector with three indexes maps
 * onto the definition's modes: 0 is Single, 1 is MultipleSearch or MultipleSelect, and 2 is
 * ListOfFiles. SetDefinition stores the definition, copies the file-type settings from an
 * IActionWithInputFile action, then calls Refresh to push the definition into the child controls.
 * Later user changes write straight into the held definition and raise ValueChanged. Remembered
 * fields let a switch between selector indexes restore the mode and flag last used at that index.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Логика взаимодействия для InputFileDefinitionEditor.xaml
    /// </summary>
    internal sealed partial class InputFileDefinitionEditor : UserControl
    {
        #region Fields
        /// <summary>
        /// The event handlers dereference this without a null check, so they rely on SetDefinition
        /// having supplied a definition first.
        /// </summary>
        private InputFileDefinition mInputFile;
        /// <summary>
        /// Used only when EditDefinition passes it to the definition dialog.
        /// </summary>
        private string mSearchExtensions = string.Empty;
        /// <summary>
        /// Mode and flag that selector index 1 restores; they start as MultipleSelect so the
        /// first switch to that index has a defined mode.
        /// </summary>
        private InputFileDefinitionMode mModeAtLastValuedState = InputFileDefinitionMode.MultipleSelect;
        /// <summary>
        /// Kept apart from the next field so that index 1 and index 2 each restore their own
        /// include-paths flag.
        /// </summary>
        private bool mIncludeFilePathsAtLastValuedState;
        private bool mAllFolderIncludeFilePathsAtLastValuedState;
        #endregion

        #region Ctor
        public InputFileDefinitionEditor()
        {
            // These defaults hold until SetDefinition brings an IActionWithInputFile action, which
            // replaces the filter.
            InitializeComponent();
            SetFilter(ResourceStrings.Lookup(1419658009));
            SetNewParameterName(ResourceStrings.Lookup(1419656225));
            FilePathControl.ShowOpenButton(ResourceStrings.Lookup(1419656241), null, null, null, null);
        }
        #endregion

        public string GetSearchExtensions()
        {
            return mSearchExtensions;
        }

        public void SetSearchExtensions(string value)
        {
            mSearchExtensions = value;
        }

        #region Methods
        private void Refresh()
        {
            // Later steps read Action (column names, IsFirstInputCalculated), so nothing is shown
            // until both the definition and its action exist.
            if (mInputFile == null || mInputFile.Action == null) return;
            // The current state is saved per index, so a later switch back restores it. For
            // example, MultipleSearch with IncludeFilePaths true is kept, and returning to index 1
            // from index 2 yields MultipleSearch and true again.
            if (!HelperUtil.IsOneOf(mInputFile.Mode, InputFileDefinitionMode.Single, InputFileDefinitionMode.ListOfFiles))
            {
                mModeAtLastValuedState = mInputFile.Mode;
                mIncludeFilePathsAtLastValuedState = mInputFile.IncludeFilePaths;
            }
            else if (mInputFile.Mode == InputFileDefinitionMode.ListOfFiles)
                mAllFolderIncludeFilePathsAtLastValuedState = mInputFile.IncludeFilePaths;

            // If this assignment raises the selector's change handler, the values just remembered
            // above make that handler write back the same mode and flag.
            if (mInputFile.Mode == InputFileDefinitionMode.Single)
                SourceModeSelector.SelectedIndex = 0;
            else if (HelperUtil.IsOneOf(mInputFile.Mode, InputFileDefinitionMode.MultipleSearch, InputFileDefinitionMode.MultipleSelect))
                SourceModeSelector.SelectedIndex = 1;
            else if (mInputFile.Mode == InputFileDefinitionMode.ListOfFiles) 
                SourceModeSelector.SelectedIndex = 2;

            TypifiedPath = mInputFile.FileName;

            // The handler is detached because it also overwrites the ListOfFiles remembered flag.
            // Without this, refreshing a definition in another mode would replace that flag with
            // this definition's value.
            IncludeFilePathsBox.Checked -= IncludeFilePathsBox_CheckedChanged;
            IncludeFilePathsBox.Unchecked -= IncludeFilePathsBox_CheckedChanged;
            SetIncludeFilePaths(mInputFile.IncludeFilePaths);
            IncludeFilePathsBox.Checked += IncludeFilePathsBox_CheckedChanged;
            IncludeFilePathsBox.Unchecked += IncludeFilePathsBox_CheckedChanged;

            // Detached so that filling the list does not write ColumnName back or raise
            // ValueChanged. The current name is passed along with the known names of the first
            // input.
            ColumnNameBox.SelectionChanged -= ColumnNameBox_SelectionChanged;
            ColumnNameBox.Initialize(MetaDataset.GetKnownColumnNames(mInputFile.Action.FirstInput, mInputFile.ColumnName), mInputFile.ColumnName);
            ColumnNameBox.SelectionChanged += ColumnNameBox_SelectionChanged;

            // Both helpers read SelectedIndex, so they must run after it is set above.
            SetVisibilityDependingToMode();
            SetPromptTextDependingToMode();
        }

        /// <summary>
        /// The name the add-data dialog's files page (Views.ActionRunPage) calls once the action's
        /// definition is set: it shows the definition held (its path, mode and column), as this
        /// editor keeps no folder path of its own; without a definition nothing changes.
        /// </summary>
        public void InitializeFolderPath()
        {
            Refresh();
        }

        private void SetVisibilityDependingToMode()
        {
            // Each index shows exactly one of the three groups. The notice is shown only for
            // ListOfFiles when the action's first input is not calculated.
            WpfUtil.SetVisibility(SourceModeSelector.SelectedIndex == 0, FilePathControl);
            WpfUtil.SetVisibility(SourceModeSelector.SelectedIndex == 1, ExternalSourcePanel);
            WpfUtil.SetVisibility(SourceModeSelector.SelectedIndex == 2, ColumnNameBox, IncludeFilePathsBox);
            WpfUtil.SetVisibility(SourceModeSelector.SelectedIndex == 2 && !mInputFile.Action.IsFirstInputCalculated, FirstInputNoticePanel);
            // Lets a listener react after the layout has changed.
            RaiseVisibilityUpdated();
        }

        private void SetPromptTextDependingToMode()
        {
            // Index 0 has its own hint, and indices 1 and 2 share the other one.
            HintText.Text = SourceModeSelector.SelectedIndex == 0 ? ResourceStrings.Lookup(1419656400) : ResourceStrings.Lookup(1419656385);
        }

        public bool IsRelativePathValid()
        {
            // Reads the definition's mode, not the selector. Any mode other than Single passes
            // without checking the path control.
            return GetDefinition().Mode != InputFileDefinitionMode.Single || FilePathControl.ValidateRelativePath();
        }

        public bool ValidateSource()
        {
            // Single checks the path and ListOfFiles checks the column choice. The index 1 modes
            // are always valid here.
            if (GetDefinition().Mode == InputFileDefinitionMode.Single)
                return FilePathControl.Validate(ResourceStrings.Lookup(1419656225), null);
            if (GetDefinition().Mode == InputFileDefinitionMode.ListOfFiles)
                return ColumnNameBox.ValidateSelection(ResourceStrings.Lookup(1419673030), null);
            return true;
        }
        #endregion

        #region Properties
        public InputFileDefinition GetDefinition()
        {
            return mInputFile;
        }

        public void SetDefinition(InputFileDefinition value)
        {
            // Passing the same object again does nothing. InitializeFolderPath is the way to
            // redisplay a definition that is already held.
            if (mInputFile == value) return;

            mInputFile = value;
            // Other actions keep the previous filter and extensions, including the constructor
            // defaults. With a null value, Refresh returns and the controls keep their last
            // contents.
            if (mInputFile != null && mInputFile.Action is IActionWithInputFile)
            {
                var action = (IActionWithInputFile)mInputFile.Action;
                SetFilter(action.Filter);
                SetDefaultExtension(action.DefaultExtension);
                SetSearchExtensions(action.SearchExtensions);
            }
            Refresh();
        }

        public string GetDefaultExtension()
        {
            return FilePathControl.DefaultExt;
        }

        public void SetDefaultExtension(string value)
        {
            FilePathControl.DefaultExt = value;
        }

        public string GetFilter()
        {
            return FilePathControl.Filter;
        }

        public void SetFilter(string value)
        {
            FilePathControl.Filter = value;
        }

        public string GetNewParameterName()
        {
            return FilePathControl.NewParameterName;
        }

        public void SetNewParameterName(string value)
        {
            FilePathControl.NewParameterName = value;
        }

        private TypifiedPath TypifiedPath
        {
            get { return FilePathControl.TypifiedPath; }
            set { FilePathControl.TypifiedPath = value; }
        }

        public string ColumnName
        {
            get { return ColumnNameBox.SelectedValue; }
        }

        public bool GetIncludeFilePaths()
        {
            // IsChecked is nullable, so reading Value assumes the box is never left indeterminate.
            return IncludeFilePathsBox.IsChecked.Value;
        }

        public void SetIncludeFilePaths(bool value)
        {
            IncludeFilePathsBox.IsChecked = value;
        }
        
        public int ValueColumnWidth
        {
            // For example, 200 gives a 176-pixel column. Values under 24 make the width negative,
            // which GridLength rejects with an exception.
            set { ValueColumn.Width = new GridLength(value - 24, GridUnitType.Pixel); }
        }
        #endregion

        #region Event handlers
        private void SourceModeSelector_SelectionChanged(object sender, EventArgs e)
        {
            // The user's choice is written into the definition at once, not on a later save.
            if (SourceModeSelector.SelectedIndex == 0)
                mInputFile.Mode = InputFileDefinitionMode.Single;
            else if (SourceModeSelector.SelectedIndex == 1)
            {
                // Index 1 covers both MultipleSearch and MultipleSelect, so the concrete mode
                // comes from the remembered state rather than a fixed value.
                mInputFile.Mode = mModeAtLastValuedState;
                // The checkbox is not updated here because it is hidden at index 1.
                mInputFile.IncludeFilePaths = mIncludeFilePathsAtLastValuedState;
            }
            else if (SourceModeSelector.SelectedIndex == 2)
            {
                mInputFile.Mode = InputFileDefinitionMode.ListOfFiles;
                mInputFile.IncludeFilePaths = mAllFolderIncludeFilePathsAtLastValuedState;
                // The checkbox is updated with its handler detached, so restoring the value does
                // not record it again or raise an extra ValueChanged.
                IncludeFilePathsBox.Checked -= IncludeFilePathsBox_CheckedChanged;
                IncludeFilePathsBox.Unchecked -= IncludeFilePathsBox_CheckedChanged;
                SetIncludeFilePaths(mInputFile.IncludeFilePaths);                
                IncludeFilePathsBox.Checked += IncludeFilePathsBox_CheckedChanged;
                IncludeFilePathsBox.Unchecked += IncludeFilePathsBox_CheckedChanged;
            }

            SetVisibilityDependingToMode();
            SetPromptTextDependingToMode();
            // Raised once after the mode, the visibility and the hint are all updated.
            OnValueChanged(EventArgs.Empty);
        }

        private void FilePathControl_TypifiedPathChanged(object sender, EventArgs e)
        {
            OnValueChanged(EventArgs.Empty);
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            EditDefinition();
        }

        private void ColumnNameBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mInputFile.ColumnName = ColumnName;
            OnValueChanged(EventArgs.Empty);
        }

        private void IncludeFilePathsBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            mInputFile.IncludeFilePaths = GetIncludeFilePaths();
            // Only the ListOfFiles flag is remembered, since the checkbox is visible only at that
            // index.
            mAllFolderIncludeFilePathsAtLastValuedState = mInputFile.IncludeFilePaths;
            OnValueChanged(EventArgs.Empty);
        }        

        private void EditDefinition()
        {
            try
            {
                // The dialog edits the held definition. When it returns true, its mode and flag
                // are stored as the index 1 state, so a switch away and back restores what the
                // dialog chose.
                if (InputFileDefinitionDialog.Edit(GetDefinition(), GetSearchExtensions(), Window.GetWindow(this)))
                {
                    mModeAtLastValuedState = mInputFile.Mode;
                    mIncludeFilePathsAtLastValuedState = mInputFile.IncludeFilePaths;
                    OnValueChanged(EventArgs.Empty);
                }
            }
            catch (Exception error)
            {
                // Errors from the dialog are shown to the user rather than escaping the click
                // handler.
                MessageDialogs.ShowException(error, this);
            }
        }
        #endregion

        public string GetFirstFile2()
        {
            // With no Module, null is passed for both the project and the parameters.
            return GetDefinition().GetFirstFile(GetDefinition().Action.Module?.Project, GetDefinition().Action.Module?.Parameters);
        }

        public string GetSafeFirstFile()
        {
            return GetDefinition().SafeGetFirstFile(GetDefinition().Action.Module?.Project, GetDefinition().Action.Module?.Parameters);
        }

        #region Events
        
        public event EventHandler ValueChanged;

        public event EventHandler VisibilityUpdated;
        
        protected void OnValueChanged(EventArgs e)
        {
            // With no subscribers, nothing happens.
            if (ValueChanged != null)
                ValueChanged(this, e);
        }

        protected void OnVisibilityUpdated(EventArgs e)
        {
            if (VisibilityUpdated != null)
                VisibilityUpdated(this, e);
        }

        /// <summary>
        /// Called after every visibility update in SetVisibilityDependingToMode.
        /// </summary>
        protected void RaiseVisibilityUpdated()
        {
            OnVisibilityUpdated(EventArgs.Empty);
        }

        #endregion
    }
}

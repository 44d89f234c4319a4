using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph;
using Morph.Controls.InputFile;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary> Lets the user choose input files by folder, search text, extension and search mode, and lists the files that match. </summary>
    internal sealed partial class InputFilePicker : UserControl
    {
        /// <summary> Constructor. </summary>
        public InputFilePicker()
        {
            // The file list needs the named elements that InitializeComponent creates, so it must
            // run first.
            InitializeComponent();
            InitializeFileList();
        }

        /// <summary> <see cref="GetSearchPath"/> </summary>
        private TypifiedPath _OriginalInputPath = new TypifiedPath(true);

        /// <summary> Internal state. <see cref="GetExtensions"/></summary>
        private string _CapturedInputFilesString = string.Empty;

        /// <summary> The list of matched files. </summary>
        private List<InputFileListItem> _CapturedInputFiles = new List<InputFileListItem>();

        /// <summary> Internal state. <see cref="GetDataset"/></summary>
        private MetaDataset _MetaDataset;

        /// <summary> The definition that this control is configuring. </summary>
        private InputFileDefinition _InputFileDefinition = null;

        /// <summary> The folder that is searched. </summary>
        public TypifiedPath GetSearchPath()
        {
            return _OriginalInputPath;
        }

        /// <summary> <see cref="GetSearchPath"/> </summary>
        public void SetSearchPath(TypifiedPath value)
        {
            _OriginalInputPath = value;
        }

        /// <summary> the metadataset associated with this control.</summary>
        public MetaDataset GetDataset()
        {
            return _MetaDataset;
        }

        /// <summary> <see cref="GetDataset"/> </summary>
        public void SetDataset(MetaDataset value)
        {
            _MetaDataset = value;
        }

        /// <summary> Sets up the columns and the context menu of the file list. </summary>
        private void InitializeFileList()
        {
            // The key property lets the list match rows by path, so the same file keeps its
            // identity across refreshes.
            fileList.SetItemType(typeof(InputFileListItem));
            fileList.SetKeyProperty("FilePath");
            fileList.Columns.Clear();
            fileList.AddColumn("File", "FilePath", 250, TextAlignment.Left, "Full path of the file");
            fileList.AddColumn("Type", "Extension", 50, TextAlignment.Left, string.Empty);
            fileList.AddColumn("Size", "Size", 100, TextAlignment.Right, "Size");
            fileList.AddColumn("Modified", "LastModified", 150, TextAlignment.Left, "Date and time of the last change");
            // The context menu is a resource of this control, so it is looked up here rather than
            // created anew.
            fileList.ItemContextMenu = GetInputFileContextMenu();
        }

        /// <summary> The definition that this control is configuring. </summary>
        public InputFileDefinition GetDefinition()
        {
            return _InputFileDefinition;
        }

        /// <summary> Sets the definition and initializes the control from it. </summary>
        public void SetDefinition(InputFileDefinition value)
        {
            // Setting the same definition again skips the refresh, so the controls keep what the
            // user typed.
            if (_InputFileDefinition == value)
            {
                return;
            }

            _InputFileDefinition = value;
            // This reloads every control from the definition, overwriting unsaved edits in them.
            RefreshControl();
        }

        /// <summary> Gets the search mode. </summary>
        public InputFileSearchMode GetSearchMode()
        {
            // The mode is stored as the selector's index, so the selector's item order must match
            // the enum order.
            return (InputFileSearchMode)modeHolder.SelectedIndex;
        }

        /// <summary> Sets the search mode. </summary>
        public void SetSearchMode(InputFileSearchMode value)
        {
            modeHolder.SelectedIndex = (int)value;
        }

        /// <summary> Gets the extensions offered in the combobox, as a ';'-delimited string. </summary>
        public string GetExtensions()
        {
            return _CapturedInputFilesString;
        }

        /// <summary> The text to search for. </summary>
        private string SearchString
        {
            get
            {
                return searchBox.Text;
            }
        }

        /// <summary> <see cref="InputFileDefinition.SearchString"/> </summary>
        private void SetSearchRootText(string value)
        {
            searchBox.Text = value;
        }

        /// <summary>Gets the capturedinputfile extension, as it is displayed in the combobox.</summary>
        public string GetSelectedExtension()
        {
            return extensionSelector.SelectedValue?.ToString();
        }

        /// <summary>Sets the capturedinputfile extension, as it is displayed in the combobox.</summary>
        public void SetSelectedExtension(string value)
        {
            extensionSelector.SelectedValue = value;
        }

        /// <summary> sets the extensions displayed in the combobox.  Extensions, semicolon-delimited. </summary>
        public void SetExtensions(string extensions)
        {
            _CapturedInputFilesString = extensions;

            // An empty string still splits into one empty entry, so the list then holds "[All
            // Files]" and a blank item.
            var t = _CapturedInputFilesString.Split(';').ToList();
            // Index 0 is reserved for the all-files entry, so real extensions start at index 1.
            t.Insert(0, "[All Files]");
            // The handler is detached while the items are replaced and the selection reset, so
            // these changes do not trigger a file search.
            extensionSelector.SelectionChanged -= SearchExtensionComboBox_SelectionChanged;
            extensionSelector.ItemsSource = t;
            extensionSelector.SelectedIndex = 0;
            extensionSelector.SelectionChanged += SearchExtensionComboBox_SelectionChanged;
        }

        /// <summary> Writes the search text and the extension into the definition. </summary>
        public bool ApplyToDefinition()
        {
            GetDefinition().SearchString = searchBox.Text;
            GetDefinition().SearchExtension = GetSelectedExtension();
            return true;
        }

        /// <summary> Updates the control with the definition and its properties. </summary>
        private void RefreshControl()
        {
            SetSearchRootText(GetDefinition().SearchString);
            // The stored extension gets a "*." prefix to match the form shown in the combobox.
            SetSelectedExtension(GetDefinition().SearchExtension.PrependIfNotStartsWith("*."));
            SetSearchMode(GetDefinition().SearchMode);
            // The label and the extension filter depend on the mode, so they are refreshed after
            // it is set.
            RefreshSearchForText();
            RefreshTokenAreaMarkup();
        }

        /// <summary> Shows the extension filter only for the search mode that uses it. </summary>
        private void RefreshTokenAreaMarkup()
        {
            // The extension filter is shown only for FilesWithoutExtension and hidden for every
            // other mode.
            WpfUtil.SetVisibility(GetSearchMode() == InputFileSearchMode.FilesWithoutExtension, new UIElement[] { extensionLabel, extensionSelector });
        }

        /// <summary> Shows the text that describes the search mode. </summary>
        private void RefreshSearchForText()
        {
            // The texts are chosen by mode index, so their order must follow the enum.
            modeLabel.Text = HelperUtil.Choose((int)GetSearchMode(), new string[] { "Search for files named", "Search for files containing text", "Search for filenames meeting the regex criteria" });
        }

        /// <summary> Does the search for which inputfiles match the definition, which is a directory, a filter for extensions, and a SearchMode. </summary>
        public void RefreshFileList()
        {
            try
            {
                // The old results are cleared first, so an empty or failed search never shows
                // stale files.
                _CapturedInputFiles.Clear();
                // With no definition or a blank search path, no search runs and the list shows
                // zero files.
                if (GetDefinition() != null && GetSearchPath() != null && !string.IsNullOrWhiteSpace(GetSearchPath().Value))
                {
                    //Get and check the current project path.
                    var projectPath = Global.Project.FilePath;
                    // A relative path cannot be resolved without a saved project file, so the
                    // search stops with an error that is shown to the user.
                    if (string.IsNullOrEmpty(projectPath) && GetSearchPath().IsRelativePath(Global.Module.Parameters, GetDataset()))
                    {
                        // Must throw an exception when the project is not saved.
                        throw new Exception("The project has not been saved. Relative paths can only be used on saved projects.");
                    }

                    var matchingFiles = InputFileDefinition.FindFiles(GetSearchPath().GetAbsolutePathValue(Global.Project, Global.Module.Parameters, GetDataset()), SearchString, GetSelectedExtension(), GetSearchMode());
                    foreach (string matchingFile in matchingFiles)
                    {
                        FileInfo fileInfo = new FileInfo(matchingFile);
                        // FileInfo is read again for each match, so a file deleted since the
                        // search throws here and the whole list goes into the error state.
                        _CapturedInputFiles.Add(new InputFileListItem(fileInfo.FullName, fileInfo.Length, fileInfo.LastWriteTime));
                    }
                }

                fileList.SetItems(_CapturedInputFiles);
                countText.Text = ContractsUtil.QuantityString(_CapturedInputFiles.Count, "file matches; click on any file to open it") + ".";
                WpfUtil.SetVisibility(false, new UIElement[] { errorText });
            }
            catch (Exception e)
            {
                // On failure the list is emptied and the count cleared, so only the error message
                // remains visible.
                fileList.SetItems(null);
                fileList.ClearSelection(false, true);

                countText.Text = string.Empty;
                errorText.Text = e.Message;
                WpfUtil.SetVisibility(true, new UIElement[] { errorText });
            }
        }
        #region event handling
        private void SearchForModeTextBlock_RefreshControl(object sender, EventArgs e)
        {
            // A mode change is written straight into the definition, unlike text and extension,
            // which wait for ApplyToDefinition.
            GetDefinition().SearchMode = GetSearchMode();
            RefreshSearchForText();
            RefreshTokenAreaMarkup();
            RefreshFileList();
        }

        private void SearchRootTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshFileList();
        }

        private void SearchExtensionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshFileList();
        }

        private void HandleInputFileContextMenuOpen(object sender, RoutedEventArgs e)
        {
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(GetInputFileContextMenu(), "InputFileMenuItem")).IsEnabled = NumberUtil.IsBetween(fileList.GetCurrentIndex(), 0, _CapturedInputFiles.Count - 1);
        }

        private void InputFileOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenCurrentInputFile();
        }

        /// <summary> Opens the file selected in the InputFile list using the default program configured by the system.</summary>
        private void OpenCurrentInputFile()
        {
            try
            {
                var inputFileListItem = fileList.GetSelectedItem() as InputFileListItem;
                if (inputFileListItem != null)
                {
                    // The file may have been removed since the list was built, so its existence is
                    // checked again before opening.
                    if (!File.Exists(inputFileListItem.FilePath))
                    {
                        throw new System.Exception("ERROR: File " + inputFileListItem.FilePath + " does not exist.");
                    }
                    // UseShellExecute hands the path to the shell, which opens it with the program
                    // associated with its type.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo() { FileName = inputFileListItem.FilePath, UseShellExecute = true });
                }
            }
            catch (System.Exception ex)
            {
                // Errors are reported in a dialog instead of being thrown, so a failed open leaves
                // the picker usable.
                ErrorReporter.ShowError("Could not open file. " + ex.Message, this);
            }
        }

        /// <summary> Retrieves the input file context menu. </summary>
        private ContextMenu GetInputFileContextMenu()
        {
            return (ContextMenu)FindResource("InputFileContextMenu");
        }
        #endregion

    } // End of partial class
} // End of namespace

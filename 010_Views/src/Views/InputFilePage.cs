using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using Morph.Controls.InputFile;

namespace Views
{
    internal sealed partial class InputFilePage : UserControl
    {
        InputFileDefinition inputFileDefinition;
        // The directory path that we are reading input file paths from
        TypifiedPath typifiedPath;
        List<InputFileListItem> displayedItems = new List<InputFileListItem>();          // The currently-displayed subset of folderFiles or unmatchedFiles
        /// <summary>
        /// Keys are lower-cased file names, so two folder files differing only by case would make
        /// Add throw and ReloadFiles would show the error panel instead.
        /// </summary>
        Dictionary<string, InputFileListItem> folderFiles = new Dictionary<string, InputFileListItem>();    // The files that actually exist in the folder
        /// <summary>
        /// Rebuilt by ReloadFiles from the definition's FileNames that have no case-insensitive
        /// match in folderFiles.
        /// </summary>
        List<InputFileListItem> unmatchedFiles = new List<InputFileListItem>();          // The input files in the definition that are not in the folder
        /// <summary>
        /// One entry per grid column, in column order: display property, sort property, alignment.
        /// GetCellContent and OnHeaderClicked index it by the grid's column number, so it must stay
        /// in step with the grid's columns.
        /// </summary>
        List<Tuple<string, string, TextAlignment>> columnDefinitions = new List<Tuple<string, string, TextAlignment>>();
        string sortPropertyName = "FileName";
        /// <summary>
        /// Null until a header is clicked; SortItems then leaves the order untouched.
        /// </summary>
        ListSortDirection? sortDirection = null;

        public InputFilePage()
        {
            InitializeComponent();
            fileGrid.SetCellContentProvider(GetCellContent);
            fileGrid.SetHeaderClickHandler(OnHeaderClicked);
            fileGrid.SetRowSelectedProvider(IsRowSelected);
            // The definition's FileNames is the selection state itself; the grid only reads it
            // back through IsRowSelected, so a refresh is enough to redraw the check marks.
            fileGrid.SetRowClickHandler((int row) =>
            {
                // Toggle the selection on row-click.
                // If the item that was clicked on is already checked, then uncheck it, else check it.
                if (GetInputFileDefinition().FileNames.Contains(displayedItems[row].FileNameWithExtension))
                    GetInputFileDefinition().FileNames.Remove(displayedItems[row].FileNameWithExtension);
                else
                    GetInputFileDefinition().FileNames.Add(displayedItems[row].FileNameWithExtension);
                UpdateDisplay();
            });
        }

        /// <summary>
        /// Rebuilds the grid columns for the current show-unmatched setting. Size and LastModified
        /// are shown only for folder files, since unmatched items are built from a name alone.
        /// </summary>
        void SetUpColumns()
        {
            // Identify which fields in the InputFileListItem class are of interest (and what headings
            // and proportional widths we want to blat them into on the UI, and what u want to call the
            // UI columns
            fileGrid.GetColumns().Clear();
            columnDefinitions.Clear();
            // Column order here fixes the column indexes used by columnDefinitions.
            AddColumn("FileName", 250, "FileName", "FileName", TextAlignment.Left);
            // The "check" property is read by reflection like any other column; if
            // InputFileListItem lacks it, GetPropertyValue decides what the cell shows.
            AddColumn("header", 50, "check", null, TextAlignment.Left);

            // If we are showing the files that exist in the underlying (so-called "current directory ")
            // folder, then we also show the size and modified-date columns
            if (showAllCheckBox.IsChecked == false)
            {
                AddColumn("Size", 100, "Size(bytes)", "Size", TextAlignment.Right);
                AddColumn("LastModified", 150, "Current Files: Modified", "Modified", TextAlignment.Left);
            }

            // The context menu depends on whether the list is showing the unmatched files in the data definition
            // or those in the current directory
            fileGrid.RowContextMenu = showAllCheckBox.IsChecked == true ? null : GetContextMenu();
        }

        /// <summary>
        /// Add a column to the display: the heading of the column, its proportional width in the UI, the name of the
        /// property from the InputFileListItem class that is displayed, the name of the property used for sorting,
        /// and the alignment in which the field will be displayed
        /// </summary>
        void AddColumn(string header, int width, string propertyName, string sortPropertyName, TextAlignment alignment)
        {
            // Grid column and its definition tuple are added together so both lists keep the same
            // index.
            fileGrid.GetColumns().Add(new Morph.Controls.DataGrid.DataGridColumn(header, width));
            // A null or empty sort name falls back to the displayed property, so "check" sorts by
            // "check".
            if (String.IsNullOrEmpty(sortPropertyName))
                sortPropertyName = propertyName;
            columnDefinitions.Add(Tuple.Create(propertyName, sortPropertyName, alignment));
        }

        /// <summary>
        /// Return a tuple of the format (TextToDrawInField, AlignmentOfTextInField, null, null)
        /// </summary>
        private Tuple<string, TextAlignment, Brush, Brush> GetCellContent(int column, int row)
        {
            // The grid may ask for rows outside the current list while redrawing; those get an
            // empty left-aligned cell. With an empty list the upper bound is -1, so no row
            // qualifies.
            if (NumberUtil.IsBetween(row, 0, displayedItems.Count - 1, true, true))
            {
                var value = ReflectionUtil.GetPropertyValue(displayedItems[row], columnDefinitions[column].Item1);
                string text = string.Empty;
                if (value != null)
                    text = value.ToString();
                return Tuple.Create(text, columnDefinitions[column].Item3, (Brush)null, (Brush)null);
            }
            else
                return Tuple.Create(string.Empty, TextAlignment.Left, (Brush)null, (Brush)null);
        }

        /// <summary>
        /// The user has clicked on a column header in the list of input files. Sort by that column.
        /// </summary>
        private void OnHeaderClicked(int column)
        {
            // Item2 is the sort property, which can differ from the displayed one, e.g.
            // "Size(bytes)" is shown but "Size" is sorted.
            var defn = columnDefinitions[column];

            // Toggle the sort direction
            string propertyName = defn.Item2;
            // A newly chosen column starts Descending; clicking the same column again flips the
            // direction.
            if (propertyName != sortPropertyName)
                sortDirection = ListSortDirection.Descending;
            else
                sortDirection = (sortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
            sortPropertyName = propertyName;
            
            // update the display
            fileGrid.ClearSortIndicators();

            // Show which header column is sorted, and which direction it is sorted in
            if (sortDirection == ListSortDirection.Ascending)
                fileGrid.GetColumns()[column].AdditionalContentType = ColumnSortKind.Ascending;
            else if (sortDirection == ListSortDirection.Descending)
                fileGrid.GetColumns()[column].AdditionalContentType = ColumnSortKind.Descending;

            // Get the list of items sorted the way the user wants
            SortItems();
        }

        /// <summary>
        /// Called back for each row the UI is rendering, so that it can distinguish selected rows - the rows
        /// which are in the "FileNames" list in the input definition.
        /// </summary>
        private bool IsRowSelected(int row)
        {
            // Same bounds guard as GetCellContent; rows outside the list are never shown as
            // selected.
            if (NumberUtil.IsBetween(row, 0, displayedItems.Count - 1, true, true))
            {
                // Contains uses the list's own comparison, unlike the lower-cased folder lookup in
                // ReloadFiles.
                return GetInputFileDefinition().FileNames.Contains(displayedItems[row].FileNameWithExtension);
            }
            else
                return false;
        }

        /// <summary>
        /// Reorders displayedItems only; RefreshList rebuilds the list in source order, so a new
        /// filter or toggle loses the sort until the next header click.
        /// </summary>
        private void SortItems()
        {
            if (sortDirection == ListSortDirection.Ascending)
                displayedItems = displayedItems.OrderBy(GetSortKey).ToList();
            else if (sortDirection == ListSortDirection.Descending)
                displayedItems = displayedItems.OrderByDescending(GetDescendingSortKey).ToList();
            UpdateDisplay();
        }

        /// <summary>
        /// Re-reads the folder and recomputes unmatched files, but does not redraw the grid;
        /// callers follow it with RefreshList.
        /// </summary>
        public void ReloadFiles()
        {
            try
            {
                // Cleared first, so after an error or missing path or definition both lists stay
                // empty rather than stale.
                folderFiles.Clear();
                unmatchedFiles.Clear();

                // Fetch the list of the files in the folder, and the files that the user
                // has selected in their definition. 
                if (GetInputFileDefinition() != null && GetTypifiedPath() != null && !string.IsNullOrWhiteSpace(GetTypifiedPath().Value))
                {
                    // If path reference specified in the defn is relative to the data definition, but the data
                    // def has not been saved yet, then we can't display the directory.
                    if (string.IsNullOrEmpty(AppServices.GetDefault().FilePath) && GetTypifiedPath().IsRelativePath(AppServices.GetDefault()))
                        throw new Exception("Please save the job before browsing. Files will not resolve until the job is saved to a drive.");

                    // Map the disk directory into a list of strings
                    var filePaths = Directory.GetFiles(GetTypifiedPath().GetAbsolutePathValue(AppServices.GetDefault()));

                    // Put them into a list of  InputFileListItems to make them nicier for UI display
                    foreach (var filePath in filePaths)
                    {
                        var fileInfo = new FileInfo(filePath);
                        var item = new InputFileListItem(fileInfo.FullName, fileInfo.Length, fileInfo.LastWriteTime);
                        // Any exception here, such as a case-only duplicate or a file deleted
                        // after GetFiles, is caught below and shown in the error panel.
                        folderFiles.Add(item.FileNameWithExtension.ToLower(), item);
                    }

                    // and then *additionally*, go through the list of files that they have 
                    // selected in their definition and collect those that are not in the folder   
                    foreach (var fileName in GetInputFileDefinition().FileNames)
                    {
                        // The lookup is case-insensitive, so a selected "A.csv" counts as matched
                        // by a folder file "a.csv".
                        if (!folderFiles.ContainsKey(fileName.ToLower()))
                            unmatchedFiles.Add(new InputFileListItem(fileName));
                    }
                }

                // Make sure the list of ignored-but-not-currently-existing files is visible or invisible correctly.
                UpdateUnmatchedPanelVisibility();
                // The error panel is hidden only after a load that did not throw.
                WpfUtil.SetVisibility(false, errorPanel);
            }
            catch (Exception e)
            {
                errorPanel.Message = e.Message;
                WpfUtil.SetVisibility(true, errorPanel);
            }
        }

        /// <summary>
        /// call this to search for visible matches for the user's search term.
        /// </summary>
        public void RefreshList()
        {
            string searchText = this.searchBox.Text;
            bool showUnmatched = showAllCheckBox.IsChecked == true;

            // The grid is reset before the columns are rebuilt, since SetUpColumns clears and
            // re-adds them.
            fileGrid.Reset(true, false);
            SetUpColumns();
            displayedItems.Clear();

            // The checkbox chooses between the two sets; the folder and unmatched lists are never
            // shown together.
            var source = showUnmatched ? unmatchedFiles : (IEnumerable<InputFileListItem>)folderFiles.Values;

            foreach (InputFileListItem item in source)
            {
                // An empty or whitespace search keeps every item.
                if (string.IsNullOrWhiteSpace(searchText) || StringUtil.StringContainsCaseInsensitive(item.FileNameWithExtension, searchText))
                    displayedItems.Add(item);
            }

            // The item count must be set before the redraw so the grid asks for exactly these
            // rows.
            fileGrid.SetItemCount(displayedItems.Count);
            UpdateDisplay();
        }

        void UpdateUnmatchedPanelVisibility()
        {
            WpfUtil.SetVisibility(CollectionChecks.HasItems(unmatchedFiles), unmatchedPanel);
        }

        /// <summary>
        /// User is typing into the name-filter control
        /// refresh the list
        /// </summary>
        void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                this.RefreshList();
            }
            catch (Exception ex)
            {
                AppServices.ReportError(ex, null);
            }
        }

        void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Check all files
            try
            {
                // Only the filtered, displayed items are added, not every folder file; the
                // Contains check keeps names from being added twice.
                for (int index = 0; index <= displayedItems.Count - 1; index++)
                {
                    InputFileListItem item = displayedItems[index];
                    if (!GetInputFileDefinition().FileNames.Contains(item.FileNameWithExtension))
                        GetInputFileDefinition().FileNames.Add(item.FileNameWithExtension);
                }
                UpdateDisplay();
            }
            catch (Exception ex)
            {
                AppServices.ReportError(ex, null);
            }
        }

        void DeselectAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Check no files
            try
            {
                // Only displayed items are removed, so selections hidden by the filter stay.
                for (int index = 0; index <= displayedItems.Count - 1; index++)
                {
                    InputFileListItem item = displayedItems[index];
                    if (GetInputFileDefinition().FileNames.Contains(item.FileNameWithExtension))
                        GetInputFileDefinition().FileNames.Remove(item.FileNameWithExtension);
                }
                UpdateDisplay();
            }
            catch (Exception ex)
            {
                AppServices.ReportError(ex, null);
            }
        }

        void ShowAllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checkbox which controls whether we should display the files
                // that exist, or just those that are specified but not in the folder
                this.RefreshList();
            }
            catch (Exception ex)
            {
                AppServices.ReportError(ex, null);
            }
        }

        void FileGrid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // -1 means no grid row is selected; the Space key toggles the selected row like a row
            // click.
            if (fileGrid.GetSelectedIndex() == -1 || e.Key != System.Windows.Input.Key.Space)
                return;

            // check or uncheck the item
            string fileName = displayedItems[fileGrid.GetSelectedIndex()].FileNameWithExtension;
            if (GetInputFileDefinition().FileNames.Contains(fileName))
                GetInputFileDefinition().FileNames.Remove(fileName);
            else
                GetInputFileDefinition().FileNames.Add(fileName);
            UpdateDisplay();
            // Marks Space as handled so it goes no further once the row is toggled.
            e.Handled = true;
        }

        /// <summary>
        /// The redraw runs even with no definition; only the status text needs one.
        /// </summary>
        private void UpdateDisplay()
        {
            // Update the display
            fileGrid.Refresh(true);

            // How many are checked?
            if (GetInputFileDefinition() != null)
            {
                // The count covers every selected name, including ones hidden by the filter or not
                // in the folder.
                string status = GetInputFileDefinition().FileNames.Count.QuantityString("file") + " selected";
                if (!CollectionUtil.IsListNullOrEmpty(unmatchedFiles))
                    status = status + " / " + StringUtil.InParentheses(unmatchedFiles.Count.ToString()) + " file(s) not matched";
                this.statusText.Text = status;
            }
        }

        public InputFileDefinition GetInputFileDefinition()
        {
            return inputFileDefinition;
        }

        public void SetInputFileDefinition(InputFileDefinition definition)
        {
            // Setting the same instance again skips the folder reload.
            if (inputFileDefinition == definition)
                return;

            inputFileDefinition = definition;

            ReloadFiles();
            RefreshList();
        }

        public TypifiedPath GetTypifiedPath()
        {
            return typifiedPath;
        }

        public void SetTypifiedPath(TypifiedPath path)
        {
            if (typifiedPath == path)
                return;

            typifiedPath = path;

            ReloadFiles();
            RefreshList();
        }

        /// <summary>
        /// Check whether the data def currently specifies any input files. OUtput an error message if not.
        /// </summary>
        public bool HasSelectedFiles()
        {
            // Throws if no definition has been set.
            if (!(GetInputFileDefinition().FileNames.Any()))
            {
                fileGrid.FocusGrid();
                MessageService.ShowError("Please specify at least one input file or path.", null);
                return false;
            }

            return true;
        }

        void PreviewMenuItem_Click(object sender, RoutedEventArgs e)
        {
            PreviewSelectedFile();
        }

        private void PreviewSelectedFile()
        {
            try
            {
                var index = fileGrid.GetSelectedIndex();
                if (!NumberUtil.IsBetween(index, 0, displayedItems.Count - 1, true, true))
                    return;

                var item = displayedItems[index];

                // Check that the file still exists.
                if (!File.Exists(item.FilePath))
                    throw new Exception("Sorry, the file '" + item.FilePath + "' no longer exists in the folder that Morph is pointed at.");

                // Open the file (and hope that it opens in Excel or something)
                System.Diagnostics.Process.Start(item.FilePath);
            }
            catch (Exception e)
            {
                MessageService.ShowError("Sorry, couldn't open that file because: " + e.Message, null);
            }
        }

        ContextMenu GetContextMenu()
        {
            // The menu is a shared resource in the control's XAML, so every lookup yields the same
            // instance that InputDataBrowserContextMenu_Opened updates.
            return (ContextMenu)this.FindResource("InputDataBrowserContextMenu");
        }

        /// <summary>
        /// Preview is enabled when the selected index falls within the number of folder files. That
        /// count is used even when a filter makes the displayed list shorter.
        /// </summary>
        void InputDataBrowserContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ((MenuItem)(LogicalTreeHelper.FindLogicalNode(GetContextMenu(), "Preview"))).IsEnabled = NumberUtil.IsBetween(
                                fileGrid.GetSelectedIndex(), 0,
                                this.folderFiles.Count - 1, true, true);
        }

        object GetSortKey(InputFileListItem item)
        {
            return ReflectionUtil.GetPropertyValue(item, sortPropertyName);
        }

        object GetDescendingSortKey(InputFileListItem item)
        {
            return ReflectionUtil.GetPropertyValue(item, sortPropertyName);
        }
    }
}

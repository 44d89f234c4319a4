/*
 * Lists the files of a directory given by a TypifiedPath and lets the user choose which file names
 * belong to an InputFileDefinition's FileNames list. Setting the definition or the path calls
 * ReloadFiles, which scans the directory into a dictionary keyed by lowercase name and collects
 * defined names that have no matching file. RefreshList then picks either the directory files or
 * those missing names, filters them by the search text and fills the row list. The grid draws and
 * selects rows through callbacks that index that row list and read properties by name from
 * columnProperties. Clicks, the Space key and the context menu change FileNames directly, and
 * ShowCounts then redraws the rows and the status text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.Controls;
using Morph.Controls.DataGrid;
using Morph.Controls.InputFile;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Transformations;

namespace Views
{
    /// <summary>
    /// Interaction logic for InputFileCtr.xaml
    /// </summary>
    internal sealed partial class InputFileCtr : UserControl
    {
        #region Private fields

        /// <summary>
        /// Rows currently shown, after filtering and any sorting; every grid row index points into
        /// this list.
        /// </summary>
        List<InputFileListItem> filesInCurrentDirectory = new List<InputFileListItem>();
        /// <summary>
        /// Files found in the directory, keyed by lowercase name with extension so that lookups
        /// ignore case.
        /// </summary>
        Dictionary<string, InputFileListItem> localDirectoryFileItems = new Dictionary<string, InputFileListItem>();
        /// <summary>
        /// Names in the definition that have no matching directory file.
        /// </summary>
        List<InputFileListItem> missingLocalDirectoryFiles = new List<InputFileListItem>();
        private InputFileDefinition _inputFileDefinition;
        private TypifiedPath _definedDirectory;
        /// <summary>
        /// One entry per grid column, in column order: the property to display, the property to
        /// sort by, and the alignment.
        /// </summary>
        private List<Tuple<string, string, TextAlignment>> columnProperties = new List<Tuple<string, string, TextAlignment>>();
        /// <summary>
        /// Null until a header is clicked; ResortFiles leaves the order unchanged while it is null.
        /// </summary>
        private ListSortDirection? sortDirection;
        private string sortColumn = Constants.FileNameRaw;
        #endregion

        #region C'tor

        public InputFileCtr()
        {
            this.InitializeComponent();

            this.FileGrid.GetRowContent(this.GetRowContentHandler);
            this.FileGrid.GetHeaderContent(this.GetHeaderContentHandler);

            this.FileGrid.IsRowSelected(this.GetIsRowSelected);

            // Receives the row index; each call toggles that row's file name in FileNames, so the
            // same click both selects and deselects. The Contains check is case-sensitive, unlike
            // the directory lookup.
            this.FileGrid.AfterCreateRow(e =>
            {
                if (this.GetFileDefinition().FileNames.Contains(this.filesInCurrentDirectory[e].FileNameWithExtension))
                {
                    this.GetFileDefinition().FileNames.Remove(this.filesInCurrentDirectory[e].FileNameWithExtension);
                }
                else
                {
                    this.GetFileDefinition().FileNames.Add(this.filesInCurrentDirectory[e].FileNameWithExtension);
                }
                this.ShowCounts();
            });
        }

        #endregion
        #region Event Handlers

        /// <summary>
        /// Rebuilds the columns and columnProperties together so that column i always matches entry
        /// i. When missing names are shown, only the name and IsdRaw columns appear and the context
        /// menu is removed.
        /// </summary>
        private void AddColumns()
        {
            this.FileGrid.Columns.Clear();
            this.columnProperties.Clear();
            this.AddColumn(Constants.NameRaw, 250, Constants.NameRaw, Constants.NameRaw, TextAlignment.Left);
            this.AddColumn(Constants.IsdRaw, 50, Constants.IsdRaw, null, TextAlignment.Left);
            if (!this.ShowMissingCheckBox.IsChecked.Value)
            {
                // Cells show SizeNumeric while header sorting uses Size.
                this.AddColumn(Constants.Size, 100, Constants.SizeNumeric, Constants.Size, TextAlignment.Right);
                this.AddColumn(Constants.LastModified, 150, Constants.LastModified, Constants.LastModified, TextAlignment.Left);
            }
            this.FileGrid.ContextMenu = this.ShowMissingCheckBox.IsChecked.Value ? null : this.FindFileCtrContextMenu();
        }

        private void AddColumn(string displayName, int width, string propertyName, string sortProperty, TextAlignment textAlignment)
        {
            this.FileGrid.Columns.Add(new Morph.Controls.DataGridColumn(displayName, width));
            // A null or empty sort property falls back to the displayed property; the IsdRaw
            // column, passed null, sorts by IsdRaw.
            if (String.IsNullOrEmpty(sortProperty))
            {
                sortProperty = propertyName;
            }
            this.columnProperties.Add(new Tuple<string, string, TextAlignment>(propertyName, sortProperty, textAlignment));
        }


        /// <summary>
        /// Called for each cell; reads the column's property from the row item by reflection and
        /// renders null as an empty string. A row index outside the list gives an empty,
        /// left-aligned cell with no brushes.
        /// </summary>
        private Tuple<string, TextAlignment, Brush, Brush> GetRowContentHandler(int colIndex, int rowIndex)
        {
            if (NumberUtil.IsBetween(rowIndex, 0, this.filesInCurrentDirectory.Count - 1))
            {
                Object value = ReflectionUtil.GetPropertyValue(this.filesInCurrentDirectory[rowIndex], this.columnProperties[colIndex].Item1);

                string val = String.Empty;
                if (value != null)
                {
                    val = value.ToString();
                }

                return new Tuple<string, TextAlignment, Brush, Brush>(val, this.columnProperties[colIndex].Item3, null, null);
            }
            else
            {
                return new Tuple<string, TextAlignment, Brush, Brush>(String.Empty, TextAlignment.Left, null, null);
            }
        }

        private void GetHeaderContentHandler(int columnIndex)
        {
            string clickedColumn = this.columnProperties[columnIndex].Item2;
            // A newly clicked column starts descending, and clicking the same column again flips
            // the direction; for example, three clicks on Size give Descending, Ascending,
            // Descending.
            if (clickedColumn != this.sortColumn)
            {
                this.sortDirection = ListSortDirection.Descending;
            }
            else
            {
                this.sortDirection = this.sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            }

            this.sortColumn = clickedColumn;
            // All indicators are cleared first so that only the clicked column shows plus for
            // ascending or minus for descending.
            this.FileGrid.ResetSortIndicators();

            if(this.sortDirection == ListSortDirection.Ascending)
            {
                this.FileGrid.Columns[columnIndex].AdditionalContentType = SortIndicator.PlusSignInCircle;
            }
            else if( this.sortDirection == ListSortDirection.Descending)
            {
                this.FileGrid.Columns[columnIndex].AdditionalContentType = SortIndicator.MinusSignInCircle;
            }

            this.ResortFiles();
        }

        /// <summary>
        /// Selection comes from FileNames membership rather than grid state, so it survives
        /// rebuilding the list; an out-of-range row counts as unselected.
        /// </summary>
        private bool GetIsRowSelected(int rowIndex)
        {
            if (!NumberUtil.IsBetween(rowIndex, 0, this.filesInCurrentDirectory.Count - 1))
            {
                return false;
            }
            return this.GetFileDefinition().FileNames.Contains(this.filesInCurrentDirectory[rowIndex].FileNameWithExtension);
        }


        #endregion

        /// <summary>
        /// Replaces the row list with a new sorted copy and then redraws. RefreshList does not call
        /// this, so after a refresh the rows appear in source order until a header is clicked
        /// again.
        /// </summary>
        private void ResortFiles()
        {
            if(this.sortDirection == ListSortDirection.Ascending)
            {
                this.filesInCurrentDirectory = this.filesInCurrentDirectory.OrderBy(e => ReflectionUtil.GetPropertyValue(e, this.sortColumn)).ToList();
            }
            else if(this.sortDirection == ListSortDirection.Descending)
            {
                this.filesInCurrentDirectory = this.filesInCurrentDirectory.OrderByDescending(e => ReflectionUtil.GetPropertyValue(e, this.sortColumn)).ToList();
            }
            this.ShowCounts();
        }

        #region public

        /// <summary>
        /// Rebuilds both caches but not the visible rows, so every caller follows it with
        /// RefreshList. With no definition or a blank path, both caches stay empty. Any exception,
        /// including one from an unreadable directory, goes to the ErrorBanner and can leave the
        /// caches partly filled.
        /// </summary>
        public void ReloadFiles()
        {
            try
            {
                this.localDirectoryFileItems.Clear();
                this.missingLocalDirectoryFiles.Clear();
                if( this.GetFileDefinition() != null && this.GetPath() != null && !string.IsNullOrWhiteSpace(this.GetPath().Value))
                {
                    // A relative path is resolved against the preferences, so preferences without
                    // a file path raise an error for the banner.
                    if (String.IsNullOrEmpty(AppContext.GetPreferences().FilePath) && this.GetPath().IsRelativePath(AppContext.GetPreferences()))
                    {
                        throw new Exception("Preferences must be saved to disk before using local dir.");
                    }

                    // Directory.GetFiles returns only the files directly in that folder, not those
                    // in subfolders.
                    foreach (var filePath in Directory.GetFiles(this.GetPath().GetAbsolutePathValue(AppContext.GetPreferences())))
                    {
                        var inf = new FileInfo(filePath);
                        var ifli = new InputFileListItem(inf.FullName, inf.Length, inf.LastWriteTime);
                        this.localDirectoryFileItems.Add(ifli.FileNameWithExtension.ToLower(), ifli);
                    }

                    foreach (string str in this.GetFileDefinition().FileNames)
                    {
                        // Both sides are lowercased, so a defined name such as Data.CSV matches
                        // the file data.csv and is not reported as missing.
                        if(!this.localDirectoryFileItems.ContainsKey(str.ToLower()))
                        {
                            this.missingLocalDirectoryFiles.Add(new InputFileListItem(str));
                        }
                    }
                }

                // The missing-files panel is visible only when at least one defined name is
                // missing.
                this.ResetFileRadioButtonsForMissingFiles();
                WpfUtil.SetVisibility(false, this.ErrorBanner);
            }
            catch (Exception ex)
            {
                this.ErrorBanner.Text = ex.Message;
                WpfUtil.SetVisibility(true, this.ErrorBanner);
            }
        }

        /// <summary>
        /// Chooses the source: directory files when the check box is off, missing names when it is
        /// on. An item passes when the filter is blank or its name contains the filter ignoring
        /// case; for example, the filter rep keeps Report.xlsx.
        /// </summary>
        public void RefreshList()
        {
            string currentNameFilter = this.SearchBox.Text;
            bool localDirectoryChecked = this.ShowMissingCheckBox.IsChecked.Value;

            // Grid selection is cleared before the list changes, because old row indexes would
            // point at different items.
            this.FileGrid.ResetRowSelection(true, false);
            this.AddColumns();

            this.filesInCurrentDirectory.Clear();

            IEnumerable<InputFileListItem> dataRows;

            if (!localDirectoryChecked)
            {
                dataRows = this.localDirectoryFileItems.Values;
            }
            else
            {
                dataRows = this.missingLocalDirectoryFiles;
            }
            
            foreach (InputFileListItem item in dataRows)
            {
                if (String.IsNullOrWhiteSpace(currentNameFilter) || item.FileNameWithExtension.StringContainsCaseInsensitive(currentNameFilter))
                {
                    this.filesInCurrentDirectory.Add(item);
                }
            }

            this.FileGrid.SetFilesPerPage(this.filesInCurrentDirectory.Count);
            this.ShowCounts();
        }

        private void ResetFileRadioButtonsForMissingFiles()
        {
            WpfUtil.SetVisibility(CollectionChecks.HasItems(this.missingLocalDirectoryFiles), this.MissingPanel);
        }
        #endregion

        private void NameFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                this.RefreshList();
            }
            catch (Exception ex)
            {
                AppContext.HandleError(ex, null);
            }
        }



        /// <summary>
        /// Adds the name of every listed row (only those passing the filter) to FileNames, skipping
        /// names already present so that none is added twice.
        /// </summary>
        private void missingFilesAddMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i <= this.filesInCurrentDirectory.Count - 1; i++)
                {
                    var itm = this.filesInCurrentDirectory[i];
                    if (!this.GetFileDefinition().FileNames.Contains(itm.FileNameWithExtension))
                    {
                        this.GetFileDefinition().FileNames.Add(itm.FileNameWithExtension);
                    }

                }
                this.ShowCounts();
            }
            catch (Exception ex)
            {
                AppContext.HandleError(ex, null);
            }
        }

        /// <summary>
        /// Removes the name of every listed row from FileNames; hidden rows keep their state.
        /// </summary>
        private void missingFilesRemoveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i <= this.filesInCurrentDirectory.Count - 1; i++)
                {
                    var itm = this.filesInCurrentDirectory[i];
                    if (this.GetFileDefinition().FileNames.Contains(itm.FileNameWithExtension))
                    {
                        this.GetFileDefinition().FileNames.Remove(itm.FileNameWithExtension);
                    }

                }
                this.ShowCounts();
            }
            catch (Exception ex)
            {
                AppContext.HandleError(ex, null);
            }
        }

        private void GetLocalDirectoryRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.RefreshList();
            }
            catch (Exception ex)
            {
                AppContext.HandleError(ex, null);
            }
        }

        private void fileEnumerationCtr_fileKeyDown(object sender, KeyEventArgs e)
        {
            // A SelectedGridRow of -1 means no row is selected; only the Space key is handled.
            if(this.FileGrid.SelectedGridRow == -1 ||  e.Key != Key.Space)
            {
                return;
            }

            // Space toggles the selected row's name in the same way as a row click.
            var item = this.filesInCurrentDirectory[this.FileGrid.SelectedGridRow].FileNameWithExtension;

            if (GetFileDefinition().FileNames.Contains(item))
            {
                GetFileDefinition().FileNames.Remove(item);
            }
            else
            {
                GetFileDefinition().FileNames.Add(item);
            }

            this.ShowCounts();
            // Marking the event handled stops the Space key from reaching other handlers.
            e.Handled = true;
        }

        private void ShowCounts()
        {
            // Rows are redrawn first so that the selection marks follow the current FileNames.
            this.FileGrid.RefreshRows(true);
            if (this.GetFileDefinition() != null)
            {
                //populate file count
                string counts = String.Format("{0} selected", ContractsUtil.QuantityString(this.GetFileDefinition().FileNames.Count, "file"));
                // The missing count is appended only when missing names exist.
                if (!CollectionUtil.IsListNullOrEmpty(this.missingLocalDirectoryFiles))
                {
                    counts += ", " + StringUtil.InParentheses(this.missingLocalDirectoryFiles.Count.ToString() + " missing ");
                }
                this.StatusText.Text = counts;
            }
        }

        public InputFileDefinition GetFileDefinition()
        {
            return _inputFileDefinition;
        }

        public void SetFileDefinition(InputFileDefinition value)
        {
            // Setting the same value again does nothing; otherwise the caches are reloaded and the
            // list is refilled.
            if (_inputFileDefinition == value)
            {
                return;
            }
            _inputFileDefinition = value;
            this.ReloadFiles();
            this.RefreshList();
        }

        public TypifiedPath GetPath()
        {
            return _definedDirectory;
        }

        public void SetPath(TypifiedPath value)
        {
            if (_definedDirectory == value)
            {
                return;
            }
            _definedDirectory = value;
            this.ReloadFiles();
            this.RefreshList();
        }
        

        public bool ValidateSelection()
        {
            // Requires a definition to have been set; an empty FileNames list focuses the grid,
            // shows an error and returns false.
            if (!this.GetFileDefinition().FileNames.Any())
            {
                this.FileGrid.Focus();
                DialogService.ShowError("No files are selected", null);
                return false;
            }
            return true;
        }

        private void OpenFileContextMenuItemClick(object sender, RoutedEventArgs e)
        {
            this.OpenFile();
        }

        private void OpenFile()
        {
            try
            {
                int selectedIndex = this.FileGrid.SelectedGridRow;
                if (!NumberUtil.IsBetween(selectedIndex, 0, this.filesInCurrentDirectory.Count - 1)) 
                {
                    return;
                }

                InputFileListItem selectedFile = this.filesInCurrentDirectory[selectedIndex];
                

                // A path that no longer exists is reported in a dialog instead of being started.
                if (!File.Exists(selectedFile.FilePath))
                {
                    throw new Exception(String.Format("file doesn't exist: {0}", selectedFile.FilePath));
                }

                // Opens the file with the program that the system associates with it.
                System.Diagnostics.Process.Start(selectedFile.FilePath);
            }
            catch(Exception ex)
            {
                DialogService.ShowError("error occurred: " + ex.Message, null);
            }
        }

        private void FileContextMenuOpened(object sender, RoutedEventArgs e)
        {
            var openFileMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.FindFileCtrContextMenu(), "openFileMenuItem");
            // Enables the Open item only when the selected row index is below the number of
            // directory files, counted before filtering.
            openFileMenuItem.IsEnabled = NumberUtil.IsBetween(this.FileGrid.SelectedGridRow, 0, this.localDirectoryFileItems.Count - 1);
        }

        private ContextMenu FindFileCtrContextMenu()
        {
            return (ContextMenu)this.FindResource("localDirectoryContextMenu");
        }
    }
}

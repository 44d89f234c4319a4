/*
 * Lists the files found under a search path according to a definition's search string, extension
 * and mode, and shows them in a grid that asks for each cell through a callback. Setting a
 * definition pushes its values into the search controls. Changes to the mode, search box or
 * extension selector call RefreshFiles, which rebuilds fileDetails and tells the grid how many
 * rows to draw. Column header clicks update the shared sortHeader and sortDirection and replace
 * fileDetails with a re-sorted list. ApplyToDefinition copies the search box and extension back to
 * the definition. Errors during a refresh are shown in ErrorHost instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Controls;
using Morph.Controls.InputFile;

namespace Views
{
    /// <summary>
    /// Interaction logic for InputFilesViewer.xaml
    /// </summary>
    internal sealed partial class InputFilesViewer : UserControl
    {
        #region Instance variables

        /// <summary>
        /// Input file metadata
        /// </summary>
        private InputFileDefinition inputFileDefinition;

        /// <summary>
        /// Path to data
        /// </summary>
        private TypifiedPath typifiedPath;


        /// <summary>
        /// Sort direction for files
        /// </summary>
        private ListSortDirection? sortDirection;


        /// <summary>
        /// Sort header
        /// </summary>
        private string sortHeader = Constants.FilePathSortKey;

        /// <summary>
        /// List of file details for each file
        /// </summary>
        private List<InputFileListItem> fileDetails = new List<InputFileListItem>();

        /// <summary>
        /// Columns 
        /// </summary>
        private List<Tuple<string, string, TextAlignment>> listColumns = new List<Tuple<string, string, TextAlignment>>();

        /// <summary>
        /// Semicolon delimited list of file extensions
        /// </summary>
        private string windowLoadedMessage = string.Empty;

        #endregion




        #region Constructors

        /// <summary>
        /// Builds the viewer with an empty definition and search path, then sets up the grid
        /// columns and their cell, header-click and context menu callbacks.
        /// </summary>
        public InputFilesViewer()
        {
            // Must run first, because SetDefinition writes into SearchBox, ExtensionSelector and
            // the mode radio group.
            this.InitializeComponent();
            // The field starts null, so a new definition never equals it and its search parameters
            // are always loaded into the controls here.
            this.SetDefinition(new InputFileDefinition());
            this.SetSearchPath(new TypifiedPath());
            this.buildColumns();
        }



        #endregion





        #region Public properties


        public TypifiedPath GetSearchPath()
        {
            return this.typifiedPath;
        }

        public void SetSearchPath(TypifiedPath value)
        {
            this.typifiedPath = value;
        }

        #endregion

        private void buildColumns()
        {
            // Clear
            this.FileGrid.GetColumnsDefinition().Clear();

            // Add columns
            this.addColumn(Constants.ColumnFilePath, 250, Constants.FilePath, Constants.FilePathSortKey);
            // No sort name is given, so addColumn falls back to the label and the column sorts by
            // the same property it displays.
            this.addColumn(Constants.ColumnLastModified, 50, Constants.LastModified);
            // This column displays the FileSize property but sorts by the property named by
            // ColumnFileSize, and its cells are right aligned.
            this.addColumn(Constants.ColumnFileSize, 100, Constants.FileSize, Constants.ColumnFileSize, TextAlignment.Right);
            // Displays the property named by ShortDotName but sorts by the property named by
            // FileName.
            this.addColumn(Constants.ColumnShortName, 150, Constants.ShortDotName, Constants.FileName);

            // Set method to populate cells
            this.FileGrid.SetPopulateCellFunc((columnIndex, itemIndex) =>
            {
                // Content
                if (NumberUtil.IsBetween(itemIndex, 0, this.fileDetails.Count - 1, true, true))
                {
                    // Item1 is the label, used as a property name on the list item, so listColumns
                    // must stay in the same order as the grid's columns; addColumn appends to both
                    // together.
                    object cellContent = ReflectionUtil.GetPropertyValue(this.fileDetails[itemIndex], this.listColumns[columnIndex].Item1);
                    string displayContent = string.Empty;
                    if (cellContent != null)
                    {
                        displayContent = cellContent.ToString();
                    }
                    // Null property values show as an empty string, and the alignment comes from
                    // the column's tuple.
                    return new Tuple<string, TextAlignment, Brush, Brush>(displayContent, this.listColumns[columnIndex].Item3, null, null);
                }
                else
                {
                    // Rows outside fileDetails, for example after the list shrinks, render blank
                    // and left aligned.
                    return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
                }              
            });

            // Set column header click method
            this.FileGrid.SetColumnHeaderClickFunc(new Action<int>(columnIndex =>
            {
                // Set correct sort condition
                string columnHeader = this.listColumns[columnIndex].Item2;
                // Columns are compared by sort key, not label. With sortDirection still null, a
                // first click on the file path column matches the default sortHeader and toggles
                // to Ascending, while a first click on any other column starts at Descending.
                if (columnHeader != this.sortHeader)
                {
                    this.sortDirection = ListSortDirection.Descending;
                }
                else
                {
                    this.sortDirection = this.sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                }
                this.sortHeader = columnHeader;

                // Update column header UI
                this.FileGrid.RemoveColumnHeaderAdornments();
                // Adornments are cleared on every column first, so only the clicked column shows
                // an arrow.
                if (this.sortDirection == ListSortDirection.Ascending)
                {
                    this.FileGrid.GetColumnsDefinition()[columnIndex].AdditionalContentType = SortIndicator.AscendingArrow;
                }
                else if (this.sortDirection == ListSortDirection.Descending)
                {
                    this.FileGrid.GetColumnsDefinition()[columnIndex].AdditionalContentType = SortIndicator.DescendingArrow;
                }

                // Resort
                this.sort();
            }));

            // Attach the file context menu
            this.FileGrid.GridContextMenu = this.getFileListContextMenu();
        }

        /// <summary>
        /// Re-sorts fileDetails by the property named in sortHeader, read through reflection, and
        /// redraws the cells without changing the row count.
        /// </summary>
        private void sort()
        {
            // Sort the dataset
            if (this.sortDirection == ListSortDirection.Ascending)
            {
                // The values are compared as objects, so the property must return values the
                // default comparer can compare with each other. OrderBy is stable, so equal keys
                // keep their previous order.
                this.fileDetails = this.fileDetails.OrderBy(e => ReflectionUtil.GetPropertyValue(e, this.sortHeader)).ToList();
            }
            else if (this.sortDirection == ListSortDirection.Descending)
            {
                this.fileDetails = this.fileDetails.OrderByDescending(e => ReflectionUtil.GetPropertyValue(e, this.sortHeader)).ToList();
            }

            // Refresh grid only
            this.FileGrid.ForceRefreshCellContent(true);
        }

        /// <summary>
        /// Adds a grid column and a matching listColumns entry of (display property, sort property,
        /// alignment), keeping both lists aligned by index.
        /// </summary>
        private void addColumn(string columnName, int columnWidth, string label, string sortByName = null, TextAlignment alignment = TextAlignment.Left)
        {
            this.FileGrid.GetColumnsDefinition().Add(new Morph.Controls.DataGridColumn(columnName, columnWidth));
            if (string.IsNullOrEmpty(sortByName))
            {
                // An omitted or empty sort name means the column sorts by its display property.
                sortByName = label;
            }
            this.listColumns.Add(new Tuple<string, string, TextAlignment>(label, sortByName, alignment));
        }




        #region Public methods

        public InputFileDefinition GetDefinition()
        {
            return this.inputFileDefinition;
        }

        /// <summary>
        /// Stores the definition and loads its search values into the controls. The value must not
        /// be null, because loadSearchParameters reads its properties.
        /// </summary>
        public void SetDefinition(InputFileDefinition value)
        {
            // Returns early when the same definition is set again, so the controls are not reset.
            if (this.inputFileDefinition == value)
            {
                return;
            }

            this.inputFileDefinition = value;

            this.loadSearchParameters();
        }


        /// <summary>
        /// Copies the definition's search values into the controls, then updates visibility and
        /// help text.
        /// </summary>
        private void loadSearchParameters()
        {
            this.setSearchString(this.inputFileDefinition.SearchString);
            this.SetSelectedExtension(this.inputFileDefinition.SearchExtension);
            // Mode is set before updateLayout and updateHelp, because both read the mode back from
            // the radio group.
            this.SetSearchMode(this.inputFileDefinition.SearchMode);
            this.updateLayout();
            this.updateHelp();
        }

        private void updateLayout()
        {
            // The extension label and selector are shown only in FilterByString mode.
            WpfUtil.SetVisibility(this.GetSearchMode() == InputFileSearchMode.FilterByString, this.ExtensionLabel, this.ExtensionSelector);
        }

        private void updateHelp()
        {
            // A mode other than these three leaves the previous help text in place.
            switch (this.GetSearchMode())
            {
                case InputFileSearchMode.FileName:
                    this.ModeLabel.Text = Constants.ExplainFilenameMode;
                    break;
                case InputFileSearchMode.FileExtension:
                    this.ModeLabel.Text = Constants.ExplainFileExtensionMode;
                    break;
                case InputFileSearchMode.FilterByString:
                    this.ModeLabel.Text = Constants.ExplainFilterMode;
                    break;
            }
        }

        /// <summary>
        /// Rebuilds fileDetails from the current search path and controls, refreshes the grid and
        /// summary, and shows any failure message in ErrorHost.
        /// </summary>
        public void RefreshFiles()
        {
            try
            {
                // Guard - warning if not possible to calculate relative paths
                this.fileDetails.Clear();
                // The list is cleared before anything can throw, so a failed refresh leaves no
                // stale rows in fileDetails.
                this.FileGrid.ResizeDataGrid(false, false);
              
                // Mode
                if (this.GetDefinition() != null && this.GetSearchPath() != null && !string.IsNullOrWhiteSpace(this.GetSearchPath().Value))
                {
                    // A relative search path needs the transformation's own file location to
                    // resolve, so an unsaved transformation cannot be searched and the message
                    // below is shown in ErrorHost.
                    if (string.IsNullOrEmpty(AppContext.GetTransformation().FilePath) && this.GetSearchPath().IsRelativePath(AppContext.GetTransformation()))
                    {
                        throw new Exception("The transformation has not been saved to a physical file path (.fst). " +
                            "Morph requires this in order to work with relative locations for source and target. " +
                            "Please use the 'Save' or 'Save as' commands from the Transformation menu.");
                    }

                    // Searches the resolved absolute path using the text, extension and mode
                    // currently in the controls, not the definition's stored values.
                    foreach (var filePath in InputFileDefinition.FindFiles(this.GetSearchPath().GetAbsolutePathValue(AppContext.GetTransformation()), this.getSearchString(),
                        this.GetSelectedExtension(), this.GetSearchMode()))
                    {
                        FileInfo fileInfo = new FileInfo(filePath);
                        // FileInfo.Length throws if the file has gone since it was found; that
                        // exception is reported through the catch block.
                        this.fileDetails.Add(new InputFileListItem(fileInfo.FullName, fileInfo.Length, fileInfo.LastWriteTime));
                    }
                }

                // Refresh UI
                this.FileGrid.UpdateItemCount(this.fileDetails.Count);
                this.FileGrid.ForceRefreshCellContent(true);
                this.SummaryLabel.Text = string.Format("{0} found", ContractsUtil.QuantityString(this.fileDetails.Count, "file"));
                // A successful refresh hides any error left over from an earlier attempt.
                WpfUtil.SetVisibility(false,this.ErrorHost);
            }
            catch (Exception e)
            {
                // The summary is cleared so it does not report a count from a previous search.
                this.SummaryLabel.Text = string.Empty;
                this.ErrorHost.Text = e.Message;
                WpfUtil.SetVisibility(true, this.ErrorHost);
            }
        }

        /// <summary>
        /// Gets the semicolon delimited string of file extensions for list
        /// </summary>
        /// <returns></returns>
        public string GetExtensionFilter()
        {
            // Returns the filter string exactly as last passed to SetExtensionFilter.
            return this.windowLoadedMessage;
        }

        /// <summary>
        /// Sets the semicolon delimited string of file extensions for list
        /// </summary>
        public void SetExtensionFilter(string value)
        {
            this.windowLoadedMessage = value;
            // Splitting keeps every entry, so "csv;txt" gives two entries, and an empty segment
            // becomes an empty entry. The value must not be null.
            List<string> extensions = this.windowLoadedMessage.Split(';').ToList();
            
            // The all-files entry is always placed first and selected, so any earlier selection is
            // dropped.
            extensions.Insert(0, Constants.AllFiles);
            this.ExtensionSelector.ItemsSource = extensions;
            this.ExtensionSelector.SelectedIndex = 0;
        }

        /// <summary>
        /// Gets the string to search for
        /// </summary>
        /// <returns></returns>
        private string getSearchString()
        {
            return this.SearchBox.Text;
        }

        /// <summary>
        /// Sets the string to search for
        /// </summary>
        private void setSearchString(string value)
        {
            this.SearchBox.Text = value;
        }

        /// <summary>
        /// Gets the extension to use to filter the file list
        /// </summary>
        /// <returns></returns>
        public string GetSelectedExtension()
        {
            // Throws if nothing is selected; ApplyToDefinition checks for that before calling.
            return this.ExtensionSelector.SelectedValue.ToString();
        }

        /// <summary>
        /// Sets the extension to use to filter the file list
        /// </summary>
        public void SetSelectedExtension(string value)
        {
            // Only selects the value if it is one of the items that SetExtensionFilter loaded.
            this.ExtensionSelector.SelectedValue = value;
        }

        /// <summary>
        /// Gets the search mode of the viewer
        /// </summary>
        /// <returns></returns>
        public InputFileSearchMode GetSearchMode()
        {
            // Relies on the radio group's item order matching the numeric values of
            // InputFileSearchMode.
            return (InputFileSearchMode)this.rdgFileSearchMode.SelectedIndex;
        }

        /// <summary>
        /// Sets the search mode of the viewer
        /// </summary>
        public void SetSearchMode(InputFileSearchMode value)
        {
            // Uses the enum's numeric value as the radio group's index.
            this.rdgFileSearchMode.SelectedIndex = (int)value;
        }


        /// <summary>
        /// Syncs the search properties of the definition to the current UI state
        /// </summary>
        public bool ApplyToDefinition()
        {
            // Search mode is not copied here, because the mode selection handler writes it to the
            // definition as soon as it changes.
            this.GetDefinition().SearchString = this.SearchBox.Text;
            if (this.ExtensionSelector.SelectedValue != null)
                this.GetDefinition().SearchExtension = this.GetSelectedExtension();

            // Always reports success.
            return true;
        }

        #endregion



        #region Event handlers

        private void usrSearchDirection_SelectionChanged(object sender, EventArgs e)
        {
            // Writes the new mode to the definition before updating layout, help text and the file
            // list.
            this.GetDefinition().SearchMode = this.GetSearchMode();
            this.updateLayout();
            this.updateHelp();
            this.RefreshFiles();
        }

        private void txtPanelFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.RefreshFiles();
        }

        private void cboExtensions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.RefreshFiles();
        }

        /// <summary>
        /// Enables / disables the open menu option for the file display
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fileListContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(this.getFileListContextMenu(), "selectinfileListContextMenuMenuItem")).IsEnabled = 
                NumberUtil.IsBetween(this.FileGrid.GetSelectedRowIndex(),0,this.fileDetails.Count - 1,true,true);
        }

        /// <summary>
        ///  Select in the file listing context menu clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void selectInFileListingContextMenuMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.selectInFileListing();
        }

        /// <summary>
        /// Opens the currently selected file
        /// </summary>
        private void selectInFileListing()
        {
            try
            {
                // Guard
                int selectedItemIndex = this.FileGrid.GetSelectedRowIndex();
                // An out-of-range selection, such as no selected row, returns without any message.
                if (!NumberUtil.IsBetween(selectedItemIndex, 0, this.fileDetails.Count - 1, true, true))
                {
                    return;
                }

                InputFileListItem selectedItem = this.fileDetails[selectedItemIndex];
                // Checked first so that a file removed since the last refresh gives a message
                // naming its path.
                if(!File.Exists(selectedItem.FilePath))
                {
                    throw new Exception(string.Format("Could not find the file '{0}'",selectedItem.FilePath));
                }
                // Passes the file path to Process.Start to open it.
                Process.Start(selectedItem.FilePath);
            }
            catch (Exception exception)
            {
                // Every failure, including the missing-file case above, is shown as the fixed
                // prefix followed by the exception's message.
                DialogService.ShowSimpleException(Constants.ErrorCouldNotStartExplorer + exception.Message, null);
            }
           
        }

       /// <summary>
       /// Gets the file list context menu
       /// </summary>
       /// <returns></returns>
        private ContextMenu getFileListContextMenu()
        {
            // FindResource throws if the resource key cannot be found.
            return (ContextMenu)this.FindResource("listingsPanelFileListContextMenu");
        }


        #endregion

    }
}

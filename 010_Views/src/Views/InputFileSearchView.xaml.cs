using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Controls.InputFile;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.CSContracts.Util.Contracts;
  
namespace Views {
  /// <summary>
  /// A control for choosing transformation input files
  /// </summary>
  internal sealed partial class InputFileSearchView : UserControl {

    //~--- fields -------------------------------------------------------------

    private InputFileDefinition _inputFileDefinition;

    // Used to store the last sorted property and direction
    private ListSortDirection? _lastSortDirection;

    // Path values
    private TypifiedPath _path = new TypifiedPath(true);

    /// <summary>
    /// Holds the raw semicolon-separated extension list given to SetSearchExtensions;
    /// GetSearchExtensions returns it unchanged, without the "&lt;All&gt;" entry added to the
    /// drop-down.
    /// </summary>
    private string                                       _pathValue = string.Empty;
    private List<InputFileListItem>                      _resultFileList = new List<InputFileListItem>();
    /// <summary>
    /// One entry per grid column, in column order: Item1 is the property shown in the cell, Item2
    /// the property sorted on, Item3 the alignment. Indexes here must match ResultsGrid.Columns, so
    /// both are only filled together through AddColumn.
    /// </summary>
    private List<Tuple<string, string, TextAlignment>>   _resultSortFields = new List<Tuple<string, string, TextAlignment>>();
    /// <summary>
    /// Starts as the sort key of both the Timestamp and FileName columns, so the first click on
    /// either of those headers toggles the direction instead of switching columns.
    /// </summary>
    private string                                       _sortCulumn = "FilePath";

    //~--- constructors -------------------------------------------------------

    /// <summary>
    /// Initializes a new instance of the <see cref="InputFileSearchView" /> class.
    /// </summary>
    public InputFileSearchView() {
      InitializeComponent();
      // Runs after InitializeComponent because it fills ResultsGrid and reads the context menu
      // resource, which exist only once the XAML has loaded.
      InitializeResultFileList();
    }

    //~--- methods ------------------------------------------------------------

    /// <summary>
    /// Gets the input path 
    /// </summary>
    /// <returns></returns>
    public TypifiedPath GetSearchPath() {
      return _path;
    }

    /// <summary>
    /// Sets the input path 
    /// </summary>
    public void SetSearchPath(TypifiedPath value) {
      _path = value;
    }

    /// <summary>
    /// Initializes the result file list datagrid.
    /// </summary>
    private void InitializeResultFileList() {
      ResultsGrid.Columns.Clear();
      // The first argument is the header text and the third is the property shown. Timestamp and
      // FileName both sort by FilePath, while a null sort name, as for Directory, falls back to
      // the shown property.
      AddColumn("Timestamp", 250, "LastModificationTimestamp", "FilePath", TextAlignment.Left);
      AddColumn("Directory", 50, "DirectoryPathName", null, TextAlignment.Left);
      AddColumn("Size", 100, "TextSize", "Size", TextAlignment.Right);
      AddColumn("FileName", 150, "FileName", "FilePath", TextAlignment.Left);
      // The grid asks for cell text by column and row index. A row index outside the current list,
      // for example after a refresh has shrunk it, yields an empty left-aligned cell instead of an
      // exception.
      ResultsGrid.CellSource = ((dataGridColumn, datagridRow) => {
                                 // Validate index value
                                 if (!datagridRow.IsBetween(0, _resultFileList.Count - 1, true, true)) {
                                   return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);

                                 }

                                 object value = _resultFileList[datagridRow].GetPropertyValue(_resultSortFields[dataGridColumn].Item1);
                                 var  cellValue = string.Empty;
                                 if (value != null) {
                                   cellValue = value.ToString();
                                 }
                                 return new Tuple<string, TextAlignment, Brush, Brush>(cellValue, _resultSortFields[dataGridColumn].Item3, null, null);
                               });
      ResultsGrid.ColumnHeaderClick += (idx) => {
                                        var sortColumn = _resultSortFields[idx].Item2;
                                        // A header on a different sort key always starts
                                        // descending, and the same key alternates between the two
                                        // directions. From the null start state the same key goes
                                        // to ascending, because null is not Ascending.
                                        _lastSortDirection = sortColumn != _sortCulumn ? ListSortDirection.Descending : _lastSortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                                        _sortCulumn = sortColumn;
                                        // Redraws the headers before the sort arrow is set on the
                                        // clicked column. The list itself is reordered and redrawn
                                        // afterwards by ApplySearchItemSorting.
                                        ResultsGrid.Render();
                                        if (_lastSortDirection == ListSortDirection.Ascending) {
                                          ResultsGrid.Columns[idx].AdditionalContentType = ColumnContentType.SortAscending;
                                        }
                                        else if (_lastSortDirection == ListSortDirection.Descending) {
                                          ResultsGrid.Columns[idx].AdditionalContentType = ColumnContentType.SortDescending;
                                        }
                                        ApplySearchItemSorting();
                                      };
      ResultsGrid.GridContextMenu = GetDataGridContextMenu();
    }

    /// <summary>
    /// Adds the column.
    /// </summary>
    /// <param name="fileProperty">The file property.</param>
    /// <param name="width">The width.</param>
    /// <param name="displayName">Display name of the header.</param>
    /// <param name="sortName">Name of the sort.</param>
    /// <param name="align">The align.</param>
    private void AddColumn(string fileProperty, int width, string displayName, string sortName, TextAlignment align) {
      // The Columns.Add and _resultSortFields.Add calls must stay paired so that a column index
      // also indexes _resultSortFields.
      ResultsGrid.Columns.Add(new Morph.Controls.DataGrid.DataGridColumn(fileProperty, width));
      if (string.IsNullOrEmpty(sortName)) {
        // An empty or null sort name means the column sorts on the property it displays.
        sortName = displayName;
      }
      _resultSortFields.Add(new Tuple<string, string, TextAlignment>(displayName, sortName, align));
    }

    /// <summary>
    /// Applies the search item sorting.
    /// </summary>
    private void ApplySearchItemSorting() {
      if (_lastSortDirection == ListSortDirection.Ascending) {
        // Builds a new list instead of sorting in place, so the grid must be re-rendered before it
        // shows the new order. With no direction chosen yet, the order from FindFiles is kept.
        _resultFileList = _resultFileList.OrderBy(e => e.GetPropertyValue(_sortCulumn)).ToList();
      }
      else if (_lastSortDirection == ListSortDirection.Descending) {
        _resultFileList = _resultFileList.OrderByDescending(e => e.GetPropertyValue(_sortCulumn)).ToList();
      }
      ResultsGrid.Render(true);
    }

    /// <summary>
    /// Gets the current data bound input file.
    /// </summary>
    /// <returns></returns>
    public InputFileDefinition GetInputDefinition() {
      return _inputFileDefinition;
    }

    /// <summary>
    /// Sets the current data bound input file.
    /// </summary>
    /// <param name="value">The value.</param>
    public void SetInputDefinition(InputFileDefinition value) {
      // Compares references, so setting the same definition again skips InitializeUi and keeps
      // whatever the user has typed.
      if (_inputFileDefinition == value) {
        return;
      }
      _inputFileDefinition = value;

      // Init ui
      InitializeUi();
    }

    /// <summary>
    /// Initializes the user interface.
    /// </summary>
    private void InitializeUi() {
      // Assigning the search text and extension can raise TextChanged and SelectionChanged, which
      // call RefreshFileList. Those calls read the mode before SetSearchMode has applied it.
      SetSearchInputPath(_inputFileDefinition.SearchString);
      SetSearchExtension(_inputFileDefinition.SearchExtension);
      SetSearchMode(_inputFileDefinition.SearchMode);
      DisplayExtensionSelectionStatus();
      DisplaySettingsDescriptionLabel();
    }

    /// <summary>
    /// Displays the extension selection status.
    /// </summary>
    private void DisplayExtensionSelectionStatus() {
      // Extension from list can only be applied in folder / directory search mode

      // In file search mode, the search extension field is hidden

      WpfUtil.SetVisibility(GetSearchMode() == InputFileSearchMode.Directory ? true : false, ExtensionLabel, ExtensionSelector);
    }

    /// <summary>
    /// Displays the settings description label.
    /// </summary>
    private void DisplaySettingsDescriptionLabel() {
      // The search mode value is used as an index into these three texts, so the enum order must
      // match Directory, file and separate-settings order here.
      ModeHint.Text = HelperUtil.Choose((int)GetSearchMode(), new[] { "Folder(s) inheriting from the settings in the root node --- &&folder&&", "File(s) inheriting from the settings in the root node --- &&file&&", "File(s) with separate settings" });
    }

    /// <summary>
    /// Loads the search result file list.
    /// </summary>
    public void RefreshFileList() {
      try {
        // The list is cleared before any check, so a missing definition, empty path or error
        // leaves an empty grid rather than stale results.
        _resultFileList.Clear();
        ResultsGrid.ClearSelection(false, false);

        // Cast the path to absolute path.
        if ((GetInputDefinition() != null) && (GetSearchPath() != null) && !string.IsNullOrWhiteSpace(GetSearchPath().Value)) {
          // A relative search path can only be resolved against the project file, so without a
          // saved project path the search stops with a message shown in the error banner.
          if (string.IsNullOrEmpty(global::AppServices.GetDefault().FilePath) && GetSearchPath().IsRelativePath(global::AppServices.GetDefault())) {
            throw new Exception("Full path is not available for project. Relative path can not be used to perform the search.");
          }
          foreach (string fileName in InputFileDefinition.FindFiles(GetSearchPath().GetAbsolutePathValue(global::AppServices.GetDefault()), GetSearchInputPath(), GetSearchExtension(), GetSearchMode())) {
            var fi = new FileInfo(fileName);
            // The file is read once when listed; size and timestamp are not refreshed until the
            // next search.
            _resultFileList.Add(new InputFileListItem(fi.FullName, fi.Length, fi.LastWriteTime));
          }
        }

        // Rebind
        ResultsGrid.SetCellCountAndRedraw(_resultFileList.Count);
        // Newly found files are shown in discovery order even if a sort direction is set;
        // ApplySearchItemSorting runs only on a header click.
        ResultsGrid.Render(true);

        // Update status line
        StatusText.Text = _resultFileList.Count.QuantityString("result")+" found.";

        // Hide error label
        WpfUtil.SetVisibility(false, ErrorBanner);
      }
      catch (Exception ex) {
        // Hide status line
        StatusText.Text = string.Empty;

        // Display error label
        ErrorBanner.LblMessage = ex.Message;
        // Every failure, including file system errors from FindFiles, ends up in the banner
        // instead of propagating to the event that triggered the refresh.
        WpfUtil.SetVisibility(true, ErrorBanner);
      }
    }

    /// <summary>
    /// Gets the list of search extensions.
    /// </summary>
    /// <returns></returns>
    public string GetSearchExtensions() {
      return _pathValue;
    }

    /// <summary>
    /// Sets the list of search extensions.
    /// </summary>
    /// <param name="value">The value.</param>
    public void SetSearchExtensions(string value) {
      _pathValue = value;
      List<string> extensions = _pathValue.Split(';').ToList();
      // "<All>" is always item 0 and is selected by default, so the selected extension is never
      // empty after this call.
      extensions.Insert(0, "<All>");
      ExtensionSelector.ItemsSource = extensions;
      ExtensionSelector.SelectedIndex = 0;
    }

    /// <summary>
    /// Gets the text in the search box.
    /// </summary>
    /// <returns></returns>
    private string GetSearchInputPath() {
      return SearchBox.Text;
    }

    /// <summary>
    /// Sets the text in the search box.
    /// </summary>
    /// <param name="value">The value.</param>
    private void SetSearchInputPath(string value) {
      SearchBox.Text = value;
    }

    /// <summary>
    /// Gets the extension from DropDown List.
    /// </summary>
    /// <returns></returns>
    public string GetSearchExtension() {
      // Throws when nothing is selected, for example before SetSearchExtensions has filled the
      // list. RefreshFileList catches that and shows it in the error banner.
      return ExtensionSelector.SelectedValue.ToString();
    }

    /// <summary>
    /// Sets the extension in DropDown List.
    /// </summary>
    /// <param name="value">The value.</param>
    public void SetSearchExtension(string value) {
      ExtensionSelector.SelectedValue = value;
    }

    /// <summary>
    /// Gets the search mode selected by the user.
    /// </summary>
    /// <returns></returns>
    public InputFileSearchMode GetSearchMode() {
      // The radio group index is cast directly, so the button order must follow the
      // InputFileSearchMode values.
      return (InputFileSearchMode)ModeSelector.uiRadioButtonGroupIndex;
    }

    /// <summary>
    /// Sets the search mode selected by the user.
    /// </summary>
    /// <returns></returns>
    public void SetSearchMode(InputFileSearchMode value) {
      ModeSelector.uiRadioButtonGroupIndex = (int)value;
    }

    /// <summary>
    /// Writes the current search text and extension to the bound definition.
    /// </summary>
    /// <returns>always true</returns>
    public bool CommitToDefinition() {
      // Update model with latest UI values.
      GetInputDefinition().SearchString = SearchBox.Text;
      if (ExtensionSelector.SelectedValue != null) {
        GetInputDefinition().SearchExtension = GetSearchExtension();
      }
      return true;
    }

    #region Control Event Handling

    /// <summary>
    /// Handles the CheckedChanged event of the UiRadioButtonGroup control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void UiRadioButtonGroup_CheckedChanged(object sender, EventArgs e) {
      // Writes to the definition at once, unlike the search text and extension, which only reach
      // it through CommitToDefinition.
      GetInputDefinition().SearchMode = GetSearchMode();
      DisplayExtensionSelectionStatus();
      DisplaySettingsDescriptionLabel();
      RefreshFileList();
    }

    /// <summary>
    /// Handles the TextChanged event of the uiSearchInputBox control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
    private void UiSearchInputBox_TextChanged(object sender, TextChangedEventArgs e) {
      RefreshFileList();
    }

    /// <summary>
    /// Handles the SelectionChanged event of the uiSearchExtension control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
    private void UiSearchExtension_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      RefreshFileList();
    }

    /// <summary>
    /// Handles the MouseDoubleClick event of the uiResultList control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void UiResultList_MouseDoubleClick(object sender, RoutedEventArgs e) {
      OpenSelectedResultFile();
    }

    /// <summary>
    /// Opens the selected result file.
    /// </summary>
    private void OpenSelectedResultFile() {
      try {
        int selectedIndex = ResultsGrid.SelectedRowIndex;
        // The selected row is re-checked against the current list because a refresh may have
        // shrunk it since the selection was made.
        if (selectedIndex.IsBetween(0, _resultFileList.Count - 1, true, true)) {
          InputFileListItem item = _resultFileList[selectedIndex];
          if (!File.Exists(item.FilePath)) {
            throw new Exception("The following file does not exist" + item.FilePath + ".");
          }
          // Opens the file with the shell's associated program for that file type.
          Process.Start(item.FilePath);
        }
      }
      catch (Exception ex) {
        global::MessageService.ShowError("The result file could not be opened: " + ex.Message, null);
      }
    }

    /// <summary>
    /// Gets the context menu of the result list.
    /// </summary>
    /// <returns></returns>
    private ContextMenu GetDataGridContextMenu() {
      return (ContextMenu)FindResource("DataGridContextMenu");
    }

    /// <summary>
    /// Handles the Opened event of the result list context menu.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void DataGridContextMenu_Opened(object sender, RoutedEventArgs e) {
      ((MenuItem)LogicalTreeHelper.FindLogicalNode(GetDataGridContextMenu(), "OpenMenuItem")).IsEnabled = ResultsGrid.SelectedRowIndex.IsBetween(0, _resultFileList.Count - 1, true, true);
    }

    #endregion Control Event Handling
  }
}

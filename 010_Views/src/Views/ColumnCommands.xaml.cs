/*
 * Lets the user look up the transformations that use or produce a named column, shows them in a
 * sortable grid and opens one for editing in the main window. Only one window is kept at a time:
 * the constructor registers it with AppContext, OnClosing clears that registration, and
 * ProcessShowFindActionsWindow reuses the registered window when there is one. The grid is built
 * first and its saved layout restored after, and OnClosed writes the layout back. A search runs
 * from the constructor, BringToFront, the Return key or the add button, and it always reads the
 * name from the text box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.Transformations;
using Morph.FindActions;

namespace Views
{
  /// <summary>
  /// Interaction logic for ColumnCommands.xaml
  /// </summary>
  internal sealed partial class ColumnCommands : Window
  {
    public ColumnCommands(string columnName)
    {
      InitializeComponent();

      // Registers this window as the instance that ProcessShowFindActionsWindow reuses until
      // OnClosing clears it.
      AppContext.SetFindActionsWindow(this);
      Owner = (Window)AppContext.GetOwnerWindow();

      // The grid columns must exist before LoadFindActionsWindowSettings restores their saved
      // widths.
      InitializeUserControl();
      LoadFindActionsWindowSettings();

      _columnNameTextBox.Focus();

      // With an empty name the grid stays empty until the user types a name and presses Return.
      if (!string.IsNullOrEmpty(columnName))
      {
        ColumnName = columnName;
        PopulateList();
      }
    }

    /// <summary>
    /// Reuses this window for another column and replaces the rows; a blank name leaves the
    /// previous rows, since PopulateList then returns early.
    /// </summary>
    public void BringToFront(string columnName)
    {
      Show();

      ColumnName = columnName;

      PopulateList();
    }

    /// <summary>
    /// After this runs, the next ProcessShowFindActionsWindow call builds a new window instead of
    /// reusing this one.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
      AppContext.SetFindActionsWindow(null);
      base.OnClosing(e);
    }

    protected override void OnClosed(EventArgs e)
    {
      SaveFindActionsWindowSettings();
      base.OnClosed(e);
    }

    /// <summary>
    /// Re-runs the search for the typed name; ColumnNameTextBox_TextChanged enables this button
    /// only while the name is not blank.
    /// </summary>
    private void AddNewActionButton_Click(object sender, RoutedEventArgs e)
    {
      PopulateList();
    }

    private void EditSelectedActionButton_Click(object sender, RoutedEventArgs e)
    {
      EditSelectedAction();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void InitializeUserControl()
    {
      _actionsDataGrid.InitializeGrid(typeof(FindActionsListItem));
      _actionsDataGrid.AddGridColumn("Description", "Description", 240);
      _actionsDataGrid.AddGridColumn("Table", "TableName", 100);
      _actionsDataGrid.AddGridColumn("Note", "Note", 150);
      _actionsDataGrid.SetDefaultSortableColumns(new[] { "Description" });
      _actionsDataGrid.SetSelectionChangedHandler(DataGridSelectionChangedEventHandler);
      _actionsDataGrid.SetDoubleClickedHandler(rowIndex => EditSelectedAction());
    }

    public void PopulateList()
    {
      // A blank or whitespace-only name runs no search and leaves the current rows in the grid.
      if (string.IsNullOrWhiteSpace(ColumnName))
      {
        return;
      }

      // Radio index 0 finds the actions that use the column; any other index finds the actions
      // that produce it.
      List<TransformationBase> actions = _searchModeRadioGroup.SelectedIndex == 0
        ? NameGenerator.FindActionsUsingColumn(AppContext.GetProject(), ColumnName)
        : NameGenerator.FindActionsProducingColumn(AppContext.GetProject(), ColumnName);
      PopulateList(actions);
    }
    
    public string ColumnName
    {
      get { return _columnNameTextBox.Text; }
      set { _columnNameTextBox.Text = value; }
    }

    private void EditSelectedAction()
    {
      var findActionsListItem = (FindActionsListItem)_actionsDataGrid.GetSelectedItem();

      // Nothing happens when no row is selected.
      if (findActionsListItem != null)
      {
        AppContext.GetMainWindow().EditTransformation(findActionsListItem.Action);
      }
    }

    /// <summary>
    /// Line breaks in notes become spaces so each note fits on one grid row; "a\r\nb" shows as
    /// "a b".
    /// </summary>
    private void PopulateList(List<TransformationBase> actions)
    {
      var findActionsListItems = new List<FindActionsListItem>();
      foreach (var action in actions)
      {
        var findActionsListItem = new FindActionsListItem(
          ActionIconResolver.GetImageForAction(action),
          action.LongDisplayName,
          action.Table.Name,
          action.Note.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " "),
          action);
        findActionsListItems.Add(findActionsListItem);
      }

      _actionsDataGrid.InitializeGridItemsSource(findActionsListItems);
    }

    private void ColumnNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Keeps the add button disabled while the name is blank, the same case in which PopulateList
      // returns early.
      _addNewActionButton.IsEnabled = !string.IsNullOrWhiteSpace(ColumnName);
    }

    private void ColumnNameTextBox_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        PopulateList();
      }
    }

    private void DataGridSelectionChangedEventHandler()
    {
      // Keeps the edit button in step with whether a row is selected.
      _editSelectedActionButton.IsEnabled = _actionsDataGrid.GetSelectedItem() != null;
    }

    private void DataGrid_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        EditSelectedAction();
      }
    }

    private void LoadFindActionsWindowSettings()
    {
      // Restores the saved position and size and keeps tracking them;
      // SaveFindActionsWindowSettings stops tracking and stores the column widths.
      WindowPlacement.TrackWindow(this, AppContext.GetPreferences().FindActionsWindowLocationAndSize, true);
      WindowPlacement.LoadDataGridColumnWidths(_actionsDataGrid, AppContext.GetPreferences().FindActionsWindowColumnWidths);
    }

    private void SaveFindActionsWindowSettings()
    {
      WindowPlacement.StopTracking(this, AppContext.GetPreferences().FindActionsWindowLocationAndSize);
      WindowPlacement.SaveDataGridColumnWidths(_actionsDataGrid, AppContext.GetPreferences().FindActionsWindowColumnWidths);
    }

    public static void ProcessShowFindActionsWindow(string columnName)
    {
      // An open window is brought forward and searched again, so a second window is never created
      // while one is registered.
      if (AppContext.GetFindActionsWindow() != null)
      {
        AppContext.GetFindActionsWindow().BringToFront(columnName);
        return;
      }

      var findActionsWindow = new ColumnCommands(columnName);
      findActionsWindow.Show();
    }
  }
}

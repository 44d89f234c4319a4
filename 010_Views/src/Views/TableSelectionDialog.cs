/*
 * A modal dialog for choosing one table from a list. ChooseTable passes in the tables, the current
 * table and a description, shows the dialog, and on acceptance writes the chosen table back
 * through its ref parameter. The chooser control is filled on load. OK is enabled only while a
 * table is selected, and both OK and a double-click accept the selection.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Views
{
  internal sealed partial class TableSelectionDialog : DialogWindow
  {
    private List<Table> tables;
    private Table selectedTable;
    private string tableName = string.Empty;

    public TableSelectionDialog() => this.InitializeComponent();

    public List<Table> GetTables() => this.tables;

    public void SetTables(List<Table> e) => this.tables = e;

    public Table GetSelectedTable() => this.selectedTable;

    public void SetSelectedTable(Table e) => this.selectedTable = e;

    public string GetTableName() => this.tableName;

    public void SetTableName(string e) => this.tableName = e;

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      this.ResizeMode = ResizeMode.CanResizeWithGrip;
      this.SizeToContent = SizeToContent.Manual;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      WpfUtil.RemoveWindowMaximizeButton((Window) this);
      WpfUtil.RemoveWindowMinimizeButton((Window) this);
      // Passing the current table lets the chooser open with it preselected.
      this.TableChooser.LoadTables(this.GetTables(), this.GetSelectedTable(), this.GetTableName());
      this.UpdateOkButton();
    }

    private void OnSelectionChanged(object sender, EventArgs e) => this.UpdateOkButton();

    private void OnTableDoubleClick(object sender, ObjectEventArgs<int> e) => this.AcceptSelection();

    private void OnOkClick(object sender, RoutedEventArgs e) => this.AcceptSelection();

    private void UpdateOkButton()
    {
      // The cast to object makes this a plain reference check that skips any == overload on Table.
      this.OkButton.IsEnabled = (object) this.TableChooser.GetSelectedTable() != null;
    }

    private void AcceptSelection()
    {
      // A double-click can arrive with nothing selected, so acceptance is refused unless the
      // chooser has a table.
      if ((object) this.TableChooser.GetSelectedTable() == null)
        return;
      this.SetSelectedTable(this.TableChooser.GetSelectedTable());
      this.DialogResult = new bool?(true);
    }

    public static bool ChooseTable(
      List<Table> tables,
      ref Table t,
      string description,
      Window owner)
    {
      TableSelectionDialog winDlg = new TableSelectionDialog();
      winDlg.SetTables(tables);
      winDlg.SetSelectedTable(t);
      winDlg.SetTableName(description);
      // A null owner falls back to the main window, so the dialog is always owned.
      winDlg.Owner = owner ?? AppServices.GetMainWindow();
      TableSelectionDialog cls = winDlg;
      int num = cls.ShowDialog().Value ? 1 : 0;
      // On cancel, t keeps the value the caller passed in.
      if (num != 0)
        t = cls.GetSelectedTable();
      return num != 0;
    }
  }
}

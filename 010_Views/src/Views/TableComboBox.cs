#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Morph.CSContracts.Database;

namespace Views
{
  /// <summary>
  /// The table list of a database connector (the table mode of TableSourceSelector): a combo box of the connector's
  /// tables, shown and selected by full name. A stored name that the read list does not hold stays in the list as a
  /// missing table, so the choice is kept and shows its missing mark.
  /// </summary>
  internal sealed class TableComboBox : ComboBox
  {
    public TableComboBox()
    {
      this.DisplayMemberPath = nameof (DbTable.DisplayName);
      this.SelectedValuePath = nameof (DbTable.FullName);
    }

    /// <summary>
    /// Shows the stored table alone, while the connector's full list is still being read.
    /// </summary>
    public void SetTables(string connectorName, bool isShared, string selectedName)
    {
      List<DbTable> tables = new List<DbTable>();
      if (!string.IsNullOrEmpty(selectedName))
        tables.Add(new DbTable(selectedName));
      this.ItemsSource = tables;
      this.SelectedItem = tables.FirstOrDefault();
    }

    /// <summary>
    /// Fills the list with the tables read from the connector and selects the stored one.
    /// </summary>
    public void SetTables(string connectorName, bool isShared, List<DbTable> tables, string selectedName)
    {
      this.ItemsSource = new List<DbTable>(tables ?? new List<DbTable>());
      this.SetSelectedValue(selectedName);
    }

    public string GetSelectedValue() => this.SelectedItem is DbTable table ? table.FullName : string.Empty;

    /// <summary>
    /// Selects the table of that full name; one the list does not hold is added to it as missing.
    /// An empty name clears the selection.
    /// </summary>
    public void SetSelectedValue(string name)
    {
      if (string.IsNullOrEmpty(name))
      {
        this.SelectedItem = null;
        return;
      }
      List<DbTable> tables = this.ItemsSource as List<DbTable> ?? new List<DbTable>();
      DbTable wanted = new DbTable(name);
      DbTable table = tables.FirstOrDefault(t => DbTable.Equals(t, wanted));
      if (table == null)
      {
        wanted.IsMissing = true;
        tables.Insert(0, wanted);
        table = wanted;
        this.ItemsSource = null;
        this.ItemsSource = tables;
      }
      this.SelectedItem = table;
    }

    /// <summary>
    /// The selected table; with none selected, a table with an empty name.
    /// </summary>
    public DbTable GetSelectedTable() => this.SelectedItem as DbTable ?? new DbTable(string.Empty);

    public bool Validate(string fieldName, Action onInvalid) => ValidationHelper.ValidateComboBox(this, fieldName, onInvalid);

    public void FocusInput() => this.Focus();

    public void Clear() => this.ItemsSource = null;
  }
}

/*
 * Edits one column's formula through the embedded cell-set previewer. CopyToForm stores the table,
 * metadata and column name and loads an empty cell set into the previewer.
 * IssueApplyChangesToModel then sends the previewer's script lines and the append choice to the
 * main window and raises CloseUserControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.FSContracts;

namespace Views
{
  /// <summary>
  /// Interaction logic for FormulaEditorUserControl.xaml
  /// </summary>
  internal sealed partial class FormulaEditorUserControl : UserControl, IRefreshable
  {
    private MetaDataset _metaDataset;
    private Table _table;
    private string _columnName = string.Empty;

    public FormulaEditorUserControl()
    {
      InitializeComponent();

      _cellSetPreviewer.WpfControlStyling();
    }

    public void AddChildWindowsToExistingParent()
    {
      _cellSetPreviewer.UnsubscribeFormulas();
    }

    public void CopyToForm(Table table, MetaDataset metaDataset, string columnName)
    {
      OpenUserControl();

      _metaDataset = metaDataset;
      _table = table;
      _columnName = columnName;

      // The fields are stored even for an empty name, but the previewer is then not loaded.
      if (string.IsNullOrEmpty(_columnName))
      {
        return;
      }

      var column = _table.Columns.FindByKey(_columnName);

      // A column that is missing from the table gets the default ColumnFormat.
      var columnFormat = column == null ? default(ColumnFormat) : column.Format;
      var cellSet = new CellSet();
      _cellSetPreviewer.LoadCells(cellSet, _metaDataset, _columnName, columnFormat);
    }

    public void OpenUserControl()
    {
      _cellSetPreviewer.UnsubscribeFormulas();
    }

    private bool AppendGeneralFormula()
    {
      // Only index 1 means append; index 0, and -1 when nothing is selected, both give false.
      return _appendFormulaComboBox.SelectedIndex == 1;
    }

    private void SetAppendGeneralFormula(bool appendGeneralFormula)
    {
      _appendFormulaComboBox.SelectedIndex = appendGeneralFormula ? 1 : 0;
    }

    public void IssueApplyChangesToModel()
    {
      AppContext.GetMainWindow().ApplyFormulaUpdateToModel(_columnName, _cellSetPreviewer.GetScriptLines(), AppendGeneralFormula());
      IssueCloseUserControl();
    }

    public bool CanCloseUserControl()
    {
      return true;
    }

    /// <summary>
    /// Raised after the changes have been applied; CanCloseUserControl never blocks closing.
    /// </summary>
    public event EventHandler CloseUserControl;

    private void IssueCloseUserControl()
    {
      if (CloseUserControl != null)
      {
        CloseUserControl(this, EventArgs.Empty);
      }
    }
  }
}

/*
 * Reports column-list changes through the ColumnsChanged event and reaches its cross table through
 * the drop target, which must be a CrossTableView for either lookup to return anything.
 */
using Morph.Controls.DataGrid;
using Morph.CSContracts;
using Morph.CSContracts.CrossTables;
using System.Collections.Generic;
using Views;

internal class ColumnListNotifier : ObjectWrapPanel
{
    public ColumnListNotifier()
    {
    }

    public event ObjectEventHandler<List<DataGridColumn>> ColumnsChanged;

    /// <summary>
    /// Returns null when the drop target is absent or of another type, and GetCrossTable then
    /// returns null too.
    /// </summary>
    public CrossTableView GetOwner()
    {
        return GetDropTarget() as CrossTableView;
    }

    public CrossTableCore GetCrossTable()
    {
        return GetOwner()?.GetCrossTable();
    }

    protected void NotifyChanged()
    {
        RaiseColumnsChanged();
    }

    protected void NotifyChanged(List<DataGridColumn> columns)
    {
        RaiseColumnsChanged(columns);
    }

    public string GetColumnName()
    {
        // An empty string, not null, comes back when the selected tag is not a ColumnBinding.
        var binding = GetSelectedTag() as ColumnBinding;
        if (binding != null)
        {
            return binding.ColumnName;
        }
        return string.Empty;
    }

    protected void RaiseColumnsChanged(List<DataGridColumn> columns)
    {
        ColumnsChanged?.Invoke(this, new ObjectEventArgs<List<DataGridColumn>>(columns));
    }

    protected void RaiseColumnsChanged()
    {
        ColumnsChanged?.Invoke(this, new ObjectEventArgs<List<DataGridColumn>>(null));
    }
}

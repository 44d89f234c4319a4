/*
 * Removes selected rows and restores them. Do keeps each removed row together with its index, and
 * Undo passes those pairs to InsertManyRows.
 */
using Morph.FSContracts;

namespace Morph.CSContracts.EditableDataset;

public class RemoveSelectedRowsTransaction : IReversableDatasetTransaction
{
    private RemoveSelectedRowsArgs _args;
    private (System.Int32 RowIdx, Cell[] Rows)[] _removedRows;
    private System.Boolean _canUndo;

    public RemoveSelectedRowsTransaction(RemoveSelectedRowsArgs args)
    {
        this._args = args;
    }

    public System.Boolean IsFastOperation => true;

    public System.Boolean CanUndo => this._canUndo;

    public void Do(EditableDatasetModel editableDset)
    {
        this._canUndo = true;
        this._removedRows = editableDset.RemoveSelectedRows(this._args);
    }

    public void Undo(EditableDatasetModel editableDset)
    {
        this._canUndo = false;
        // A null or empty result from Do leaves Undo with nothing to insert, so the model is not
        // called.
        if (this._removedRows != null && this._removedRows.Length > 0)
        {
            editableDset.InsertManyRows(this._removedRows);
        }
    }
}

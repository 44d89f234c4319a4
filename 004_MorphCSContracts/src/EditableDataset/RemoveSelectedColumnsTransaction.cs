/*
 * Removes selected, possibly scattered columns and restores them. Do keeps each removed column
 * paired with its index. Undo hands the whole set to RestoreColumnData, which takes the positions
 * from those pairs rather than from a single start position.
 */
using Morph.FSContracts;
using Morph.CSContracts.EditableDataset;

namespace Morph.CSContracts.EditableDataset;

public class RemoveSelectedColumnsTransaction : IReversableDatasetTransaction
{
    private RemoveSelectedColumnsArgs _args;
    private (System.Int32 ColIdx, EditableDatasetModel.ColumnData ColumnData)[] _removedData;
    private System.Boolean _canUndo;

    public RemoveSelectedColumnsTransaction(RemoveSelectedColumnsArgs args)
    {
        this._args = args;
    }

    public System.Boolean IsFastOperation => true;

    public System.Boolean CanUndo => this._canUndo;

    public void Do(EditableDatasetModel editableDset)
    {
        this._canUndo = true;
        this._removedData = editableDset.RemoveSelectedColumns(this._args);
    }

    public void Undo(EditableDatasetModel editableDset)
    {
        this._canUndo = false;
        editableDset.RestoreColumnData(this._removedData);
    }
}

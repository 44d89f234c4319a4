/*
 * Removes a block of columns and puts it back. Do keeps the column data that RemoveColumns
 * returns, and Undo restores that data at the original Position, so Undo needs a prior Do to have
 * filled _removedData.
 */
namespace Morph.CSContracts.EditableDataset;

public class RemoveColumnsTransaction : IReversableDatasetTransaction
{
    private RemoveColumnsArgs _inputArgs;
    private EditableDatasetModel.ColumnData[] _removedData;
    private System.Boolean _canUndo;

    public RemoveColumnsTransaction(RemoveColumnsArgs args)
    {
        this._inputArgs = args;
    }

    public System.Boolean IsFastOperation => true;

    public System.Boolean CanUndo => this._canUndo;

    public void Do(EditableDatasetModel editableDset)
    {
        this._canUndo = true;
        this._removedData = editableDset.RemoveColumns(this._inputArgs);
    }

    public void Undo(EditableDatasetModel editableDset)
    {
        this._canUndo = false;
        editableDset.RestoreColumnData(this._removedData, this._inputArgs.Position);
    }
}

/*
 * Changes one cell and swaps it back on Undo. Each ModifyCell call returns a value that is stored
 * in _outputArgs.Value, so Undo writes the value Do got back and then keeps what Undo got back.
 */
using Morph.FSContracts;

namespace Morph.CSContracts.EditableDataset;

public class ModifyCellTransaction : IReversableDatasetTransaction
{
    private ModifyCellArgs _inputArgs;
    private ModifyCellArgs _outputArgs;
    private System.Boolean _canUndo;

    public ModifyCellTransaction(ModifyCellArgs operationArgs)
    {
        this._inputArgs = operationArgs;
        // Both fields start from the same arguments and only Value is reassigned later, so Undo
        // addresses the same cell as Do.
        this._outputArgs = operationArgs;
    }

    public System.Boolean CanUndo => this._canUndo;

    public System.Boolean IsFastOperation => true;

    public void Do(EditableDatasetModel editableDset)
    {
        this._outputArgs.Value = editableDset.ModifyCell(this._inputArgs);
        this._canUndo = true;
    }

    public void Undo(EditableDatasetModel editableDset)
    {
        this._canUndo = false;
        this._outputArgs.Value = editableDset.ModifyCell(this._outputArgs);
    }
}

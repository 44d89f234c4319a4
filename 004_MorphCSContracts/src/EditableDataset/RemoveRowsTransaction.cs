/*
 * Removes a block of rows and re-creates it on Undo. Undo inserts empty rows at the original
 * position and writes the kept cells into them column-wise, starting from column 0.
 */
using Morph.FSContracts;

namespace Morph.CSContracts.EditableDataset;

public class RemoveRowsTransaction : IReversableDatasetTransaction
{
    private RemoveRowsArgs _inputArgs;
    private System.Int32 _position;
    private System.Int32 _numOfCols;
    private Cell[][] _removedCells;
    private System.Boolean _canUndo;

    public RemoveRowsTransaction(RemoveRowsArgs args)
    {
        this._inputArgs = args;
        this._position = this._inputArgs.Position;
        this._numOfCols = this._inputArgs.Count;
    }

    public System.Boolean CanUndo => this._canUndo;

    public System.Boolean IsFastOperation => false;

    public void Do(EditableDatasetModel editableDset)
    {
        this._canUndo = true;
        this._removedCells = editableDset.RemoveRows(this._inputArgs);
        if (this._removedCells != null && this._removedCells.Length > 0)
        {
            // The removed cells are laid out column by column, so the first inner array's length
            // is the number of rows that Undo re-inserts. When no cells come back, the Count from
            // the arguments stays.
            this._numOfCols = this._removedCells[0].Length;
        }
    }

    public void Undo(EditableDatasetModel editableDset)
    {
        this._canUndo = false;
        if (this._removedCells != null)
        {
            editableDset.InsertRows(new InsertRowsArgs { Position = this._position, Count = this._numOfCols });
            editableDset.SetCellValuesInRangeColumnWise(0, this._position, this._removedCells, null);
        }
    }
}

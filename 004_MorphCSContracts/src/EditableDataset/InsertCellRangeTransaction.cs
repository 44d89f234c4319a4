/*
 * Inserts a range of cells into an editable dataset and reverses that insert. Do keeps the columns
 * that InsertCellRange returns and records how many columns and rows the dataset gained. Undo
 * writes those columns back at the same Col and Row, then trims the gained columns and rows from
 * the end. Undo relies only on what Do recorded, so Do must run first.
 */
using Morph.FSContracts;

namespace Morph.CSContracts.EditableDataset;

public class InsertCellRangeTransaction : IReversableDatasetTransaction
{
    private InsertCellsArgs _inputArgs;
    private InsertCellsArgs _outputArgs;
    private System.Int32 _widthBeforeOperation;
    private System.Int32 _lengthBeforeOperation;
    private System.Boolean _canUndo;

    public InsertCellRangeTransaction(InsertCellsArgs args)
    {
        this._inputArgs = args;
    }

    public System.Boolean CanUndo => this._canUndo;

    public System.Boolean IsFastOperation => false;

    public void Do(EditableDatasetModel editableDset)
    {
        this._canUndo = true;
        this._outputArgs = this._inputArgs;

        // Width is stored here and Length in the next field. After the insert both become growth
        // counts, so Width 5 before and 7 after leaves 2.
        this._lengthBeforeOperation = editableDset.Width;
        this._widthBeforeOperation = editableDset.Length;
        this._outputArgs.Columns = editableDset.InsertCellRange(this._inputArgs);
        this._lengthBeforeOperation = editableDset.Width - this._lengthBeforeOperation;
        this._widthBeforeOperation = editableDset.Length - this._widthBeforeOperation;
    }

    public void Undo(EditableDatasetModel editableDset)
    {
        this._canUndo = false;
        editableDset.SetCellValuesInRangeColumnWise(this._outputArgs.Col, this._outputArgs.Row, this._outputArgs.Columns, null);
        if (this._lengthBeforeOperation > 0)
        {
            // With Width 7 and 2 gained columns, removal starts at position 5, which is the first
            // appended column.
            System.Int32 position = editableDset.Width - this._lengthBeforeOperation;
            editableDset.RemoveColumns(new RemoveColumnsArgs { Position = position, Count = this._lengthBeforeOperation });
        }
        if (this._widthBeforeOperation > 0)
        {
            System.Int32 position = editableDset.Length - this._widthBeforeOperation;
            editableDset.RemoveRows(new RemoveRowsArgs { Position = position, Count = this._widthBeforeOperation });
        }
    }
}

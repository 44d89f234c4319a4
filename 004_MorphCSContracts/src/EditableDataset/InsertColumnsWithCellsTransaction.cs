/*
 * Inserts columns together with their cells and reverses the insert. Do records how many rows the
 * call added to the table's Length. Undo removes those trailing rows, then removes the columns at
 * the original Position and Count.
 */
using Morph.FSContracts;

namespace Morph.CSContracts.EditableDataset;

public class InsertColumnsWithCellsTransaction : IReversableDatasetTransaction
{
    private InsertColumnsWithCellsArgs _args;
    private System.Int32 _widthBeforeOperation;
    private System.Boolean _canUndo;

    public InsertColumnsWithCellsTransaction(InsertColumnsWithCellsArgs args)
    {
        this._args = args;
    }

    public System.Boolean IsFastOperation => false;

    public System.Boolean CanUndo => this._canUndo;

    public void Do(EditableDatasetModel editableDset)
    {
        this._canUndo = true;
        System.Int32 beforeOperation = editableDset.Length;
        editableDset.InsertColumnsWithCells(this._args);
        // Stores the row growth, not a width: Length 10 before and 14 after stores 4, and Undo
        // then removes 4 rows starting at 10.
        this._widthBeforeOperation = editableDset.Length - beforeOperation;
    }

    public void Undo(EditableDatasetModel editableDset)
    {
        this._canUndo = false;
        // Any rows the insert appended at the end come out first, while the inserted columns still
        // give the table its length, then the inserted columns.
        if (this._widthBeforeOperation > 0)
        {
            editableDset.RemoveRows(new RemoveRowsArgs { Position = editableDset.Length - this._widthBeforeOperation, Count = this._widthBeforeOperation });
        }
        editableDset.RemoveColumns(new RemoveColumnsArgs { Position = this._args.Position, Count = this._args.Count });
    }
}

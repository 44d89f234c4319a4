namespace Morph.CSContracts.EditableDataset;

/// <summary>
/// Clears the selected rows and keeps the removed cells by row index, so Undo can write them back.
/// </summary>
public class ClearRowsTransaction : IReversableDatasetTransaction
{
    ClearSelectedRowsArgs args;
    (int, Morph.FSContracts.Cell[])[]? deletedValues;
    bool isInEffect = false;

    public ClearRowsTransaction(ClearSelectedRowsArgs args)
    {
        this.args = args;
    }

    public bool IsFastOperation => true;
    public bool CanUndo => this.isInEffect;

    public void Do(EditableDatasetModel editableDset)
    {
        // By setting the flag to true here the caller of the do method
        // can use the flag to update the user interface accordingly
        // as it is currently only possible to update the grid from the same thread it was created in.
        this.isInEffect = true;

        // The removed cells are held until Undo. A second Do replaces them.
        this.deletedValues = editableDset.ClearSelectedRows(args);
    }

    public void Undo(EditableDatasetModel editableDset)
    {
        this.isInEffect = false;

        // If nothing was cleared there is nothing to restore. The flag is reset before this check
        // either way.
        if (deletedValues is null || deletedValues.Length == 0)
            return;

        editableDset.FillRows(deletedValues);
    }
}

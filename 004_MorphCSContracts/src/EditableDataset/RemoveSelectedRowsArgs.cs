/*
 * Carries the row indices a remove-rows edit targets; duplicates collapse in the set.
 */
namespace Morph.CSContracts.EditableDataset
{
    public struct RemoveSelectedRowsArgs
    {
        public HashSet<int> RowIndices;
    }
}

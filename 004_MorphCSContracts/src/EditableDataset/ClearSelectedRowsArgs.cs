/*
 * Carries the row indices for a clear-rows edit; as a set, duplicates collapse.
 */
namespace Morph.CSContracts.EditableDataset
{
    public struct ClearSelectedRowsArgs
    {
        public HashSet<int> RowIndices;
    }
}

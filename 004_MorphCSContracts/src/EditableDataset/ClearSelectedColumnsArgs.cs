/*
 * Carries the column indices for a clear-columns edit; as a set, duplicates collapse.
 */
namespace Morph.CSContracts.EditableDataset
{
    public struct ClearSelectedColumnsArgs
    {
        public HashSet<int> ColumnIndices;
    }
}

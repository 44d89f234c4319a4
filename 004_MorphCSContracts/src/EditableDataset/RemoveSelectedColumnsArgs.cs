/*
 * Carries the column indices a remove-columns edit targets; duplicates collapse in the set.
 */
namespace Morph.CSContracts.EditableDataset
{
    public struct RemoveSelectedColumnsArgs
    {
        public HashSet<int> ColumnIndices;
    }
}

/*
 * Carries one cell edit: target column, row and the new value.
 */
using Morph.FSContracts;

namespace Morph.CSContracts.EditableDataset
{
    public struct ModifyCellArgs
    {
        public int Col;

        public int Row;

        public Cell Value;
    }
}

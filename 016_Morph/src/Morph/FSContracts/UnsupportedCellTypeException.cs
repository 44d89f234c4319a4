using System;

namespace Morph.FSContracts
{
    /// <summary>A cell of a kind the code at hand does not handle.</summary>
    public class UnsupportedCellTypeException : Exception
    {
        public UnsupportedCellTypeException(Cell cell)
            : base("Unsupported cell type: " + (cell == null ? "null" : cell.GetType().Name))
        {
            Cell = cell;
        }

        public Cell Cell { get; }
    }
}

using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// The cells of one field, read by row index. A column keeps, beside its cells, the profile,
    /// histogram and suggestions computed for it, each None until set.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public abstract class ColumnBase
    {
        /// <summary>Number of rows.</summary>
        public abstract int Length { get; }

        /// <summary>The cell at row index; an index outside 0..Length-1 throws.</summary>
        public abstract Cell GetItem(int index);

        public Cell this[int index] => GetItem(index);

        /// <summary>The cells of the rows in row order, read lazily (Seq of the column).</summary>
        public IEnumerable<Cell> toSeq()
        {
            int length = Length;
            for (int i = 0; i < length; i++)
            {
                yield return GetItem(i);
            }
        }

        /// <summary>True when a row of the column may hold Nothing.</summary>
        public abstract bool HasNothing { get; }

        /// <summary>The distinct cells the rows are drawn from.</summary>
        public abstract Cell[] GetVocabulary();

        public abstract FSharpOption<ColumnProfile> Profile { get; set; }

        public abstract FSharpOption<Histogram> Histogram { get; set; }

        public abstract FSharpOption<SuggestionBase[]> Suggestions { get; set; }
    }

    /// <summary>
    /// A column that holds one cell on every row.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class ConstantColumn : ColumnBase
    {
        internal readonly int length;
        internal readonly Cell constant;
        internal FSharpOption<ColumnProfile> profile;
        internal FSharpOption<Histogram> histogram;
        internal FSharpOption<SuggestionBase[]> suggestions;

        public ConstantColumn(int length, Cell constant)
        {
            this.length = length;
            this.constant = constant;
        }

        /// <summary>A column of no rows.</summary>
        public static ConstantColumn empty => createEmpty(0);

        /// <summary>A column of length rows, each Nothing.</summary>
        public static ConstantColumn createEmpty(int length) => new ConstantColumn(length, Cell.Nothing);

        public Cell Constant => constant;

        public override int Length => length;

        public override Cell GetItem(int index)
        {
            if (unchecked((uint)index) >= (uint)length)
                throw new IndexOutOfRangeException();
            return constant;
        }

        public override bool HasNothing => constant.IsNothing;

        /// <summary>The vocabulary in a compressed column's shape: Nothing at 0, then the constant (unless it is Nothing) at 1.</summary>
        public override Cell[] GetVocabulary() => constant.IsNothing ? new[] { Cell.Nothing } : new[] { Cell.Nothing, constant };

        public override FSharpOption<ColumnProfile> Profile { get => profile; set => profile = value; }

        public override FSharpOption<Histogram> Histogram { get => histogram; set => histogram = value; }

        public override FSharpOption<SuggestionBase[]> Suggestions { get => suggestions; set => suggestions = value; }
    }

    /// <summary>
    /// A column that keeps its cells as they are, one array entry per row.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class UncompressedColumn : ColumnBase
    {
        internal readonly Cell[] cells;
        internal FSharpOption<ColumnProfile> profile;
        internal FSharpOption<Histogram> histogram;
        internal FSharpOption<SuggestionBase[]> suggestions;

        public UncompressedColumn(Cell[] cells)
        {
            this.cells = cells;
        }

        public Cell[] Cells => cells;

        public override int Length => cells.Length;

        public override Cell GetItem(int index) => cells[index];

        public override bool HasNothing => Array.IndexOf(cells, Cell.Nothing) >= 0;

        /// <summary>The distinct cells, in order of first appearance.</summary>
        public override Cell[] GetVocabulary()
        {
            var seen = new HashSet<Cell>(CellEqualityComparer.Instance);
            var result = new List<Cell>();
            foreach (var cell in cells)
            {
                if (seen.Add(cell))
                    result.Add(cell);
            }
            return result.ToArray();
        }

        public override FSharpOption<ColumnProfile> Profile { get => profile; set => profile = value; }

        public override FSharpOption<Histogram> Histogram { get => histogram; set => histogram = value; }

        public override FSharpOption<SuggestionBase[]> Suggestions { get => suggestions; set => suggestions = value; }
    }
}

using Morph.FSContracts;

namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        /// <summary>
        /// What the text of an error cell carries before its message: the value pickers strip it to show the
        /// message alone. Cell.Content (and so ToString) gives an error's message with nothing before it, and the
        /// grids mark errors by colour, so there is none.
        /// </summary>
        public const string CellErrorPrefix = "";

        /// <summary>
        /// The same dataset, or two datasets of the very same fields (a facet service kept over either stays valid).
        /// </summary>
        public static bool IsSameDataset(Dataset a, Dataset b)
        {
            return ReferenceEquals(a, b) || (a != null && b != null && System.MemoryExtensions.SequenceEqual<Field>(a.Fields, b.Fields));
        }

        /// <summary>
        /// The cell at column col and row row of the dataset; null for no dataset or a position outside it.
        /// </summary>
        public static Cell GetCell(this IDataset dataset, int col, int row)
        {
            if (dataset == null || col < 0 || row < 0 || col >= dataset.Width || row >= dataset.Length)
            {
                return null;
            }

            return dataset.RefCell(col, row);
        }

        /// <summary>
        /// True when the dataset holds a cell at column col and row row; false for no dataset.
        /// </summary>
        public static bool IsCellLocationValid(IDataset dataset, int col, int row)
        {
            return dataset != null && col >= 0 && row >= 0 && col < dataset.Width && row < dataset.Length;
        }

        /// <summary>
        /// A cell value as a description writes it: text in double quotes, a number or a boolean as it is, an
        /// empty cell as "empty value", an error as "error" and its message.
        /// </summary>
        public static string CellValue(Cell cell)
        {
            if (cell == null || cell.IsEmpty)
            {
                return "empty value";
            }

            switch (cell.Tag)
            {
                case Cell.Tags.Text:
                    return "\"" + cell.Content + "\"";
                case Cell.Tags.Error:
                    return "error \"" + cell.Content + "\"";
                default:
                    return cell.Content;
            }
        }
    }
}

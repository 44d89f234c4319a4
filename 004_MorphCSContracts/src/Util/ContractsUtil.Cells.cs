using Morph.FSContracts;

namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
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

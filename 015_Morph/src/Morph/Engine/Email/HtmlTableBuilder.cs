/*
 * Writes a Dataset into a caller's StringBuilder as a bordered HTML table: one header row of field
 * names, then one row per dataset row. Each cell's text comes from ContractsUtil.GetCellText with
 * its column's ColumnFormat, and every header and cell is HTML-encoded. BuildTable writes the
 * whole table in one pass, while AppendCell, AppendRow and AppendHeaderRow produce the same markup
 * for a single cell, data row or header row. Cancellation is checked at the start, before the
 * header and before each row, so a cancelled build throws and can leave a partial table in the
 * builder.
 */
namespace Morph.Engine.Email
{
    using System.Text;
    using Morph.CSContracts.Util;
    using Morph.DataDrivers.Util;
    using Morph.FSContracts;
    using System.Threading;
    using System.Web;

    public static class HtmlTableBuilder
    {
        internal static void AppendCell(Cell cell, ColumnFormat columnFormat, StringBuilder sb)
        {
            // The same encoded-cell markup as the inner loops of AppendRow and BuildTable.
            sb.Append("<td>").Append(HttpUtility.HtmlEncode(ContractsUtil.GetCellText(cell, columnFormat, null))).AppendLine("</td>");
        }

        internal static void AppendRow(Dataset dataset, ColumnFormat[] columnFormatsArray, StringBuilder sb, int rowIdx)
        {
            sb.AppendLine("<tr>");
            int width = dataset.Width;
            for (int colIdx = 0; colIdx < width; colIdx++)
            {
                // RefCell takes the column index first and the row index second.
                Cell cell = dataset.RefCell(colIdx, rowIdx);
                ColumnFormat columnFormat = columnFormatsArray[colIdx];
                sb.Append("<td>").Append(HttpUtility.HtmlEncode(ContractsUtil.GetCellText(cell, columnFormat, null))).AppendLine("</td>");
            }

            sb.AppendLine("</tr>");
        }

        internal static void AppendHeaderRow(Dataset dataset, StringBuilder sb)
        {
            sb.AppendLine("<tr>");
            int width = dataset.Width;
            for (int colIdx = 0; colIdx < width; colIdx++)
            {
                // Field names are encoded too, so a name such as "a<b" appears as literal text and
                // does not become markup.
                sb.Append("<th align=\"left\">").Append(HttpUtility.HtmlEncode(dataset.Fields[colIdx].Name)).AppendLine("</th>");
            }

            sb.AppendLine("</tr>");
        }

        public static void BuildTable(Dataset dataset, StringBuilder sb, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Column formats are worked out once per table rather than once per cell.
            ColumnFormat[] array = DataDriversUtil.GetColumnFormatsArray(dataset);
            sb.AppendLine("<table border=\"1\">");
            cancellationToken.ThrowIfCancellationRequested();
            sb.AppendLine("<tr>");
            int width = dataset.Width;
            for (int colIdx = 0; colIdx < width; colIdx++)
            {
                sb.Append("<th align=\"left\">").Append(HttpUtility.HtmlEncode(dataset.Fields[colIdx].Name)).AppendLine("</th>");
            }

            sb.AppendLine("</tr>");
            int length = dataset.Length;
            // A dataset with Length 0 still yields a table holding only the header row.
            for (int rowIdx = 0; rowIdx < length; rowIdx++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                sb.AppendLine("<tr>");
                // Width is read again for each row, but it is the same dataset, so every row has
                // as many cells as the header.
                int rowWidth = dataset.Width;
                for (int colIdx = 0; colIdx < rowWidth; colIdx++)
                {
                    Cell cell = dataset.RefCell(colIdx, rowIdx);
                    ColumnFormat columnFormat = array[colIdx];
                    sb.Append("<td>").Append(HttpUtility.HtmlEncode(ContractsUtil.GetCellText(cell, columnFormat, null))).AppendLine("</td>");
                }

                sb.AppendLine("</tr>");
            }

            sb.AppendLine("</table>");
        }
    }
}

/*
 * Writes a Dataset as an HTML table into a StringBuilder. AppendTableHtml writes opening markup,
 * then a header row of HTML-encoded field names, then one row per record whose cells hold
 * formatted cell text, then closing markup. The markup fragments come from StringLookup by numeric
 * key. Cancellation is checked before the header and before each row.
 */
using System.Text;
using System.Threading;
using System.Web;

using Morph.CSContracts.Util;
using Morph.DataDrivers.Util;
using Morph.FSContracts;

internal static class HtmlTableWriter
{
    internal static void AppendCellHtml(Cell cell, ColumnFormat format, StringBuilder sb)
    {
        // Cell text is rendered with the column's format and then HTML-encoded, so characters such
        // as < and & in the data appear as text instead of markup.
        string text = HttpUtility.HtmlEncode(ContractsUtil.GetCellText(cell, format, null));
        sb.Append(StringLookup.LookupString(-1667697785)).Append(text).AppendLine(StringLookup.LookupString(-1667697666));
    }

    internal static void AppendRowHtml(Dataset dataset, ColumnFormat[] formats, StringBuilder sb, int row)
    {
        sb.AppendLine(StringLookup.LookupString(-1667697686));
        int width = dataset.Width;
        // The formats array is indexed by column and must have at least Width entries.
        for (int col = 0; col < width; col++)
        {
            AppendCellHtml(dataset.RefCell(col, row), formats[col], sb);
        }
        sb.AppendLine(StringLookup.LookupString(-1667697903));
    }

    internal static void AppendHeaderHtml(Dataset dataset, StringBuilder sb)
    {
        sb.AppendLine(StringLookup.LookupString(-1667697686));
        int width = dataset.Width;
        for (int col = 0; col < width; col++)
        {
            string name = HttpUtility.HtmlEncode(dataset.Fields[col].Name);
            sb.Append(StringLookup.LookupString(-1667697891)).Append(name).AppendLine(StringLookup.LookupString(-1667699548));
        }
        sb.AppendLine(StringLookup.LookupString(-1667697903));
    }

    internal static void AppendTableHtml(Dataset dataset, StringBuilder sb, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The formats are computed once for the whole table and shared by every row.
        ColumnFormat[] formats = DataDriversUtil.GetColumnFormatsArray(dataset);
        sb.AppendLine(StringLookup.LookupString(-1667699504));
        cancellationToken.ThrowIfCancellationRequested();
        AppendHeaderHtml(dataset, sb);
        int length = dataset.Length;
        for (int row = 0; row < length; row++)
        {
            // Because the check runs before each row, a long table can stop between rows; a
            // cancelled call leaves partly written markup in sb.
            cancellationToken.ThrowIfCancellationRequested();
            AppendRowHtml(dataset, formats, sb, row);
        }
        sb.AppendLine(StringLookup.LookupString(-1667699487));
    }
}

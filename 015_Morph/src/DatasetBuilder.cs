/*
 * Turns fetched email messages into a column-oriented dataset with ten columns, one row per
 * attachment, or a single row when a message has none. BuildDataset drives the work: for each
 * message, BuildCells maps the optional message fields to cells. AddCells then appends a row for
 * each attachment name, writing that name into the one shared cell array. After all rows are
 * added, the attachment and body columns are dropped if not requested, and the remaining builders
 * are turned into fields.
 */
using System;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.DataServices;
using Morph.Engine.Email;
using Morph.FSContracts;

internal static class DatasetBuilder
{
    /// <summary>
    /// Names come from lookup ids; the eighth and ninth ids are the ones BuildDataset later matches
    /// to drop the attachment and body columns, so this order must stay in step with BuildCells.
    /// </summary>
    internal static ColumnBuilder[] CreateColumnBuilders()
    {
        string[] names = new string[]
        {
            StringLookup.LookupString(-1667698311),
            StringLookup.LookupString(-1667698332),
            StringLookup.LookupString(-1667698027),
            StringLookup.LookupString(-1667698036),
            StringLookup.LookupString(-1667697985),
            StringLookup.LookupString(-1667698007),
            StringLookup.LookupString(-1667697956),
            StringLookup.LookupString(-1667698423),
            StringLookup.LookupString(-1667698394),
            StringLookup.LookupString(-1667697933)
        };
        ColumnBuilder[] columns = new ColumnBuilder[names.Length];
        for (int i = 0; i < columns.Length; i++)
        {
            columns[i] = new ColumnBuilder(names[i]);
        }
        return columns;
    }

    /// <summary>
    /// An F# option's None is null at runtime, so a missing value becomes Cell.Nothing and Some(x)
    /// is passed through the mapper.
    /// </summary>
    internal static Cell MapOption<T>(Func<T, Cell> map, FSharpOption<T> value)
    {
        if (value != null)
        {
            return map(value.Value);
        }
        return Cell.Nothing;
    }

    /// <summary>
    /// Slot 7 is left as Cell.Nothing because AddCells overwrites it with each attachment name; the
    /// array length must equal the column count, since AddCells indexes columns by this array.
    /// </summary>
    internal static Cell[] BuildCells(FetchedMessage message)
    {
        return new Cell[]
        {
            MapOption<string>(Cell.ToText, message.From),
            MapOption<string>(Cell.ToText, message.To),
            MapOption<string>(Cell.ToText, message.Cc),
            MapOption<DateTime>(DateToCell, message.Date),
            MapOption<string>(Cell.ToText, message.Subject),
            MapOption<string>(Cell.ToText, message.MessageId),
            MapOption<string>(Cell.ToText, message.Folder),
            Cell.Nothing,
            MapOption<string>(Cell.ToText, message.Body),
            MapOption<decimal>(Cell.NewNumber, message.Size)
        };
    }

    /// <summary>
    /// Only tick counts inside the fixed range become numeric OLE Automation dates; anything
    /// outside, for example DateTime.MinValue with 0 ticks, becomes an error cell holding a
    /// looked-up prefix plus the date in a looked-up format.
    /// </summary>
    private static Cell DateToCell(DateTime date)
    {
        long ticks = date.Ticks;
        if (ticks >= 31241376000000000L && ticks <= 3155378975999999999L)
        {
            return Cell.NewNumber(Convert.ToDecimal(date.ToOADate()));
        }
        return Cell.NewError(StringLookup.LookupString(-1667698345) + date.ToString(StringLookup.LookupString(-1667698319)));
    }

    /// <summary>
    /// The same cells array is reused for every attachment of one message, so only index 7 differs
    /// between those rows; a None name leaves that cell empty.
    /// </summary>
    internal static void AddCells(ColumnBuilder[] columns, Cell[] cells, FSharpOption<string> attachmentName)
    {
        cells[7] = MapOption<string>(Cell.ToText, attachmentName);
        for (int i = 0; i < cells.Length; i++)
        {
            columns[i].Add(cells[i]);
        }
    }

    internal static Field[] BuildDataset(Tuple<FetchedMessage, AttachmentResult>[] messages, bool includeBody, bool includeAttachments, CancellationToken cancellationToken)
    {
        ColumnBuilder[] columns = CreateColumnBuilders();
        for (int i = 0; i < messages.Length; i++)
        {
            Tuple<FetchedMessage, AttachmentResult> entry = messages[i];
            FetchedMessage message = entry.Item1;
            AttachmentResult attachments = entry.Item2;
            // Cancellation is checked once per message, before any of its rows are added, so a
            // cancelled run never leaves a half-written row.
            cancellationToken.ThrowIfCancellationRequested();
            Cell[] cells = BuildCells(message);

            string[] fileNames;
            // A directory result supplies its file names from the tuple's second item; any result
            // that is neither directory nor empty is cast to a file list.
            if (attachments is AttachmentResult.DirectoryResult directory)
            {
                fileNames = directory.Folder.Item2;
            }
            else if (attachments is AttachmentResult.EmptyResult)
            {
                fileNames = Array.Empty<string>();
            }
            else
            {
                fileNames = ((AttachmentResult.FileListResult)attachments).Files;
            }

            // A message with no attachments still yields exactly one row, so every message appears
            // at least once; a message with three attachments yields three rows with identical
            // message columns.
            if (fileNames.Length > 0)
            {
                for (int j = 0; j < fileNames.Length; j++)
                {
                    string fileName = fileNames[j];
                    AddCells(columns, cells, fileName == null ? null : FSharpOption<string>.Some(fileName));
                }
            }
            else
            {
                AddCells(columns, cells, null);
            }
        }

        // Columns are filtered by name after all rows are built, so rows still carry attachment
        // and body data even when those columns are then removed.
        if (!includeAttachments)
        {
            columns = Array.FindAll(columns, column => !string.Equals(column.Name, StringLookup.LookupString(-1667698423)));
        }
        if (!includeBody)
        {
            columns = Array.FindAll(columns, column => !string.Equals(column.Name, StringLookup.LookupString(-1667698394)));
        }
        return DatasetModule.FromColumnBuilders(columns);
    }
}

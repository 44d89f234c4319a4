// The Concatenate text step in its columns mode, which had no runner anywhere (RunConcatenateText reads the rows
// settings only): written from ConcatenateColumnsSettings and its documentation. Per row, the texts of the chosen
// columns (all, the selected ones in their listed order, or all but the selected ones) are joined with the separator
// into the new column, which comes after the input's columns; empty values and repeated values of the row are left
// out when the settings say so, as the rows mode leaves them out of a group, and the joined columns are dropped
// unless they are to be kept.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Morph.CSContracts.Actions;
using ActionResult = Morph.Engine.Types.ActionResult;
using Cell = Morph.FSContracts.Cell;
using ColumnBuilder = Morph.FSContracts.ColumnBuilder;
using Field = Morph.FSContracts.Field;
using MetaDataset = Morph.CSContracts.MetaDataset;
using SeparatorType = Morph.CSContracts.TextSeparatorType;
using Warning = Morph.CSContracts.Errors.Warning;

namespace Morph.Engine
{
    internal static partial class Aggregate
    {
        internal static ActionResult RunConcatenateColumns(EvaluationContext context, ConcatenateTextAction action)
        {
            ConcatenateColumnsSettings settings = action.ConcatenateColumnsSettings;
            Field[] fields = action.FirstInput.Dataset.Fields;
            Field[] joined;
            switch (settings.ColumnsMode)
            {
                case Morph.CSContracts.ConcatenateColumnsMode.Selected:
                    joined = Morph.DataServices.DatasetModule.SelectFields(settings.Columns, fields);
                    break;
                case Morph.CSContracts.ConcatenateColumnsMode.AllExceptSelected:
                    joined = fields.Where(field => !settings.Columns.Contains(field.Name)).ToArray();
                    break;
                default:
                    joined = fields;
                    break;
            }
            string separator = settings.Separator.SeparatorType == SeparatorType.NoSeparator
                ? string.Empty
                : TextSeparator.TextSeparatorToString(settings.Separator.SeparatorType, settings.Separator.CustomSeparator) ?? string.Empty;
            int rowCount = Morph.DataServices.DatasetModule.length(fields);
            ColumnBuilder result = new ColumnBuilder(settings.NewColumnName);
            HashSet<string> seen = new HashSet<string>(System.StringComparer.Ordinal);
            StringBuilder text = new StringBuilder();
            for (int row = 0; row < rowCount; row++)
            {
                context.CancellationToken.ThrowIfCancellationRequested();
                seen.Clear();
                text.Clear();
                bool first = true;
                foreach (Field field in joined)
                {
                    Cell cell = field[row];
                    if (settings.IgnoreEmptyValues && cell.IsBlank)
                    {
                        continue;
                    }
                    string content = cell.Content;
                    if (settings.RemoveDuplicates && !seen.Add(content))
                    {
                        continue;
                    }
                    if (!first)
                    {
                        text.Append(separator);
                    }
                    text.Append(content);
                    first = false;
                }
                result.Add(Cell.NewText(text.ToString()));
            }
            IEnumerable<Field> kept = settings.DontRemoveConcatenatedColumns ? fields : fields.Where(field => !joined.Contains(field));
            Field newField = action.NewField(settings.NewColumnName, result.ToColumn(), null, default(int?), default(Morph.FSContracts.ColumnFormat?));
            return new ActionResult(kept.Append(newField).ToArray(), new string[0], new Warning[0], null);
        }
    }
}

/*
 * Evaluates JSON and XML actions, plus form-submission parsing, over an action's first input
 * dataset. Most entry points build a driver from that dataset, the action's options and the
 * context's cancellation token, then return the fields the driver produces. Small holder objects
 * keep the action so that their mapping methods can be handed to drivers as delegates. For form
 * submissions, each row's text is parsed as a query string into a keyed proto dataset, which is
 * then turned into fields. Those fields either sit among the original columns or replace them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common;
using Morph.DataDrivers.Json;
using Morph.DataDrivers.Xml;
using Morph.DataServices;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using KeyedProtoDataset = Morph.DataDrivers.Common.ProtoDataset.KeyedProtoDataset;

internal static partial class JsonXmlActions
{
    /// <summary>
    /// Options combine the action with the model's parameters. The driver parses the column and
    /// passes its produced fields through ParseJsonClosure.MapFields before returning them.
    /// </summary>
    internal static Field[] ParseJson(EvaluationContext context, ParseJsonAction action)
    {
        JsonParseDriverOptions options = new JsonParseDriverOptions(action, context.Model.Parameters);
        return new JsonParseDriver(action.FirstInput.Dataset, options, context.CancellationToken)
            .ParseColumn(new Func<Field[], Field[]>(new ParseJsonClosure(action).MapFields));
    }

    /// <summary>
    /// Dispatches on the concrete command type. For add, rename and replace, a TextValue operand is
    /// passed raw to the driver's *WithColumnValues method. Any other operand is first resolved
    /// against parameters and input, then passed to the *WithValue method.
    /// </summary>
    internal static Field[] ModifyJson(EvaluationContext context, ModifyJsonAction action)
    {
        ParameterCollection parameters = context.Model.Parameters;
        Dataset dataset = action.FirstInput.Dataset;
        ModelMetaDataset input = action.FirstInput;
        // The driver is built before the command is inspected. Every branch shares it, along with
        // its ModifyJsonClosure.MapField mapping.
        JsonModifyDriver driver = new JsonModifyDriver(dataset, action.ColumnName, new Func<Field, Field>(new ModifyJsonClosure(action).MapField));
        ModifyJsonCommandBase command = action.Command;
        string name;
        Cell cell;
        bool notFoundDefault;

        if (command is ModifyJsonCommandAddNode addNode)
        {
            if (addNode.NodeValue.Type == TypifiedTextType.TextValue)
            {
                // The node name is resolved the same way in both add branches. Only the handling
                // of the value differs.
                name = addNode.NodeName.GetTextValue(parameters, input, false);
                string value = addNode.NodeValue.Value;
                // The flag is true only when the parent-not-found option equals the enum's default
                // value. Any other option gives false.
                notFoundDefault = addNode.ParentNodeNotFoundOption == default(ModifyJsonNodeNotFoundOption);
                return driver.AddNodeWithColumnValues(addNode.JsonPath, value, name, addNode.InsertDates, notFoundDefault, context.CancellationToken);
            }
            name = addNode.NodeName.GetTextValue(parameters, input, false);
            // The third argument is the negation of InsertDates. When dates are inserted, the cell
            // is resolved with that argument set to false.
            cell = addNode.NodeValue.GetValueAsCell(parameters, input, !addNode.InsertDates);
            notFoundDefault = addNode.ParentNodeNotFoundOption == default(ModifyJsonNodeNotFoundOption);
            return driver.AddNodeWithValue(addNode.JsonPath, name, cell, addNode.InsertDates, notFoundDefault, context.CancellationToken);
        }

        if (command is ModifyJsonCommandRenameNode renameNode)
        {
            if (renameNode.NewName.Type == TypifiedTextType.TextValue)
            {
                name = renameNode.NewName.Value;
                notFoundDefault = renameNode.NodeNotFoundOption == default(ModifyJsonNodeNotFoundOption);
                return driver.RenameNodeWithColumnValues(renameNode.JsonPath, name, notFoundDefault, context.CancellationToken);
            }
            name = renameNode.NewName.GetTextValue(parameters, input, false);
            notFoundDefault = renameNode.NodeNotFoundOption == default(ModifyJsonNodeNotFoundOption);
            return driver.RenameNodeWithValue(renameNode.JsonPath, name, notFoundDefault, context.CancellationToken);
        }

        if (command is ModifyJsonCommandReplaceNodeValue replaceNode)
        {
            if (replaceNode.Value.Type == TypifiedTextType.TextValue)
            {
                name = replaceNode.Value.Value;
                notFoundDefault = replaceNode.NodeNotFoundOption == default(ModifyJsonNodeNotFoundOption);
                return driver.ReplaceNodeWithColumnValues(replaceNode.JsonPath, name, replaceNode.InsertDates, notFoundDefault, context.CancellationToken);
            }
            cell = replaceNode.Value.GetValueAsCell(parameters, input, !replaceNode.InsertDates);
            notFoundDefault = replaceNode.NodeNotFoundOption == default(ModifyJsonNodeNotFoundOption);
            return driver.ReplaceNodeWithValue(replaceNode.JsonPath, cell, replaceNode.InsertDates, notFoundDefault, context.CancellationToken);
        }

        if (command is ModifyJsonCommandDeleteNode deleteNode)
        {
            // Delete takes only the path and the not-found flag. No value or name is involved.
            notFoundDefault = deleteNode.NodeNotFoundOption == default(ModifyJsonNodeNotFoundOption);
            return driver.DeleteNode(deleteNode.JsonPath, notFoundDefault, context.CancellationToken);
        }

        if (command is ModifyJsonCommandFormat format)
        {
            return driver.FormatJson(format.FormatMode, context.CancellationToken);
        }

        // Any command type not matched above ends here. It fails with the runtime type name in the
        // message.
        return Helper.systemfail<Field[]>("unrecognized command type: " + command.GetType().Name);
    }

    /// <summary>
    /// The driver works on the named column. Each produced field goes through
    /// SplitJsonClosure.MapField.
    /// </summary>
    internal static Field[] SplitJsonArray(EvaluationContext context, SplitJsonArrayAction action)
    {
        return new JsonSplitArrayDriver(action.FirstInput.Dataset, action.ColumnName, new Func<Field, Field>(new SplitJsonClosure(action).MapField))
            .Execute(context.CancellationToken);
    }

    internal static Field[] ExtractJsonProperties(EvaluationContext context, ExtractJsonPropertiesAction action)
    {
        // Unlike ParseJson, these options are built from the action alone, without model
        // parameters.
        JsonExtractPropertiesDriverOptions options = new JsonExtractPropertiesDriverOptions(action);
        return new JsonExtractPropertiesDriver(action.FirstInput.Dataset, action.ColumnName, options, new Func<Field[], Field[]>(new ExtractJsonClosure(action).MapFields))
            .Execute(context.CancellationToken);
    }

    internal static Field[] ConstructJson(EvaluationContext context, ConstructJsonAction action)
    {
        JsonConstructDriver driver = new JsonConstructDriver(action.FirstInput.Dataset, action, context.CancellationToken);
        // The result carries two field sets. Only the JSON fields pass through action.NewFields
        // before both are combined by AppendFields.
        JsonConstructDriver.Result result = driver.ConstructFields();
        return DatasetModule.AppendFields(action.NewFields(result.JsonFields), result.GroupedFields);
    }

    internal static ActionResult ParseXml(EvaluationContext context, ParseXmlAction action)
    {
        XmlParseDriverOptions options = new XmlParseDriverOptions(action, context.Model.Parameters);
        XmlParseDriver driver = new XmlParseDriver(action.FirstInput.Dataset, options, context.CancellationToken);
        // The driver returns an ImportResult rather than bare fields. It yields both the single
        // dataset and the plain-string warnings.
        ImportResult result = driver.ParseColumn(new Func<Field[], Field[]>(new ParseXmlClosure(action).MapFields));
        string[] warnings = result.WarningsArray;
        // Only string warnings are reported. The structured warning list is always empty here.
        return new ActionResult(result.SingleDataset(), warnings, Array.Empty<Warning>(), null);
    }

    internal static ActionResult ParseFormSubmission(EvaluationContext context, ParseFormSubmissionAction action)
    {
        // The action exposes its input as a tuple of dataset, fields and row count.
        Tuple<Dataset, Field[], int> properties = action.Properties;
        int rowCount = properties.Item3;
        Field[] fields = properties.Item2;
        Dataset dataset = properties.Item1;
        Field column = DatasetModule.TrySelectField(action.ColumnName, fields);
        string[] warnings;
        Field[] parsedFields;

        // With zero rows nothing is parsed and no warning is raised. The empty field set then
        // flows into the column placement below.
        if (rowCount == 0)
        {
            warnings = Array.Empty<string>();
            parsedFields = Array.Empty<Field>();
        }
        else
        {
            KeyedProtoDataset proto = new KeyedProtoDataset();
            RowCellWriter writer = new RowCellWriter(proto);
            // Rows are written strictly in index order, so proto row N corresponds to input row N.
            foreach (Tuple<int, Cell> rowCell in RowCellSequence(rowCount, column))
            {
                writer.Invoke(rowCell);
            }
            parsedFields = proto.ToDataset(context.CancellationToken);
            // No fields can come out even with rows present, for example when every cell is empty.
            // That case is reported as a warning, not a failure.
            if (parsedFields.Length == 0)
            {
                string columnName = ContractsUtil.ColumnName(column);
                warnings = new[]
                {
                    string.Format("The column '{0}' was not present in the outputted dataset, or was empty. Inputted RawText was not parsed.", columnName)
                };
            }
            else
            {
                warnings = Array.Empty<string>();
            }
        }

        Field[] resultFields;
        // New names are sanitized against the other columns, with the parsed column excluded. The
        // result is inserted at that column's index within the original fields.
        if (action.KeepOtherColumns)
        {
            int insertPosition = dataset.GetFieldIndex(column.Name);
            Field[] remainingFields = DatasetModule.RemoveField(column.Name, fields);
            resultFields = DatasetModule.InsertFields(action.NewFields(Sanitizer.sanitizeNewFieldNames(remainingFields, parsedFields)), insertPosition, false, fields);
        }
        else
        {
            // Without other columns kept, only the parsed fields are returned. Their names are
            // sanitized against an empty set.
            resultFields = action.NewFields(Sanitizer.sanitizeNewFieldNames(Array.Empty<Field>(), parsedFields));
        }

        return new ActionResult(resultFields, warnings, Array.Empty<Warning>(), null);
    }

    /// <summary>
    /// Lazily pairs each row index with its cell from the column. It reads indexes 0 to rowCount -
    /// 1, so the column must hold at least rowCount cells.
    /// </summary>
    private static IEnumerable<Tuple<int, Cell>> RowCellSequence(int rowCount, Field column)
    {
        for (int index = 0; index < rowCount; index++)
        {
            yield return new Tuple<int, Cell>(index, column[index]);
        }
    }

    internal sealed partial class ModifyJsonClosure
    {
        /// <summary>
        /// Holds the action for the driver's per-field mapping callback.
        /// </summary>
        public ModifyJsonAction Action;

        public ModifyJsonClosure(ModifyJsonAction action)
        {
            Action = action;
        }
    }

    internal sealed partial class ParseJsonClosure
    {
        public ParseJsonAction Action;

        public ParseJsonClosure(ParseJsonAction action)
        {
            Action = action;
        }
    }

    internal sealed partial class ExtractJsonClosure
    {
        public ExtractJsonPropertiesAction Action;

        public ExtractJsonClosure(ExtractJsonPropertiesAction action)
        {
            Action = action;
        }
    }

    /// <summary>
    /// Adds one query-string entry to the proto dataset's current row. RowCellWriter creates one
    /// adder per parsed row.
    /// </summary>
    internal sealed class QueryStringRowAdder
    {
        public KeyedProtoDataset Target;
        public NameValueCollection Values;

        internal QueryStringRowAdder(KeyedProtoDataset target, NameValueCollection values)
        {
            Target = target;
            Values = values;
        }

        /// <summary>
        /// NameValueCollection joins repeated keys with commas. For "a=1&amp;a=2", Values["a"] is
        /// "1,2", so one value is added per distinct key.
        /// </summary>
        public void Invoke(string key)
        {
            // HttpUtility.ParseQueryString files a segment without '=' under a null key. For
            // "x&b=1", the key is null with value "x". The null becomes an empty name, while the
            // lookup still uses the null key.
            string name = key ?? string.Empty;
            Target.AddParse(name, Values[key]);
        }
    }

    internal sealed partial class SplitJsonClosure
    {
        public SplitJsonArrayAction Action;

        public SplitJsonClosure(SplitJsonArrayAction action)
        {
            Action = action;
        }
    }

    internal sealed partial class ParseXmlClosure
    {
        public ParseXmlAction Action;

        public ParseXmlClosure(ParseXmlAction action)
        {
            Action = action;
        }
    }

    /// <summary>
    /// Turns one input cell into exactly one proto row, or fails. This one-to-one mapping keeps
    /// output rows aligned with input rows.
    /// </summary>
    internal sealed class RowCellWriter
    {
        public KeyedProtoDataset Target;

        internal RowCellWriter(KeyedProtoDataset target)
        {
            Target = target;
        }

        public void Invoke(Tuple<int, Cell> rowCell)
        {
            int index = rowCell.Item1;
            Cell cell = rowCell.Item2;

            // An empty cell still adds a row, so the row count stays equal to the input's.
            if (cell.IsEmpty)
            {
                Target.AddEmptyRow();
                return;
            }

            if (cell.IsText)
            {
                Cell.Text text = (Cell.Text)cell;
                // Empty text is treated like an empty cell and produces an empty row, not a parsed
                // one.
                if (string.Equals(text.Item, string.Empty))
                {
                    Target.AddEmptyRow();
                    return;
                }
                // ParseQueryString splits on '&' and '=' and URL-decodes keys and values. For
                // "name=Ann+Lee&age=5", it gives name "Ann Lee" and age "5".
                NameValueCollection values = HttpUtility.ParseQueryString(cell.Content);
                QueryStringRowAdder adder = new QueryStringRowAdder(Target, values);
                foreach (string key in values.AllKeys)
                {
                    adder.Invoke(key);
                }
                // The row is closed only after all its keys are added.
                Target.CompleteRow();
                return;
            }

            // A cell that is neither empty nor text fails the evaluation. The formatted message
            // includes the lower-cased row number derived from the index.
            PrintfModule.PrintFormatToStringThenFail(
                    new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit>(StringLookup.LookupString(-1667743361)))
                .Invoke(ContractsUtil.RowNumberFromIndex(index).ToLower());
        }
    }
}

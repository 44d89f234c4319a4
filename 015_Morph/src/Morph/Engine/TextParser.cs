/*
 * Runs text-parsing actions on a column of an action's first input dataset, covering JSON parsing,
 * modification, array splitting, property extraction and construction, XML parsing and URL-encoded
 * form submissions. Most methods build a driver from the input dataset, the action and the
 * context's cancellation token, then return the driver's fields or wrap them in an ActionResult.
 * Field callbacks such as action.NewFields and action.InvolvedField are handed to drivers so the
 * action shapes the output fields. JSON modification is split in two: ModifyJson handles
 * column-sourced and add commands and passes every other command to ModifyCommand. Form
 * submissions are decoded in this class, without a driver.
 */
using System;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.FSContracts;
using Morph.DataServices;
using Morph.DataDrivers.Xml;

using Warning = Morph.CSContracts.Errors.Warning;
using Field = Morph.FSContracts.Field;

namespace Morph.Engine
{
    internal static class TextParser
    {
        internal static Field[] ParseJson(EvaluationContext context, ParseJsonAction action)
        {
            var driverOptions = new DataDrivers.Json.JsonParseDriverOptions(action, context.Parameters);
            var driver = new DataDrivers.Json.JsonParseDriver(action.FirstInput.Dataset, driverOptions, context.CancellationToken);
            // Each field set the driver produces passes through action.NewFields before it reaches
            // the returned array.
            return driver.ParseColumn(fields => action.NewFields(fields));
        }

        /// <summary>
        /// When called from ModifyJson, a rename command arriving here never has a column-typed new
        /// name, because ModifyJson handles that case first.
        /// </summary>
        internal static Field[] ModifyCommand(EvaluationContext context, ParameterCollection paramters, ModelMetaDataset firstInput, DataDrivers.Json.JsonModifyDriver driver, ModifyJsonCommandBase command)
        {
            switch (command)
            {
                case ModifyJsonCommandRenameNode c1:
                    {
                        var newName = c1.NewName.GetTextValue(paramters, firstInput);
                        // Only the Fail option makes a missing node an error; every other option
                        // value passes false.
                        var failOnNotExists = (c1.NodeNotFoundOption == ModifyJsonNodeNotFoundOption.Fail);
                        return driver.RenameNodeWithValue(c1.JsonPath, newName, failOnNotExists, context.CancellationToken);
                    }
                // The guarded case must stay above the unguarded ReplaceNodeValue case; otherwise
                // a column-typed value would be read as literal text instead of a column name.
                case ModifyJsonCommandReplaceNodeValue c2 when c2.Value.Type == TypifiedTextType.Column:
                    {
                        var sourceColumnName = c2.Value.Value;
                        var failOnNotExists = (c2.NodeNotFoundOption == ModifyJsonNodeNotFoundOption.Fail);
                        return driver.ReplaceNodeWithColumnValues(c2.JsonPath, sourceColumnName, c2.InsertDates, failOnNotExists, context.CancellationToken);
                    }
                case ModifyJsonCommandReplaceNodeValue c1:
                    {
                        // GetValueAsCell receives the negation of InsertDates, while InsertDates
                        // itself goes to the driver.
                        var newValueCell = c1.Value.GetValueAsCell(paramters, firstInput, !c1.InsertDates);
                        var failOnNotExists = (c1.NodeNotFoundOption == ModifyJsonNodeNotFoundOption.Fail);
                        return driver.ReplaceNodeWithValue(c1.JsonPath, newValueCell, c1.InsertDates, failOnNotExists, context.CancellationToken);
                    }
                case ModifyJsonCommandDeleteNode c1:
                    {
                        var failOnNotExists = (c1.NodeNotFoundOption == ModifyJsonNodeNotFoundOption.Fail);
                        return driver.DeleteNode(c1.JsonPath, failOnNotExists, context.CancellationToken);
                    }
                case ModifyJsonCommandFormat c1:
                    {
                        return driver.FormatJson(c1.FormatMode, context.CancellationToken);
                    }
                default:
                    // Any command type without a case here ends in systemfail, and the message
                    // carries the runtime type name.
                    return Helper.systemfail<Field[]>($"Missing implementation for modify json command {command.GetType().Name}");
            }
        }

        internal static Field[] ModifyJson(EvaluationContext context, ModifyJsonAction action)
        {
            var paramters = context.Parameters;
            var firstInput = action.FirstInput;
            // One driver is built for the column and reused by every branch, including commands
            // passed on to ModifyCommand.
            var driver = new DataDrivers.Json.JsonModifyDriver(firstInput.Dataset, action.ColumnName, f => action.InvolvedField(f));
            switch (action.Command)
            {
                // As in ModifyCommand, the column-guarded case comes before the general AddNode
                // case so it is matched first.
                case ModifyJsonCommandAddNode c1 when c1.NodeValue.Type == TypifiedTextType.Column:
                    {
                        var newNodeName = c1.NodeName.GetTextValue(paramters, firstInput);
                        var sourceColumnName = c1.NodeValue.Value;
                        // Adding a node checks ParentNodeNotFoundOption rather than
                        // NodeNotFoundOption, since a missing parent at the path is what can fail.
                        var failOnNotExists = (c1.ParentNodeNotFoundOption == ModifyJsonNodeNotFoundOption.Fail);
                        return driver.AddNodeWithColumnValues(c1.JsonPath, sourceColumnName, newNodeName, c1.InsertDates, failOnNotExists,
                            context.CancellationToken);
                    }
                case ModifyJsonCommandAddNode c1:
                    {
                        var newNodeName = c1.NodeName.GetTextValue(paramters, firstInput);
                        var newValueCell = c1.NodeValue.GetValueAsCell(paramters, firstInput, !c1.InsertDates);
                        var failOnNotExists = (c1.ParentNodeNotFoundOption == ModifyJsonNodeNotFoundOption.Fail);
                        return driver.AddNodeWithValue(c1.JsonPath, newNodeName, newValueCell, c1.InsertDates, failOnNotExists,
                            context.CancellationToken);
                    }
                // Only column-typed renames are handled here; other renames fall through to the
                // default branch and reach ModifyCommand's rename case.
                case ModifyJsonCommandRenameNode c1 when c1.NewName.Type == TypifiedTextType.Column:
                    {
                        var sourceColumnName = c1.NewName.Value;
                        var failOnNotExists = (c1.NodeNotFoundOption == ModifyJsonNodeNotFoundOption.Fail);
                        return driver.RenameNodeWithColumnValues(c1.JsonPath, sourceColumnName, failOnNotExists, context.CancellationToken);
                    }
                default:
                    return ModifyCommand(context, paramters, firstInput, driver, action.Command);
            }

        }

        internal static Field[] SplitJsonArray(EvaluationContext context, SplitJsonArrayAction action)
        {
            var driver = new DataDrivers.Json.JsonSplitArrayDriver(action.FirstInput.Dataset, action.ColumnName,
                f => action.InvolvedField(f));
            return driver.Execute(context.CancellationToken);
        }

        internal static Field[] ExtractJsonProperties(EvaluationContext context, ExtractJsonPropertiesAction action)
        {
            var driverOptions = new DataDrivers.Json.JsonExtractPropertiesDriverOptions(action);
            var driver = new DataDrivers.Json.JsonExtractPropertiesDriver(action.FirstInput.Dataset, action.ColumnName, driverOptions, fields => action.NewFields(fields));
            return driver.Execute(context.CancellationToken);
        }

        internal static Field[] ConstructJson(EvaluationContext context, ConstructJsonAction action)
        {
            // The construct driver returns grouped fields and JSON fields separately, and only the
            // JSON fields pass through action.NewFields.
            var driver = new DataDrivers.Json.JsonConstructDriver(action.FirstInput.Dataset, action, context.CancellationToken);
            var result = driver.ConstructFields();
            var newFields = action.NewFields(result.JsonFields);
            // Grouped fields come first, then the new fields; for example, 2 grouped and 1 new
            // field give a 3-slot array with the new field at index 2.
            var subResult = new Field[result.GroupedFields.Length + newFields.Length];
            result.GroupedFields.CopyTo(subResult, 0);
            newFields.CopyTo(subResult, result.GroupedFields.Length);
            return subResult;
        }


        internal static Engine.Types.ActionResult ParseXml(EvaluationContext context, ParseXmlAction action)
        {
            var driverOptions = new XmlParseDriverOptions(action, context.Parameters);
            var driver = new XmlParseDriver(action.FirstInput.Dataset, driverOptions, context.CancellationToken);
            var result = driver.ParseColumn(fields => action.NewFields(fields));
            var warnings = result.WarningsArray;
            // Driver warnings fill the third argument, an empty Warning array fills the fourth,
            // and the last argument is null.
            return new Types.ActionResult(result.SingleDataset(), warnings, new Warning[] { }, null);
        }

        internal static Types.ActionResult ParseFormSubmission(EvaluationContext context, ParseFormSubmissionAction action)
        {
            // The first element of the properties tuple is not used; the fields and the row count
            // are.
            var (_, fields, rows) = action.Properties;
            Field[] newFields;

            // With zero rows the source column is never looked up, and the parsed field set is
            // empty.
            if (rows == 0)
            {
                newFields = new Field[] { };
            }
            else
            {
                var field = DatasetModule.TrySelectField(action.ColumnName, fields);
                // Each row index from 0 to rows - 1 yields that row's cell in the source column.
                var cells = from val in System.Linq.Enumerable.Range(0, rows)
                                select field[val];

                var newFieldArray = cells.Select(cell =>
                {
                    var record = new ProtoRecord();
                    // Each cell is decoded as a URL-encoded query string; the collection's indexer
                    // returns repeated keys as one comma-joined value.
                    var nvc = System.Web.HttpUtility.ParseQueryString(cell.Content);
                    var properties = nvc.AllKeys;
                    foreach (var key in properties)
                    {
                        var value = nvc[key];
                        var separator = '.';
                        var culture1 = System.Globalization.CultureInfo.InvariantCulture;

                        // Every value is parsed with the invariant culture and '.' as separator,
                        // so the result does not depend on the machine's culture.
                        var val =
                             Cell.ParseNew(value, culture1, separator);
                        record.Add(key, val);
                    }
                    // Each row produces its own field set from its keys, so rows may contribute
                    // different keys.
                    return record.ToFields();
                });

                // appendMany merges the per-row field sets into one set of fields, using the
                // context's cancellation token.
                newFields = DatasetModule.appendMany(context.CancellationToken, newFieldArray);
            }

            // The parsed fields take the place of the source column among the kept columns, their
            // names made unique against them.
            if (action.KeepOtherColumns)
            {
                var otherFields = DatasetModule.RemoveField(action.ColumnName, fields);
                newFields = DatasetModule.InsertFields(Sanitizer.sanitizeNewFieldNames(otherFields, newFields), Array.FindIndex(fields, f => f.Name == action.ColumnName), false, fields);
            }

            // When KeepOtherColumns is false, the result holds only the parsed fields; both
            // warning collections are always empty here.
            return new Types.ActionResult(newFields, new string[] { }, new Warning[] { }, null);
        }



    }
}

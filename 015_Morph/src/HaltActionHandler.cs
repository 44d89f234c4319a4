/*
 * Checks a halt action's table condition and, when the result is positive, either throws with a
 * message or adds that message to the returned warnings. ExecuteHaltAction drives the flow:
 * BuildExecutionCondition maps the action's condition type into a table-condition config,
 * TableCondition.getResult evaluates it, and the message then comes from plain text, a parsed
 * expression or the first value of a column. When that message is null or whitespace,
 * GetHaltWarnMessage builds a fallback from the reason tag and the halt or warn mode. A result
 * that is not positive passes the input fields through with only the condition's messages.
 */
using System;
using System.Collections.Generic;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Exceptions;
using Morph.DataServices.Expressions;
using Morph.Engine;
using Morph.Engine.Expressions;
using Morph.Engine.Types;
using Morph.FSContracts;

[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static class HaltActionHandler
{
    internal static TableCondition.TableConditionConfig BuildExecutionCondition(EvaluationContext context, HaltAction action)
    {
        string condition = action.ExecutionCondition.Condition;
        TableCondition.TableConditionMode conditionKind;
        // Only the two per-row modes carry the ExecuteIfTableIsEmpty flag; the table-emptiness
        // modes ignore it, and any other condition type throws.
        switch (action.ExecutionCondition.ConditionType)
        {
            case ExecutionConditionType.TableEmpty:
                conditionKind = TableCondition.TableConditionMode.TableEmpty;
                break;
            case ExecutionConditionType.TableNotEmpty:
                conditionKind = TableCondition.TableConditionMode.TableNotEmpty;
                break;
            case ExecutionConditionType.ConditionAllRows:
                conditionKind = TableCondition.TableConditionMode.NewConditionAllRows(action.ExecutionCondition.ExecuteIfTableIsEmpty);
                break;
            case ExecutionConditionType.ConditionAnyRow:
                conditionKind = TableCondition.TableConditionMode.NewConditionAnyRow(action.ExecutionCondition.ExecuteIfTableIsEmpty);
                break;
            default:
                throw new Exception(StringLookup.LookupString(-1667695732));
        }
        // The config evaluates the condition against the first input table of the action.
        return new TableCondition.TableConditionConfig(conditionKind, condition, action, context, TableCondition.TableCondutionInput.First);
    }

    internal static string GetHaltWarnMessage(TableCondition.PositiveResultReason reason, HaltWarnMode mode)
    {
        string str;
        // Reason tags 1, 2 and 3 pick their own texts; every other tag, including 0, falls to the
        // default text.
        switch (reason.Tag)
        {
            case 1:
                str = StringLookup.LookupString(-1667719780);
                break;
            case 2:
                str = StringLookup.LookupString(-1667719751);
                break;
            case 3:
                str = StringLookup.LookupString(-1667719682);
                break;
            default:
                str = StringLookup.LookupString(-1667720089);
                break;
        }
        string str1 = str;
        // The mode picks a prefix that goes in front of the reason text; an unknown mode is handed
        // to Helper.systemfail instead.
        switch (mode)
        {
            case HaltWarnMode.Halt:
                return StringLookup.LookupString(-1667719915) + str1;
            case HaltWarnMode.Warn:
                return StringLookup.LookupString(-1667719921) + str1;
            default:
                return Helper.systemfail<string>(StringLookup.LookupString(-1667719873));
        }
    }

    internal static ActionResult ExecuteHaltAction(EvaluationContext context, HaltAction action)
    {
        // These input fields are returned untouched in both outcomes that do not throw.
        Field[] fields = action.Properties.Item2;
        TableCondition.TableConditionConfig conditionalAction = BuildExecutionCondition(context, action);
        Tuple<TableCondition.ConditionResult, string[]> evaluation = TableCondition.getResult(conditionalAction);
        string[] warnings = evaluation.Item2;
        TableCondition.ConditionResult conditionResult = evaluation.Item1;

        // A result that is not positive returns early, with the condition's messages as the second
        // argument and no Warning objects.
        if (!(conditionResult is TableCondition.ConditionResult.Positive triggered))
            return new ActionResult(fields, warnings, Array.Empty<Warning>(), null);

        TableCondition.PositiveResultReason haltReason = triggered.Item;
        // The copy lets parse messages and the final warn text be appended without touching the
        // evaluation's own array.
        List<string> renamed = new List<string>(warnings);
        string errorMessage;
        switch (action.ErrorMessageType)
        {
            case HaltWarnMessageType.Text:
                errorMessage = action.ErrorMessage;
                break;
            case HaltWarnMessageType.Expression:
                // Parse messages join the list, but they reach the caller only in Warn mode,
                // because Halt mode throws and discards the list.
                Tuple<GlobalFormula, string[]> tuple = Morph.Engine.Expressions.Formula.parseGlobalWithWarnings(action, context.Model, action.ErrorExpression);
                string[] item = tuple.Item2;
                GlobalFormula globalFormula = tuple.Item1;
                renamed.AddRange(item);
                // The formula runs at once, and its Content becomes the message.
                errorMessage = globalFormula.Execute.Invoke().Content;
                break;
            case HaltWarnMessageType.FirstValue:
                // Reads the first value of the named error column from the action's first input.
                errorMessage = MetaDataset.GetFirstValue((action).FirstInput, action.ErrorColumnName).Content;
                break;
            default:
                throw new UnsupportedEnumValueException(action.ErrorMessageType);
        }
        // For example, an expression that yields "   " counts as blank, so the reason-based
        // default text is used instead.
        string newErrorMessage = string.IsNullOrWhiteSpace(errorMessage) ? GetHaltWarnMessage(haltReason, action.HaltWarnMode) : errorMessage;
        switch (action.HaltWarnMode)
        {
            case HaltWarnMode.Halt:
                // Halt mode ends the run by throwing a plain Exception that carries the message.
                throw new Exception(newErrorMessage);
            case HaltWarnMode.Warn:
                // Warn mode appends the message last, after the condition and parse messages.
                renamed.Add(newErrorMessage);
                return new ActionResult(fields, renamed.ToArray(), Array.Empty<Warning>(), null);
            default:
                throw new UnsupportedEnumValueException(action.HaltWarnMode);
        }
    }
}

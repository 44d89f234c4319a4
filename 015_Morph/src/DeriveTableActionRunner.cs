using System;
using System.Collections.Generic;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.DataServices;
using Morph.Engine;
using Morph.Engine.Types;

/// <summary>
/// Runs a derive table action, honouring its execution condition
/// </summary>
internal static class DeriveTableActionRunner
{
    /// <summary>
    /// Builds the conditional action for the execution condition of the action
    /// </summary>
    internal static TableCondition.TableConditionConfig CreateConditionalAction(EvaluationContext context, DeriveTableAction action)
    {
        string condition = action.ExecutionCondition.Condition;
        TableCondition.TableConditionMode kind;
        switch (action.ExecutionCondition.ConditionType)
        {
            case ExecutionConditionType.TableEmpty:
                kind = TableCondition.TableConditionMode.TableEmpty;
                break;
            case ExecutionConditionType.TableNotEmpty:
                kind = TableCondition.TableConditionMode.TableNotEmpty;
                break;
            case ExecutionConditionType.ConditionAllRows:
                kind = TableCondition.TableConditionMode.NewConditionAllRows(action.ExecutionCondition.ExecuteIfTableIsEmpty);
                break;
            case ExecutionConditionType.ConditionAnyRow:
                // The any-row kind is also given the ExecuteIfTableIsEmpty flag from the
                // condition.
                kind = TableCondition.TableConditionMode.NewConditionAnyRow(action.ExecutionCondition.ExecuteIfTableIsEmpty);
                break;
            default:
                // Any condition type not listed above stops the action instead of defaulting to a
                // kind.
                throw new Exception("Unknown execution condition type.");
        }
        return new TableCondition.TableConditionConfig(kind, condition, action, context, TableCondition.TableCondutionInput.First);
    }

    /// <summary>
    /// Evaluates the condition and marks the action and its table as skipped when it fails
    /// </summary>
    internal static ActionResult Run(EvaluationContext context, DeriveTableAction action)
    {
        var properties = action.Properties;
        var fields = properties.Item2;
        var messages = new List<string>();
        bool shouldExecute;
        if (action.IsConditional)
        {
            var conditionalAction = CreateConditionalAction(context, action);
            var evaluation = TableCondition.getResult(conditionalAction);
            messages.AddRange(evaluation.Item2);
            // Only a Negative result skips the action; any other result lets it run, and the
            // evaluation messages are kept either way.
            shouldExecute = !(evaluation.Item1 is TableCondition.ConditionResult._Negative);
        }
        else
        {
            // An unconditional action always runs and contributes no condition messages.
            shouldExecute = true;
        }
        bool isConditionFailed = !shouldExecute;
        action.IsConditionFailed = isConditionFailed;
        // The table is marked skipped together with the action, so both flags always agree with
        // the condition outcome.
        action.Table.IsSkipped = isConditionFailed;
        // A skipped action reports the fields of the empty dataset instead of its own fields.
        var resultFields = isConditionFailed ? DatasetModule.empty.Fields : fields;
        return new ActionResult(resultFields, messages.ToArray(), Array.Empty<Warning>(), null);
    }
}

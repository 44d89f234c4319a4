using System;
using System.Collections.Generic;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.DataServices.Expressions;
using Morph.Engine;
using Morph.Engine.Expressions;
using Morph.Engine.Types;
using Morph.FSContracts;

[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static class HaltActionHandler
{
    internal static BreakpointConditions.ConditionalAction BuildExecutionCondition(EvaluationContext context, HaltAction action)
    {
        string condition = action.ExecutionCondition.Condition;
        BreakpointConditions.ConditionKind conditionKind;
        switch (action.ExecutionCondition.ConditionType)
        {
            case ExecutionConditionType.Expression:
                conditionKind = BreakpointConditions.ConditionKind.ooq;
                break;
            case ExecutionConditionType.Parameter:
                conditionKind = BreakpointConditions.ConditionKind.oos;
                break;
            case ExecutionConditionType.InputTable:
                conditionKind = BreakpointConditions.ConditionKind.hss(action.ExecutionCondition.ExecuteIfTableIsEmpty);
                break;
            case ExecutionConditionType.DerivedTable:
                conditionKind = BreakpointConditions.ConditionKind.hst(action.ExecutionCondition.ExecuteIfTableIsEmpty);
                break;
            default:
                throw new Exception(StringLookup.LookupString(-1667695732));
        }
        return new BreakpointConditions.ConditionalAction(conditionKind, condition, action, context, BreakpointConditions.ExecutionMode2.onr);
    }

    internal static string GetHaltWarnMessage(BreakpointConditions.HaltReason reason, HaltWarnMode mode)
    {
        string str;
        switch (reason.onv)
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
        Field[] fields = action.Properties.Item2;
        BreakpointConditions.ConditionalAction conditionalAction = BuildExecutionCondition(context, action);
        Tuple<BreakpointConditions.ConditionResult, string[]> evaluation = BreakpointConditions.hrj(conditionalAction);
        string[] warnings = evaluation.Item2;
        BreakpointConditions.ConditionResult conditionResult = evaluation.Item1;

        if (!(conditionResult is BreakpointConditions.ConditionResult.axk triggered))
            return new ActionResult(fields, warnings, Array.Empty<Warning>(), null);

        BreakpointConditions.HaltReason haltReason = triggered.hsg;
        List<string> renamed = new List<string>(warnings);
        string errorMessage;
        switch (action.ErrorMessageType)
        {
            case HaltWarnMessageType.Constant:
                errorMessage = action.ErrorMessage;
                break;
            case HaltWarnMessageType.Formula:
                Tuple<GlobalFormula, string[]> tuple = Formula.parseGlobalWithWarnings(action, context.Model, action.ErrorExpression);
                string[] item = tuple.Item2;
                GlobalFormula globalFormula = tuple.Item1;
                renamed.AddRange(item);
                errorMessage = globalFormula.Execute.Invoke().Content;
                break;
            case HaltWarnMessageType.Dynamic:
                errorMessage = MetaDataset.GetFirstValue((MetaDataset)((ActionBase)action).FirstInput, action.ErrorColumnName).Content;
                break;
            default:
                throw new UnsupportedEnumValueException(action.ErrorMessageType);
        }
        string newErrorMessage = string.IsNullOrWhiteSpace(errorMessage) ? GetHaltWarnMessage(haltReason, action.HaltWarnMode) : errorMessage;
        switch (action.HaltWarnMode)
        {
            case HaltWarnMode.Halt:
                throw new Exception(newErrorMessage);
            case HaltWarnMode.Warn:
                renamed.Add(newErrorMessage);
                return new ActionResult(fields, renamed.ToArray(), Array.Empty<Warning>(), null);
            default:
                throw new UnsupportedEnumValueException(action.HaltWarnMode);
        }
    }
}

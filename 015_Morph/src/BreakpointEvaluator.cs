/*
 * Decides whether a breakpoint action halts the run. CreateConditionEvaluation turns the action's
 * execution condition into a ConditionalAction, and EvaluateBreakpoint passes it to
 * BreakpointConditions.Evaluate. When the break-mode option's tag is 0 and the model has no
 * errors, EvaluateBreakpoint updates the action's MustBreak flag according to its ChangeStateMode.
 * If the flag is set, it hands the action to the callback and aborts with
 * OperationCanceledException. Otherwise it returns an ActionResult that carries the action's
 * fields unchanged.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;

internal static class BreakpointEvaluator
{
    [CompilationArgumentCounts(new[] { 1, 1 })]
    internal static BreakpointConditions.ConditionalAction CreateConditionEvaluation(EvaluationContext v, BreakpointAction ad)
    {
        string condition = ad.ExecutionCondition.Condition;
        // Row and subset conditions also carry the action's ExecuteIfTableIsEmpty flag; an
        // unrecognised condition type throws.
        BreakpointConditions.ConditionKind kind = ad.ExecutionCondition.ConditionType switch
        {
            ExecutionConditionType.Always => BreakpointConditions.ConditionKind.Always,
            ExecutionConditionType.Never => BreakpointConditions.ConditionKind.Never,
            ExecutionConditionType.IfMostDerivateRowMatchesBasedOnThisBooleanFormula => BreakpointConditions.ConditionKind.NewRowCondition(ad.ExecutionCondition.ExecuteIfTableIsEmpty),
            ExecutionConditionType.IfCorrelatedSubsetMatchesBasedOnThisBooleanFormula => BreakpointConditions.ConditionKind.NewSubsetCondition(ad.ExecutionCondition.ExecuteIfTableIsEmpty),
            _ => throw new Exception(StringLookup.LookupString(-1667708555)),
        };
        return new BreakpointConditions.ConditionalAction(kind, condition, ad, v, BreakpointConditions.ExecutionMode2.Normal);
    }

    [CompilationArgumentCounts(new[] { 1, 1, 1 })]
    internal static Morph.Engine.Types.ActionResult EvaluateBreakpoint(EvaluationContext v, FSharpFunc<BreakpointAction, Unit> ad, BreakpointAction @as)
    {
        // The second item of the Properties tuple is the field list, which is returned unchanged
        // in the result.
        var properties = ((ActionBase)@as).Properties;
        Field[] second = properties.Item2;
        string[] array = System.Array.Empty<string>();
        bool isBreakMode = v.Options.BreakMode.Tag == 0;
        // Both tests must pass; a model with any errors skips breakpoint handling entirely.
        if (isBreakMode && v.Model.Errors.Length == 0)
        {
            switch (@as.ChangeStateMode)
            {
                case BreakpointChangeStateMode.BreakOnlyWhenConditionChanges:
                    {
                        Tuple<BreakpointConditions.ConditionResult, string[]> tuple = BreakpointConditions.Evaluate(CreateConditionEvaluation(v, @as));
                        string[] item = tuple.Item2;
                        BreakpointConditions.ConditionResult conditionResult = tuple.Item1;
                        array = item;
                        // Every result other than Satisfied clears MustBreak, so this mode
                        // recomputes the flag on each evaluation.
                        if (conditionResult is BreakpointConditions.ConditionResult.Satisfied)
                        {
                            @as.MustBreak = true;
                        }
                        else
                        {
                            @as.MustBreak = false;
                        }

                        break;
                    }
                case BreakpointChangeStateMode.AlwaysBreak:
                    {
                        // The first hit sets WasBumpedInto and breaks. A later hit passes through
                        // only while the run-mode tag is 0, because nothing here resets
                        // WasBumpedInto.
                        if (v.Options.RunMode.Tag == 0 && @as.WasBumpedInto)
                        {
                            @as.MustBreak = false;
                        }
                        else
                        {
                            @as.WasBumpedInto = true;
                            @as.MustBreak = true;
                        }

                        break;
                    }
                // Leaves MustBreak as an earlier evaluation set it.
                case BreakpointChangeStateMode.MaintainState:
                    break;
                default:
                    Helper.systemfail<Unit>(StringLookup.LookupString(-1667708262));
                    break;
            }

            // The callback runs before the throw, so it still sees the action.
            if (@as.MustBreak)
            {
                ad.Invoke(@as);
                throw new OperationCanceledException();
            }
        }

        return new Morph.Engine.Types.ActionResult(second, array, System.Array.Empty<Morph.CSContracts.Errors.Warning>(), null);
    }
}

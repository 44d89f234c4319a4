/*
 * Evaluates a natural merge. Each left field is paired with the first right field of the same
 * name, and those pairs become the join keys. The remaining right fields are carried as extra
 * columns. The merge mode chooses the join type, and Merging.JoinColumns produces the joined
 * fields and the source list for the ActionResult, which carries no warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.DataServices;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;

/// <summary>
/// Evaluation of the action that joins two datasets on their columns of equal name.
/// </summary>
internal static class NaturalMergeActions
{
    internal static ActionResult ApplyNaturalMerge(EvaluationContext context, NaturalMergeAction action)
    {
        var left = action.Properties;
        var leftFields = left.Item2;
        int leftRowCount = left.Item3;
        var right = action.Properties2;
        var rightFields = right.Item2;
        int rightRowCount = right.Item3;

        // The name comparison is ordinal and case-sensitive. Left fields without a same-named
        // partner are dropped, so two datasets with no shared names give empty key arrays. For
        // example, left [Id, Name] and right [Id, Price] give the single key pair (Id, Id).
        var keyPairs = leftFields
            .Select(leftField => Tuple.Create(
                leftField,
                rightFields.FirstOrDefault(rightField => string.Equals(leftField.Name, rightField.Name))))
            .Where(pair => pair.Item2 != null)
            .ToArray();

        var leftKeys = keyPairs.Select(pair => pair.Item1).ToArray();
        var rightKeys = keyPairs.Select(pair => pair.Item2).ToArray();
        var rightKeyNames = new HashSet<string>(rightKeys.Select(field => field.Name));
        // Right-side key columns are excluded by name so they are not duplicated. In the example
        // above, otherColumns is [Price].
        var otherColumns = rightFields.Where(field => !rightKeyNames.Contains(field.Name)).ToArray();

        Merging.JoinType joinType;
        switch (action.NaturalMergeMode)
        {
            case NaturalMergeMode.Lookup:
                joinType = Merging.JoinType.LookupJoin;
                break;
            case NaturalMergeMode.Inner:
                joinType = Merging.JoinType.InnerJoin;
                break;
            case NaturalMergeMode.Left:
                joinType = Merging.JoinType.LeftJoin;
                break;
            case NaturalMergeMode.Full:
                joinType = Merging.JoinType.FullJoin;
                break;
            default:
                // Any mode outside the four handled ones stops evaluation with an exception.
                throw new Exception(StringLookup.LookupString(-1667718054));
        }

        var args = new Merging.MergeArgs(
            context.CancellationToken,
            FSharpFunc<Field, Field>.FromConverter(field => action.InvolvedField(field)),
            joinType,
            leftFields,
            leftRowCount,
            rightRowCount,
            leftKeys,
            rightKeys,
            otherColumns);

        var merged = Merging.JoinColumns(args);
        // Item2 of the merge result supplies the fields and Item1 the sources.
        return new ActionResult(merged.Item2, merged.Item1.ToArray(), Array.Empty<Warning>(), null);
    }
}

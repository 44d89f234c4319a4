/*
 * Merges two datasets described by a MergeAction and returns the joined fields plus a list of
 * names as an ActionResult. RunMerge picks key fields from each side by the matching name pairs,
 * maps the merge mode to a join type and passes everything to Merging.JoinColumns. The nested
 * FSharpFunc classes are the name selectors and the field mapper handed to the F# sequence and
 * merge functions.
 */
#pragma warning disable 1591

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using MergeMode = Morph.CSContracts.MergeMode;
using Strings = System.Collections.Generic.IEnumerable<string>;
using Unit = Microsoft.FSharp.Core.Unit;

internal static class MergeActionRunner {

  /// <summary>
  ///MergeAction EvaluationResult: EvaluationContext -> MergeAction -> ActionResult
  ///</summary>
  [CompilationArgumentCounts(new int[] { 1, 1 })]
  internal static Morph.Engine.Types.ActionResult RunMerge(Morph.Engine.EvaluationContext context, Morph.CSContracts.Actions.MergeAction action) {
    // Properties and Properties2 are tuples of dataset, field array and an int; both int values go
    // unchanged into MergeArgs.
    Tuple<Morph.FSContracts.Dataset, Morph.FSContracts.Field[], int> item1 = action.Properties;
    int item3 = item1.Item3;
    Morph.FSContracts.Field[] fields = item1.Item2;
    Tuple<Morph.FSContracts.Dataset, Morph.FSContracts.Field[], int> item2 = action.Properties2;
    int item31 = item2.Item3;
    Morph.FSContracts.Field[] fields1 = item2.Item2;
    Morph.CSContracts.Actions.MatchingColumnCollection col = action.MatchingColumns;
    IEnumerable<string> originalNames = SeqModule.Map<Morph.CSContracts.Actions.NamePair, string>(Name2Selector.Instance, col);
    // The Name2 side of each matching pair is looked up among the Properties2 fields, in the order
    // the pairs are listed.
    Morph.FSContracts.Field[] matchingFieldsInFirst2 = Morph.DataServices.DatasetModule.TrySelectOrderedFields(originalNames, fields1);
    // The action's Columns are also resolved against the Properties2 fields, without keeping any
    // order.
    Morph.FSContracts.Field[] matchFieldsInFirst2 = Morph.DataServices.DatasetModule.TrySelectFields(action.Columns, fields1);
    col = action.MatchingColumns;
    IEnumerable<string> source = SeqModule.Map<Morph.CSContracts.Actions.NamePair, string>(Name1Selector.Instance, col);
    // The Name1 side of each pair is looked up among the Properties fields, so both key lists come
    // from the same MatchingColumns.
    Morph.FSContracts.Field[] matchingFieldsInSecond2 = Morph.DataServices.DatasetModule.TrySelectOrderedFields(source, fields);
    Morph.DataServices.Merging.JoinType joinType;
    switch (action.MergeMode) {
      case MergeMode.Lookup:
        joinType = Morph.DataServices.Merging.JoinType.LookupJoin;
        break;
      case MergeMode.LeftJoin:
        joinType = Morph.DataServices.Merging.JoinType.LeftJoin;
        break;
      case MergeMode.FullJoin:
        joinType = Morph.DataServices.Merging.JoinType.FullJoin;
        break;
      case MergeMode.InnerJoin:
        joinType = Morph.DataServices.Merging.JoinType.InnerJoin;
        break;
      // Only the four modes above are mapped; any other value stops the merge with an exception
      // carrying a looked-up message.
      default:
        throw new Exception(StringLookup.LookupString(-1667718054));
    }
    // The Properties-side key fields go in before the Properties2-side ones, and the mapper lets
    // the merge ask the action for each field it involves.
    Morph.DataServices.Merging.MergeArgs mergeArgs = new Morph.DataServices.Merging.MergeArgs(context.CancellationToken, new InvolvedFieldMapper(action), joinType, fields, item3, item31, matchingFieldsInSecond2, matchingFieldsInFirst2, matchFieldsInFirst2);
    Tuple<List<string>, Morph.FSContracts.Field[]> tuple = Morph.DataServices.Merging.JoinColumns(mergeArgs);
    List<string> item = tuple.Item1;
    Morph.FSContracts.Field[] res = tuple.Item2;
    // The names list from JoinColumns becomes the string array, and the result carries no warnings
    // and null in the last slot.
    return new Morph.Engine.Types.ActionResult(res, item.ToArray(), new Morph.CSContracts.Errors.Warning[0], null);
  }

  /// <summary>
  /// Stateless, so the single Instance is reused for every merge.
  /// </summary>
  [Serializable]
  internal sealed class Name2Selector : FSharpFunc<Morph.CSContracts.Actions.NamePair, string> {
    [DebuggerNonUserCode]
    internal Name2Selector() {
    }

    internal static readonly Name2Selector Instance = new Name2Selector();

    public override string Invoke(Morph.CSContracts.Actions.NamePair pair) {
      return pair.Name2;
    }
  }

  [Serializable]
  internal sealed class InvolvedFieldMapper : FSharpFunc<Morph.FSContracts.Field, Morph.FSContracts.Field> {
    public Morph.CSContracts.Actions.MergeAction MergeOwner;

    [DebuggerNonUserCode]
    internal InvolvedFieldMapper(Morph.CSContracts.Actions.MergeAction mergeOwner) {
      MergeOwner = mergeOwner;
    }

    public override Morph.FSContracts.Field Invoke(Morph.FSContracts.Field field) {
      return MergeOwner.InvolvedField(field);
    }
  }

  /// <summary>
  /// The Name1 counterpart of Name2Selector, also shared through one Instance.
  /// </summary>
  [Serializable]
  internal sealed class Name1Selector : FSharpFunc<Morph.CSContracts.Actions.NamePair, string> {
    [DebuggerNonUserCode]
    internal Name1Selector() {
    }

    internal static readonly Name1Selector Instance = new Name1Selector();

    public override string Invoke(Morph.CSContracts.Actions.NamePair pair) {
      return pair.Name1;
    }
  }
}
#pragma warning restore 1591

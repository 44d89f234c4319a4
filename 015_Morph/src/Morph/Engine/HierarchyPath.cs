/*
 * Builds, for each row of a dataset, a text path from the top of a parent-child hierarchy down to
 * that row and appends it as a new field. interpret first maps each primary key to its row index,
 * rejecting duplicate keys and labels that contain the path delimiter. It then calls dig once per
 * row, starting from that row's parent key. dig climbs through the index, prepending each
 * ancestor's label, until it reaches an empty parent key, and then joins the labels with that same
 * delimiter. A parent key that matches no row, or a loop, ends the action with an error naming the
 * row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.DataServices;
using Morph.FSContracts;

namespace Morph.Engine
{
  [CompilationMapping(SourceConstructFlags.Module)]
  internal static class HierarchyPath
  {
    /// Fails with a message formatted from a single row number.
    private static T failRow<T>(string format, int row) {
      // PrintFormatToStringThenFail builds a curried function that formats its argument into the
      // message and then throws, so T only satisfies the caller's type and no value is ever
      // returned.
      FSharpFunc<int, T> fail = PrintfModule.PrintFormatToStringThenFail<FSharpFunc<int, T>, T>(
        new PrintfFormat<FSharpFunc<int, T>, Unit, string, T>(format));
      return fail.Invoke(row);
    }

    /// Fails with a message formatted from two row numbers.
    private static T failRows<T>(string format, int first, int second) {
      // Same as failRow, but the format takes two integers, which are applied one at a time to the
      // curried function.
      FSharpFunc<int, FSharpFunc<int, T>> fail = PrintfModule.PrintFormatToStringThenFail<FSharpFunc<int, FSharpFunc<int, T>>, T>(
        new PrintfFormat<FSharpFunc<int, FSharpFunc<int, T>>, Unit, string, T>(format));
      return fail.Invoke(first).Invoke(second);
    }

    /// Digs into a hierarchy of entities to compute
    /// the hierarchy path representation of an entity.
    internal static Cell dig(HierarchyPathAction action, CancellationToken token, Dictionary<Cell, int> lookup,
                             Field parentKeys, Field labels, FSharpList<Cell> path, Cell child, int index) {
      // The starting row counts as visited, so a row whose parent key is its own primary key is
      // reported as a loop on the first step.
      var visited = new HashSet<int> { index };
      while (true) {
        token.ThrowIfCancellationRequested();
        if (child.IsEmpty) {
          // Ancestors are consed onto the front, so path runs from the top down: with rows A (no
          // parent), B (parent A) and C (parent B), the path for C is [A; B; C], joined in that
          // order, or C, B, A when ReversePaths is set.
          FSharpList<Cell> ordered = action.ReversePaths ? ListModule.Reverse(path) : path;
          return Cell.NewText(string.Join(fp.cja(-1604453891), ordered.Select(c => c.Content)));
        }
        int i;
        // index is the row being climbed from, so the 1-based number in the error points at the
        // row that holds the unknown parent key.
        if (!lookup.TryGetValue(child, out i)) {
          return failRow<Cell>(fp.cja(-1604453534), index + 1);
        }
        Cell parent = labels[i];
        // Seeing a row already on the path means the walk has returned to an earlier node.
        // Without this check the loop would never end.
        if (!visited.Add(i)) {
          // ERROR: Cyclic dependency
          switch (action.PathType) {
            case HierarchyPathType.Labeled:
              return failRow<Cell>("The hierarchy relationship constitutes a loop between row %i and this one. You can only have loop-free (acyclic) parent-child relationships.", i + 1);
            case HierarchyPathType.Ids:
              return failRow<Cell>("The hierarchy relationship constitutes a loop between row %i and this one. You can only have loop-free (acyclic) parent-child relationships.", i + 1);
            default:
              return Helper.systemfail<Cell>("Unexpected");
          }
        }
        // This moves up one level: it prepends the parent's label and then continues with the
        // parent's own parent key.
        path = FSharpList<Cell>.Cons(parent, path);
        child = parentKeys[i];
        index = i;
      }
    }

    /// Tells whether a list holds the given item.
    internal static bool contains<T>(T item, FSharpList<T> list) {
      // An F# list ends in an empty node whose tail is null, so the loop stops there without
      // reading that node's head; items are compared with F# generic equality.
      while (list.TailOrNull != null) {
        if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<T>(item, list.HeadOrDefault)) {
          return true;
        }
        list = list.TailOrNull;
      }
      return false;
    }

    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static Types.ActionResult interpret(EvaluationContext context, HierarchyPathAction action) {
      var properties = action.Properties;
      Field[] fields = properties.Item2;
      int rowCount = properties.Item3;
      CancellationToken token = context.CancellationToken;
      ColumnBase column;
      // With no rows, the path field is an empty constant column and no key checks run.
      if (rowCount == 0) {
        column = ConstantColumn.empty;
      } else {
        var lookup = new Dictionary<Cell, int>();
        Field primaryKeys = DatasetModule.TrySelectField(action.PrimaryKeyColumnName, fields);
        Field parentKeys = DatasetModule.TrySelectField(action.ParentKeyColumnName, fields);
        Field labels;
        switch (action.PathType) {
          case HierarchyPathType.Labeled:
            labels = DatasetModule.TrySelectField(action.LabelsColumnName, fields);
            break;
          case HierarchyPathType.Ids:
            // In Ids mode the path is made of the primary keys themselves.
            labels = primaryKeys;
            break;
          default:
            labels = Helper.systemfail<Field>("Unexpected");
            break;
        }

        // Primary keys are visited in row order: the first occurrence of a key owns the lookup
        // entry, and any repeat fails naming both 1-based rows.
        FieldModule.iteri(FuncConvert.FromFunc<int, Cell, Unit>((i, key) => {
          int previous;
          if (lookup.TryGetValue(key, out previous)) {
            failRows<Unit>(fp.cja(-1604454098), previous + 1, i + 1);
          } else {
            lookup.Add(key, i);
          }
          // A label that contains the delimiter would make the joined path ambiguous, so it is
          // rejected before any path is built.
          if (labels[i] is Cell.Text labelx && labelx.Item.Contains(fp.cja(-1604453891))) {
            switch (action.PathType) {
              case HierarchyPathType.Labeled:
                return failRow<Unit>("Malformed delimiter appears in record %i, as a part of a Label Cell", i + 1);
              case HierarchyPathType.Ids:
                return failRow<Unit>("Malformed delimiter appears in record %i, as a part of an Id Cell", i + 1);
              default:
                return Helper.systemfail<Unit>("Unexpected");
            }
          }
          return null;
        }), primaryKeys);

        // Each row seeds dig with a one-item path holding its own label, plus its parent key as
        // the first node to resolve.
        column = new UncompressedColumn(
          FieldModule.mapToArrayI<Cell>(FuncConvert.FromFunc<int, Cell, Cell>((i, x) =>
            dig(action, token, lookup, parentKeys, labels,
                FSharpList<Cell>.Cons(labels[i], FSharpList<Cell>.Empty), x, i)), parentKeys));
      }
      Field pathField = action.NewField(fp.cja(-1604453577), column, null, default(int?), default(ColumnFormat?));
      // The path field is appended after all existing fields, and the result carries no messages
      // or warnings.
      return new Types.ActionResult(ArrayModule.Append(fields, new Field[] { pathField }), new string[0], new Warning[0], null);
    }
  }
}

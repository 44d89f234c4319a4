/*
 * Decides whether a cell computation should run or give way to an error cell already among its
 * inputs. The computation arrives as a Lazy, so it is evaluated only when no error is returned in
 * its place. propagate chooses the check from the mode's tag: ignore errors, look only at the
 * first argument, or scan every argument. FirstErrorOr and FirstArgOr are the two checks on their
 * own. ErrorCellFilter and ErrorCellMatcher are the predicates that TryFind uses in the scans.
 */
using System;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
namespace Morph.DataServices.Expressions.Library.Evaluation {
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class ErrorPropagation {
    /// <summary>
    /// Returns the earliest cell in array order tagged Error, and forces fallback only when there
    /// is none. For example, [ok, err1, err2] yields err1 and never evaluates fallback. An empty
    /// array forces fallback.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static global::Morph.FSContracts.Cell FirstErrorOr(global::Morph.FSContracts.Cell[] cells, global::System.Lazy<global::Morph.FSContracts.Cell> fallback) {
      FSharpOption<global::Morph.FSContracts.Cell> found = global::Microsoft.FSharp.Collections.ArrayModule.TryFind<global::Morph.FSContracts.Cell>(global::Morph.DataServices.Expressions.Library.Evaluation.ErrorPropagation.ErrorCellMatcher.Instance, cells);
      // TryFind yields None, which is null here, when no cell matches.
      if (found == null) {
        return global::Microsoft.FSharp.Control.LazyExtensions.Force<global::Morph.FSContracts.Cell>(fallback);
      } else {
        return found.Value;
      }
    }
    /// <summary>
    /// Looks only at cells[0], so [ok, err] still forces fallback. cells must hold at least one
    /// element or the index throws.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static global::Morph.FSContracts.Cell FirstArgOr(global::Morph.FSContracts.Cell[] cells, global::System.Lazy<global::Morph.FSContracts.Cell> fallback) {
      if (cells[0].Tag == global::Morph.FSContracts.Cell.Tags.Error)
        return cells[0];
      else {
        return global::Microsoft.FSharp.Control.LazyExtensions.Force<global::Morph.FSContracts.Cell>(fallback);
      }
    }
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    public static global::Morph.FSContracts.Cell propagate(global::Morph.DataServices.Expressions.Library.PropagateErrorMode mode, global::Morph.FSContracts.Cell[] args, global::System.Lazy<global::Morph.FSContracts.Cell> fn) {
      int tag = mode.Tag;
      // Tag 1 evaluates fn regardless of any error cells in args.
      if (tag == 1) {
        return global::Microsoft.FSharp.Control.LazyExtensions.Force<global::Morph.FSContracts.Cell>(fn);
      } else if (tag == 2) {
        if (args[0].Tag == global::Morph.FSContracts.Cell.Tags.Error)
          return args[0];
        else {
          return global::Microsoft.FSharp.Control.LazyExtensions.Force<global::Morph.FSContracts.Cell>(fn);
        }
      } else {
        // Any other tag returns the first error anywhere in args. An empty args evaluates fn.
        FSharpOption<global::Morph.FSContracts.Cell> found = global::Microsoft.FSharp.Collections.ArrayModule.TryFind<global::Morph.FSContracts.Cell>(global::Morph.DataServices.Expressions.Library.Evaluation.ErrorPropagation.ErrorCellFilter.Instance, args);
        if (found == null) {
          return global::Microsoft.FSharp.Control.LazyExtensions.Force<global::Morph.FSContracts.Cell>(fn);
        } else {
          return found.Value;
        }
      }
    }
    /// <summary>
    /// Predicate that is true for Error-tagged cells. The shared Instance avoids allocating one per
    /// call.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ErrorCellFilter : FSharpFunc<global::Morph.FSContracts.Cell, bool> {
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ErrorCellFilter() {
      }
      internal static readonly global::Morph.DataServices.Expressions.Library.Evaluation.ErrorPropagation.ErrorCellFilter Instance = new global::Morph.DataServices.Expressions.Library.Evaluation.ErrorPropagation.ErrorCellFilter();
      public override bool Invoke(global::Morph.FSContracts.Cell cell) {
        return cell.Tag == global::Morph.FSContracts.Cell.Tags.Error;
      }
    }
    /// <summary>
    /// Gives the same test as ErrorCellFilter, written as a branch.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ErrorCellMatcher : FSharpFunc<global::Morph.FSContracts.Cell, bool> {
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ErrorCellMatcher() {
      }
      internal static readonly global::Morph.DataServices.Expressions.Library.Evaluation.ErrorPropagation.ErrorCellMatcher Instance = new global::Morph.DataServices.Expressions.Library.Evaluation.ErrorPropagation.ErrorCellMatcher();
      public override bool Invoke(global::Morph.FSContracts.Cell cell) {
        if (cell.Tag == global::Morph.FSContracts.Cell.Tags.Error)
          return true;
        else {
          return false;
        }
      }
    }
  }
}

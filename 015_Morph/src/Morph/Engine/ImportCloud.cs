/*
 * Interprets a Google Sheets import action as Ply computations. One overload runs the import with
 * a given driver inside a try/finally pair of function objects. Another returns a completed result
 * built from fields already in hand, and a third starts InterpretTask as a Task from the
 * evaluation context. The nested classes are function objects that keep the captured action,
 * token, mode, driver or pending awaiter in public fields, so that a step can be invoked later.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.DataDrivers;
using Morph.DataDrivers.GoogleApi;
using Morph.DataDrivers.GoogleApi.Sheets;
using Morph.FSContracts;
using Ply;

namespace Morph.Engine
{
  [CompilationMapping(SourceConstructFlags.Module)]
  internal static partial class ImportCloud
  {
    /// Partial interpreter for Google Sheets import.
    internal static Ply<Types.ActionResult> interpret(ImportGoogleSheetsAction action, CancellationToken token,
                                                      GoogleSheetsImportMode actionMode, GoogleSheetsImportDriver driver) {
      // TryImport runs dal with the driver, and FinallyImport, built with the same driver, runs
      // after the try part ends, whether it completes or throws.
      return Ply.TplPrimitives.tryFinally<Types.ActionResult>(
        new TryImport(action, token, actionMode, driver),
        new FinallyImport(driver));
    }

    /// Partial interpreter for Google Sheets import.
    internal static Ply<Types.ActionResult> interpret(ImportGoogleSheetsAction action, Field[] fields) {
      // No import work happens here: the Ply is already complete and holds the fields from
      // action.NewFields, with no messages and no warnings.
      return new Ply<Types.ActionResult>(new Types.ActionResult(action.NewFields(fields), new string[0], new Warning[0], null));
    }

    /// Runs the Google Sheets import as a task.
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static Task<Types.ActionResult> interpret(EvaluationContext context, ImportGoogleSheetsAction action) {
      // runAsTask invokes InterpretTask with unit and exposes the resulting Ply as a Task.
      return Ply.TplPrimitives.runAsTask<Types.ActionResult>(new InterpretTask(context, action));
    }
    
    [Serializable]
    internal sealed partial class InterpretTask: FSharpFunc<Unit, Ply<Types.ActionResult>> {
      /// <summary>
      /// These are captured when interpret is called and kept until runAsTask invokes this
      /// function.
      /// </summary>
      public EvaluationContext context;
      public ImportGoogleSheetsAction action;

      [DebuggerNonUserCode]
      internal InterpretTask(EvaluationContext a, ImportGoogleSheetsAction b) {
        context = a;
        action = b;
      }
    
    }
    
    [Serializable]
    internal sealed partial class DriverContinuation: FSharpFunc<Unit, Ply<Types.ActionResult>> {
      public ImportGoogleSheetsAction action;
      public CancellationToken token;
      public GoogleSheetsImportMode actionMode;
      /// <summary>
      /// This is the awaiter for the pending task that yields the import driver; the other fields
      /// hold the values captured with it.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public TaskAwaiter<GoogleSheetsImportDriver> awt;

      [DebuggerNonUserCode]
      internal DriverContinuation(ImportGoogleSheetsAction a, CancellationToken b, GoogleSheetsImportMode c,
                      TaskAwaiter<GoogleSheetsImportDriver> d) {
        action = a;
        token = b;
        actionMode = c;
        awt = d;
      }
      
    }
    
    /// <summary>
    /// This is the body of the try part: it keeps everything dal needs, so it can be invoked later
    /// as a function of unit.
    /// </summary>
    [Serializable]
    internal sealed class TryImport: FSharpFunc<Unit, Ply<Types.ActionResult>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ImportGoogleSheetsAction action;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public CancellationToken token;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public GoogleSheetsImportMode actionMode;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public GoogleSheetsImportDriver _arg1;

      [DebuggerNonUserCode]
      internal TryImport(ImportGoogleSheetsAction a, CancellationToken b, GoogleSheetsImportMode c, GoogleSheetsImportDriver d) {
        action = a;
        token = b;
        actionMode = c;
        _arg1 = d;
      }

      /// <summary>
      /// The Ply from dal is returned directly, so an exception from it reaches tryFinally, which
      /// still runs FinallyImport.
      /// </summary>
      public override Ply<Types.ActionResult> Invoke(Unit a) {
        return ImportCloud.dal(action, token, actionMode, _arg1);
      }

    }
    
    [Serializable]
    internal sealed partial class FinallyImport: FSharpFunc<Unit, Unit> {
      /// <summary>
      /// This is the same driver object given to TryImport, kept for the finally step.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public GoogleSheetsImportDriver _arg1;

      [DebuggerNonUserCode]
      internal FinallyImport(GoogleSheetsImportDriver a) {
        _arg1 = a;
      }

    }
    
    [Serializable]
    internal sealed partial class FieldsContinuation: FSharpFunc<Unit, Ply<Types.ActionResult>> {
      /// <summary>
      /// This is the awaiter for a pending task that yields an array of fields, paired with the
      /// action it was created for.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ImportGoogleSheetsAction action;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public TaskAwaiter<Field[]> awt;

      [DebuggerNonUserCode]
      internal FieldsContinuation(ImportGoogleSheetsAction a, TaskAwaiter<Field[]> b) {
        action = a;
        awt = b;
      }

    }
    
  }
}

/*
 * Runs a catalog command as a task and turns its retrieval result into an ActionResult.
 * RunCatalogCommandAsync hands a CatalogCommandStart closure to TplPrimitives.runAsTask. The start
 * and continuation closures hold the evaluation context, the command, a retry ref cell and a task
 * awaiter. BuildCatalogResult maps a Transparent result or a retrieved Dataset into the final
 * ActionResult, using the retry flag to pick how fields are built.
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Collections;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Ply;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using Morph.DataServices;
using Morph.DataServices.Aux;
using Morph.Engine;
using Morph.Engine.Types;

[CompilationMapping(SourceConstructFlags.Module)]
internal static partial class CatalogCommandRunner
{
   internal static Ply<ActionResult> BuildCatalogResult(EvaluationContext context, 
      CatalogCommandAction action, FSharpRef<bool> retry, RetrievalResult retrievalResult)
   {
      ActionResult result;
      // A Transparent result passes the first input's dataset fields through unchanged and keeps
      // only its warnings.
      if (retrievalResult is RetrievalResult.Transparent)
      {
         RetrievalResult.Transparent transparent = (RetrievalResult.Transparent)retrievalResult;
         string[] warnings = SeqModule.ToArray<string>(transparent.warnings);
         result = new ActionResult(action.FirstInput.Dataset.Fields, 
               warnings, Array.Empty<Warning>(), null);
      }
      else
      {
         RetrievalResult.Dataset retrieved = (RetrievalResult.Dataset)retrievalResult;
         string[] warnings = retrieved.warnings;
         Field[] data = retrieved.data;
         // When the retry flag is set, the retrieved fields are appended to the first input's
         // fields in parallel, with FieldArrayCopier as the copy function and the context's
         // cancellation token. Otherwise the action builds the fields from the retrieved data
         // through NewFields.
         if (retry.contents)
         {
            FSharpFunc<Field[], Field[]> copier = FieldArrayCopier.Instance;
            result = new ActionResult(
                  FieldPadding.AppendFieldsParallel(action.FirstInput.Dataset.Fields, 
                     data, copier, context.CancellationToken), 
                  SeqModule.ToArray<string>(warnings), Array.Empty<Warning>(), null);
         }
         else
         {
            string[] warningArray = SeqModule.ToArray<string>(warnings);
            result = new ActionResult(action.NewFields(data), warningArray, 
                  Array.Empty<Warning>(), null);
         }
      }
      // The result is wrapped directly in a Ply, so this step does no awaiting.
      return new Ply<ActionResult>(result);
   }

   [CompilationArgumentCounts(new int[] { 1, 1 })]
   internal static Task<ActionResult> RunCatalogCommandAsync(EvaluationContext context, 
      CatalogCommandAction action)
   {
      // runAsTask runs the start closure and exposes its Ply outcome as a Task.
      return TplPrimitives.runAsTask<ActionResult>(new CatalogCommandStart(context, action));
   }

   [Serializable]
   internal sealed partial class CatalogCommandContinuation : FSharpFunc<Unit, Ply<ActionResult>>
   {
      public EvaluationContext Context;

      public CatalogCommandAction Command;

      /// <summary>
      /// A ref cell, so every holder of the same reference sees changes to its contents.
      /// </summary>
      public FSharpRef<bool> Retry;

      /// <summary>
      /// Holds the awaiter for the pending retrieval task.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public TaskAwaiter<RetrievalResult> Awaiter;

      [DebuggerNonUserCode]
      internal CatalogCommandContinuation(EvaluationContext context, CatalogCommandAction command, 
         FSharpRef<bool> retry, TaskAwaiter<RetrievalResult> awaiter)
      {
         Context = context;
         Command = command;
         Retry = retry;
         Awaiter = awaiter;
      }
   }

   [Serializable]
   internal sealed partial class CatalogCommandStart : FSharpFunc<Unit, Ply<ActionResult>>
   {
      public EvaluationContext Context;

      public CatalogCommandAction Command;

      [DebuggerNonUserCode]
      internal CatalogCommandStart(EvaluationContext context, CatalogCommandAction command)
      {
         Context = context;
         Command = command;
      }
   }

   [Serializable]
   internal sealed class FieldArrayCopier : FSharpFunc<Field[], Field[]>
   {
      [DebuggerNonUserCode]
      internal FieldArrayCopier()
      {
      }

      /// <summary>
      /// The copier keeps no state, so one shared instance serves every call.
      /// </summary>
      internal static readonly FieldArrayCopier Instance = new FieldArrayCopier();

      /// <summary>
      /// Invoke returns a shallow copy: a new array that holds the same Field references. For
      /// example, a three-element input gives a new three-element array whose slots point to the
      /// same fields.
      /// </summary>
      public override Field[] Invoke(Field[] fields)
      {
         // A null input throws instead of returning an empty array.
         if (fields == null)
         {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
         }
         Field[] array = new Field[fields.Length];
         for (int i = 0; i < array.Length; i = i + 1)
         {
            array[i] = fields[i];
         }
         return array;
      }
   }
}

/// <summary>
/// These methods only build the exceptions; the caller must throw them.
/// </summary>
[CompilationMapping(SourceConstructFlags.Module)]
internal static class ExceptionFactory
{
   internal static InvalidOperationException CreateInvalidOperation(string message)
   {
      return new InvalidOperationException(message);
   }

   internal static DivideByZeroException CreateDivideByZero(string message)
   {
      return new DivideByZeroException(message);
   }
}

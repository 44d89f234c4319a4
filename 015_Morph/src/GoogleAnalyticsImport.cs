/*
 * Runs a Google Analytics import as a task and wraps resulting fields into an action result.
 * RunImportAsync hands an ImportRunClosure, which holds the context and action, to
 * TplPrimitives.runAsTask. ToPlyResult turns a Field[] into an already-completed Ply carrying the
 * action's new fields, no strings, no warnings and a null last item. ImportAwaitState pairs the
 * action with an awaiter for a task that yields a Field[].
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;

internal static partial class GoogleAnalyticsImport
{
    internal static Ply.Ply<ActionResult> ToPlyResult(ImportGoogleAnalyticsAction importAction, Field[] fields)
    {
        // The fields are passed through importAction.NewFields before being placed in the result.
        return new Ply.Ply<ActionResult>(new ActionResult(importAction.NewFields(fields), Array.Empty<string>(), Array.Empty<Warning>(), null));
    }

    internal static Task<ActionResult> RunImportAsync(EvaluationContext context, ImportGoogleAnalyticsAction importAction)
    {
        return TplPrimitives.runAsTask<ActionResult>(new ImportRunClosure(context, importAction));
    }

    internal sealed partial class ImportAwaitState : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        public ImportGoogleAnalyticsAction importAction;
        public TaskAwaiter<Field[]> awaiter;

        internal ImportAwaitState(ImportGoogleAnalyticsAction importAction, TaskAwaiter<Field[]> awaiter)
        {
            this.importAction = importAction;
            this.awaiter = awaiter;
        }
    }

    internal sealed partial class ImportRunClosure : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        public EvaluationContext context;
        public ImportGoogleAnalyticsAction importAction;

        internal ImportRunClosure(EvaluationContext context, ImportGoogleAnalyticsAction importAction)
        {
            this.context = context;
            this.importAction = importAction;
        }
    }
}

/*
 * Turns a catalog command action into an engine ActionResult and runs the work as a task through
 * the Ply library. Execute wraps its three arguments in a function object that Ply runs.
 * AwaitContinuation keeps the action together with an awaiter for a pending RetrievalResult.
 * ToActionResult maps a finished retrieval result to the resulting fields and warnings.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Errors;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using Ply;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Unit = Microsoft.FSharp.Core.Unit;

namespace Morph.Engine
{
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static partial class CatalogActionCommand
    {
        /// <summary>
        /// Both branches copy the result's warnings into an array, pass an empty error array and
        /// null as the last argument, and return an already-completed Ply.
        /// </summary>
        internal static Ply<Morph.Engine.Types.ActionResult> ToActionResult(
          CatalogCommandAction action,
          RetrievalResult result)
        {
            if (result is RetrievalResult.Transparent)
            {
                var transparent = (RetrievalResult.Transparent)result;
                string[] array = SeqModule.ToArray<string>((IEnumerable<string>)transparent.warnings);
                // A transparent result keeps the fields of the action's first input, which must be
                // a MetaDataset or this cast throws InvalidCastException.
                var fields = ((MetaDataset)action.FirstInput).Dataset.Fields;
                Warning[] errors = new Warning[0];
                Morph.Engine.Types.ActionResult actionResult = new Morph.Engine.Types.ActionResult(fields, array, errors, null);
                return new Ply<Morph.Engine.Types.ActionResult>(actionResult);
            }
            else
            {
                // Any result that is not Transparent is handled as the Dataset case, so any other
                // subtype would make this cast throw.
                var dataset = (RetrievalResult.Dataset)result;
                string[] array = SeqModule.ToArray<string>((IEnumerable<string>)dataset.warnings);
                // The action computes its output fields from the retrieved data instead of reusing
                // the input's fields.
                var newFields = action.NewFields(dataset.data);
                Warning[] errors = new Warning[0];
                Morph.Engine.Types.ActionResult actionResult = new Morph.Engine.Types.ActionResult(newFields, array, errors, null);
                return new Ply<Morph.Engine.Types.ActionResult>(actionResult);
            }
        }

        /// <summary>
        /// Records for F# callers that Execute takes three curried argument groups of one argument
        /// each.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        internal static Task<Morph.Engine.Types.ActionResult> Execute(
          EvaluationContext context,
          CatalogCommandAction action,
          IFeatureTokenProvider featureProvider)
        {
            // runAsTask invokes the function object and exposes the Ply it yields as a Task.
            return global::Ply.TplPrimitives.runAsTask<Morph.Engine.Types.ActionResult>(new CatalogActionCommand.ExecuteClosure(context, action, featureProvider));
        }

        [Serializable]
        internal sealed partial class ExecuteClosure : FSharpFunc<Unit, Ply<Morph.Engine.Types.ActionResult>>
        {
            /// <summary>
            /// These fields hold Execute's arguments until the function object is invoked.
            /// </summary>
            public EvaluationContext context;
            public CatalogCommandAction action;
            public IFeatureTokenProvider featureProvider;

            [DebuggerNonUserCode]
            internal ExecuteClosure(EvaluationContext context, CatalogCommandAction action, IFeatureTokenProvider featureProvider)
            {
                this.context = context;
                this.action = action;
                this.featureProvider = featureProvider;
            }
        }

        [Serializable]
        internal sealed partial class AwaitContinuation : FSharpFunc<Unit, Ply<Morph.Engine.Types.ActionResult>>
        {
            public CatalogCommandAction action;
            /// <summary>
            /// Awaiter for the retrieval task, kept with the action and hidden from debugger views.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TaskAwaiter<RetrievalResult> awt;

            [DebuggerNonUserCode]
            internal AwaitContinuation(CatalogCommandAction action, TaskAwaiter<RetrievalResult> awaiter)
            {
                this.action = action;
                this.awt = awaiter;
            }
        }
    }
}

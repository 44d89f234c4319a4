/*
 * Evaluates a wait action as a Ply computation run as a Task. Run starts WaitStep, which reads the
 * output fields from the action's properties and resolves the delay from the evaluation parameters
 * and the first input, failing if no integer value comes back. WaitStep then chains DelayStep,
 * which carries the context, fields and delay forward. AwaitDelay holds the fields together with a
 * task awaiter, and Result wraps a field array as a finished ActionResult with no messages or
 * warnings.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System;
using System.Threading.Tasks;
using Ply;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Morph.Engine.Types;

namespace Morph.Engine
{
    internal static partial class Wait {
        internal static Ply.Ply<ActionResult> Result(Field[] fields, Unit unit) {
            // The result is wrapped in an already-completed Ply, and the fourth ActionResult
            // argument is null.
            return new Ply.Ply<ActionResult>(new ActionResult(fields, new string[0], new Morph.CSContracts.Errors.Warning[0], null));
        }
        [CompilationArgumentCountsAttribute(new int[]{1, 1})]
        internal static Task<ActionResult> Run(EvaluationContext context, WaitAction action) {
            // runAsTask invokes WaitStep and exposes the resulting Ply as a Task.
            return Ply.TplPrimitives.runAsTask<ActionResult>(new WaitStep(context, action));
        }
        [Serializable]
        internal sealed class WaitStep : FSharpFunc<Unit, Ply.Ply<ActionResult>> {
            public EvaluationContext context;
            public WaitAction action;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal WaitStep(EvaluationContext context, WaitAction action) {
                this.context = context;
                this.action = action;
            }
            public override Ply.Ply<ActionResult> Invoke(Unit unit) {
                Field[] fields = action.Properties.Item2;
                int? delay = action.Delay.GetIntValue(context.Parameters, action.FirstInput);
                // A delay that cannot be read as an integer stops evaluation with an exception.
                if (!delay.HasValue) {
                    throw new Exception(EncodedStrings.Get(-1604493550));
                }
                // Combining with zero runs nothing first and then continues with DelayStep.
                return Ply.TplPrimitives.combine<ActionResult>(Ply.TplPrimitives.zero, new DelayStep(context, fields, delay));
            }
        }
        [Serializable]
        internal sealed partial class DelayStep : FSharpFunc<Unit, Ply.Ply<ActionResult>> {
            public EvaluationContext context;
            public Field[] fields;
            public int? delay;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal DelayStep(EvaluationContext context, Field[] fields, int? delay) {
                this.context = context;
                this.fields = fields;
                this.delay = delay;
            }
        }
        [Serializable]
        internal sealed partial class AwaitDelay : FSharpFunc<Unit, Ply.Ply<ActionResult>>
        {
            public Field[] fields;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter awaiter;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AwaitDelay(Field[] fields, System.Runtime.CompilerServices.TaskAwaiter awaiter) {
                this.fields = fields;
                this.awaiter = awaiter;
            }
        }
    }
}

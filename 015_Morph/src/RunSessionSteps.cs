/*
 * Supplies the step functions and closure objects that a Ply task-based run session is built from.
 * SetStateAndCollect writes a new state onto the shared RunSession, optionally forces a compacting
 * garbage collection, and then yields whatever Session.State holds. AppendErrors folds new errors
 * into a Failure state. The FSharpFunc subclasses carry the session, awaiters, tokens or flags
 * from one step to the next. Others drop FailedInputError and CanceledError entries from an
 * action's run errors, match parameters by name, and record the latest custom status through the
 * session's SelfRef.
 */
using Morph.Engine.RunSession;

internal static partial class RunSessionSteps
{
    /// <summary>
    /// The result is not the state argument; RunSessionStateGetter reads Session.State after the
    /// step runs, so the returned value is whatever the session holds at that point.
    /// </summary>
    internal static Ply.Ply<RunSessionState> SetStateAndCollect(RunSession session, bool collectGarbage, RunSessionState state)
    {
        session.State = state;
        Ply.Ply<Microsoft.FSharp.Core.Unit> step;
        if (collectGarbage)
        {
            // CompactOnce makes the next blocking full collection also compact the large object
            // heap; the runtime resets the setting to default after that collection.
            System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
            // A forced, blocking collection of every generation, so it finishes on this thread
            // before the state is read back.
            System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced, true);
            // Both branches use the zero step; collectGarbage only adds the collection done above.
            step = Ply.TplPrimitives.zero;
        }
        else
        {
            step = Ply.TplPrimitives.zero;
        }

        // combine runs the zero step first and then invokes the getter, which produces the final
        // state.
        return Ply.TplPrimitives.combine<RunSessionState>(step, new RunSessionStateGetter(session));
    }

    /// <summary>
    /// An empty errors array returns the state untouched, even if it is a success. errors must be
    /// non-null, because Length is read first.
    /// </summary>
    internal static Ply.Ply<RunSessionState> AppendErrors(RunSessionState state, Morph.CSContracts.Errors.Error[] errors)
    {
        RunSessionState result;
        if (errors.Length > 0)
        {
            // A state that is not a failure is replaced outright by a Failure holding only the new
            // errors.
            if (state.IsFailure)
            {
                var failure = (RunSessionState.Failure) state;
                var existing = failure.Item;
                // Append puts the new errors before the existing ones: Failure [e1] plus [e2, e3]
                // becomes Failure [e2, e3, e1].
                result = RunSessionState.NewFailure(Microsoft.FSharp.Collections.ArrayModule.Append(errors, existing));
            }
            else
            {
                result = RunSessionState.NewFailure(errors);
            }
        }
        else
        {
            result = state;
        }

        // Wraps an already computed value, so this step completes synchronously.
        return new Ply.Ply<RunSessionState>(result);
    }


    /// <summary>
    /// Rewrites an action's RunErrors so that ErrorFilter decides which errors stay. It has no
    /// state, so the single Instance is shared.
    /// </summary>
    [System.Serializable]
    internal sealed class ActionErrorFilter : Microsoft.FSharp.Core.FSharpFunc<Morph.CSContracts.Actions.ActionBase,
        Microsoft.FSharp.Core.Unit>
    {
        [System.Diagnostics.DebuggerNonUserCode]
        internal ActionErrorFilter()
        {
        }

        internal static readonly ActionErrorFilter Instance = new ActionErrorFilter();

        public override Microsoft.FSharp.Core.Unit Invoke(Morph.CSContracts.Actions.ActionBase v)
        {
            var action = v;
            Microsoft.FSharp.Core.FSharpOption<Morph.CSContracts.Errors.Error[]> runErrors = v.RunErrors;
            Microsoft.FSharp.Core.FSharpOption<Morph.CSContracts.Errors.Error[]> filtered;
            // F# None is represented as null, so an action with no errors stays at None.
            if (runErrors == null)
            {
                filtered = null;
            }
            else
            {
                Morph.CSContracts.Errors.Error[] errors = runErrors.Value;
                Morph.CSContracts.Errors.Error[] kept =
                    Microsoft.FSharp.Collections.ArrayModule.Filter(ErrorFilter.Instance, errors);
                // If filtering removes every error, RunErrors becomes None rather than Some of an
                // empty array. For example, [CanceledError] gives None, while [FailedInputError,
                // X] gives Some [X].
                if (kept != null && kept.Length == 0)
                {
                    filtered = null;
                }
                else
                {
                    filtered = Microsoft.FSharp.Core.FSharpOption<Morph.CSContracts.Errors.Error[]>.Some(kept);
                }
            }

            action.RunErrors = filtered;
            // null is the F# unit value returned by this function.
            return null;
        }
    }


    /// <summary>
    /// A predicate that is true when a parameter's Name equals the descriptor's parameterName under
    /// ordinal, case-sensitive comparison. Two null names also match.
    /// </summary>
    [System.Serializable]
    internal sealed class ParameterNameMatcher : Microsoft.FSharp.Core.FSharpFunc<Morph.CSContracts.Parameters.ParameterBase, bool>
    {
        public Morph.Engine.UploadFilesDescriptor Descriptor;

        [System.Diagnostics.DebuggerNonUserCode]
        internal ParameterNameMatcher(Morph.Engine.UploadFilesDescriptor descriptor)
        {
            Descriptor = descriptor;
        }

        public override bool Invoke(Morph.CSContracts.Parameters.ParameterBase v)
        {
            return string.Equals(v.Name, Descriptor.parameterName);
        }
    }


    [System.Serializable]
    internal sealed partial class RunSessionExceptionHandler
        : Microsoft.FSharp.Core.FSharpFunc<System.Exception, Ply.Ply<RunSessionState>>
    {
        /// <summary>
        /// The session that the tryWith handler works with when RunSessionBody throws.
        /// </summary>
        public RunSession Session;

        [System.Diagnostics.DebuggerNonUserCode]
        internal RunSessionExceptionHandler(RunSession session)
        {
            Session = session;
        }
    }


    [System.Serializable]
    internal sealed partial class RunSessionStateClosure : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<RunSessionState>
    >
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public RunSession Session;

        /// <summary>
        /// The state captured together with the session when this closure is built.
        /// </summary>
        public RunSessionState State;

        [System.Diagnostics.DebuggerNonUserCode]
        internal RunSessionStateClosure(RunSession session, RunSessionState state)
        {
            Session = session;
            State = state;
        }
    }


    /// <summary>
    /// Invoke builds a new body and handler for the same session on each call. tryWith sends
    /// exceptions thrown by the body to RunSessionExceptionHandler instead of letting them escape.
    /// </summary>
    [System.Serializable]
    internal sealed class RunSessionTryWrapper : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<RunSessionState>>
    {
        public RunSession Session;

        [System.Diagnostics.DebuggerNonUserCode]
        internal RunSessionTryWrapper(RunSession session)
        {
            Session = session;
        }

        public override Ply.Ply<RunSessionState> Invoke
            (Microsoft.FSharp.Core.Unit v)
        {
            return Ply.TplPrimitives.tryWith<RunSessionState>(new RunSessionBody(Session), new RunSessionExceptionHandler(Session));
        }
    }


    /// <summary>
    /// Keeps every error except FailedInputError and CanceledError. Because it uses is checks,
    /// subclasses of those two types are dropped as well, and a null error is kept.
    /// </summary>
    [System.Serializable]
    internal sealed class ErrorFilter : Microsoft.FSharp.Core.FSharpFunc<Morph.CSContracts.Errors.Error, bool>
    {
        [System.Diagnostics.DebuggerNonUserCode]
        internal ErrorFilter()
        {
        }

        internal static readonly ErrorFilter Instance = new ErrorFilter();

        public override bool Invoke(Morph.CSContracts.Errors.Error v)
        {
            if (v is Morph.CSContracts.Errors.FailedInputError ||
                v is Morph.CSContracts.Errors.CanceledError)
                return false;
            return true;
        }
    }


    /// <summary>
    /// Reads Session.State at the moment Invoke runs, not when the getter is built, so it sees any
    /// assignment made by earlier steps.
    /// </summary>
    [System.Serializable]
    internal sealed class RunSessionStateGetter
        : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<RunSessionState>>
    {
        public RunSession Session;

        [System.Diagnostics.DebuggerNonUserCode]
        internal RunSessionStateGetter(RunSession session)
        {
            Session = session;
        }

        public override Ply.Ply<RunSessionState> Invoke
            (Microsoft.FSharp.Core.Unit v)
        {
            return new Ply.Ply<RunSessionState>(Session.State);
        }
    }


    [System.Serializable]
    internal sealed partial class RunSessionBody
        : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<RunSessionState>>
    {
        /// <summary>
        /// The session this body runs against. RunSessionTryWrapper shares it with the exception
        /// handler.
        /// </summary>
        public RunSession Session;

        [System.Diagnostics.DebuggerNonUserCode]
        internal RunSessionBody(RunSession session)
        {
            Session = session;
        }
    }


    [System.Serializable]
    internal sealed partial class ErrorsContinuation : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<RunSessionState>>
    {
        /// <summary>
        /// The state to carry forward, together with the awaiter of the task that produces an error
        /// array.
        /// </summary>
        public RunSessionState State;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<Morph.CSContracts.Errors.Error[]> Awaiter;

        [System.Diagnostics.DebuggerNonUserCode]
        internal ErrorsContinuation(RunSessionState state, System.Runtime.CompilerServices.TaskAwaiter<Morph.CSContracts.Errors.Error[]> awaiter)
        {
            State = state;
            Awaiter = awaiter;
        }
    }


    [System.Serializable]
    internal sealed partial class CancellableRunContinuation
        : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<RunSessionState>>
    {
        public RunSession Session;

        /// <summary>
        /// An optional token source. None means no source is held here, and Token is kept
        /// separately.
        /// </summary>
        public Microsoft.FSharp.Core.FSharpOption<System.Threading.CancellationTokenSource> CancellationSource;

        public System.Threading.CancellationToken Token;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<bool> Awaiter;

        [System.Diagnostics.DebuggerNonUserCode]
        internal CancellableRunContinuation(RunSession session, Microsoft.FSharp.Core.FSharpOption<System.Threading.CancellationTokenSource> cancellationSource,
            System.Threading.CancellationToken token, System.Runtime.CompilerServices.TaskAwaiter<bool> awaiter)
        {
            Session = session;
            CancellationSource = cancellationSource;
            Token = token;
            Awaiter = awaiter;
        }
    }


    /// <summary>
    /// Wraps any value in a RunSessionProgress tied to the session's SelfRef.contents. CheckThis
    /// guards against that self reference being read before it has been set.
    /// </summary>
    [System.Serializable]
    internal sealed class RunSessionProgressFactory<T0> : Microsoft.FSharp.Core.FSharpFunc<T0, RunSessionProgress<T0>>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public RunSession Session;

        [System.Diagnostics.DebuggerNonUserCode]
        internal RunSessionProgressFactory(RunSession session)
        {
            Session = session;
        }

        public override RunSessionProgress<T0> Invoke
            (T0 v)
        {
            return new RunSessionProgress<T0>(Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions
                .CheckThis(Session.SelfRef.contents), v);
        }
    }


    [System.Serializable]
    internal sealed partial class RunSessionStateContinuation
        : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<RunSessionState>>
    {
        public RunSession Session;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<RunSessionState> Awaiter;

        [System.Diagnostics.DebuggerNonUserCode]
        internal RunSessionStateContinuation(RunSession session, System.Runtime.CompilerServices.TaskAwaiter<RunSessionState> awaiter)
        {
            Session = session;
            Awaiter = awaiter;
        }
    }


    /// <summary>
    /// Records the most recent status text on the session. Each event overwrites the previous
    /// value, so the last event wins.
    /// </summary>
    [System.Serializable]
    internal sealed class LastStatusUpdater : Microsoft.FSharp.Core.FSharpFunc<Morph.CSContracts.RunProjectStatusEventArgs,
        Microsoft.FSharp.Core.Unit>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public RunSession Session;

        [System.Diagnostics.DebuggerNonUserCode]
        internal LastStatusUpdater(RunSession session)
        {
            Session = session;
        }

        public override Microsoft.FSharp.Core.Unit Invoke(Morph.CSContracts.RunProjectStatusEventArgs v)
        {
            var current = Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.CheckThis(
                Session.SelfRef
                    .contents);
            // Status is always wrapped in Some, even when it is null, so LastCustomStatus is never
            // None after an event.
            var status = Microsoft.FSharp.Core.FSharpOption<string>.Some(v.Status);
            current.LastCustomStatus = status;
            return null;
        }
    }


    [System.Serializable]
    internal sealed partial class CollectingRunContinuation
        : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<RunSessionState>>
    {
        public RunSession Session;

        /// <summary>
        /// The garbage-collection flag carried forward along with the session and the awaiter.
        /// </summary>
        public bool CollectGarbage;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<RunSessionState> Awaiter;

        [System.Diagnostics.DebuggerNonUserCode]
        internal CollectingRunContinuation(RunSession session, bool collectGarbage,
            System.Runtime.CompilerServices.TaskAwaiter<RunSessionState> awaiter)
        {
            Session = session;
            CollectGarbage = collectGarbage;
            Awaiter = awaiter;
        }
    }


    /// <summary>
    /// Does the same update as LastStatusUpdater and also turns the event into a progress value.
    /// </summary>
    [System.Serializable]
    internal sealed class StatusProgressMapper : Microsoft.FSharp.Core.FSharpFunc<Morph.CSContracts.RunProjectStatusEventArgs,
        RunSessionProgress<Morph.CSContracts.RunProjectStatusEventArgs>>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public RunSession Session;

        [System.Diagnostics.DebuggerNonUserCode]
        internal StatusProgressMapper(RunSession session)
        {
            Session = session;
        }

        public override RunSessionProgress<Morph.CSContracts.RunProjectStatusEventArgs> Invoke
            (Morph.CSContracts.RunProjectStatusEventArgs v)
        {
            var current =
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.CheckThis(Session.SelfRef.contents);
            var status = Microsoft.FSharp.Core.FSharpOption<string>.Some(v.Status);
            // The status is stored before the progress object is created, so anything that
            // receives the progress already sees the updated LastCustomStatus.
            current.LastCustomStatus = status;


            // SelfRef.contents is read again here, with the same CheckThis guard, to attach the
            // current session to the progress value.
            return new RunSessionProgress<Morph.CSContracts.RunProjectStatusEventArgs>(Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.CheckThis(Session.SelfRef.contents), v);
        }
    }
}

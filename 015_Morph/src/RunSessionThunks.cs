/*
 * Holds the function objects that carry a run session's asynchronous steps, each capturing its
 * inputs in public fields set once by its constructor. RunSessionTaskThunk starts the chain: it
 * turns TryRunSessionThunk into a TPL task. TryRunSessionThunk runs RunSessionBodyThunk under
 * tryWith with ExceptionToErrorHandler, so an exception from the body becomes a Some error tagged
 * with the action's location. The other types hold a manager and session pair, a session ID, or a
 * task awaiter, so a later step can use them.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.Engine;
using Morph.Engine.RunSession;
using Ply;

internal static partial class RunSessionThunks
{
    [Serializable]
    internal sealed partial class RunSessionStateFactory : FSharpFunc<Unit, Ply<RunSessionState>>
    {
        public RunSessionManager Manager;

        public RunSession Session;

        [DebuggerNonUserCode]
        internal RunSessionStateFactory(RunSessionManager manager, RunSession session)
        {
            Manager = manager;
            Session = session;
        }
    }

    [Serializable]
    internal sealed class SessionIdMatcher : FSharpFunc<RunSession, bool>
    {
        /// <summary>
        /// The ID that every candidate session is compared against.
        /// </summary>
        public Guid SessionId;

        [DebuggerNonUserCode]
        internal SessionIdMatcher(Guid sessionId)
        {
            SessionId = sessionId;
        }

        /// <summary>
        /// Returns true when the session's ID equals SessionId under F# generic equality, so this
        /// object can act as a predicate over sessions.
        /// </summary>
        public override bool Invoke(RunSession session)
        {
            return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(session.ID, SessionId);
        }
    }

    /// <summary>
    /// Bundles a manager with a tick count so both travel together as one captured value.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class ManagerWithTimeout
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public RunSessionManager Manager;

        public long TimeoutTicks;

        public ManagerWithTimeout(RunSessionManager manager, long timeoutTicks)
        {
            Manager = manager;
            TimeoutTicks = timeoutTicks;
        }
    }

    /// <summary>
    /// Bundles a manager with one session so both travel together as one captured value.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class ManagerSessionPair
    {
        public RunSessionManager Manager;

        public RunSession Session;

        public ManagerSessionPair(RunSessionManager manager, RunSession session)
        {
            Manager = manager;
            Session = session;
        }
    }

    [Serializable]
    internal sealed partial class SessionStartThunk : FSharpFunc<Unit, Ply<RunSessionState>>
    {
        public RunSessionManager Manager;

        public RunSession Session;

        [DebuggerNonUserCode]
        internal SessionStartThunk(RunSessionManager manager, RunSession session)
        {
            Manager = manager;
            Session = session;
        }
    }

    [Serializable]
    internal sealed partial class AwaitStateThunk : FSharpFunc<Unit, Ply<RunSessionState>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<RunSessionState> StateAwaiter;

        [DebuggerNonUserCode]
        internal AwaitStateThunk(TaskAwaiter<RunSessionState> stateAwaiter)
        {
            StateAwaiter = stateAwaiter;
        }
    }

    [Serializable]
    internal sealed partial class SessionCleanupThunk : FSharpFunc<Unit, Unit>
    {
        public RunSessionManager Manager;

        public RunSession Session;

        [DebuggerNonUserCode]
        internal SessionCleanupThunk(RunSessionManager manager, RunSession session)
        {
            Manager = manager;
            Session = session;
        }
    }

    [Serializable]
    internal sealed partial class AwaitErrorsThunk : FSharpFunc<Unit, Ply<Error[]>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<FSharpOption<Error>[]> ErrorsAwaiter;

        [DebuggerNonUserCode]
        internal AwaitErrorsThunk(TaskAwaiter<FSharpOption<Error>[]> errorsAwaiter)
        {
            ErrorsAwaiter = errorsAwaiter;
        }
    }

    [Serializable]
    internal sealed partial class AwaitOptionalErrorThunk : FSharpFunc<Unit, Ply<FSharpOption<Error>>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter Awaiter;

        [DebuggerNonUserCode]
        internal AwaitOptionalErrorThunk(TaskAwaiter awaiter)
        {
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed class ExceptionToErrorHandler : FSharpFunc<Exception, Ply<FSharpOption<Error>>>
    {
        /// <summary>
        /// Supplies the action whose location is stamped on every error this handler creates.
        /// </summary>
        public ActionDisposal Disposal;

        [DebuggerNonUserCode]
        internal ExceptionToErrorHandler(ActionDisposal disposal)
        {
            Disposal = disposal;
        }

        /// <summary>
        /// Never rethrows. Any exception becomes Some error, returned as an already completed Ply.
        /// For example, if the body throws an InvalidOperationException, the result is
        /// Some(Error(ex, Location.Of(Disposal.ActionBase))).
        /// </summary>
        public override Ply<FSharpOption<Error>> Invoke(Exception exception)
        {
            // Disposal must be non-null when an exception arrives, or reading ActionBase throws
            // inside the handler itself.
            Error error = new Error(exception, Location.Of(Disposal.ActionBase));
            return new Ply<FSharpOption<Error>>(FSharpOption<Error>.Some(error));
        }
    }

    [Serializable]
    internal sealed partial class RunSessionBodyThunk : FSharpFunc<Unit, Ply<FSharpOption<Error>>>
    {
        public RunSessionState State;

        public ActionDisposal Disposal;

        [DebuggerNonUserCode]
        internal RunSessionBodyThunk(RunSessionState state, ActionDisposal disposal)
        {
            State = state;
            Disposal = disposal;
        }
    }

    [Serializable]
    internal sealed class TryRunSessionThunk : FSharpFunc<Unit, Ply<FSharpOption<Error>>>
    {
        /// <summary>
        /// State and Disposal are handed unchanged to both the body and the handler on each
        /// invocation.
        /// </summary>
        public RunSessionState State;

        public ActionDisposal Disposal;

        [DebuggerNonUserCode]
        internal TryRunSessionThunk(RunSessionState state, ActionDisposal disposal)
        {
            State = state;
            Disposal = disposal;
        }

        /// <summary>
        /// Builds a new body and a new handler from the current field values on every call. tryWith
        /// runs the body and passes any exception it raises to the handler, so the caller gets None
        /// or Some error instead of that exception.
        /// </summary>
        public override Ply<FSharpOption<Error>> Invoke(Unit unit)
        {
            return TplPrimitives.tryWith<FSharpOption<Error>>(new RunSessionBodyThunk(State, Disposal), new ExceptionToErrorHandler(Disposal));
        }
    }

    [Serializable]
    internal sealed partial class RunSessionErrorsThunk : FSharpFunc<Unit, Ply<Error[]>>
    {
        /// <summary>
        /// This is a RunSessionDisposal, a different type from the ActionDisposal that the body and
        /// task thunks capture.
        /// </summary>
        public RunSessionDisposal Disposal;

        public RunSessionState State;

        [DebuggerNonUserCode]
        internal RunSessionErrorsThunk(RunSessionDisposal disposal, RunSessionState state)
        {
            Disposal = disposal;
            State = state;
        }
    }

    [Serializable]
    internal sealed class IdentityOptionErrorFunc : FSharpFunc<FSharpOption<Error>, FSharpOption<Error>>
    {
        /// <summary>
        /// One shared instance serves all callers because the class holds no state.
        /// </summary>
        internal static readonly IdentityOptionErrorFunc Instance = new IdentityOptionErrorFunc();

        [DebuggerNonUserCode]
        internal IdentityOptionErrorFunc()
        {
        }

        /// <summary>
        /// Returns its argument unchanged: None stays None and Some keeps the same Error.
        /// </summary>
        public override FSharpOption<Error> Invoke(FSharpOption<Error> error)
        {
            return error;
        }
    }

    [Serializable]
    internal sealed class IdentityErrorOptionFunc : FSharpFunc<FSharpOption<Error>, FSharpOption<Error>>
    {
        /// <summary>
        /// One shared instance serves all callers because the class holds no state.
        /// </summary>
        internal static readonly IdentityErrorOptionFunc Instance = new IdentityErrorOptionFunc();

        [DebuggerNonUserCode]
        internal IdentityErrorOptionFunc()
        {
        }

        /// <summary>
        /// Behaves exactly like IdentityOptionErrorFunc: the option passes through untouched.
        /// </summary>
        public override FSharpOption<Error> Invoke(FSharpOption<Error> error)
        {
            return error;
        }
    }

    [Serializable]
    internal sealed class RunSessionTaskThunk : FSharpFunc<Unit, Task<FSharpOption<Error>>>
    {
        /// <summary>
        /// State and Disposal are captured here and copied into a new TryRunSessionThunk each time
        /// Invoke runs.
        /// </summary>
        public RunSessionState State;

        public ActionDisposal Disposal;

        [DebuggerNonUserCode]
        internal RunSessionTaskThunk(RunSessionState state, ActionDisposal disposal)
        {
            State = state;
            Disposal = disposal;
        }

        /// <summary>
        /// runAsTask executes the Ply pipeline as a TPL task. Because the wrapped thunk catches the
        /// body's exceptions, a failure in the body shows up as Some error in the task's result
        /// rather than as a fault from that body.
        /// </summary>
        public override Task<FSharpOption<Error>> Invoke(Unit unit)
        {
            return TplPrimitives.runAsTask<FSharpOption<Error>>(new TryRunSessionThunk(State, Disposal));
        }
    }
}

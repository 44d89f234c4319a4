// The Invoke bodies of the run-session shutdown closures declared in RunSessionThunks.cs
// whose work their fields and the closures beside them show.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.Engine;
using Morph.Engine.RunSession;
using Ply;

internal static partial class RunSessionThunks
{
    /// <summary>
    /// Runs the session and resumes with the state it finished in.
    /// </summary>
    internal sealed partial class RunSessionStateFactory
    {
        public override Ply<RunSessionState> Invoke(Unit unit)
        {
            TaskAwaiter<RunSessionState> awaiter = Session.RunAsync().GetAwaiter();
            return TplPrimitives.Binder<RunSessionState>.Await<TaskAwaiter<RunSessionState>, RunSessionState>(ref awaiter, new AwaitStateThunk(awaiter));
        }
    }

    internal sealed partial class AwaitStateThunk
    {
        public override Ply<RunSessionState> Invoke(Unit unit)
        {
            return TplPrimitives.ret<RunSessionState>(StateAwaiter.GetResult());
        }
    }

    /// <summary>
    /// Keeps the errors of the disposals that failed; None (a disposal that finished) drops out.
    /// </summary>
    internal sealed partial class AwaitErrorsThunk
    {
        public override Ply<Error[]> Invoke(Unit unit)
        {
            FSharpOption<Error>[] results = ErrorsAwaiter.GetResult();
            return TplPrimitives.ret<Error[]>(ArrayModule.Choose<FSharpOption<Error>, Error>(IdentityOptionErrorFunc.Instance, results));
        }
    }

    /// <summary>
    /// The disposal task finished: no error. A failing one never gets here; its exception goes to
    /// ExceptionToErrorHandler.
    /// </summary>
    internal sealed partial class AwaitOptionalErrorThunk
    {
        public override Ply<FSharpOption<Error>> Invoke(Unit unit)
        {
            Awaiter.GetResult();
            return TplPrimitives.ret<FSharpOption<Error>>(null);
        }
    }

    /// <summary>
    /// Calls the action's dispose function with the state the session ended in.
    /// </summary>
    internal sealed partial class RunSessionBodyThunk
    {
        public override Ply<FSharpOption<Error>> Invoke(Unit unit)
        {
            TaskAwaiter awaiter = Disposal.Dispose.Invoke(State).GetAwaiter();
            return TplPrimitives.Binder<FSharpOption<Error>>.Await<TaskAwaiter, Unit>(ref awaiter, new AwaitOptionalErrorThunk(awaiter));
        }
    }

    /// <summary>
    /// Takes every disposal queued so far, under the lock, so that a parallel caller does not run
    /// one twice; then runs them all with the session's end state and gathers their errors.
    /// </summary>
    internal sealed partial class RunSessionErrorsThunk
    {
        public override Ply<Error[]> Invoke(Unit unit)
        {
            List<ActionDisposal> pending = new List<ActionDisposal>();
            lock (Disposal.SyncRoot)
            {
                while (Disposal.PendingActions.TryDequeue(out ActionDisposal disposal))
                {
                    pending.Add(disposal);
                }
            }
            Task<FSharpOption<Error>>[] tasks = new Task<FSharpOption<Error>>[pending.Count];
            for (int i = 0; i < tasks.Length; i++)
            {
                tasks[i] = new RunSessionTaskThunk(State, pending[i]).Invoke(null);
            }
            TaskAwaiter<FSharpOption<Error>[]> awaiter = Task.WhenAll(tasks).GetAwaiter();
            return TplPrimitives.Binder<Error[]>.Await<TaskAwaiter<FSharpOption<Error>[]>, FSharpOption<Error>[]>(ref awaiter, new AwaitErrorsThunk(awaiter));
        }
    }
}

internal static partial class RunSessionThunks
{
    /// <summary>
    /// The session is listed with the manager while it runs and taken off however it ends, as
    /// RunnerHost.SessionRunner does.
    /// </summary>
    internal sealed partial class SessionStartThunk
    {
        public override Ply<RunSessionState> Invoke(Unit unit)
        {
            Manager.AddSession(Session);
            return TplPrimitives.tryFinally<RunSessionState>(new RunSessionStateFactory(Manager, Session), new SessionCleanupThunk(Manager, Session));
        }
    }

    internal sealed partial class SessionCleanupThunk
    {
        public override Unit Invoke(Unit unit)
        {
            Manager.RemoveSession(Session);
            return null;
        }
    }
}

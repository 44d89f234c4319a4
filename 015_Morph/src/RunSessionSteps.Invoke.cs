// The Invoke bodies of the RunSessionSteps closures declared in RunSessionSteps.cs whose work their
// fields and the functions beside them show.
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.Engine.RunSession;

internal static partial class RunSessionSteps
{
    /// <summary>
    /// Ends a run in the given state: the action disposals registered for the session are run
    /// with that state, and the errors they report are added to it.
    /// </summary>
    internal sealed partial class RunSessionStateClosure
    {
        public override Ply.Ply<RunSessionState> Invoke(Unit unit)
        {
            TaskAwaiter<Error[]> awaiter = Session.ConfigStore.Disposal.Dispose(State).GetAwaiter();
            return Ply.TplPrimitives.Binder<RunSessionState>.Await<TaskAwaiter<Error[]>, Error[]>(ref awaiter, new ErrorsContinuation(State, awaiter));
        }
    }

    internal sealed partial class ErrorsContinuation
    {
        public override Ply.Ply<RunSessionState> Invoke(Unit unit)
        {
            return AppendErrors(State, Awaiter.GetResult());
        }
    }

    internal sealed partial class CollectingRunContinuation
    {
        public override Ply.Ply<RunSessionState> Invoke(Unit unit)
        {
            return SetStateAndCollect(Session, CollectGarbage, Awaiter.GetResult());
        }
    }
}

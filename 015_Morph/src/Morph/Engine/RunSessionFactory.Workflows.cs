using Ply;
using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.Engine.Licensing;
using Morph.Engine.Licensing.Types;
using Morph.Engine.RunSession;

namespace Morph.Engine
{
    /// <summary>
    /// The bodies of the create and create-and-run workflows: each step awaits the task of the
    /// step before it and hands its result on.
    /// </summary>
    public static partial class RunSessionFactory
    {
        /// <summary>
        /// Awaits the task behind <paramref name="awaiter"/> and then runs <paramref name="continuation"/>,
        /// which reads the result from its own copy of the awaiter.
        /// </summary>
        static Ply<TResult> AwaitThen<TAwaiter, TResult>(TAwaiter awaiter, FSharpFunc<Unit, Ply<TResult>> continuation)
            where TAwaiter : ICriticalNotifyCompletion
        {
            return TplPrimitives.Binder<TResult>.Await<TAwaiter, Unit>(ref awaiter, continuation);
        }

        internal sealed partial class CreateSessionWorkflow
        {
            /// <summary>
            /// Creates the session (errors caught into the result) and records the outcome on the model.
            /// </summary>
            public override Ply<Tuple<FSharpResult<RunSession.RunSession, Error[]>, Warning[]>> Invoke(Unit unit)
            {
                var awaiter = TplPrimitives.runAsTask(new SessionCreationWorkflow(Command)).GetAwaiter();
                return AwaitThen(awaiter, new ApplyRunResultWorkflow(Command, awaiter));
            }
        }

        internal sealed partial class ApplyRunResultWorkflow
        {
            public override Ply<Tuple<FSharpResult<RunSession.RunSession, Error[]>, Warning[]>> Invoke(Unit unit)
            {
                return ApplyRunResult(Command, Awaiter.GetResult());
            }
        }

        internal sealed partial class CreateSessionBodyWorkflow
        {
            /// <summary>
            /// Asks the licensing service for the engine's licensed features; the session is built
            /// only from them. With no licensing service initialized the call fails, and that
            /// failure becomes the error result of the session creation.
            /// </summary>
            public override Ply<FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>>> Invoke(Unit unit)
            {
                var awaiter = Morph.Engine.Licensing.LicensingService.GetCurrentService().ResolveLicenseForEngineAsync(Command.Cancellation.Token).GetAwaiter();
                return AwaitThen(awaiter, new ConfigureSessionContinuation(Command, awaiter));
            }
        }

        internal sealed partial class ConfigureSessionContinuation
        {
            public override Ply<FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>>> Invoke(Unit unit)
            {
                return BuildRunSessionFromResult(Command, Awaiter.GetResult());
            }
        }

        internal sealed partial class CreateAndRunWorkflow
        {
            public override Ply<Tuple<Warning[], RunSessionState>> Invoke(Unit unit)
            {
                var awaiter = create(Command).GetAwaiter();
                return AwaitThen(awaiter, new RunSessionStateWorkflow(Manager, awaiter));
            }
        }

        internal sealed partial class RunSessionStateWorkflow
        {
            /// <summary>
            /// A session that could not be created is a failed run with the creation errors; a
            /// created one is run by the manager.
            /// </summary>
            public override Ply<Tuple<Warning[], RunSessionState>> Invoke(Unit unit)
            {
                var created = Awaiter.GetResult();
                var result = created.Item1;
                var warnings = created.Item2;
                if (result.IsError)
                {
                    return new Ply<Tuple<Warning[], RunSessionState>>(
                        new Tuple<Warning[], RunSessionState>(warnings, RunSessionState.NewFailure(result.ErrorValue)));
                }
                var awaiter = Manager.RunAsync(result.ResultValue).GetAwaiter();
                return AwaitThen(awaiter, new AwaitedRunSessionState(warnings, awaiter));
            }
        }

        internal sealed partial class AwaitedRunSessionState
        {
            public override Ply<Tuple<Warning[], RunSessionState>> Invoke(Unit unit)
            {
                return new Ply<Tuple<Warning[], RunSessionState>>(new Tuple<Warning[], RunSessionState>(Warnings, Awaiter.GetResult()));
            }
        }
    }
}

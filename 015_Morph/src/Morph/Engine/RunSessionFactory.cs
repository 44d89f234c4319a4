/*
 * Builds a run session from a CreateRunSessionCommand. It checks the time limit, assembles a
 * RunSessionConfig, creates the session, binds the expected result and environment name onto the
 * command's bound model, and, in full or up-to-action mode, goes straight on to evaluating the
 * expected result. The public entry points create and createAndRun pass workflow objects to Ply's
 * runAsTask; those nested FSharpFunc classes carry the command, the manager and the pending
 * awaiters from one step to the next. BuildRunSessionFromResult turns the licence lookup into
 * either an error or a call to BuildRunSession, and ApplyRunResult flattens that outcome and
 * records its errors and warnings on the model's RunInfo. SessionCreationWorkflow wraps the body
 * in tryWith with ExceptionToErrorHandler, so exceptions other than cancellation end up as error
 * results.
 */
using Ply;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Actions;
using Morph.Engine.RunSession;
using Morph.Engine.Licensing.Types;

namespace Morph.Engine
{
    /// <summary>
    /// Implements the business logic to create a run session based on the given inputs.
    /// </summary>
    public static partial class RunSessionFactory
    {
        /// <summary>
        /// Upper bound for CancelAfter and FailAfter limits, taken from the command comparer's
        /// expiry window so both use the same duration.
        /// </summary>
        internal static TimeSpan MaxTimeLimit => RunSessionCommandComparer.ExpiryWindow;

        /// <summary>
        /// Creates the run session for the given command and binds the expected result and the environment to the model.
        /// </summary>
        /// <param name="features">The licensed features.</param>
        /// <param name="command">The create run session command.</param>
        /// <returns>The run session with its warnings, or the errors and warnings.</returns>
        internal static FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>> BuildRunSession(LicenseFeatures features, CreateRunSessionCommand command)
        {
            var model = command.BoundModel;
            // The reset comes before the limit checks, so the model's errors are cleared even when
            // an over-long limit throws below.
            model.ResetErrors();

            // Only the CancelAfter and FailAfter cases carry a TimeSpan to check; any other limit
            // kind passes unchecked. The comparison is strict: with a 10-minute window, a
            // 10-minute limit is accepted and an 11-minute limit throws.
            if (command.Limit is RunSessionTimeLimit.CancelAfter _ca)
            {
                if (_ca.Item > MaxTimeLimit)
                    throw new Exception(StringLookup.LookupString(-1667738683));
            }
            else if (command.Limit is RunSessionTimeLimit.FailAfter _fa)
            {
                if (_fa.Item > MaxTimeLimit)
                    throw new Exception(StringLookup.LookupString(-1667738683));
            }

            // The command's services go to the constructor, and its execution mode, link type,
            // cache setting and time limit go to init properties.
            var config = new RunSessionConfig(command.SharedConnectorSet, command.TypeMap, command.Client, command.Upload, command.CertificateValidator, command.InputDataReader)
            {
                ExecutionMode = command.RunExecutionMode,
                LinkType = command.LinkType,
                CacheSetting = command.CacheSetting,
                TimeLimit = command.Limit
            };

            // The session is created before the expected result is bound to the model, so the
            // constructor sees the model in its earlier state.
            var runSession = new RunSession.RunSession(features, model, config, command.SessionMode, command.ExpectedOutcome, command.Parameters, command.Progress,
                    command.Cancellation);

            // TableName and ScalarResult both go through SelectTable, using the table name or the
            // scalar value. Any other expected outcome clears ExpectedResult, so no selection from
            // an earlier command remains.
            switch (command.ExpectedOutcome)
            {
                case RunSessionExpectedResult.TableName _tn:
                    CallActionHelpers.SelectTable(model, _tn.TableNameValue);
                    break;
                case RunSessionExpectedResult.ScalarResult _sr:
                    CallActionHelpers.SelectTable(model, _sr.ScalarValue);
                    break;
                default:
                    model.ExpectedResult = null;
                    break;
            }
            // Only a server client overwrites the environment name, using its space name. For any
            // other client, the model's existing name is assigned back unchanged.
            model.EnvironmentName = command.Client is EngineClient.Server _srv ? _srv.Env.SpaceName : model.EnvironmentName;

            // Full and up-to-action sessions return whatever evaluateOfExpectedResultCmd produces,
            // with null as its last argument, so its errors and warnings become the result of this
            // build.
            if (command.SessionMode is RunSessionMode.FullMode || command.SessionMode is RunSessionMode.UpToAction)
                return evaluateOfExpectedResultCmd(features, model, runSession, null);

            // Every other session mode succeeds at once, with an empty warning list.
            return FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>>.NewOk(
                new Tuple<RunSession.RunSession, Warning[]>(runSession, Array.Empty<Warning>()));
        }

        /// <summary>
        /// Creates the run session if the licensed features could be resolved, otherwise returns the error.
        /// </summary>
        /// <param name="command">The create run session command.</param>
        /// <param name="featuresResult">The licensed features or the error.</param>
        /// <returns>The run session with its warnings, or the errors and warnings.</returns>
        internal static Ply<FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>>> 
            BuildRunSessionFromResult(CreateRunSessionCommand command, FSharpResult<LicenseFeatures, Error> featuresResult)
        {
            // A failed licence lookup becomes a single error with no warnings, and BuildRunSession
            // is never called, so the model is not reset or changed. On success, the resolved
            // features are passed on. Either way, the value is wrapped in an already completed
            // Ply.
            return new Ply<FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>>>(featuresResult.IsError ?
                    FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>>.NewError(
                      new Tuple<Error[], Warning[]>(new[] { featuresResult.ErrorValue }, Array.Empty<Warning>())) :
                    BuildRunSession(featuresResult.ResultValue, command));
        }

        /// <summary>
        /// Splits the combined result into a session-or-errors result plus a separate warning
        /// array, and mirrors both onto the bound model's RunInfo.
        /// </summary>
        internal static Ply<Tuple<FSharpResult<RunSession.RunSession, Error[]>, Warning[]>> 
            ApplyRunResult(CreateRunSessionCommand command, FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>> runSessionResult)
        {
            FSharpResult<RunSession.RunSession, Error[]> result;
            Warning[] warnings;
            if (runSessionResult.IsError)
            {
                var errors = runSessionResult.ErrorValue.Item1;
                warnings = runSessionResult.ErrorValue.Item2;
                // RunErrors is only assigned on failure, so after a successful build it keeps
                // whatever value it had before.
                command.BoundModel.RunInfo.RunErrors = errors;
                result = FSharpResult<RunSession.RunSession, Error[]>.NewError(errors);
            }
            else
            {
                warnings = runSessionResult.ResultValue.Item2;
                var session = runSessionResult.ResultValue.Item1;
                
                result = FSharpResult<RunSession.RunSession, Error[]>.NewOk(session);
            }

            // Warnings are written on both paths. After a failure these are the warnings that came
            // with the errors, not an empty array.
            command.BoundModel.RunInfo.RunWarnings = warnings;
            return new Ply<Tuple<FSharpResult<RunSession.RunSession, Error[]>, Warning[]>>(new Tuple<FSharpResult<RunSession.RunSession, Error[]>, Warning[]>(
                    result, warnings));
        }

        /// <summary>
        /// Creates a run session for the given command.
        /// </summary>
        /// <param name="command">The create run session command</param>
        /// <returns>The run session or the errors, together with the warnings.</returns>
        public static Task<Tuple<FSharpResult<RunSession.RunSession, Error[]>, Warning[]>> create(
            CreateRunSessionCommand command)
        {
            // Ply runs CreateSessionWorkflow and exposes its tuple of session-or-errors and
            // warnings as a Task.
            return Ply.TplPrimitives.runAsTask(new CreateSessionWorkflow(command));
        }

        /// <summary>
        /// Creates a run session and runs it, adding the errors an warnings that come with it.
        /// </summary>
        /// <param name="runSessionManager">The runsession manager</param>
        /// <param name="command">The create run session command</param>
        /// <returns>The warnings and the state of the run session.</returns>
        public static Task<Tuple<Warning[], RunSessionState>> createAndRun(
          RunSessionManager runSessionManager,
          CreateRunSessionCommand command)
        {
            // Same pattern as create, but the workflow also holds the session manager and
            // completes with warnings and the resulting RunSessionState.
            return Ply.TplPrimitives.runAsTask(new CreateAndRunWorkflow(runSessionManager, command));
        }

        /// <summary>
        /// Delegate object whose Invoke runs the session-building body under tryWith, so a thrown
        /// exception is handed to ExceptionToErrorHandler.
        /// </summary>
        internal sealed class SessionCreationWorkflow : FSharpFunc<Unit, Ply<FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>>>>
        {
            public CreateRunSessionCommand Command;

            internal SessionCreationWorkflow(CreateRunSessionCommand command)
            {
                Command = command;
            }

            public override Ply<FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>>> Invoke(Unit unit)
            {
                return Ply.TplPrimitives.tryWith(new CreateSessionBodyWorkflow(Command), ExceptionToErrorHandler.Instance);
            }
        }

        internal sealed partial class AwaitedRunSessionState : FSharpFunc<Unit, Ply<Tuple<Warning[], RunSessionState>>>
        {
            /// <summary>
            /// Warnings from creation, held here so they can be returned together with the state
            /// once the awaited task finishes.
            /// </summary>
            public Warning[] Warnings;
            public TaskAwaiter<RunSessionState> Awaiter;

            internal AwaitedRunSessionState(Warning[] warnings, TaskAwaiter<RunSessionState> awaiter)
            {
                Warnings = warnings;
                Awaiter = awaiter;
            }
        }

        internal sealed partial class CreateAndRunWorkflow : FSharpFunc<Unit, Ply<Tuple<Warning[], RunSessionState>>>
        {
            public RunSessionManager Manager;
            public CreateRunSessionCommand Command;

            internal CreateAndRunWorkflow(RunSessionManager manager, CreateRunSessionCommand command)
            {
                Manager = manager;
                Command = command;
            }
        }

        /// <summary>
        /// Shared stateless predicate that accepts an action only when its output is valid and it
        /// is an iteration. Both flags must be true.
        /// </summary>
        internal sealed class IterationActionFilter : FSharpFunc<ActionBase, bool>
        {
            internal static readonly IterationActionFilter Instance = new IterationActionFilter();

            internal IterationActionFilter()
            {
            }

            public override bool Invoke(ActionBase action)
            {
                return action.IsOutputValid && action.IsIteration;
            }
        }

        internal sealed partial class ConfigureSessionContinuation : FSharpFunc<Unit, Ply<FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>>>>
        {
            public CreateRunSessionCommand Command;
            /// <summary>
            /// Awaiter for the licence feature lookup, whose result goes on to
            /// BuildRunSessionFromResult together with Command.
            /// </summary>
            public TaskAwaiter<FSharpResult<LicenseFeatures, Error>> Awaiter;

            internal ConfigureSessionContinuation(CreateRunSessionCommand command, TaskAwaiter<FSharpResult<LicenseFeatures, Error>> awaiter)
            {
                Command = command;
                Awaiter = awaiter;
            }
        }

        internal sealed partial class CreateSessionWorkflow : FSharpFunc<Unit, Ply<Tuple<FSharpResult<RunSession.RunSession, Error[]>, Warning[]>>>
        {
            public CreateRunSessionCommand Command;

            internal CreateSessionWorkflow(CreateRunSessionCommand command)
            {
                Command = command;
            }
        }

        internal sealed partial class RunSessionStateWorkflow : FSharpFunc<Unit, Ply<Tuple<Warning[], RunSessionState>>>
        {
            public RunSessionManager Manager;
            /// <summary>
            /// Awaiter for the creation result, which the manager-bound step reads before producing
            /// a RunSessionState.
            /// </summary>
            public TaskAwaiter<Tuple<FSharpResult<RunSession.RunSession, Error[]>, Warning[]>> Awaiter;

            internal RunSessionStateWorkflow(RunSessionManager manager, TaskAwaiter<Tuple<FSharpResult<RunSession.RunSession, Error[]>, Warning[]>> awaiter)
            {
                Manager = manager;
                Awaiter = awaiter;
            }
        }

        internal sealed partial class ApplyRunResultWorkflow : FSharpFunc<Unit, Ply<Tuple<FSharpResult<RunSession.RunSession, Error[]>, Warning[]>>>
        {
            public CreateRunSessionCommand Command;
            /// <summary>
            /// Awaiter for the raw build result, which ApplyRunResult reshapes and writes onto
            /// Command's model.
            /// </summary>
            public TaskAwaiter<FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>>> Awaiter;

            internal ApplyRunResultWorkflow(CreateRunSessionCommand command, TaskAwaiter<FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>>> awaiter)
            {
                Command = command;
                Awaiter = awaiter;
            }
        }

        internal sealed class ExceptionToErrorHandler : FSharpFunc<Exception, Ply<FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>>>>
        {
            /// <summary>
            /// Stateless, so a single shared instance serves every call.
            /// </summary>
            internal static readonly ExceptionToErrorHandler Instance = new ExceptionToErrorHandler();

            internal ExceptionToErrorHandler()
            {
            }

            public override Ply<FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>>> Invoke(Exception ex)
            {
                // Cancellation is passed on, every other failure becomes an error result.
                if (ex is OperationCanceledException)
                    ExceptionDispatchInfo.Capture(ex).Throw();
                // The rethrow above uses ExceptionDispatchInfo so a cancellation keeps its
                // original stack trace. Any other exception keeps only its message as the single
                // error, with an empty warning list.
                return new Ply<FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>>>(
                    FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>>.NewError(
                        new Tuple<Error[], Warning[]>(new[] { new Error(ex.Message) }, Array.Empty<Warning>())));
            }
        }

        internal sealed partial class CreateSessionBodyWorkflow : FSharpFunc<Unit, Ply<FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>>>>
        {
            /// <summary>
            /// Command whose model and settings the body reads when it builds the session.
            /// </summary>
            public CreateRunSessionCommand Command;

            internal CreateSessionBodyWorkflow(CreateRunSessionCommand command)
            {
                Command = command;
            }
        }
    }
}

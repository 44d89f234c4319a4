// The Invoke bodies of the RunSessionSteps closures that run a session: the body (start, the run of
// the model, or of the actions up to one action, or of one action), the continuation that turns
// the run into the session's end state, and the handler for a run that throws. Each end state goes
// through RunFromStateAsync (the registered disposals) before it is set on the session.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.Engine;
using Morph.Engine.RunSession;

internal static partial class RunSessionSteps
{
    /// <summary>
    /// Starts the run: the session becomes Running, a time limit starts its timer (CancelAfter
    /// cancels the session when it runs out, FailAfter forces it to fail, as Cancel and Fail do),
    /// and the mode chooses what runs.
    /// </summary>
    internal sealed partial class RunSessionBody
    {
        public override Ply.Ply<RunSessionState> Invoke(Unit unit)
        {
            Session.State = RunSessionState.Running;
            Session.StartedAt = FSharpOption<DateTime>.Some(DateTime.Now);
            FSharpOption<CancellationTokenSource> timer = null;
            RunSessionTimeLimit limit = Session.ConfigStore.TimeLimit;
            if (limit is RunSessionTimeLimit.CancelAfter cancelAfter)
            {
                CancellationTokenSource source = new CancellationTokenSource(cancelAfter.Item);
                RunSession session = Session;
                source.Token.Register(() => session.Cancel());
                timer = FSharpOption<CancellationTokenSource>.Some(source);
            }
            else if (limit is RunSessionTimeLimit.FailAfter failAfter)
            {
                CancellationTokenSource source = new CancellationTokenSource(failAfter.Item);
                RunSession session = Session;
                source.Token.Register(() => session.Fail());
                timer = FSharpOption<CancellationTokenSource>.Some(source);
            }
            CancellationToken token = Session.Token;
            RunSession2 run = Session.AuxiliaryData;
            Task<bool> task;
            if (Session.Mode is RunSessionMode.UpToAction upToAction)
            {
                task = run.RunActionWithToken(upToAction.Item, token);
            }
            else if (Session.Mode is RunSessionMode.OnlyAction onlyAction)
            {
                run.StopToken = token;
                task = run.RunActionAsync(onlyAction.Item);
            }
            else
            {
                task = run.RunModelWithToken(token);
            }
            TaskAwaiter<bool> awaiter = task.GetAwaiter();
            return Ply.TplPrimitives.Binder<RunSessionState>.Await<TaskAwaiter<bool>, bool>(ref awaiter, new CancellableRunContinuation(Session, timer, token, awaiter));
        }
    }

    /// <summary>
    /// The run has ended. A stopped run ends Canceled, or Aborted when it was forced to fail.
    /// Otherwise the input-failure and cancellation errors are stripped from the actions, and the
    /// errors left (of the module and of the actions) make a Failure; none make a Success.
    /// </summary>
    internal sealed partial class CancellableRunContinuation
    {
        public override Ply.Ply<RunSessionState> Invoke(Unit unit)
        {
            bool cancelled = Awaiter.GetResult();
            if (CancellationSource != null)
            {
                CancellationSource.Value.Dispose();
            }
            RunSessionState state;
            if (cancelled || Token.IsCancellationRequested)
            {
                state = Session.State.IsForceFailing ? RunSessionState.Aborted : RunSessionState.Canceled;
            }
            else
            {
                foreach (ActionBase action in Session.Model.AllActions)
                {
                    ActionErrorFilter.Instance.Invoke(action);
                }
                Error[] errors = ModelServices.CollectErrors(Session.Model);
                state = errors.Length > 0 ? RunSessionState.NewFailure(errors) : RunSessionState.NewSuccess(SuccessResult(Session));
            }
            Session.FinishedAt = FSharpOption<DateTime>.Some(DateTime.Now);
            TaskAwaiter<RunSessionState> awaiter = Session.RunFromStateAsync(state).GetAwaiter();
            // A full collection after a normal run; runs started automatically (while editing) skip it.
            bool collectGarbage = !Session.ConfigStore.ExecutionMode.IsAutoRun;
            return Ply.TplPrimitives.Binder<RunSessionState>.Await<TaskAwaiter<RunSessionState>, RunSessionState>(ref awaiter, new CollectingRunContinuation(Session, collectGarbage, awaiter));
        }
    }

    /// <summary>
    /// The result a successful run gives for the expected outcome: the table the model selected
    /// (with its project, which the server's result publisher names the dataset file after) for a
    /// table name, the first value of that table for a scalar (the server's catalog URI or file
    /// path), nothing otherwise.
    /// </summary>
    internal static RunSessionSuccessResult SuccessResult(RunSession session)
    {
        if (session.ExpectedOutcome is RunSessionExpectedResult.ScalarResult && session.Model.Table != null)
        {
            Morph.FSContracts.Dataset dataset = session.Model.Table.Value.Output?.Dataset;
            if (dataset != null && dataset.Width > 0 && dataset.Length > 0)
            {
                return RunSessionSuccessResult.NewScalarResult(dataset.Fields[0][0]);
            }
        }
        if (session.ExpectedOutcome is RunSessionExpectedResult.TableName && session.Model.Table != null)
        {
            RunTableResult table = new RunTableResult();
            table.SourceTable = session.Model.Table.Value;
            table.OwningProject = session.Model.Project;
            table.RunIdValue = session.ID.ToString();
            return RunSessionSuccessResult.NewTableResult(table);
        }
        return RunSessionSuccessResult.VoidResult;
    }

    /// <summary>
    /// A run that throws ends Canceled (or Aborted when forced) for a cancellation, else Failure
    /// with the exception's message.
    /// </summary>
    internal sealed partial class RunSessionExceptionHandler
    {
        public override Ply.Ply<RunSessionState> Invoke(Exception exception)
        {
            RunSessionState state;
            if (exception is OperationCanceledException || exception is ForcedCancellationException)
            {
                state = Session.State.IsForceFailing ? RunSessionState.Aborted : RunSessionState.Canceled;
            }
            else
            {
                state = RunSessionState.NewFailure(new Error[] { new Error(exception.Message) });
            }
            Session.FinishedAt = FSharpOption<DateTime>.Some(DateTime.Now);
            TaskAwaiter<RunSessionState> awaiter = Session.RunFromStateAsync(state).GetAwaiter();
            return Ply.TplPrimitives.Binder<RunSessionState>.Await<TaskAwaiter<RunSessionState>, RunSessionState>(ref awaiter, new RunSessionStateContinuation(Session, awaiter));
        }
    }

    internal sealed partial class RunSessionStateContinuation
    {
        public override Ply.Ply<RunSessionState> Invoke(Unit unit)
        {
            return SetStateAndCollect(Session, false, Awaiter.GetResult());
        }
    }
}

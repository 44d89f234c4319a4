// The steps of the TestB action's runner (TestActionHandlers.TestB.cs) that had no body.
using Microsoft.FSharp.Core;
using System.Runtime.CompilerServices;
using System.Threading;
using Ply;
using Morph.Engine.Types;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.TestAction;

static partial class TestActionHandlers
{
    /// <summary>
    /// Runs the action's test payload on the connector through the dispatcher and awaits its command result.
    /// </summary>
    internal static Ply<ActionResult> TestAction(TestBAction action, CancellationToken token, DataConnectorBase connector, TestActionDispatcher dispatcher)
    {
        TaskAwaiter<CommandResult> awaiter = dispatcher.Execute(action, connector, token).GetAwaiter();
        return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<CommandResult>, CommandResult>(ref awaiter, new CommandResultContinuation(awaiter));
    }

    partial class CommandResultContinuation
    {
        /// <summary>
        /// The command's dataset and warnings as the step's result.
        /// </summary>
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            return ToActionResult(Awaiter.GetResult());
        }
    }

    partial class DisposeDispatcherFunc
    {
        public override Unit Invoke(Unit unit)
        {
            Dispatcher.Dispose();
            return null;
        }
    }
}

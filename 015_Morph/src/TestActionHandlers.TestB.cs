// Moved out of TestActionHandlers.cs: the TestB action's runner, which runs its test through the 005
// TestActionDispatcher; its steps with no body are written in TestActionHandlers.TestB.Steps.cs.
using Microsoft.FSharp.Core;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ply;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.DataDrivers.TestAction;
using Morph.DataDrivers.Integrators;

static partial class TestActionHandlers
{
    internal static Task<ActionResult> RunTestB(EvaluationContext v, TestBAction ad)
    {
        return TplPrimitives.runAsTask<ActionResult>(new TestBActionRunner(v, ad));
    }

    internal sealed partial class CommandResultContinuation : FSharpFunc<Unit, Ply<ActionResult>>
    {
        public TaskAwaiter<CommandResult> Awaiter;

        internal CommandResultContinuation(TaskAwaiter<CommandResult> awaiter)
        {
            Awaiter = awaiter;
        }
    }

    internal sealed class TestBActionRunner : FSharpFunc<Unit, Ply<ActionResult>>
    {
        public EvaluationContext Context;
        public TestBAction Action;

        internal TestBActionRunner(EvaluationContext context, TestBAction action)
        {
            Context = context;
            Action = action;
        }

        public override Ply<ActionResult> Invoke(Unit unit)
        {
            // The connector is resolved from the locked connector collection, the project's
            // connectors and the module parameters. This happens before the dispatcher exists, so
            // a failure here leaves nothing to dispose.
            var cmProject = Context.CSharpCompatProject;
            var ct = Context.Ct;
            var dicol = Context.DataConnectorsLock.Member;
            var dcon = Action.DataConnectorDefinition
                         .GetDataConnector(dicol, cmProject.DataConnectors, ((ActionBase)Action).Module.Parameters);
            var dsTestActionDispatcher = new TestActionDispatcher();
            // The dispatcher belongs to this run. It is disposed in the finally part whether the
            // test action completes or throws.
            return TplPrimitives.tryFinally<ActionResult>(
                new TestBActionBody(Action, ct, dcon, dsTestActionDispatcher),
                new DisposeDispatcherFunc(dsTestActionDispatcher));
        }
    }

    /// <summary>
    /// Body run inside tryFinally. It forwards to TestAction with the token, connector and
    /// dispatcher captured at construction.
    /// </summary>
    internal sealed class TestBActionBody : FSharpFunc<Unit, Ply<ActionResult>>
    {
        public TestBAction Action;
        public CancellationToken Token;
        public DataConnectorBase Connector;
        public TestActionDispatcher Dispatcher;

        internal TestBActionBody(TestBAction action, CancellationToken token, DataConnectorBase connector, TestActionDispatcher dispatcher)
        {
            Action = action;
            Token = token;
            Connector = connector;
            Dispatcher = dispatcher;
        }

        public override Ply<ActionResult> Invoke(Unit unit)
        {
            return TestAction(Action, Token, Connector, Dispatcher);
        }
    }

    internal sealed partial class DisposeDispatcherFunc : FSharpFunc<Unit, Unit>
    {
        public TestActionDispatcher Dispatcher;

        internal DisposeDispatcherFunc(TestActionDispatcher dispatcher)
        {
            Dispatcher = dispatcher;
        }
    }
}

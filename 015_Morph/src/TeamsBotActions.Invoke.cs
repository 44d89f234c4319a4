// The Invoke body of the closure declared in TeamsBotActions.cs.
using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.DataDrivers.TeamsBot;
using Morph.Engine;
using Morph.Engine.Types;
using Ply;

static partial class TeamsBotActions
{
    /// <summary>
    /// Sends the action's message through the driver and, once it is sent, gives the action's fields
    /// (the message the driver returns goes to CreateActionResult).
    /// </summary>
    internal static Ply<ActionResult> RunWithDriver(EvaluationContext context, TeamsBotAction action, Field[] fields, TeamsBotDriver driver)
    {
        TaskAwaiter<string> awaiter = driver.SendMessage(action, context.CancellationToken).GetAwaiter();
        return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<string>, string>(ref awaiter, new TeamsBotAwaitContinuation(fields, awaiter));
    }

    partial class TeamsBotAwaitContinuation
    {
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            return CreateActionResult(Fields, Awaiter.GetResult());
        }
    }

    partial class DriverFinalizer
    {
        /// <summary>
        /// The finally part of the driver's use block: disposes the driver when there is one.
        /// </summary>
        public override Unit Invoke(Unit unitVar)
        {
            if (Driver != null)
                Driver.Dispose();
            return null;
        }
    }
}

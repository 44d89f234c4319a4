/*
 * Test action handlers build action results without running real work. RunTestA runs one shared
 * parameterless thunk as a Task, and ToActionResult wraps a command result's fields and warnings.
 */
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
using Morph.DataDrivers.Integrators;

static partial class TestActionHandlers
{
    internal static Task<ActionResult> RunTestA(EvaluationContext v, TestAAction ad)
    {
        return TplPrimitives.runAsTask<ActionResult>(DefaultActionResultThunk.Instance);
    }

    /// <summary>
    /// The result has an empty nested-warning array and no disposal, so nothing is left to release
    /// afterwards.
    /// </summary>
    internal static Ply<ActionResult> ToActionResult(CommandResult v)
    {
        var wsChangeable = v.Warnings;
        var moduleDsSlotsChangeable = v.Dataset.Fields;
        return new Ply<ActionResult>(
            new ActionResult(
                moduleDsSlotsChangeable,
                wsChangeable,
                new Warning[] { },
                default(FSharpOption<ActionDisposal>)));
    }

    internal sealed partial class DefaultActionResultThunk : FSharpFunc<Unit, Ply<ActionResult>>
    {
        /// <summary>
        /// The thunk holds no state, so this single instance serves every call to RunTestA.
        /// </summary>
        internal static readonly DefaultActionResultThunk Instance = new DefaultActionResultThunk();

        internal DefaultActionResultThunk()
        {
        }
    }
}

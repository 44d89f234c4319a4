using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Ply;
using E = Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

using F = Morph.FSContracts;
using Morph.Engine;
using Morph.Engine.Email;
using Morph.Engine.Types;
using M = Morph.CSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Queries;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Database;
using Morph.DataDrivers.Database.DataReaders;
using Morph.CSContracts.Database;

[CompilationMapping(SourceConstructFlags.Module)]
internal static partial class ActionNavigator
{
    [Serializable]
    internal sealed class ResetBreakpointBump : FSharpFunc<ActionBase, Unit>
    {
        [DebuggerNonUserCode]
        internal ResetBreakpointBump()
        {
        }

        internal static readonly ResetBreakpointBump Instance = new ResetBreakpointBump();

        public override Unit Invoke(ActionBase action)
        {
            // Unlike InvalidateNonInputActions, this invalidates every action, including sandbox
            // and input actions.
            if (action is BreakpointAction breakpointAction)
            {
                breakpointAction.WasBumpedInto = false;
                action.InvalidateOutput();
                return null;
            }
            action.InvalidateOutput();
            return null;
        }
    }

    [Serializable]
    internal sealed class InvalidateNonInputActions : FSharpFunc<ActionBase, Unit>
    {
        [DebuggerNonUserCode]
        internal InvalidateNonInputActions()
        {
        }

        internal static readonly InvalidateNonInputActions Instance = new InvalidateNonInputActions();

        public override Unit Invoke(ActionBase action)
        {
            // Sandbox and input actions keep their output. Every other action is invalidated, and
            // breakpoints also lose their bumped-into mark.
            if (action is SandboxAction || action is InputAction)
            {
                return null;
            }
            if (action is BreakpointAction breakpointAction)
            {
                breakpointAction.WasBumpedInto = false;
                action.InvalidateOutput();
                return null;
            }
            action.InvalidateOutput();
            return null;
        }
    }

    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static string SanitizeColumnName(string name, F.Field[] fields)
    {
        // Null fields throw. An empty array passes an empty name list on to
        // MorphUtil.SanitizeColumnName.
        if (fields == null)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }
        string[] fieldNames = new string[fields.Length];
        for (int i = 0; i < fieldNames.Length; i++)
        {
            // Names are copied in field order, including any duplicates.
            fieldNames[i] = fields[i].Name;
        }
        return MorphUtil.SanitizeColumnName(name, fieldNames);
    }

    internal static void InvalidateAllActions(IEnumerable<ActionBase> actions)
    {
        // Iterates the sequence once and changes each action in place.
        SeqModule.Iterate<ActionBase>(InvalidateNonInputActions.Instance, actions);
    }

    internal static void ResetAllBreakpoints(IEnumerable<ActionBase> actions)
    {
        SeqModule.Iterate<ActionBase>(ResetBreakpointBump.Instance, actions);
    }

    internal static ActionBase GetInputAction(ActionBase action)
    {
        // The || short-circuits, so FirstInput.Action is read only after FirstInput is known to be
        // non-null.
        if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<ModelMetaDataset>(action.FirstInput, null) || LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<ActionBase>(action.FirstInput.Action, null))
        {
            ActionCollection actionCollection = action.Table.Actions;
            // When the action has no usable first input, the step just before it in its table is
            // taken as the input. The fallback therefore expects the action to be in that table
            // with at least one step ahead of it; otherwise the computed index is negative.
            return actionCollection[actionCollection.IndexOf(action) - 1];
        }
        return action.FirstInput.Action;
    }
}

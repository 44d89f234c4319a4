/*
 * Small engine helpers. They choose a column name not already used by a set of fields, step back
 * to the action that feeds a given one, and clear cached output across a sequence of actions. When
 * clearing, sandbox and input actions are left untouched and breakpoints have their bumped-into
 * flag cleared.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System;
using System.Collections.Generic;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.Engine
{
    internal static class Utils {
        [CompilationArgumentCountsAttribute(new int[]{1, 1})]
        internal static string UniqueColumnName(string name, Field[] fields) {
            if (fields == null) {
                throw new ArgumentNullException(EncodedStrings.Get(-1604468466));
            }
            string[] names = new string[fields.Length];
            for (int i = 0; i < names.Length; i++) {
                names[i] = fields[i].Name;
            }
            return MorphUtil.SanitizeColumnName(name, names);
        }
        internal static void InvalidateOutputs(IEnumerable<ActionBase> actions) {
            SeqModule.Iterate<ActionBase>(InvalidateAction.Instance, actions);
        }
        internal static ActionBase PreviousAction(ActionBase action) {
            // An action wired to an explicit input action returns that action. Otherwise the one
            // before it in its table's action list is used, and the first action in that list has
            // none.
            if (action.FirstInput != null && action.FirstInput.Action != null) {
                return action.FirstInput.Action;
            }
            ActionCollection actions = action.Table.Actions;
            int index = actions.IndexOf(action);
            if (index == 0) {
                return null;
            }
            return actions[index - 1];
        }
        [Serializable]
        internal sealed class InvalidateAction : FSharpFunc<ActionBase, Unit> {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal InvalidateAction() {
            }
            /// <summary>
            /// Shared instance; the class holds no state.
            /// </summary>
            internal static readonly InvalidateAction Instance = new InvalidateAction();
            public override Unit Invoke(ActionBase action) {
                // Sandbox and input actions keep their output.
                if (action is SandboxAction || action is InputAction) {
                    return null;
                }
                BreakpointAction breakpoint = action as BreakpointAction;
                if (breakpoint != null) {
                    // The breakpoint's bumped-into flag is cleared before its output is
                    // invalidated.
                    breakpoint.WasBumpedInto = false;
                }
                action.InvalidateOutput();
                return null;
            }
        }
    }
}

/*
 * Bundles an F# cleanup function, which takes a run session state and returns a Task, with the
 * action it belongs to and an optional key.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.Sdk.Model;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.Engine.RunSession;

namespace Morph.Engine
{
    [Serializable]
    public sealed class ActionDisposal
    {
        internal FSharpFunc<RunSessionState, Task> DisposeFunction;
        internal ActionBase ActionBase;
        internal FSharpOption<object> UniqueKeyOption;

        public ActionDisposal(FSharpFunc<RunSessionState, Task> dispose, ActionBase action, FSharpOption<object> uniqueKey)
        {
            DisposeFunction = dispose; ActionBase = action; UniqueKeyOption = uniqueKey;
        }
        /// <summary>
        /// These properties only return the internal fields, so code in the same assembly that
        /// reassigns a field changes what callers see.
        /// </summary>
        public FSharpFunc<RunSessionState, Task> Dispose { get { return DisposeFunction; } }
        public ActionBase Action { get { return ActionBase; } }
        public FSharpOption<object> UniqueKey { get { return UniqueKeyOption; } }
    }
}

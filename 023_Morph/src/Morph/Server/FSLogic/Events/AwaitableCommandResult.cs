/*
 * Wraps the data an awaitable command completes with; TrySetResult fills the internal field and
 * callers read it through Data.
 */
using System;

namespace Morph.Server.FSLogic.Events
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.Sealed]
    public sealed class AwaitableCommandResult<TResultData>
    {
        internal TResultData data;

        public TResultData Data => this.data;
    }
}

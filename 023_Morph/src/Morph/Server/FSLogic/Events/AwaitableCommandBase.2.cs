using System;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// Awaitable command whose sender waits on a task completed by whoever handles the command.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.AbstractClass]
    public abstract class AwaitableCommandBase<TDataResult> : AwaitableCommandBase
    {
        /// <summary>
        /// The sender awaits this source's task, so every handling path must complete it or the
        /// sender waits forever.
        /// </summary>
        internal TaskCompletionSource<AwaitableCommandResult<TDataResult>> taskCompletionSource;

        public override void TrySetException(Exception e) => this.taskCompletionSource?.TrySetException(e);
    }
}

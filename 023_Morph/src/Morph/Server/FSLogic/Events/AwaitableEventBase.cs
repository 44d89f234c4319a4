using System;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// TAPM event base class that allows to wait for an event to be resolved
    /// with the proper TAPMEventAwaitableResult<'TResultData> 
    /// </summary>
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.AbstractClassAttribute()]
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public abstract class AwaitableEventBase : global::Morph.Server.FSLogic.Events.EventBase
    {
        /// <summary>
        /// Resolve the event task with an exception
        /// </summary>
        public abstract void TrySetException(global::System.Exception e);
    }

    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.AbstractClassAttribute()]
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public abstract class AwaitableEventBase<TDataResult> : global::Morph.Server.FSLogic.Events.AwaitableEventBase
    {
        /// <summary>
        /// The source carries a result wrapper rather than the raw data, so waiting callers receive
        /// an AwaitableEventResult and must read its data field; failures arrive through
        /// TrySetException instead.
        /// </summary>
        internal TaskCompletionSource<global::Morph.Server.FSLogic.Events.AwaitableEventResult<TDataResult>> taskCompletionSource;
    }

    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.SealedAttribute()]
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public sealed class AwaitableEventResult<TResultData>
    {
        /// <summary>
        /// Internal, so only code in this assembly can fill the result before completing the
        /// event's task.
        /// </summary>
        internal TResultData data;
    }
}

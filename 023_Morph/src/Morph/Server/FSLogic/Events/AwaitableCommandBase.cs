/*
 * Non-generic root of awaitable commands, letting code fail any of them through TrySetException
 * without knowing the result type.
 */
using Microsoft.FSharp.Core;
using System;

namespace Morph.Server.FSLogic.Events
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.AbstractClass]
    public abstract class AwaitableCommandBase : EventBase
    {
        public abstract void TrySetException(Exception e);
    }
}

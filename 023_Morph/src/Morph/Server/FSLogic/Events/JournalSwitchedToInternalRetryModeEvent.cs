/*
 * Journal state change event that keeps the exception behind the switch as an
 * ExceptionDispatchInfo, so it can be rethrown with its stack trace.
 */
using Microsoft.FSharp.Core;
using System;
using System.Runtime.ExceptionServices;

namespace Morph.Server.FSLogic.Events
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.Sealed]
    public sealed class JournalSwitchedToInternalRetryModeEvent : JournalStateChangedEvent
    {
        internal ExceptionDispatchInfo reason;
    }
}

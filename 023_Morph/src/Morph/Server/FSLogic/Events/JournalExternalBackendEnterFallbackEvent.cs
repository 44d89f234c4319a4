/*
 * Journal state change event holding the JournalDbOdbcSettings and, as an ExceptionDispatchInfo
 * that can be rethrown with its original stack trace, the fallback reason.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using System;
using System.Runtime.ExceptionServices;

namespace Morph.Server.FSLogic.Events
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.Sealed]
    public sealed class JournalExternalBackendEnterFallbackEvent : JournalStateChangedEvent
    {
        internal JournalDbOdbcSettings odbc;
        internal ExceptionDispatchInfo fallbackReason;
    }
}

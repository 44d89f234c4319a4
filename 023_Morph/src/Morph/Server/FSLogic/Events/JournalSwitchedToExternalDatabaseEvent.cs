/*
 * Journal state change event that carries the JournalDbOdbcSettings of the external database in
 * its internal odbc field.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.FSLogic.Events
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.Sealed]
    public sealed class JournalSwitchedToExternalDatabaseEvent : JournalStateChangedEvent
    {
        internal JournalDbOdbcSettings odbc;
    }
}

/*
 * Journal backend for an external ODBC database. It keeps the ODBC settings it is given and gives
 * the shared base a retry limit of three. Its MaybeAddEventsAsync wraps this instance and the
 * call's arguments in a computation object, and Ply runs that object as a Task.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Services;

[System.Serializable]
[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
public class ExternalOdbcDatabaseBackend : GenericDatabaseBackend
{
    /// <summary>
    /// The constructor stores whatever reference it receives here and does no null check; the ODBC
    /// computation reaches it through this instance.
    /// </summary>
    internal JournalDbOdbcSettings settings;

    /// <summary>
    /// After three failed writes in a row the journal falls back to its internal database.
    /// </summary>
    public ExternalOdbcDatabaseBackend(IJournallerEventsRepository repository, IEventBusPipe eventBusPipe, JournalDbOdbcSettings settings)
        : base(repository, eventBusPipe, FSharpOption<int>.Some(3))
    {
        this.settings = settings;
    }

    public override System.Threading.Tasks.Task<DatabaseBackedResult> MaybeAddEventsAsync(DatabaseBackedResult currentState, Morph.Server.FSLogic.Models.JournalEventFullRecord[] records, System.Threading.CancellationToken cancellationToken)
    {
        // The returned Task is whatever Ply's runAsTask starts from the computation, so results
        // and exceptions come from that computation.
        return Ply.TplPrimitives.runAsTask<DatabaseBackedResult>(new App.Connectors.ComparisonHelpers.JournalWorkflow.ExternalOdbcMaybeAddEventsComputation(this, currentState, records, cancellationToken));
    }
}

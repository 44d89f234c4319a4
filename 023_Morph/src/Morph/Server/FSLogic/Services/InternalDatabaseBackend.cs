/*
 * Journal backend for the internal database. It adds no fields, passes a retry limit of three to
 * the base, and inherits the base's WriteData and AddEventsAsync.
 */
using System;

namespace Morph.Server.FSLogic.Services;

[System.Serializable]
[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
public class InternalDatabaseBackend : GenericDatabaseBackend
{
    /// <summary>
    /// After three failed writes in a row the journal is told to go into its retry mode.
    /// </summary>
    public InternalDatabaseBackend(Morph.Server.FSLogic.Interfaces.IJournallerEventsRepository repository, Morph.Server.FSLogic.Interfaces.IEventBusPipe eventBusPipe)
        : base(repository, eventBusPipe, Microsoft.FSharp.Core.FSharpOption<int>.Some(3))
    {
    }

    public override System.Threading.Tasks.Task<DatabaseBackedResult> MaybeAddEventsAsync(DatabaseBackedResult currentState, Morph.Server.FSLogic.Models.JournalEventFullRecord[] records, System.Threading.CancellationToken cancellationToken)
    {
        // The override wraps this instance, the given state, the records and the token in its own
        // computation, and returns the Task that Ply starts from it.
        return Ply.TplPrimitives.runAsTask<DatabaseBackedResult>(new App.Connectors.ComparisonHelpers.JournalWorkflow.InternalMaybeAddEventsComputation(this, currentState, records, cancellationToken));
    }
}

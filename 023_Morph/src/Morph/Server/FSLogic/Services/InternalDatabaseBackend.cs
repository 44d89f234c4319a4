using System;

namespace Morph.Server.FSLogic.Services;

[System.Serializable]
[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
public class InternalDatabaseBackend : GenericDatabaseBackend
{
    /// <summary>
    /// Writes the batch to the product's own event repository, carrying the given state into the
    /// returned result.
    /// </summary>
    public override System.Threading.Tasks.Task<DatabaseBackedResult> MaybeAddEventsAsync(DatabaseBackedResult currentState, Morph.Server.FSLogic.Models.JournalEventFullRecord[] records, System.Threading.CancellationToken cancellationToken)
    {
        return Ply.TplPrimitives.runAsTask<DatabaseBackedResult>(new App.Connectors.ComparisonHelpers.JournalWorkflow.InternalMaybeAddEventsComputation(this, currentState, records, cancellationToken));
    }
}

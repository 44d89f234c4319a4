/*
 * Shared base for journal database backends. It holds the repository, the event bus pipe, an
 * optional retry limit, a ten-second retry interval and a state field. It exposes three entry
 * points that return a Task. WriteData and AddEventsAsync each wrap this instance and their
 * arguments in a computation object and hand it to Ply's runAsTask. MaybeAddEventsAsync is left to
 * each subclass. The computations receive this instance, so they can reach its internal fields.
 */
using System;

namespace Morph.Server.FSLogic.Services;

[System.Serializable]
[Microsoft.FSharp.Core.AbstractClass]
[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
public abstract class GenericDatabaseBackend
{
    internal System.TimeSpan retryInterval;
    internal Morph.Server.FSLogic.Interfaces.IJournallerEventsRepository repository;
    /// <summary>
    /// This is an option, so a backend could pass no limit, but both subclasses pass Some(3).
    /// </summary>
    internal Microsoft.FSharp.Core.FSharpOption<int> maxRetryCount;
    internal Morph.Server.FSLogic.Interfaces.IEventBusPipe eventBusPipe;
    /// <summary>
    /// Mutable state that the computations can reach through this instance; every new backend
    /// starts at EverythingOk.
    /// </summary>
    internal DatabaseBackedResult _state;

    /// <summary>
    /// A backend starts from a stored state; a failed write waits retryInterval before the next (ten
    /// seconds: the time is read nowhere in the tree).
    /// </summary>
    protected GenericDatabaseBackend(Morph.Server.FSLogic.Interfaces.IJournallerEventsRepository repository, Morph.Server.FSLogic.Interfaces.IEventBusPipe eventBusPipe, Microsoft.FSharp.Core.FSharpOption<int> maxRetryCount)
    {
        this.retryInterval = System.TimeSpan.FromSeconds(10);
        this.repository = repository;
        this.maxRetryCount = maxRetryCount;
        this.eventBusPipe = eventBusPipe;
        this._state = DatabaseBackedResult.EverythingOk;
    }

    public abstract System.Threading.Tasks.Task<DatabaseBackedResult> MaybeAddEventsAsync(DatabaseBackedResult currentState, Morph.Server.FSLogic.Models.JournalEventFullRecord[] records, System.Threading.CancellationToken cancellationToken);

    public System.Threading.Tasks.Task<DatabaseBackedResult> WriteData(DatabaseBackedResult currentState, Morph.Server.FSLogic.Models.JournalEventFullRecord[] records, System.Threading.CancellationToken cancellationToken)
    {
        // The caller passes the current state explicitly, along with the records and the token.
        return Ply.TplPrimitives.runAsTask<DatabaseBackedResult>(new App.Connectors.ComparisonHelpers.JournalWorkflow.WriteDataComputation(this, currentState, records, cancellationToken));
    }

    public System.Threading.Tasks.Task<DatabaseBackedResult> AddEventsAsync(Morph.Server.FSLogic.Models.JournalEventFullRecord[] records, System.Threading.CancellationToken cancellationToken)
    {
        // Unlike WriteData, this takes no current state; its computation gets only this instance,
        // the records and the token.
        return Ply.TplPrimitives.runAsTask<DatabaseBackedResult>(new App.Connectors.ComparisonHelpers.JournalWorkflow.AddEventsComputation(this, records, cancellationToken));
    }
}

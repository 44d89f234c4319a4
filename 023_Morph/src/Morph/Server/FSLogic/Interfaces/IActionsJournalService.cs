using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Represents a service interface for managing actions journal.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public interface IActionsJournalService
    {
        /// <summary>
        /// Initializes the actions journal service asynchronously.
        /// </summary>
        Task InitializeAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Adds an entry to the actions journal asynchronously.
        /// </summary>
        /// <param name="e">The journal entry to add.</param>
        Task EnqueueEventRecordAsync(JournalEventFullRecord e);

        /// <summary>
        /// None when no event has this id.
        /// </summary>
        Task<FSharpOption<JournalEventFullRecord>> GetEventByIdAsync(long eventId, CancellationToken cancellationToken);

        /// <summary>
        /// One page of the journal records that match the filter, in the order the paging names.
        /// </summary>
        Task<JournalEventFullRecord[]> GetEventsAsync(IJournallerEventsFilter filter, JournalPaging paging, CancellationToken cancellationToken);

        /// <summary>
        /// Retries journal storage, applying the new settings first when given.
        /// </summary>
        Task RetryAsync(FSharpOption<SaveActionJournalSettingsRequest> newActionJournalSettings, CancellationToken cancellationToken);

        /// <summary>
        /// Current storage state of the journal.
        /// </summary>
        public JournalStatus JournalStatus { get; }

        /// <summary>
        /// Tells the journal that server features changed so it can reevaluate its state.
        /// </summary>
        void ServerFeaturesChanged();
    }
}

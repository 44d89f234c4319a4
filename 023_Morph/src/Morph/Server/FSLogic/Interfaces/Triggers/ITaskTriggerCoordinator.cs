/*
 * Extends the trigger coordinator with per-trigger operations for server tasks, all keyed by
 * CompositeTriggerSourceId. Create, update and bulk configure take the owning ServerJob and a
 * cancellation token, reads return TriggerDataModel values, and restart, reset, remove and
 * de-authorize act on a single id.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.FSharp.Core;

using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Interfaces.Triggers
{
    public interface ITaskTriggerCoordinator : ITriggerCoordinator
    {
        Task<TriggerDataModel> CreateTrigger(ServerJob job, TriggerSourceConfiguration config, CancellationToken cancellationToken);
        Task<TriggerDataModel> UpdateTrigger(ServerJob job, TriggerSourceConfiguration config, CancellationToken cancellationToken);
        Task<TriggerDataModel[]> GetMany(IEnumerable<CompositeTriggerSourceId> ids);
        /// <summary>
        /// Every trigger of the space by its id (the task list looks each task's triggers up in it).
        /// </summary>
        Task<Dictionary<CompositeTriggerSourceId, TriggerDataModel>> GetAll();
        /// <summary>
        /// Unlike GetMany, this single lookup returns its result wrapped in an F# option instead of
        /// an array.
        /// </summary>
        Task<FSharpOption<TriggerDataModel>> TryGet(CompositeTriggerSourceId id);
        Task ConfigureMany(ServerJob job, IEnumerable<TriggerSourceConfiguration> configs, CancellationToken cancellationToken);
        Task Restart(CompositeTriggerSourceId id);
        Task Reset(CompositeTriggerSourceId id);
        Task Remove(ServerJob job, CompositeTriggerSourceId id);
        /// <summary>
        /// De-authorizing returns the resulting TriggerDataModel, while Restart, Reset and Remove
        /// return no value.
        /// </summary>
        Task<TriggerDataModel> DeAuthorize(CompositeTriggerSourceId id, CancellationToken cancellationToken);
    }
}

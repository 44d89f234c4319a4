/*
 * Declares trigger operations by CompositeTriggerSourceId (remove, restart, reset and reads) plus
 * the start of processing. Most members return ValueTask, and each ValueTask result may be awaited
 * only once.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.FSharp.Core;

using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Interfaces.Triggers
{
    public interface ITriggerSourceController
    {
        ValueTask Remove(CompositeTriggerSourceId id);
        Task Restart(CompositeTriggerSourceId id);
        ValueTask Reset(CompositeTriggerSourceId id);
        ValueTask<TriggerDataModel[]> GetMany(IEnumerable<CompositeTriggerSourceId> ids);
        /// <summary>
        /// TryGetSingle alone takes a TriggerCaching choice, and it returns an F# option rather
        /// than an array.
        /// </summary>
        Task<FSharpOption<TriggerDataModel>> TryGetSingle(CompositeTriggerSourceId id, TriggerCaching triggerCaching);
        ValueTask<TriggerDataModel[]> GetAll();
        ValueTask StartProcessingAsync(); // start processing coordinator events in a queue
    }
}

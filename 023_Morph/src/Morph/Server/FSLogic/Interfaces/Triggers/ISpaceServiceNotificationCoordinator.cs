/*
 * Coordinates triggers for one server space. It pushes a trigger source configuration, fetches one
 * or many triggers by composite id, and restarts, resets or removes them.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Engine;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Interfaces.Triggers;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface ISpaceServiceNotificationCoordinator : ITriggerCoordinator
{
    Task<TriggerDataModel> PushTrigger(TriggerSourceConfiguration config, CancellationToken cancellationToken);

    Task<TriggerDataModel[]> GetMany(IEnumerable<CompositeTriggerSourceId> ids);
    /// <summary>
    /// TryGet returns an option, while GetMany returns an array for the given ids.
    /// </summary>
    Task<FSharpOption<TriggerDataModel>> TryGet(CompositeTriggerSourceId id);
    Task Restart(CompositeTriggerSourceId id);
    Task Reset(CompositeTriggerSourceId id);
    Task Remove(CompositeTriggerSourceId id);
    IServerSpace ServerSpace { get; }
}

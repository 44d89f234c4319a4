/*
 * Gives per-space access to file-change triggers: an optional ITriggerCoordinator looked up by
 * space name, asynchronous notification for a composite trigger source id, and removal of a space.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Interfaces.Triggers;

namespace Morph.Server.BusinessLogic.Services.FileMonitorService;

public interface IFileMonitorServiceManager
{
    FSharpOption<ITriggerCoordinator> TryGetTriggerCoordinator(string spaceName);
    Task InvokeNotificationAsync(string spaceName, CompositeTriggerSourceId phyId);
    Task RemoveSpace(string spaceName);
}

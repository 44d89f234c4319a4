using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.EventBusEvents.Agents;
using Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;
using Morph.Server.BusinessLogic.Services.FileMonitorService;
using Morph.Server.BusinessLogic.Services.RealtimeWebhooks;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Triggers;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Services;

namespace Morph.Server.BusinessLogic.Services.Triggers;

/// <summary>
/// Routes a message from a trigger host to the coordinator it is meant for.
/// </summary>
public interface ITriggerHostToCoordinatorRouter
{
    void ReceiveAndRouteMessage(HostedExecutorMessageEnvelope message);
}

using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Logging;
using Morph.Server.BusinessLogic.Boards.Issues.Events;
using Morph.Server.BusinessLogic.Services.FileMonitorService;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.BusinessLogic.Services.Boards;

public interface ISpaceBoardsSubscriptionService
{
    ValueTask<BoardListenerId?> TerminateSubscription(string connectionId, CancellationToken token);
    ValueTask<IBoardListener> SubscribeToBoard(IServerSpace space, string connectionId, string boardCode, InitiatorContext initiatorContext, CancellationToken token);
}

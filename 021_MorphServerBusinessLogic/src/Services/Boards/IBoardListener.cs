using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.Boards.Metric;
using Morph.Server.BusinessLogic.Boards.Table;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.DataCatalog;
using Morph.Server.BusinessLogic.Services.FileMonitorService;
using Morph.Server.FSLogic.Models;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Util;

namespace Morph.Server.BusinessLogic.Services.Boards;

/// <summary>
/// A subscriber to one board's changes.
/// </summary>
public interface IBoardListener
{
    ValueTask SendBoardSnapshot(CancellationToken token);
    ValueTask AwaitTillSubscriberReady(CancellationToken token);
    BoardListenerId Id { get; }
    string BoardCode { get; }
}

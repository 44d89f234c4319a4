using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.BusinessLogic.Services.Boards;

/// <summary>
/// Starts and stops issue handling, and follows the catalog state of each space.
/// </summary>
public interface IIssuesLifecycleService
{
    Task StartAsync();

    Task ShutdownAsync();

    void NotifyCatalogStateChanged(string spaceName, bool isCatalogActive);
}


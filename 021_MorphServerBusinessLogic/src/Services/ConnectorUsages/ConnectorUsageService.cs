/*
 * Finds where a named connector is referenced in a server space by running six scanners and
 * collecting their lists into one ConnectorUsageReport. Each scanner call is started and wrapped
 * by SafeScanAsync before any of them is awaited, and then all six are awaited together with
 * Task.WhenAll. A scanner that throws contributes an empty list and a logged warning instead of
 * failing the whole report, but cancellation still propagates. One ProjectConnectorScanner is
 * built per request and shared by the scanners that take one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Morph.CSContracts.Logging;
using Morph.Server.BusinessLogic.Services.ConnectorUsages.Scanners;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ConnectorUsages;

/// <summary>
/// Orchestrates connector usage discovery by dispatching scanners in parallel.
/// </summary>
public sealed class ConnectorUsageService : IConnectorUsageService
{
  private readonly IFilePathMapper filePathMapper;
  private readonly TaskUsageScanner taskScanner;
  private readonly WebTaskUsageScanner webTaskScanner;
  private readonly CatalogUsageScanner catalogScanner;
  private readonly ApiEndpointUsageScanner apiEndpointScanner;
  private readonly PollerTriggerUsageScanner pollerScanner;
  private readonly BoardUsageScanner boardScanner;

  public ConnectorUsageService(
    IFilePathMapper filePathMapper,
    TaskUsageScanner taskScanner,
    WebTaskUsageScanner webTaskScanner,
    CatalogUsageScanner catalogScanner,
    ApiEndpointUsageScanner apiEndpointScanner,
    PollerTriggerUsageScanner pollerScanner,
    BoardUsageScanner boardScanner)
  {
    this.filePathMapper = filePathMapper;
    this.taskScanner = taskScanner;
    this.webTaskScanner = webTaskScanner;
    this.catalogScanner = catalogScanner;
    this.apiEndpointScanner = apiEndpointScanner;
    this.pollerScanner = pollerScanner;
    this.boardScanner = boardScanner;
  }

  /// <summary>
  /// Throws ArgumentNullException for a null space and ArgumentException for a null, empty or
  /// whitespace-only name, before any scanner is started.
  /// </summary>
  public async Task<ConnectorUsageReport> FindUsagesAsync(IServerSpace space, string connectorName, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(space);

    if (string.IsNullOrWhiteSpace(connectorName))
    {
      throw new ArgumentException("Connector name must be provided.", nameof(connectorName));
    }

    // Built with the requested name and passed to five of the six scanners; the poller scanner
    // receives only the name.
    var projectScanner = new ProjectConnectorScanner(filePathMapper, connectorName);

    var taskTask = SafeScanAsync(taskScanner.ScanAsync(space, projectScanner, cancellationToken), nameof(TaskUsageScanner));
    var webTaskTask = SafeScanAsync(webTaskScanner.ScanAsync(space, projectScanner, cancellationToken), nameof(WebTaskUsageScanner));
    var catalogTask = SafeScanAsync(catalogScanner.ScanAsync(space, connectorName, projectScanner, cancellationToken), nameof(CatalogUsageScanner));
    var apiTask = SafeScanAsync(apiEndpointScanner.ScanAsync(space, projectScanner, cancellationToken), nameof(ApiEndpointUsageScanner));
    var pollerTask = SafeScanAsync(pollerScanner.ScanAsync(space, connectorName, cancellationToken), nameof(PollerTriggerUsageScanner));
    var boardTask = SafeScanAsync(boardScanner.ScanAsync(space, connectorName, projectScanner, cancellationToken), nameof(BoardUsageScanner));

    // SafeScanAsync absorbs every failure except cancellation, so only a cancelled scan makes this
    // throw. Otherwise every task has completed, and reading Result below does not block.
    await Task.WhenAll(taskTask, webTaskTask, catalogTask, apiTask, pollerTask, boardTask);

    return new ConnectorUsageReport(
      connectorName,
      taskTask.Result,
      webTaskTask.Result,
      catalogTask.Result,
      apiTask.Result,
      pollerTask.Result,
      boardTask.Result);
  }

  /// <summary>
  /// Awaits a scan that has already started. OperationCanceledException is rethrown unchanged; any
  /// other exception is logged with the scanner name and becomes an empty result.
  /// </summary>
  private static async Task<IReadOnlyList<T>> SafeScanAsync<T>(Task<IReadOnlyList<T>> task, string scannerName)
  {
    try
    {
      return await task;
    }
    catch (OperationCanceledException)
    {
      throw;
    }
    catch (Exception ex)
    {
      Loggers.Connectors.Warning(ex, "{Scanner} failed during connector usage scan", scannerName);
      // Return empty list for failed scanners - others should still succeed
      return Array.Empty<T>();
    }
  }
}

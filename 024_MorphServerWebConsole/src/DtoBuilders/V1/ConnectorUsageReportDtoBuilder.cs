/*
 * Builds the usage report for a shared connector. Each kind of usage becomes a display name plus a
 * relative console link: tasks, poller triggers, catalog assets, API endpoints, web tasks and
 * board sections. Every link starts with /space/ followed by the escaped, lowercased space name.
 */
using Morph.Server.BusinessLogic.Services.ConnectorUsages;
using Morph.Server.Dto.V1.SharedConnectors;
using System;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

public static class ConnectorUsageReportDtoBuilder
{
  public static ConnectorUsageReportDto ToDto(ConnectorUsageReport report, string spaceName)
  {
    // Both arguments are required. The space name is lowercased with the invariant culture once
    // and reused in every link.
    ArgumentNullException.ThrowIfNull(report);
    ArgumentNullException.ThrowIfNull(spaceName);
    string spaceSegment = spaceName.ToLowerInvariant();
    return new ConnectorUsageReportDto
    {
      ConnectorName = report.ConnectorName,
      Tasks = report.Tasks.Select((TaskUsage u) => 
      {
          // Ids written with the "D" format specifier go into the path without escaping, unlike
          // the string ids in the later lists, which pass through Uri.EscapeDataString.
          return new ConnectorUsageItemDto
          {
              DisplayName = u.TaskName,
              Url = $"/space/{Uri.EscapeDataString(spaceSegment)}/tasks/edit/{u.TaskId:D}"
          };
      }).ToList<ConnectorUsageItemDto>(),
      TaskTriggers = report.PollerTriggers.Select((PollerTriggerUsage u) => 
      {
          // Trigger links nest under the edit page of the owning task, so each one needs both the
          // task id and the escaped trigger id.
          return new ConnectorUsageItemDto
          {
              DisplayName = u.TriggerDescription,
              Url = $"/space/{Uri.EscapeDataString(spaceSegment)}/tasks/edit/{u.TaskId:D}/trigger/{Uri.EscapeDataString(u.TriggerId)}"
          };
      }).ToList<ConnectorUsageItemDto>(),
      Assets = report.CatalogAssets.Select((CatalogAssetUsage u) => 
      {
          return new ConnectorUsageItemDto
          {
              DisplayName = u.DisplayName,
              Url = $"/space/{Uri.EscapeDataString(spaceSegment)}/explorer/catalog/item/{u.AssetId:D}"
          };
      }).ToList<ConnectorUsageItemDto>(),
      ApiEndpoints = report.ApiEndpoints.Select((ApiEndpointUsage u) => 
      {
          return new ConnectorUsageItemDto
          {
              DisplayName = u.EndpointName,
              Url = "/space/" + Uri.EscapeDataString(spaceSegment) + "/api-server/edit/" + Uri.EscapeDataString(u.EndpointId)
          };
      }).ToList<ConnectorUsageItemDto>(),
      WebTasks = report.WebTasks.Select((WebTaskUsage u) => 
      {
          return new ConnectorUsageItemDto
          {
              DisplayName = u.WebTaskName,
              Url = "/space/" + Uri.EscapeDataString(spaceSegment) + "/web-automation/web-tasks/edit/" + Uri.EscapeDataString(u.WebTaskId)
          };
      }).ToList<ConnectorUsageItemDto>(),
      BoardSections = report.Boards.Select((BoardUsage u) => 
      {
          // The display text quotes both the section and board names. A null board code leaves an
          // empty last segment; for example, space "Sales" with no code gives
          // "/space/sales/explorer/board/".
          return new ConnectorUsageItemDto { DisplayName = $"Section \"{u.SectionDisplayName}\" in board \"{u.BoardName}\"", Url = "/space/" + Uri.EscapeDataString(spaceSegment) + "/explorer/board/" + Uri.EscapeDataString(u.BoardCode ?? string.Empty) };
      }).ToList<ConnectorUsageItemDto>()
    };
  }
}

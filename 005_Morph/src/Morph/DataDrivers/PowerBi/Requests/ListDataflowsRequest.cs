/*
 * Selects the workspace whose dataflows are listed, which is My by default.
 */
using Morph.CSContracts;
using Morph.DataDrivers.PowerBi.Model;

namespace Morph.DataDrivers.PowerBi.Requests;

public sealed class ListDataflowsRequest
{
    public WorkspaceId WorkspaceId { get; set; } = WorkspaceId.My;
}

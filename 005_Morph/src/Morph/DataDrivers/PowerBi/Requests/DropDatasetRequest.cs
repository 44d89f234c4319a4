/*
 * Request naming a dataset to drop, in a workspace that defaults to My.
 */
using Morph.CSContracts;
using Morph.DataDrivers.PowerBi.Model;

namespace Morph.DataDrivers.PowerBi.Requests;

public sealed class DropDatasetRequest
{
    public string DatasetName { get; set; }

    public WorkspaceId WorkspaceId { get; set; } = WorkspaceId.My;
}

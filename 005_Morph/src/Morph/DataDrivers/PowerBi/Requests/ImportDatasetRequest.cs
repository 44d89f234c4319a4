/*
 * Names a dataset and a DaxQuery to run against it in a workspace, with an optional Limit that
 * stays null unless it is set.
 */
using Morph.CSContracts;
using Morph.DataDrivers.PowerBi.Model;

namespace Morph.DataDrivers.PowerBi.Requests;

public class ImportDatasetRequest
{
    public WorkspaceId WorkspaceId { get; set; } = WorkspaceId.My;

    public string DatasetName { get; set; }

    public int? Limit { get; set; }

    public DaxQuery Query { get; set; }
}

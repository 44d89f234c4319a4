/*
 * Input for exporting a Dataset to a named table in a workspace. Columns start as an empty array
 * and table schema updates are on by default, while result collection and dataset creation stay
 * off unless they are set.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.PowerBi.Model;
using Morph.FSContracts;

namespace Morph.DataDrivers.PowerBi.Requests;

public sealed class ExportDatasetRequest
{
    public Dataset Dataset { get; set; }

    public string DatasetName { get; set; }

    public WorkspaceId WorkspaceId { get; set; } = WorkspaceId.My;

    public string TableName { get; set; }

    public PowerBiColumn[] Columns { get; set; } = [];

    public bool CollectResults { get; set; }

    public bool UpdateTableSchema { get; set; } = true;

    public bool CreateDatasetIfDoesntExist { get; set; }
}

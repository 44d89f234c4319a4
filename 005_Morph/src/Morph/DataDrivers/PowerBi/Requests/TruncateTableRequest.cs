/*
 * Names a table in a dataset to truncate, with options that choose what happens when the table or
 * the dataset is not found; the workspace defaults to My.
 */
using Morph.CSContracts;
using Morph.DataDrivers.PowerBi.Model;

namespace Morph.DataDrivers.PowerBi.Requests;

public sealed class TruncateTableRequest
{
    public string DatasetName { get; set; }

    public string TableName { get; set; }
    
    public WorkspaceId WorkspaceId { get; set; } = WorkspaceId.My;

    public PowerBiTableNotFoundOption TableNotFoundOption { get; set; }

    public PowerBiDatasetNotFoundOption DatasetNotFoundOption { get; set; }
}

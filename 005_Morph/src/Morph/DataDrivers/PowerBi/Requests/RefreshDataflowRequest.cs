/*
 * Names a dataflow to refresh and the notification option for that refresh; the workspace defaults
 * to My.
 */
using Morph.CSContracts;
using Morph.DataDrivers.PowerBi.Model;

namespace Morph.DataDrivers.PowerBi.Requests;

public sealed class RefreshDataflowRequest
{
    public string DataflowName { get; set; }
    
    public PowerBiDataflowRefreshNotifyOption NotifyOption { get; set; }
    
    public WorkspaceId WorkspaceId { get; set; } = WorkspaceId.My;
}

/*
 * Identifies an execution by space name and ID, without execution data.
 */
namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class WebExecutionDisappearedNotification
    {
        public string SpaceName { get; set; }
        public string ExecutionId { get; set; }
    }
}

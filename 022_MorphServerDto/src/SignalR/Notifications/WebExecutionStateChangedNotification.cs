/*
 * Gives a space name and execution ID with a web task execution state DTO, not the whole
 * execution.
 */
using Morph.Server.Dto.V1.WebAutomation.WebTaskExecutions;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class WebExecutionStateChangedNotification
    {
        public string SpaceName { get; set; }
        public string ExecutionId { get; set; }
        public WebTaskExecutionStateDto State { get; set; }
    }
}

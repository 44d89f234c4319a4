/*
 * Pairs a space name with the full web task execution DTO.
 */
using Morph.Server.Dto.V1.WebAutomation.WebTaskExecutions;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class WebExecutionAppearedNotification
    {
        public string SpaceName { get; set; }
        public WebTaskExecutionDto WebTaskExecution { get; set; }
    }
}

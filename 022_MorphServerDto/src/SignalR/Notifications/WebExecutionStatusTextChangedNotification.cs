/*
 * Like the state-change payload, but carries a plain status text string instead of a state DTO.
 */
namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class WebExecutionStatusTextChangedNotification
    {
        public string SpaceName { get; set; }
        public string ExecutionId { get; set; }
        public string StatusText { get; set; }
    }
}

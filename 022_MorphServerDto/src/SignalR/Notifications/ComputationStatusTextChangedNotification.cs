/*
 * Same identity fields as the state-change payload, but carries a plain status text string instead
 * of a state DTO.
 */
using Morph.Server.Dto.V1;
using Morph.Server.Dto.V1.Events;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class ComputationStatusTextChangedNotification
    {
        public string SpaceName { get; set; }
        public string ComputationId { get; set; }
        public EventSourceDto EventSource { get; set; }
        public string StatusText { get; set; }
        public CausalityDto Causality { get; set; }
    }
}

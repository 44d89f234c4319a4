/*
 * Gives a space name and computation ID with a state DTO, plus event source and causality; the
 * computation item itself is not included.
 */
using Morph.Server.Dto.V1;
using Morph.Server.Dto.V1.Computations;
using Morph.Server.Dto.V1.Events;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class ComputationStateChangedNotification
    {
        public string SpaceName { get; set; }
        public string ComputationId { get; set; }
        public EventSourceDto EventSource { get; set; }
        public ComputationStateDto State { get; set; }
        public CausalityDto Causality { get; set; }
    }
}

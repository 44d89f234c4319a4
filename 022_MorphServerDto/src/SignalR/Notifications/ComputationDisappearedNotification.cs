/*
 * Identifies a computation by space name and ID, with an event source and causality but no
 * computation data.
 */
using Morph.Server.Dto.V1;
using Morph.Server.Dto.V1.Events;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class ComputationDisappearedNotification
    {
        public string SpaceName { get; set; }
        public string ComputationId { get; set; }
        public EventSourceDto EventSource { get; set; }
        public CausalityDto Causality { get; set; }
    }
}

/*
 * Carries a space name, the full computation item and a causality DTO; CausalityDto comes from the
 * second using.
 */
using Morph.Server.Dto.V1.Computations;
using Morph.Server.Dto.V1;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class ComputationAppearedNotification
    {
        public string SpaceName { get; set; }
        public ComputationItemDto Computation { get; set; }
        public CausalityDto Causality { get; set; }
    }
}

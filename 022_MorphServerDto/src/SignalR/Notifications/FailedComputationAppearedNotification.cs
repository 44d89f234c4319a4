/*
 * Pairs a space name with one failed computation DTO in settable properties.
 */
using Morph.Server.Dto.V1.Computations;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class FailedComputationAppearedNotification
    {
        public string SpaceName { get; set; }
        public FailedComputationDto FailedComputation { get; set; }
    }
}

/*
 * Carries only a space name, with no list of affected failed computations.
 */
namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class FailedComputationsCollectionChangedNotification
    {
        public string SpaceName { get; set; }
    }
}

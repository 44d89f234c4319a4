/*
 * Has no members; an instance carries no data beyond its type.
 */
namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class ServerForceLogoutNotification
    {
    }
}

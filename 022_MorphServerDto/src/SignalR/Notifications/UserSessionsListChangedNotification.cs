/*
 * Has no members, so it carries no data beyond its type.
 */
namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class UserSessionsListChangedNotification
    {
    }
}

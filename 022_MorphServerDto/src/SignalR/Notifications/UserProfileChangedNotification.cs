/*
 * Carries a user ID and user name, with no profile data itself.
 */
namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class UserProfileChangedNotification
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
    }
}

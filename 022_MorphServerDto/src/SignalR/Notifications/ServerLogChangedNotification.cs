/*
 * Carries an array of log record strings and no space name.
 */
namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class ServerLogChangedNotification
    {
        public string[] NewRecords { get; set; }
    }
}

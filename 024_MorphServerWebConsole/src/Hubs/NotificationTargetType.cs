/*
 * Recipient kind for a notification: one group, several groups, or one connection.
 */
namespace Morph.Server.WebConsole.Hubs;

public enum NotificationTargetType
{
    Group,
    Groups,
    Connection,
}

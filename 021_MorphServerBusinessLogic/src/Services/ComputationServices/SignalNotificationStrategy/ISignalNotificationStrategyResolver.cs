/*
 * Maps a NotificationStrategyType value to the notification strategy for it.
 */
namespace Morph.Server.BusinessLogic.Services.ComputationServices.SignalNotificationStrategy
{
    public interface ISignalNotificationStrategyResolver
    {
        IComputationSignalNotificationStrategy Get(NotificationStrategyType notificationStrategyType);
    }

    /// <summary>
    /// Values are explicit and Muted is 0, so default(NotificationStrategyType) and an unset field
    /// both mean Muted.
    /// </summary>
    public enum NotificationStrategyType
    {
        Muted = 0,
        
        Task = 1,
        
        Generic = 2,
    }
}

using System.Threading.Tasks;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.WebTasks;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Handles notifications received from web tasks hosted in a gateway
/// </summary>
public interface IGatewayWebTasksNotificationsProcessingService
{
    /// <summary>
    /// Queues a notification sent by a gateway web task for later processing.
    /// </summary>
    Task EnqueueNotification(ExternalWebTaskExecutionNotificationEventData eventData);
}

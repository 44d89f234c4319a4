namespace Morph.Server.WebConsole.Hubs {
    /// <summary>
    /// SignalR notification group resolver for WebAutomation.
    /// </summary>
    public class WebAutomationNotificationsGroupResolver {
        /// <summary>
        /// Resolves group ID for CRUD event notifications.
        /// </summary>
        public List<string> ResolveForCrudEvents(string spaceName) {
            // Returned as a list so callers can target several groups through the multi-group
            // notification.
            return [
                NotificationHubGroups.SingleSpaceAllWebTasksEventsGroup(spaceName)
            ];
        }

        /// <summary>
        /// Resolves group ID for web execution event notifications.
        /// </summary>
        public List<string> ResolveForWebExecutionEvents(string spaceName) {
            return [
                NotificationHubGroups.SingleSpaceAllWebTasksEventsGroup(spaceName)
            ];
        }
    }
}

/*
 * Wraps one SignalR client call for later execution. A notification captures a target (one group,
 * a list of groups, or one connection), a delegate that calls a client method and the payload.
 * ExecuteAsync later picks the matching client proxy from a hub context and runs the delegate.
 * Through the non-generic base, notifications with different payload types can pass through one
 * consumer.
 */
using Microsoft.AspNetCore.SignalR;

namespace Morph.Server.WebConsole.Hubs {
    public abstract class SignalRNotification {
        public abstract Task ExecuteAsync(IHubContext<NotificationsHub, IClientMethodsContract> hubContext);
    }

    public class SignalRNotification<TData> : SignalRNotification {
        /// <summary>
        /// Decides which target field is read: Group and Connection use _targetId, Groups uses
        /// _targetIds.
        /// </summary>
        private readonly NotificationTargetType _targetType;
        private readonly string? _targetId;
        private readonly List<string>? _targetIds;
        private readonly Func<IClientMethodsContract, TData, Task> _invoker;
        private readonly TData _data;

        public SignalRNotification(string group, Func<IClientMethodsContract, TData, Task> invoker, TData data) {
            _targetType = NotificationTargetType.Group;
            _targetId = group ?? throw new ArgumentNullException(nameof(group));
            _invoker = invoker ?? throw new ArgumentNullException(nameof(invoker));
            // The payload is not checked and may be null.
            _data = data;
        }

        public SignalRNotification(List<string> groups, Func<IClientMethodsContract, TData, Task> invoker, TData data) {
            _targetType = NotificationTargetType.Groups;
            _targetIds = groups ?? throw new ArgumentNullException(nameof(groups));
            _invoker = invoker ?? throw new ArgumentNullException(nameof(invoker));
            _data = data;
        }

        /// <summary>
        /// Only NotificationTargetType.Connection is accepted here; any other type throws
        /// ArgumentException before fields are set.
        /// </summary>
        public SignalRNotification(NotificationTargetType targetType, string? connectionId, Func<IClientMethodsContract, TData, Task> invoker, TData data) {
            if (targetType != NotificationTargetType.Connection) {
                throw new ArgumentException("Use other constructors for group-based notifications", nameof(targetType));
            }
            _targetType = targetType;
            _targetId = connectionId ?? throw new ArgumentNullException(nameof(connectionId));
            _invoker = invoker ?? throw new ArgumentNullException(nameof(invoker));
            _data = data;
        }

        public override Task ExecuteAsync(IHubContext<NotificationsHub, IClientMethodsContract> hubContext) {
            // The null-forgiving reads are backed by the constructors, which always fill the field
            // that belongs to the stored type. Those three types are the only ones they set.
            IClientMethodsContract clients = _targetType switch {
                NotificationTargetType.Group => hubContext.Clients.Group(_targetId!),
                NotificationTargetType.Groups => hubContext.Clients.Groups(_targetIds!),
                NotificationTargetType.Connection => hubContext.Clients.Client(_targetId!),
                _ => throw new InvalidOperationException($"Unsupported target type: {_targetType}")
            };

            // The invoker's task is returned without awaiting, so its exceptions reach the caller
            // of ExecuteAsync.
            return _invoker(clients, _data);
        }
    }
}

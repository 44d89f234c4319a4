using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// Names the executor the trigger host runs for one trigger of a space (an F# record of the space and the trigger's
    /// id). Its text, which travels between the server and the trigger host, is the hook id, the owner and the space:
    /// "hookId:taskId:space" for a task's trigger, "hookId:service:space" for a trigger of the server's own services.
    /// </summary>
    [Serializable]
    public sealed class TriggerExecutorInstanceKey : IEquatable<TriggerExecutorInstanceKey>
    {
        private const string ServiceOwner = "service";

        public TriggerExecutorInstanceKey(string spaceNameNormalized, CompositeTriggerSourceId triggerHookId)
        {
            this.SpaceNameNormalized = spaceNameNormalized ?? throw new ArgumentNullException(nameof(spaceNameNormalized));
            this.TriggerHookId = triggerHookId ?? throw new ArgumentNullException(nameof(triggerHookId));
        }

        public string SpaceNameNormalized { get; }

        public CompositeTriggerSourceId TriggerHookId { get; }

        public static TriggerExecutorInstanceKey FromString(string value)
        {
            string[] parts = value?.Split(':', 3) ?? Array.Empty<string>();
            if (parts.Length != 3 || !Guid.TryParse(parts[0], out var hookId))
            {
                throw new FormatException($"'{value}' is not a trigger executor instance key");
            }

            TriggerOwner owner;
            if (string.Equals(parts[1], ServiceOwner, StringComparison.Ordinal))
            {
                owner = TriggerOwner.Service;
            }
            else if (Guid.TryParse(parts[1], out var taskId))
            {
                owner = TriggerOwner.NewJob(taskId);
            }
            else
            {
                throw new FormatException($"'{value}' is not a trigger executor instance key");
            }

            return new TriggerExecutorInstanceKey(parts[2], new CompositeTriggerSourceId(hookId, owner));
        }

        public string AsString() =>
            this.TriggerHookId.HookId.ToString("D") + ":"
            + (this.TriggerHookId.TriggerOwner is TriggerOwner.Job job ? job.Item.ToString("D") : ServiceOwner)
            + ":" + this.SpaceNameNormalized;

        public bool Equals(TriggerExecutorInstanceKey other) =>
            other is not null && string.Equals(this.SpaceNameNormalized, other.SpaceNameNormalized, StringComparison.Ordinal) && Equals(this.TriggerHookId, other.TriggerHookId);

        public override bool Equals(object obj) => this.Equals(obj as TriggerExecutorInstanceKey);

        public override int GetHashCode() => HashCode.Combine(this.SpaceNameNormalized, this.TriggerHookId);

        public override string ToString() => this.AsString();
    }
}

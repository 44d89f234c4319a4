using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Who a trigger belongs to: a task (by its id) or the server's own services.
    /// </summary>
    [Serializable]
    public abstract class TriggerOwner : IEquatable<TriggerOwner>
    {
        public static class Tags
        {
            public const int Job = 0;
            public const int Service = 1;
        }

        private static readonly TriggerOwner _unique_Service = new _Service();

        private TriggerOwner()
        {
        }

        public abstract int Tag { get; }

        public static TriggerOwner NewJob(Guid item) => new Job(item);

        public static TriggerOwner Service => _unique_Service;

        public bool IsJob => this.Tag == Tags.Job;

        public bool IsService => this.Tag == Tags.Service;

        public bool Equals(TriggerOwner other) =>
            other is not null && other.Tag == this.Tag && (this is not Job j || j.Item == ((Job)other).Item);

        public override bool Equals(object obj) => this.Equals(obj as TriggerOwner);

        public override int GetHashCode() => this is Job j ? j.Item.GetHashCode() : this.Tag;

        [Serializable]
        public sealed class Job : TriggerOwner
        {
            internal Job(Guid item) { this.Item = item; }
            public override int Tag => Tags.Job;
            public Guid Item { get; }
        }

        [Serializable]
        public sealed class _Service : TriggerOwner
        {
            public override int Tag => Tags.Service;
        }
    }

    /// <summary>
    /// Identifies one trigger (its hook id) together with its owner.
    /// </summary>
    [Serializable]
    public sealed class CompositeTriggerSourceId : IEquatable<CompositeTriggerSourceId>
    {
        public CompositeTriggerSourceId(Guid hookId, TriggerOwner triggerOwner)
        {
            this._hookId = hookId;
            this.TriggerOwner = triggerOwner;
        }

        internal readonly Guid _hookId;

        public Guid HookId => this._hookId;

        public TriggerOwner TriggerOwner { get; }

        public static CompositeTriggerSourceId GenerateNew(TriggerOwner owner) => new CompositeTriggerSourceId(Guid.NewGuid(), owner);

        /// <summary>The id of a task's trigger from the text of its hook id.</summary>
        public static CompositeTriggerSourceId Compose(string hookId, Guid taskId) => new CompositeTriggerSourceId(Guid.Parse(hookId), TriggerOwner.NewJob(taskId));

        public bool Equals(CompositeTriggerSourceId other) => other is not null && other._hookId == this._hookId && Equals(other.TriggerOwner, this.TriggerOwner);

        public override bool Equals(object obj) => this.Equals(obj as CompositeTriggerSourceId);

        public override int GetHashCode() => this._hookId.GetHashCode();

        public override string ToString() => this._hookId.ToString();

        /// <summary>The hook id as the API names the trigger (the form <see cref="Compose"/> reads back).</summary>
        public string AsString() => this._hookId.ToString("D");
    }
}

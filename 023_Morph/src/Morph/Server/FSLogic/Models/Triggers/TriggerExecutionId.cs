using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// The id of one run of a trigger's executor (an F# single-case union over its text), as it travels between the
    /// server and the trigger host.
    /// </summary>
    [Serializable]
    public sealed class TriggerExecutionId : IEquatable<TriggerExecutionId>
    {
        private TriggerExecutionId(string item)
        {
            this.Item = item;
        }

        public string Item { get; }

        public static TriggerExecutionId FromString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("Trigger execution id can't be empty", nameof(value));
            }

            return new TriggerExecutionId(value);
        }

        public string AsString() => this.Item;

        public bool Equals(TriggerExecutionId other) => other is not null && string.Equals(this.Item, other.Item, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as TriggerExecutionId);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(this.Item);

        public override string ToString() => this.Item;
    }
}

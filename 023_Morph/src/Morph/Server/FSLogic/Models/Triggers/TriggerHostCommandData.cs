using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// The id of one command sent to the trigger host (an F# single-case union over a Guid).
    /// </summary>
    [Serializable]
    public sealed class TriggerCommandId : IEquatable<TriggerCommandId>
    {
        private TriggerCommandId(Guid item)
        {
            this.Item = item;
        }

        public Guid Item { get; }

        public static TriggerCommandId NewTriggerCommandId(Guid item) => new TriggerCommandId(item);

        public static TriggerCommandId FromString(string value) => new TriggerCommandId(Guid.Parse(value));

        public string AsString() => this.Item.ToString("D");

        public bool Equals(TriggerCommandId other) => other is not null && this.Item == other.Item;

        public override bool Equals(object obj) => this.Equals(obj as TriggerCommandId);

        public override int GetHashCode() => this.Item.GetHashCode();
    }

    /// <summary>
    /// A command for the trigger host with its id (an F# record).
    /// </summary>
    [Serializable]
    public sealed class TriggerHostCommandData
    {
        public TriggerHostCommandData(TriggerCommandId commandId, TriggerHostCommand command)
        {
            this.CommandId = commandId;
            this.Command = command;
        }

        public TriggerCommandId CommandId { get; }

        public TriggerHostCommand Command { get; }
    }
}

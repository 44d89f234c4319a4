using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The name of a shared connector of a space (an F# single-case union over its text), as triggers name the
    /// connector they poll with; the repository finds the connector by this text.
    /// </summary>
    [Serializable]
    public sealed class ConnectorName : IEquatable<ConnectorName>
    {
        private ConnectorName(string item)
        {
            this.Item = item;
        }

        public string Item { get; }

        public static ConnectorName FromString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("Connector name can't be empty", nameof(value));
            }

            return new ConnectorName(value);
        }

        public string AsString() => this.Item;

        public bool Equals(ConnectorName other) => other is not null && string.Equals(this.Item, other.Item, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as ConnectorName);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(this.Item);

        public override string ToString() => this.Item;
    }
}

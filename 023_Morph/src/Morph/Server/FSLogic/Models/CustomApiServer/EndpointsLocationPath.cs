using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// The folder that holds an API environment's endpoint configurations.
    /// </summary>
    [Serializable]
    public sealed class EndpointsLocationPath : IEquatable<EndpointsLocationPath>
    {
        internal readonly string value;

        private EndpointsLocationPath(string value)
        {
            this.value = value;
        }

        public static EndpointsLocationPath NewEndpointsLocationPath(string value) => new EndpointsLocationPath(value);

        public string AsString() => this.value;

        public bool Equals(EndpointsLocationPath other) => other is not null && string.Equals(other.value, this.value, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as EndpointsLocationPath);

        public override int GetHashCode() => this.value == null ? 0 : StringComparer.Ordinal.GetHashCode(this.value);

        public override string ToString() => this.value;
    }
}

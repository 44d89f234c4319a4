using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The id a client gives to tie a computation to the request that caused it; None when it gave
    /// none. Equality follows the case and the id, as the F# union gives it.
    /// </summary>
    [Serializable]
    public abstract class CausalityId : IEquatable<CausalityId>
    {
        private static readonly CausalityId _unique_None = new _None();

        private CausalityId()
        {
        }

        public static CausalityId None => _unique_None;

        public static CausalityId NewCausalityId(string item) => new Id(item ?? throw new ArgumentNullException(nameof(item)));

        public bool IsNone => this is _None;

        public bool IsCausalityId => this is Id;

        /// <summary>None for a null or blank text, the id otherwise.</summary>
        public static CausalityId FromString(string value)
            => string.IsNullOrWhiteSpace(value) ? None : NewCausalityId(value);

        /// <summary>The id; null for None.</summary>
        public string AsString() => this is Id id ? id.Item : null;

        public bool Equals(CausalityId other)
            => other != null && other.IsNone == IsNone && string.Equals(AsString(), other.AsString(), StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is CausalityId other && Equals(other);

        public override int GetHashCode() => IsNone ? 0 : StringComparer.Ordinal.GetHashCode(AsString());

        public override string ToString() => IsNone ? "None" : AsString();

        [Serializable]
        private sealed class _None : CausalityId
        {
        }

        [Serializable]
        public sealed class Id : CausalityId
        {
            internal Id(string item)
            {
                Item = item;
            }

            public string Item { get; }
        }
    }

    /// <summary>
    /// Carries the causality id of the request behind it and a logical clock that grows with each
    /// change, so clients can order the updates they receive.
    /// </summary>
    public interface IHasCausalityId
    {
        CausalityId CausalityId { get; }

        long LogicalClock { get; }
    }
}

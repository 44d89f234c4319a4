using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The file upload a computation consumes, or NotSet. Equality follows the case and the id, as
    /// the F# union gives it.
    /// </summary>
    [Serializable]
    public abstract class UploadContextId : IEquatable<UploadContextId>
    {
        private static readonly UploadContextId _unique_NotSet = new _NotSet();

        private UploadContextId()
        {
        }

        public static UploadContextId NotSet => _unique_NotSet;

        public static UploadContextId NewUploadContextId(string item)
            => new Id(item ?? throw new ArgumentNullException(nameof(item)));

        public bool IsNotSet => this is _NotSet;

        public bool IsUploadContextId => this is Id;

        /// <summary>NotSet for a null or blank text, the id otherwise.</summary>
        public static UploadContextId FromString(string value)
            => string.IsNullOrWhiteSpace(value) ? NotSet : NewUploadContextId(value);

        /// <summary>The id; null for NotSet.</summary>
        public string AsNullableString() => this is Id id ? id.Item : null;

        public bool Equals(UploadContextId other)
            => other != null && other.IsNotSet == IsNotSet && string.Equals(AsNullableString(), other.AsNullableString(), StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is UploadContextId other && Equals(other);

        public override int GetHashCode() => IsNotSet ? 0 : StringComparer.Ordinal.GetHashCode(AsNullableString());

        public override string ToString() => IsNotSet ? "NotSet" : AsNullableString();

        [Serializable]
        private sealed class _NotSet : UploadContextId
        {
        }

        [Serializable]
        public sealed class Id : UploadContextId
        {
            internal Id(string item)
            {
                Item = item;
            }

            public string Item { get; }
        }
    }
}

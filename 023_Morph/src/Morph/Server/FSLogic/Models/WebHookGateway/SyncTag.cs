using System;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// The version tag (etag) the webhook gateway gave an item when it was last synced (an F# single-case union over
    /// its text).
    /// </summary>
    [Serializable]
    public sealed class SyncTag : IEquatable<SyncTag>
    {
        private SyncTag(string item)
        {
            this.Item = item;
        }

        public string Item { get; }

        public static SyncTag FromString(string value) => new SyncTag(value ?? throw new ArgumentNullException(nameof(value)));

        public string AsString() => this.Item;

        public bool Equals(SyncTag other) => other is not null && string.Equals(this.Item, other.Item, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as SyncTag);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(this.Item);

        public override string ToString() => this.Item;
    }
}

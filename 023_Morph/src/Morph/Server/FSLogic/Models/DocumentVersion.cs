using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The version stamp of a stored document (an F# single-case union); every save gets a new one, so
    /// a writer can tell whether the document changed since it read it.
    /// </summary>
    [Serializable]
    public sealed class DocumentVersion : IEquatable<DocumentVersion>
    {
        private DocumentVersion(string item)
        {
            this.Item = item;
        }

        public string Item { get; }

        /// <summary>The stamp under the name the repositories read it.</summary>
        internal string _id => this.Item;

        public static DocumentVersion NewDocumentVersion(string item) => new DocumentVersion(item);

        public static DocumentVersion FromString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("Document version can't be empty", nameof(value));
            }

            return new DocumentVersion(value);
        }

        public static DocumentVersion GenerateNew() => new DocumentVersion(IdNotationGenerator.GenerateId(IdNotationConstants.document_version_id));

        public string AsString() => this.Item;

        public bool Equals(DocumentVersion other) => other is not null && string.Equals(this.Item, other.Item, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as DocumentVersion);

        public override int GetHashCode() => this.Item == null ? 0 : StringComparer.Ordinal.GetHashCode(this.Item);

        public override string ToString() => this.Item;
    }
}

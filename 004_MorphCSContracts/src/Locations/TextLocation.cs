using System;

namespace Morph.CSContracts.Locations
{
    /// <summary>
    /// A location described by text only; it leads to no place in a project.
    /// </summary>
    public sealed class TextLocation : Location, IEquatable<TextLocation>
    {
        private readonly string description;

        public TextLocation() : this(string.Empty)
        {
        }

        public TextLocation(string description)
        {
            this.description = description ?? string.Empty;
        }

        public override string Description => description;

        public bool Equals(TextLocation other) => other != null && description == other.description;

        public override bool Equals(object obj) => Equals(obj as TextLocation);

        public override int GetHashCode() => description.GetHashCode();
    }
}

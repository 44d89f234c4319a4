using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// A group as an identity provider reports it: the provider, the group's object id there, its
    /// display name and its fully qualified name.
    /// </summary>
    [Serializable]
    public sealed class IdPExtGroup : IEquatable<IdPExtGroup>
    {
        internal readonly IdPIdDefinition idPDefinition;
        internal readonly StrictIdPObjectId groupObjectId;
        internal readonly string displayName;
        internal readonly string fullyQualifiedName;

        public IdPExtGroup(IdPIdDefinition idPDefinition, StrictIdPObjectId groupObjectId, string displayName, string fullyQualifiedName)
        {
            this.idPDefinition = idPDefinition;
            this.groupObjectId = groupObjectId;
            this.displayName = displayName;
            this.fullyQualifiedName = fullyQualifiedName;
        }

        public IdPIdDefinition IdPDefinition => this.idPDefinition;

        public StrictIdPObjectId GroupObjectId => this.groupObjectId;

        public string DisplayName => this.displayName;

        public string FullyQualifiedName => this.fullyQualifiedName;

        public bool Equals(IdPExtGroup other) =>
            other is not null && Equals(this.idPDefinition, other.idPDefinition) && Equals(this.groupObjectId, other.groupObjectId)
            && string.Equals(this.displayName, other.displayName) && string.Equals(this.fullyQualifiedName, other.fullyQualifiedName);

        public override bool Equals(object obj) => this.Equals(obj as IdPExtGroup);

        public override int GetHashCode() => HashCode.Combine(this.idPDefinition, this.groupObjectId, this.displayName, this.fullyQualifiedName);
    }
}

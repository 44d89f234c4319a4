using System;

namespace Morph.Server.FSLogic.Models.UserPermissions
{
    /// <summary>
    /// The outcome of a stored row's signature check: Verified | Illegal.
    /// </summary>
    [Serializable]
    public sealed class EntityState : IEquatable<EntityState>, System.Collections.IStructuralEquatable
    {
        public static class Tags
        {
            public const int Verified = 0;
            public const int Illegal = 1;
        }

        private static readonly EntityState _unique_Verified = new EntityState(Tags.Verified);
        private static readonly EntityState _unique_Illegal = new EntityState(Tags.Illegal);

        private EntityState(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static EntityState Verified => _unique_Verified;

        public static EntityState Illegal => _unique_Illegal;

        public bool IsVerified => this.Tag == Tags.Verified;

        public bool IsIllegal => this.Tag == Tags.Illegal;

        /// <summary>True when the row's signature matched.</summary>
        public bool IsSignatureValid() => this.IsVerified;

        public bool Equals(EntityState other) => other is not null && other.Tag == this.Tag;

        public override bool Equals(object obj) => this.Equals(obj as EntityState);

        public bool Equals(object obj, System.Collections.IEqualityComparer comparer) => this.Equals(obj as EntityState);

        public override int GetHashCode() => this.Tag;

        public int GetHashCode(System.Collections.IEqualityComparer comparer) => this.Tag;

        public override string ToString() => this.IsVerified ? "Verified" : "Illegal";
    }
}

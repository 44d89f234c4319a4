using System;
using System.Collections;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The live state of the user account an owner reference points to:
    /// Active | Disabled | Deleted | Missing (the account was not found when the owner was resolved).
    /// </summary>
    [Serializable]
    public sealed class OwnerUserState : IEquatable<OwnerUserState>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int Active = 0;
            public const int Disabled = 1;
            public const int Deleted = 2;
            public const int Missing = 3;
        }

        internal readonly int _tag;

        private static readonly OwnerUserState _unique_Active = new OwnerUserState(Tags.Active);
        private static readonly OwnerUserState _unique_Disabled = new OwnerUserState(Tags.Disabled);
        private static readonly OwnerUserState _unique_Deleted = new OwnerUserState(Tags.Deleted);
        private static readonly OwnerUserState _unique_Missing = new OwnerUserState(Tags.Missing);

        private OwnerUserState(int tag)
        {
            this._tag = tag;
        }

        public int Tag => this._tag;

        public static OwnerUserState Active => _unique_Active;

        public static OwnerUserState Disabled => _unique_Disabled;

        public static OwnerUserState Deleted => _unique_Deleted;

        public static OwnerUserState Missing => _unique_Missing;

        public bool IsActive => this._tag == Tags.Active;

        public bool IsDisabled => this._tag == Tags.Disabled;

        public bool IsDeleted => this._tag == Tags.Deleted;

        public bool IsMissing => this._tag == Tags.Missing;

        /// <summary>The state as it is shown: an account that can't be found is shown as deleted.</summary>
        public OwnerUserState Presented => this.IsMissing ? Deleted : this;

        public bool Equals(OwnerUserState other) => other is not null && other._tag == this._tag;

        public override bool Equals(object obj) => this.Equals(obj as OwnerUserState);

        public bool Equals(object obj, IEqualityComparer comparer) => this.Equals(obj as OwnerUserState);

        public override int GetHashCode() => this._tag;

        public int GetHashCode(IEqualityComparer comparer) => this._tag;

        public override string ToString() => this._tag switch
        {
            Tags.Active => "Active",
            Tags.Disabled => "Disabled",
            Tags.Deleted => "Deleted",
            _ => "Missing",
        };
    }

    /// <summary>
    /// An owner reference together with the live state of the account it points to.
    /// </summary>
    [Serializable]
    public sealed class OwnerView : IEquatable<OwnerView>
    {
        internal readonly OwnerRef owner;
        internal readonly OwnerUserState state;

        public OwnerView(OwnerRef owner, OwnerUserState state)
        {
            this.owner = owner;
            this.state = state;
        }

        public OwnerRef Owner => this.owner;

        public OwnerUserState State => this.state;

        public bool Equals(OwnerView other) => other is not null && Equals(this.owner, other.owner) && Equals(this.state, other.state);

        public override bool Equals(object obj) => this.Equals(obj as OwnerView);

        public override int GetHashCode() => HashCode.Combine(this.owner, this.state);
    }
}

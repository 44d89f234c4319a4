using System;
using System.Collections;

namespace Morph.Server.FSLogic.Models.UserPermissions
{
    /// <summary>
    /// The kind of a user account: Regular | System | Anonymous | PwdSpaceLegacy (the shared account of password-protected spaces).
    /// </summary>
    [Serializable]
    public sealed class UserKind : IEquatable<UserKind>, IStructuralEquatable, IComparable<UserKind>, IComparable, IStructuralComparable
    {
        public static class Tags
        {
            public const int Regular = 0;
            public const int System = 1;
            public const int Anonymous = 2;
            public const int PwdSpaceLegacy = 3;
        }

        internal readonly int _tag;

        private static readonly UserKind _unique_Regular = new UserKind(Tags.Regular);
        private static readonly UserKind _unique_System = new UserKind(Tags.System);
        private static readonly UserKind _unique_Anonymous = new UserKind(Tags.Anonymous);
        private static readonly UserKind _unique_PwdSpaceLegacy = new UserKind(Tags.PwdSpaceLegacy);

        private UserKind(int tag)
        {
            this._tag = tag;
        }

        public int Tag => this._tag;

        public static UserKind Regular => _unique_Regular;

        public bool IsRegular => this._tag == Tags.Regular;

        public static UserKind System => _unique_System;

        public bool IsSystem => this._tag == Tags.System;

        public static UserKind Anonymous => _unique_Anonymous;

        public bool IsAnonymous => this._tag == Tags.Anonymous;

        public static UserKind PwdSpaceLegacy => _unique_PwdSpaceLegacy;

        public bool IsPwdSpaceLegacy => this._tag == Tags.PwdSpaceLegacy;


        public bool Equals(UserKind other) => other is not null && other._tag == this._tag;

        public override bool Equals(object obj) => this.Equals(obj as UserKind);

        public bool Equals(object obj, IEqualityComparer comparer) => this.Equals(obj as UserKind);

        public override int GetHashCode() => this._tag;

        public int GetHashCode(IEqualityComparer comparer) => this._tag;

        public int CompareTo(UserKind other) => other is null ? 1 : this._tag.CompareTo(other._tag);

        public int CompareTo(object obj) => this.CompareTo(obj as UserKind);

        public int CompareTo(object obj, IComparer comparer) => this.CompareTo(obj as UserKind);

        public override string ToString() => new[] { "Regular", "System", "Anonymous", "PwdSpaceLegacy" }[this._tag];
    }
}

using System;
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Models
{
    // The identifiers of the identity model: F# single-value records ({ _id: string }) with the
    // static members their callers use; new ids take the notations of App.Connectors.IdNotationRegistry.
    // Structural equality and comparison by the id text, as F# gives them.

    /// <summary>
    /// Identifies a user account; new ids are "usr_" followed by 32 hex digits.
    /// </summary>
    [Serializable]
    public sealed class UserId : IEquatable<UserId>, IComparable<UserId>, IComparable, System.Collections.IStructuralEquatable, System.Collections.IStructuralComparable
    {
        public UserId(string _id)
        {
            this._id = _id;
        }

        public string _id { get; }

        public static UserId FromString(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("UserId can't be empty", nameof(id));
            }

            return new UserId(id);
        }

        public static UserId FromStringOrNull(string id) => string.IsNullOrWhiteSpace(id) ? null : new UserId(id);

        public static UserId GenerateNew() => new UserId("usr_" + Guid.NewGuid().ToString("N"));

        public string AsString() => this._id;

        public bool Equals(UserId other) => other is not null && string.Equals(this._id, other._id, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as UserId);

        public override int GetHashCode() => this._id == null ? 0 : StringComparer.Ordinal.GetHashCode(this._id);

        public int CompareTo(UserId other) => other is null ? 1 : string.CompareOrdinal(this._id, other._id);

        public int CompareTo(object obj) => this.CompareTo(obj as UserId);

        public int CompareTo(object obj, System.Collections.IComparer comparer) => this.CompareTo(obj as UserId);

        public bool Equals(object obj, System.Collections.IEqualityComparer comparer) => this.Equals(obj as UserId);

        public int GetHashCode(System.Collections.IEqualityComparer comparer) => this.GetHashCode();

        public override string ToString() => this._id;
    }

    /// <summary>
    /// Identifies a user group; new ids are "ugp_" followed by 32 hex digits.
    /// </summary>
    [Serializable]
    public sealed class UserGroupId : IEquatable<UserGroupId>, IComparable<UserGroupId>, IComparable, System.Collections.IStructuralEquatable, System.Collections.IStructuralComparable
    {
        public UserGroupId(string _id)
        {
            this._id = _id;
        }

        public string _id { get; }

        public static UserGroupId FromString(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("UserGroupId can't be empty", nameof(id));
            }

            return new UserGroupId(id);
        }

        public static UserGroupId FromStringOrNull(string id) => string.IsNullOrWhiteSpace(id) ? null : new UserGroupId(id);

        public static UserGroupId GenerateNew() => new UserGroupId("ugp_" + Guid.NewGuid().ToString("N"));

        public string AsString() => this._id;

        public bool Equals(UserGroupId other) => other is not null && string.Equals(this._id, other._id, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as UserGroupId);

        public override int GetHashCode() => this._id == null ? 0 : StringComparer.Ordinal.GetHashCode(this._id);

        public int CompareTo(UserGroupId other) => other is null ? 1 : string.CompareOrdinal(this._id, other._id);

        public int CompareTo(object obj) => this.CompareTo(obj as UserGroupId);

        public int CompareTo(object obj, System.Collections.IComparer comparer) => this.CompareTo(obj as UserGroupId);

        public bool Equals(object obj, System.Collections.IEqualityComparer comparer) => this.Equals(obj as UserGroupId);

        public int GetHashCode(System.Collections.IEqualityComparer comparer) => this.GetHashCode();

        public override string ToString() => this._id;
    }

    /// <summary>
    /// Identifies a role; new ids are "rl_" followed by 32 hex digits.
    /// </summary>
    [Serializable]
    public sealed class RoleId : IEquatable<RoleId>, IComparable<RoleId>, IComparable, System.Collections.IStructuralEquatable, System.Collections.IStructuralComparable
    {
        public RoleId(string _id)
        {
            this._id = _id;
        }

        public string _id { get; }

        public static RoleId FromString(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("RoleId can't be empty", nameof(id));
            }

            return new RoleId(id);
        }

        public static RoleId FromStringOrNull(string id) => string.IsNullOrWhiteSpace(id) ? null : new RoleId(id);

        public static RoleId GenerateNew() => new RoleId("rl_" + Guid.NewGuid().ToString("N"));

        public string AsString() => this._id;

        public bool Equals(RoleId other) => other is not null && string.Equals(this._id, other._id, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as RoleId);

        public override int GetHashCode() => this._id == null ? 0 : StringComparer.Ordinal.GetHashCode(this._id);

        public int CompareTo(RoleId other) => other is null ? 1 : string.CompareOrdinal(this._id, other._id);

        public int CompareTo(object obj) => this.CompareTo(obj as RoleId);

        public int CompareTo(object obj, System.Collections.IComparer comparer) => this.CompareTo(obj as RoleId);

        public bool Equals(object obj, System.Collections.IEqualityComparer comparer) => this.Equals(obj as RoleId);

        public int GetHashCode(System.Collections.IEqualityComparer comparer) => this.GetHashCode();

        public override string ToString() => this._id;
    }

    /// <summary>
    /// Identifies one assignment of a role to a user or group; new ids are "rla_" followed by 32 hex digits.
    /// </summary>
    [Serializable]
    public sealed class RoleAssignmentId : IEquatable<RoleAssignmentId>, IComparable<RoleAssignmentId>, IComparable, System.Collections.IStructuralEquatable, System.Collections.IStructuralComparable
    {
        public RoleAssignmentId(string _id)
        {
            this._id = _id;
        }

        public string _id { get; }

        public static RoleAssignmentId FromString(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("RoleAssignmentId can't be empty", nameof(id));
            }

            return new RoleAssignmentId(id);
        }

        public static RoleAssignmentId FromStringOrNull(string id) => string.IsNullOrWhiteSpace(id) ? null : new RoleAssignmentId(id);

        public static RoleAssignmentId GenerateNew() => new RoleAssignmentId("rla_" + Guid.NewGuid().ToString("N"));

        public string AsString() => this._id;

        public bool Equals(RoleAssignmentId other) => other is not null && string.Equals(this._id, other._id, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as RoleAssignmentId);

        public override int GetHashCode() => this._id == null ? 0 : StringComparer.Ordinal.GetHashCode(this._id);

        public int CompareTo(RoleAssignmentId other) => other is null ? 1 : string.CompareOrdinal(this._id, other._id);

        public int CompareTo(object obj) => this.CompareTo(obj as RoleAssignmentId);

        public int CompareTo(object obj, System.Collections.IComparer comparer) => this.CompareTo(obj as RoleAssignmentId);

        public bool Equals(object obj, System.Collections.IEqualityComparer comparer) => this.Equals(obj as RoleAssignmentId);

        public int GetHashCode(System.Collections.IEqualityComparer comparer) => this.GetHashCode();

        public override string ToString() => this._id;
    }

    /// <summary>
    /// Identifies an identity provider (internal, AD seamless, OpenID, Entra ...); new ids are "idp_" followed by 32 hex digits.
    /// </summary>
    [Serializable]
    public sealed class IdPId : IEquatable<IdPId>, IComparable<IdPId>, IComparable, System.Collections.IStructuralEquatable, System.Collections.IStructuralComparable
    {
        public IdPId(string _id)
        {
            this._id = _id;
        }

        public string _id { get; }

        public static IdPId FromString(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("IdPId can't be empty", nameof(id));
            }

            return new IdPId(id);
        }

        public static IdPId FromStringOrNull(string id) => string.IsNullOrWhiteSpace(id) ? null : new IdPId(id);

        public static IdPId GenerateNew() => new IdPId("idp_" + Guid.NewGuid().ToString("N"));

        public string AsString() => this._id;

        /// <summary>Writes the id as the "IdPId" attribute of the credentials element.</summary>
        public void ToXml(XElement xElement)
        {
            xElement.Add(new XAttribute("IdPId", this._id));
        }

        /// <summary>Reads the id written by <see cref="ToXml"/>.</summary>
        public static IdPId FromXml(XElement xElement)
        {
            var attribute = xElement.Attribute("IdPId");
            if (attribute == null)
            {
                throw new InvalidOperationException("IdPId attribute is missing in xml.");
            }

            return FromString(attribute.Value);
        }

        public bool Equals(IdPId other) => other is not null && string.Equals(this._id, other._id, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as IdPId);

        public override int GetHashCode() => this._id == null ? 0 : StringComparer.Ordinal.GetHashCode(this._id);

        public int CompareTo(IdPId other) => other is null ? 1 : string.CompareOrdinal(this._id, other._id);

        public int CompareTo(object obj) => this.CompareTo(obj as IdPId);

        public int CompareTo(object obj, System.Collections.IComparer comparer) => this.CompareTo(obj as IdPId);

        public bool Equals(object obj, System.Collections.IEqualityComparer comparer) => this.Equals(obj as IdPId);

        public int GetHashCode(System.Collections.IEqualityComparer comparer) => this.GetHashCode();

        public override string ToString() => this._id;
    }

    /// <summary>
    /// Identifies a signed-in user session; new ids are "uses_" followed by 32 hex digits.
    /// </summary>
    [Serializable]
    public sealed class UserSessionId : IEquatable<UserSessionId>, IComparable<UserSessionId>, IComparable, System.Collections.IStructuralEquatable, System.Collections.IStructuralComparable
    {
        public UserSessionId(string _id)
        {
            this._id = _id;
        }

        public string _id { get; }

        public static UserSessionId FromString(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("UserSessionId can't be empty", nameof(id));
            }

            return new UserSessionId(id);
        }

        public static UserSessionId FromStringOrNull(string id) => string.IsNullOrWhiteSpace(id) ? null : new UserSessionId(id);

        public static UserSessionId GenerateNew() => new UserSessionId("uses_" + Guid.NewGuid().ToString("N"));

        public string AsString() => this._id;

        public bool Equals(UserSessionId other) => other is not null && string.Equals(this._id, other._id, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as UserSessionId);

        public override int GetHashCode() => this._id == null ? 0 : StringComparer.Ordinal.GetHashCode(this._id);

        public int CompareTo(UserSessionId other) => other is null ? 1 : string.CompareOrdinal(this._id, other._id);

        public int CompareTo(object obj) => this.CompareTo(obj as UserSessionId);

        public int CompareTo(object obj, System.Collections.IComparer comparer) => this.CompareTo(obj as UserSessionId);

        public bool Equals(object obj, System.Collections.IEqualityComparer comparer) => this.Equals(obj as UserSessionId);

        public int GetHashCode(System.Collections.IEqualityComparer comparer) => this.GetHashCode();

        public override string ToString() => this._id;
    }

    /// <summary>
    /// Identifies one login (identity provider account) of a user; new ids are "ulgn_" followed by 32 hex digits.
    /// </summary>
    [Serializable]
    public sealed class UserLoginId : IEquatable<UserLoginId>, IComparable<UserLoginId>, IComparable, System.Collections.IStructuralEquatable, System.Collections.IStructuralComparable
    {
        public UserLoginId(string _id)
        {
            this._id = _id;
        }

        public string _id { get; }

        public static UserLoginId FromString(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("UserLoginId can't be empty", nameof(id));
            }

            return new UserLoginId(id);
        }

        public static UserLoginId FromStringOrNull(string id) => string.IsNullOrWhiteSpace(id) ? null : new UserLoginId(id);

        public static UserLoginId GenerateNew() => new UserLoginId("ulgn_" + Guid.NewGuid().ToString("N"));

        public string AsString() => this._id;

        public bool Equals(UserLoginId other) => other is not null && string.Equals(this._id, other._id, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as UserLoginId);

        public override int GetHashCode() => this._id == null ? 0 : StringComparer.Ordinal.GetHashCode(this._id);

        public int CompareTo(UserLoginId other) => other is null ? 1 : string.CompareOrdinal(this._id, other._id);

        public int CompareTo(object obj) => this.CompareTo(obj as UserLoginId);

        public int CompareTo(object obj, System.Collections.IComparer comparer) => this.CompareTo(obj as UserLoginId);

        public bool Equals(object obj, System.Collections.IEqualityComparer comparer) => this.Equals(obj as UserLoginId);

        public int GetHashCode(System.Collections.IEqualityComparer comparer) => this.GetHashCode();

        public override string ToString() => this._id;
    }

}

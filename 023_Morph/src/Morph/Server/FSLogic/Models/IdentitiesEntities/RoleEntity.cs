using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.Models.IdentitiesEntities
{
    /// <summary>
    /// What a role applies to: Space of string (the space the role is defined in). Stored as the Scope
    /// and ResourceId columns ("Space" and the space name).
    /// </summary>
    [Serializable]
    public sealed class RoleScope : IEquatable<RoleScope>
    {
        public static class Tags
        {
            public const int Space = 0;
        }

        private RoleScope(string item)
        {
            this.Item = item;
        }

        public int Tag => Tags.Space;

        public bool IsSpace => true;

        /// <summary>The space name.</summary>
        public string Item { get; }

        public static RoleScope NewSpace(string spaceName) => new RoleScope(spaceName);

        public static RoleScope ForSpace(string spaceName) => NewSpace(spaceName);

        public static RoleScope FromDbString(string scope, string resourceId) =>
            scope switch
            {
                "Space" => NewSpace(resourceId),
                _ => throw new FormatException("Unknown RoleScope " + scope),
            };

        public string ScopeDbString() => "Space";

        public string ResourceIdDbString() => this.Item;

        public bool Equals(RoleScope other) => other is not null && string.Equals(other.Item, this.Item, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as RoleScope);

        public override int GetHashCode() => this.Item == null ? 0 : StringComparer.Ordinal.GetHashCode(this.Item);

        public override string ToString() => "Space " + this.Item;
    }

    /// <summary>
    /// Who a role is assigned to: User of UserId | Group of UserGroupId. Stored as the AssignmentKind
    /// column ("User" or "Group") beside the UserId and GroupId columns.
    /// </summary>
    [Serializable]
    public abstract class RoleIdentity : IEquatable<RoleIdentity>
    {
        public static class Tags
        {
            public const int User = 0;
            public const int Group = 1;
        }

        public abstract int Tag { get; }

        public bool IsUser => this.Tag == Tags.User;

        public bool IsGroup => this.Tag == Tags.Group;

        public static RoleIdentity NewUser(UserId item) => new User(item);

        public static RoleIdentity NewGroup(UserGroupId item) => new Group(item);

        public static RoleIdentity FromDbString(string assignmentKind, FSharpOption<string> userId, FSharpOption<string> groupId) =>
            assignmentKind switch
            {
                "User" when userId != null => NewUser(UserId.FromString(userId.Value)),
                "Group" when groupId != null => NewGroup(UserGroupId.FromString(groupId.Value)),
                _ => throw new FormatException("Unknown RoleIdentity " + assignmentKind),
            };

        public abstract string AsDbString();

        [Serializable]
        public sealed class User : RoleIdentity
        {
            internal User(UserId item) => this.Item = item;

            public UserId Item { get; }

            public override int Tag => Tags.User;

            public override string AsDbString() => "User";
        }

        [Serializable]
        public sealed class Group : RoleIdentity
        {
            internal Group(UserGroupId item) => this.Item = item;

            public UserGroupId Item { get; }

            public override int Tag => Tags.Group;

            public override string AsDbString() => "Group";
        }

        public bool Equals(RoleIdentity other) =>
            other is not null && other.Tag == this.Tag
            && (this is User u ? u.Item.Equals(((User)other).Item) : ((Group)this).Item.Equals(((Group)other).Item));

        public override bool Equals(object obj) => this.Equals(obj as RoleIdentity);

        public override int GetHashCode() => HashCode.Combine(this.Tag, this is User u ? (object)u.Item : ((Group)this).Item);
    }

    /// <summary>
    /// The editable part of a role: its name, notes and permissions.
    /// </summary>
    [Serializable]
    public sealed class RoleContent
    {
        public RoleContent(string Name, FSharpOption<string> Notes, SpaceRolePermissionsConfiguration Permissions)
        {
            this.name = Name;
            this.notes = Notes;
            this.permissions = Permissions;
        }

        public string name { get; }
        public FSharpOption<string> notes { get; }
        public SpaceRolePermissionsConfiguration permissions { get; }

        public RoleContent WithPermissions(SpaceRolePermissionsConfiguration newPermissions) => new RoleContent(this.name, this.notes, newPermissions);
    }

    /// <summary>
    /// One role of a scope as the identities database holds it, with the outcome of its signature
    /// check in <see cref="State"/>.
    /// </summary>
    [Serializable]
    public sealed class RoleEntity
    {
        public RoleEntity(RoleId roleId, string roleName, string roleNameNormalized, RoleType roleType, RoleKind roleKind, RoleScope roleScope,
            SpaceRolePermissionsConfiguration permissionsConfiguration, DocumentVersion version, DateTime lastUpdated, FSharpOption<string> notes,
            EntityState state)
        {
            this.RoleId = roleId;
            this.RoleName = roleName;
            this.RoleNameNormalized = roleNameNormalized;
            this.RoleType = roleType;
            this.RoleKind = roleKind;
            this.RoleScope = roleScope;
            this.PermissionsConfiguration = permissionsConfiguration;
            this.Version = version;
            this.LastUpdated = lastUpdated;
            this.Notes = notes;
            this.State = state;
        }

        public RoleId RoleId { get; }
        public string RoleName { get; }
        public string RoleNameNormalized { get; }
        public RoleType RoleType { get; }
        public RoleKind RoleKind { get; }
        public RoleScope RoleScope { get; }
        public SpaceRolePermissionsConfiguration PermissionsConfiguration { get; }
        public DocumentVersion Version { get; }
        public DateTime LastUpdated { get; }
        public FSharpOption<string> Notes { get; }
        public EntityState State { get; }

        public override string ToString() => $"RoleEntity {this.RoleId} {this.RoleName}";
    }
}

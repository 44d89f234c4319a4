using System;
using System.Linq;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.UserPermissions
{
    /// <summary>
    /// Why permissions could not be evaluated: AssignedRolesInconsistency | Canceled.
    /// </summary>
    [Serializable]
    public abstract class EffectivePermissionsFailReason
    {
        public static class Tags
        {
            public const int AssignedRolesInconsistency = 0;
            public const int Canceled = 1;
        }

        private EffectivePermissionsFailReason()
        {
        }

        public abstract int Tag { get; }

        /// <summary>The user's assigned roles could not be read consistently.</summary>
        public static EffectivePermissionsFailReason AssignedRolesInconsistency() => AssignedRolesInconsistencyCase.Instance;

        public bool IsAssignedRolesInconsistency => this.Tag == Tags.AssignedRolesInconsistency;

        public bool IsCanceled => this.Tag == Tags.Canceled;

        [Serializable]
        private sealed class AssignedRolesInconsistencyCase : EffectivePermissionsFailReason
        {
            internal static readonly AssignedRolesInconsistencyCase Instance = new AssignedRolesInconsistencyCase();

            public override int Tag => Tags.AssignedRolesInconsistency;
        }

        /// <summary>The evaluation was canceled.</summary>
        [Serializable]
        public sealed class Canceled : EffectivePermissionsFailReason
        {
            public static readonly Canceled Instance = new Canceled();

            private Canceled()
            {
            }

            public override int Tag => Tags.Canceled;
        }
    }

    /// <summary>
    /// A user's permissions as evaluated at sign-in: Success of UserId * SpaceEffectivePermissions[] (the
    /// permissions in each space the user holds roles for) | Failed of EffectivePermissionsFailReason (no
    /// access anywhere) | PreEvaluated of ServerWideUserPermission[] (only the account's server-wide
    /// permissions, no space evaluated yet).
    /// </summary>
    [Serializable]
    public abstract class EffectivePermissions : IEffectivePermissions
    {
        public static class Tags
        {
            public const int Success = 0;
            public const int Failed = 1;
            public const int PreEvaluated = 2;
        }

        private static readonly EphemeralUserPermissions none = new EphemeralUserPermissions(Array.Empty<EphemeralUserPermission>());

        private EffectivePermissions()
        {
        }

        public abstract int Tag { get; }

        public bool IsSuccess => this.Tag == Tags.Success;

        public bool IsFailed => this.Tag == Tags.Failed;

        public bool IsPreEvaluated => this.Tag == Tags.PreEvaluated;

        /// <summary>The evaluated spaces; none unless the evaluation succeeded.</summary>
        private SpaceEffectivePermissions[] spaces => this is Success success ? success.Item2 : Array.Empty<SpaceEffectivePermissions>();

        public FSharpOption<SpaceEffectivePermissions> TryGetForSpaceOption(IServerSpaceLight serverSpace)
        {
            var found = this.spaces.FirstOrDefault(x => string.Equals(x.SpaceNameNormalized, serverSpace.NameNormalized, StringComparison.Ordinal));
            return found == null ? null : FSharpOption<SpaceEffectivePermissions>.Some(found);
        }

        /// <summary>
        /// Pre-evaluated permissions carry server-wide ones (administering the server through the web
        /// console gives the web administrator permission); evaluated ones carry those of their sign-in.
        /// </summary>
        public EphemeralUserPermissions EphemeralPermissions =>
            this is PreEvaluated preEvaluated && preEvaluated.Item.Contains(ServerWideUserPermission.ServerAdminViaWeb)
                ? new EphemeralUserPermissions(new[] { EphemeralUserPermission.ServerWebAdmin })
                : this is Success success ? success.Ephemeral : none;

        public bool HasSpaceAccess(IServerSpaceLight serverSpace) => this.TryGetForSpaceOption(serverSpace) != null;

        /// <summary>The evaluation does not keep which roles came through a group, so every evaluated space counts.</summary>
        public bool HasExplicitSpaceAccess(IServerSpaceLight serverSpace) => this.HasSpaceAccess(serverSpace);

        public string[] GetAllowedSpaceNamesNormalized() => this.spaces.Select(x => x.SpaceNameNormalized).ToArray();

        /// <summary>
        /// The evaluation keeps the permissions of the roles, not their ids, so it cannot tell; nothing asks (the member
        /// stands for IEffectivePermissions).
        /// </summary>
        public bool HasAssignedRoleId(RoleId roleId) => throw new NotSupportedException("The evaluated permissions keep no role ids.");

        public bool HasAccess() => this.spaces.Length > 0;

        [Serializable]
        public sealed class Success : EffectivePermissions
        {
            public Success(UserId item1, SpaceEffectivePermissions[] item2)
                : this(item1, item2, Array.Empty<EphemeralUserPermission>())
            {
            }

            /// <summary>
            /// With the ephemeral permissions of the sign-in (the web admin pages for an account allowed them,
            /// signed in for the server administration).
            /// </summary>
            public Success(UserId item1, SpaceEffectivePermissions[] item2, EphemeralUserPermission[] ephemeral)
            {
                this.Item1 = item1;
                this.Item2 = item2 ?? Array.Empty<SpaceEffectivePermissions>();
                this.Ephemeral = new EphemeralUserPermissions(ephemeral);
            }

            public UserId Item1 { get; }

            public SpaceEffectivePermissions[] Item2 { get; }

            public EphemeralUserPermissions Ephemeral { get; }

            public override int Tag => Tags.Success;
        }

        [Serializable]
        public sealed class Failed : EffectivePermissions
        {
            public Failed(EffectivePermissionsFailReason item)
            {
                this.Item = item;
            }

            public EffectivePermissionsFailReason Item { get; }

            public override int Tag => Tags.Failed;
        }

        [Serializable]
        public sealed class PreEvaluated : EffectivePermissions
        {
            public PreEvaluated(ServerWideUserPermission[] item)
            {
                this.Item = item ?? Array.Empty<ServerWideUserPermission>();
            }

            public ServerWideUserPermission[] Item { get; }

            public override int Tag => Tags.PreEvaluated;
        }
    }
}

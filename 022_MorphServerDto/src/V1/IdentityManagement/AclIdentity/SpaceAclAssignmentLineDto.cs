using Morph.Server.Dto.V1.IdentityManagement.Roles;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.IdentityManagement.AclIdentity
{
    /// <summary>
    /// Represents a line in ACL for a space.
    /// </summary>
    public sealed class SpaceAclAssignmentLineDto
    {
        /// <summary>
        /// Gets or sets the identity.
        /// </summary>
        [JsonProperty("identity")]
        public AclIdentityContainerDto Identity { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is signature valid.
        /// </summary>
        [JsonProperty("isSignatureValid")]
        public bool IsSignatureValid { get; set; }

        /// <summary>
        /// Gets the roles.
        /// </summary>
        [JsonProperty("roles")]
        public RoleDto[] Roles { get; set; }

        /// <summary>
        /// Gets the inherited roles.
        /// </summary>
        [JsonProperty("inheritedRoles")]
        public RoleDto[] InheritedRoles { get; set; }

        /// <summary>
        /// Gets or sets the date time.
        /// </summary>
        [JsonProperty("addedOn")]
        public System.DateTime? AddedOn { get; set; }

        /// <summary>
        /// Gets the available actions.
        /// </summary>
        [JsonProperty("actions")]
        public SpaceAclAssignmentActionDto[] Actions { get; set; } = { SpaceAclAssignmentActionDto.ViewEffectivePermissions, SpaceAclAssignmentActionDto.Edit, SpaceAclAssignmentActionDto.Remove };
    }

    /// <summary>
    /// Wraps the ACL lines in a Values property instead of sending a bare JSON array.
    /// </summary>
    public class SpaceAclAssignmentsDto
    {
        /// <summary>
        /// Not marked with JsonProperty, so the serializer's naming settings decide its JSON name.
        /// </summary>
        public SpaceAclAssignmentLineDto[] Values { get; set; }
    }
}

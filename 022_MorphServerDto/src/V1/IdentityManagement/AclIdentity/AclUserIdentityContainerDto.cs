using Morph.Server.Dto.V1.IdentityManagement.Users;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.IdentityManagement.AclIdentity
{
    /// <summary>
    /// Represents user within ACL. The change in structure of the class might result in necessity to change the mapping method in AclAssignmentModelMappingConfigurator.
    /// </summary>
    public sealed class AclUserIdentityContainerDto : AclIdentityContainerDto
    {
        /// <summary>
        /// Gets user account.
        /// </summary>
        [JsonProperty("userAccount")]
        public UserAccountDto UserAccount { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AclUserIdentityContainerDto" /> class.
        /// </summary>
        /// <param name="userAccountDto">User account.</param>
        public AclUserIdentityContainerDto(UserAccountDto userAccountDto) : base(AclIdentityTypeDto.User)
        {
            // Stored as given, with no null check, unlike the system-account container.
            UserAccount = userAccountDto;
        }
    }
}

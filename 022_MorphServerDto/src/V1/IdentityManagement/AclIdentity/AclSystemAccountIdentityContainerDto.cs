using System;
using Morph.Server.Dto.V1.IdentityManagement.Users;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.IdentityManagement.AclIdentity
{
    /// <summary>
    /// Represents system account within ACL. The change in structure of the class might result in necessity to change the mapping method in AclAssignmentModelMappingConfigurator.
    /// </summary>
    public sealed class AclSystemAccountIdentityContainerDto : AclIdentityContainerDto
    {
        /// <summary>
        /// Gets user account.
        /// </summary>
        [JsonProperty("userAccount")]
        public UserAccountDto UserAccount { get; }

        /// <summary>
        /// Rejects a null account at construction, so a deserialized or mapped instance always
        /// carries a UserAccount.
        /// </summary>
        public AclSystemAccountIdentityContainerDto(UserAccountDto systemAccount) : base(AclIdentityTypeDto.SystemAccount)
        {
            // The exception names the constructor parameter, not the UserAccount property.
            UserAccount = systemAccount ?? throw new ArgumentNullException(nameof(systemAccount));
        }
    }
}

using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.IdentityManagement.UsersResolve
{
    /// <summary>
    /// Represents a resolve request of a user account. The service uses the information in this message
    /// to identify a user account in the system. The user account is searched by the login/password login system or OpenID. 
    /// Once a user account could not be found in the shell, a check at external IdPs (LDAP/ADFS) is executed. 
    /// In the case of success, the corresponding user account is created with a new guid on the fly.
    /// </summary>
    public class UserResolveRequestDto
    {
        /// <summary>
        /// The identity provider ID. 
        /// </summary>
        [MaxLength(256)]
        [Required]
        [MinLength(1)]
        public string IdPId { get; set; }
        
        /// <summary>
        /// A fully-qualified name (format depends on the identity provider).
        /// </summary>
        [MaxLength(256)]
        [Required]
        [MinLength(1)]
        public string FullyQualifiedName { get; set; }
    }
}

using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Auth
{
    /// <summary>
    /// Windows Auth Login request DTO
    /// </summary>
    public class WindowsExternalLoginRequestDto
    {
        /// <summary>
        /// Request token, it's used to prevent replay attack
        /// The token must be below 32 container length
        /// </summary>
        [Required]
        public string RequestToken { get; set; }

        /// <summary>
        /// Space name has to be passed if tenant have more than one space assigned
        /// </summary>
        public string SpaceName { get; set; }
    }
}

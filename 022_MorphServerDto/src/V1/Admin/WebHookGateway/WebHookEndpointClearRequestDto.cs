using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Admin.WebHookGateway
{
    /// <summary>
    /// Webhook endpoint "Clear" request DTO
    /// </summary>
    public sealed class WebHookEndpointClearRequestDto
    {
        /// <summary>
        /// Endpoint secret.
        /// </summary>
        [Required]
        [MinLength(32)]
        public string Secret { get; set; }
    }
}

using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Admin.WebHookGateway
{
    /// <summary>
    /// Webhook endpoint "Create" request DTO<br />
    /// </summary>
    public sealed class WebHookEndpointCreateRequestDto
    {
        /// <summary>
        /// Endpoint name.
        /// </summary>
        [MaxLength(100)]
        public string Name { get; set; }
    }
}

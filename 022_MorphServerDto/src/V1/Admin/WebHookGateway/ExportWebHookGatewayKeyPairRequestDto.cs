using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Admin.WebHookGateway
{
    /// <summary>
    /// EndPoint End-Point "Export Key Pair" request DTO
    /// </summary>
    public class ExportWebHookGatewayKeyPairRequestDto
    {
        /// <summary>
        /// Key pair Id
        /// </summary>
        [MaxLength(256)]
        [MinLength(1)]
        [Required]
        public string KeyPairId { get; set; }
    }
}

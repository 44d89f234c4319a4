using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Admin.WebHookGateway
{
    /// <summary>
    /// EndPoint End-Point "Delete Key Pair" request DTO
    /// </summary>
    public class DeleteWebHookGatewayKeyPairRequestDto
    {
        /// <summary>
        /// Key pair Id
        /// </summary>
        [MaxLength(256)]
        public string KeyPairId { get; set; }
    }
}

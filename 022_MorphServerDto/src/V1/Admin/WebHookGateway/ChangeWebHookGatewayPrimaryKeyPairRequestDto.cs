using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Admin.WebHookGateway
{
    /// <summary>
    /// Webhook "Change Primary Key Pair" request DTO
    /// </summary>
    public class ChangeWebHookGatewayPrimaryKeyPairRequestDto
    {
        /// <summary>
        /// Public key pair hash identifiying the key pair within the system layer
        /// </summary>
        [MaxLength(256)]
        public string ChosenPublicKeyPairHash { get; set; }

        /// <summary>
        /// Key Pair ID for signature generation
        /// </summary>
        [MaxLength(256)]
        public string ChosenKeyPairId { get; set; }
    }
}

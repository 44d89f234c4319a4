using System;

namespace Morph.Server.Dto.V1.Admin.WebHookGateway
{
    /// <summary>
    /// Key pair item
    /// </summary>
    public sealed class KeyPairItemDto
    {
        /// <summary>
        /// Chosen crypto key pair public key hash identifiing a concrete tenant <br />
        /// </summary>
        public string KeyPairId { get; set; }

        /// <summary>
        /// Key pair generation timestamp
        /// </summary>
        public DateTime? GeneratedOn { get; set; }

        /// <summary>
        /// Key pair public key hash
        /// </summary>
        public string PublicKeyHash { get; set; }

        /// <summary>
        /// Public Key bytes requested if <see cref="GetWebHookGatewayKeyPairsListRequestDto.ResolveKeys"/> == true
        /// </summary>
        public byte[] PublicKey { get; set; }

        /// <summary>
        /// Potential key expiration error message
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// This flag specifies if the specified key pair is a primary key pair
        /// </summary>
        public bool IsPrimary { get; set; }
    }
}

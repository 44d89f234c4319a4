using System;

namespace Morph.Server.Dto.V1.Admin.WebHookGateway
{
    /// <summary>
    /// EndPoint End-Point "Import Key Pair" request DTO<br />
    /// The request is sent as File-form content
    /// </summary>
    public class ImportWebHookGatewayKeyPairResponseDto
    {
        /// <summary>
        /// The hash of the imported public key
        /// </summary>
        public string PublicKeyHash { get; set; }

        /// <summary>
        /// Generation timestamp
        /// </summary>
        public DateTime GenerationDate { get; set; }
    }
}

namespace Morph.Server.Dto.V1.Auth
{
    /// <summary>
    /// Generate nonce request
    /// </summary>
    public class GenerateNonceRequestDto
    {
        /// <summary>
        /// User name
        /// </summary>
        public string UserName { get; set; }
    }
}

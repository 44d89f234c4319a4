namespace Morph.Server.Dto.V1.Auth
{
    /// <summary>
    /// Generate nonce response
    /// </summary>
    public class GenerateNonceResponseDto
    {
        /// <summary>
        /// Nonce used for password encryption
        /// </summary>
        public string Nonce { get; set; }
    }
}

namespace Morph.Server.Dto.V1.Admin.WebHookGateway
{
    /// <summary>
    /// All the available key pairs
    /// </summary>
    public sealed class KeyPairsListResponseDto
    {
        /// <summary>
        /// All the available key pairs
        /// </summary>
        public KeyPairItemDto[] Values { get; set; } = System.Array.Empty<KeyPairItemDto>();
    }
}

namespace Morph.Server.Dto.V1.Auth
{
    /// <summary>
    /// Device authentication request initialization request DTO
    /// </summary>
    public class DeviceAuthInitiationDto
    {
        /// <summary>
        /// ID of the Identity Provider
        /// </summary>
        public string IdPId { get; set; }


        /// <summary>
        /// Identity Provider may provide user's security principal
        /// </summary>
        public bool KeepSignedIn { get; set; }
    }
}

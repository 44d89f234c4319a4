namespace Morph.Server.Dto.V1.Journal
{
    /// <summary>
    /// Represents a list of user sessions.
    /// </summary>
    public sealed class UserSessionsListResponseDto
    {
        /// <summary>
        /// Contains a list of available user sessions.
        /// </summary>
        public UserSessionInfoDto[] Values { get; set; } = new UserSessionInfoDto[] { };
    }
}

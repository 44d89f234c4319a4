namespace Morph.Server.Dto.V1.Spaces
{
    /// <summary>
    /// Carries no password, only whether one is set.
    /// </summary>
    public sealed class SpaceUserAccessConfigDto
    {
        public bool AllowAnonymousAccess { get; set; }

        public bool AllowPwdProtectedAccess { get; set; }

        /// <summary>
        /// If to inform client that password is set. If so then client should not submit password again.
        /// </summary>
        public bool IsPwdProtectedPasswordSet { get; set; }
    }
}

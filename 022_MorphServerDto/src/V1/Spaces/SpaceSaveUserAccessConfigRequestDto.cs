namespace Morph.Server.Dto.V1.Spaces
{
    // This type is instantiated using JSON deserialization only'
    public sealed class SpaceSaveUserAccessConfigRequestDto
    {
        public bool AllowAnonymousAccess { get; set; }
        public bool AllowPwdProtectedAccess { get; set; }
        /// <summary>
        /// Null unless the client sends a password.
        /// </summary>
        public string PwdProtectedPassword { get; set; }
    }
}

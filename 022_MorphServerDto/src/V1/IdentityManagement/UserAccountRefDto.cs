namespace Morph.Server.Dto.V1.IdentityManagement
{
    /// <summary>
    /// A simple reference to a user account item.
    /// </summary>
    public sealed class UserAccountRefDto
    {
        /// <summary>
        /// User Id.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// User Name.
        /// </summary>
        public string UserName { get; set; }
    }
}

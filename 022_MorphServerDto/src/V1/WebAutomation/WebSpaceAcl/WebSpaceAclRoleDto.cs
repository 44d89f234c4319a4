namespace Morph.Server.Dto.V1.WebAutomation.WebSpaceAcl
{
	/// <summary>
	/// Role of a Web Space user with respect to conditions he/she is subject to.
	/// </summary>
    public enum WebSpaceAclRoleDto
    {
		/// <summary>
		/// Web Space user.
		/// </summary>
		User,
        
        /// <summary>
        /// Web Space user with Developer privileges.
        /// </summary>
        Developer
    }

}

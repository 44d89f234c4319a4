namespace Morph.Server.Dto.V1.WebAutomation.WebSpaceAcl
{
	/// <summary>
	/// Restriction applied to a User
	/// </summary>
    public enum WebSpaceUserRestrictionTypeDto
    {
		/// <summary>
		/// The User is suspended (explicitly)
		/// </summary>
		UserSuspended,
        
        /// <summary>
        /// A single user is subject to a restriction based on email domain.
        /// </summary>
        EmailDomainBlock
    }

}

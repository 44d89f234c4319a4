namespace Morph.Server.Dto.V1.WebAutomation.WebTasks
{
	/// <summary>
	/// Visibility setting for a <see cref="WebTaskDto"/>.
	/// Defines categories of Web Space users permitted to view the Web Task on the page
	/// and launch it.
	/// </summary>
	public enum WebTaskVisibilityDto
    {
	    
		/// <summary>
		/// Only Webs Space users with Developer privileges.
		/// </summary>
		Developers = 1,

        /// <summary>
        /// Only Webs Space users with User privileges and Developers.
        /// </summary>
		UsersAndDevelopers = 2,

		/// <summary>
		/// All authenticated Web Space users.
		/// </summary>
		AnyoneAuthenticated = 3,

		/// <summary>
		/// Guests and Developers.
		/// Requires the Web Space to support Guest users (see <see cref="WebSpaceAclDto.AllowGuestAccess"/>).
		/// </summary>
		GuestsAndDevelopers = 4
    }
}

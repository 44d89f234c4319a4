namespace Morph.Server.Dto.V1.WebAutomation.WebSpaceAcl
{
    /// <summary>
    /// State of a Web Space user.
    /// </summary>
    public enum WebSpaceUserStateDto
    {
		/// <summary>
		/// Web Space user is suspended. He or she cannot launch tasks not log in to the Web Space.
		/// Can be due to malicious activity with bearing on the specific user.
		/// </summary>
        Suspended,

        /// <summary>
        /// Regular Web Space user, not suspended.
        /// </summary>
        Active
    }
}

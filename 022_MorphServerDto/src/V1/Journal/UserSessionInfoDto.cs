using System;

namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// User session information.
	/// </summary>
	public sealed class UserSessionInfoDto
	{
		/// <summary>
		/// Unique session identifier. 
		/// </summary>
		public string SessionId { get; set; }
		/// <summary>
		/// Time when the session has been started.
		/// </summary>
		public DateTime SessionStartTime { get; set; }
		/// <summary>
		/// Space name which user is switched into for the given session.
		/// </summary>
		public string SpaceName { get; set; }
		/// <summary>
		/// List of spaces the user is allowed to access.
		/// </summary>
		public string[] AllowedSpaces { get; set; } = new string[] { };
		/// <summary>
		/// User who initiated the session.
		/// </summary>
		public string UserName { get; set; }

		/// <summary>
		/// IP address of the initial login.
		/// </summary>
		public string LoginIP { get; set; }
		/// <summary>
		/// IP address the user accesses the shell from.
		/// </summary>
		public string LastActivityIP { get; set; }
	}
}

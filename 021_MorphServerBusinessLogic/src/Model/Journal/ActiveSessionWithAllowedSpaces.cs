namespace Morph.Server.BusinessLogic.Model.Journal
{
	using System;
	using System.Collections.Generic;
	using Microsoft.FSharp.Core;
	using Morph.Server.FSLogic.Models;

	/// <summary>
	/// Composite business model including server session and space permissions for that session.
	/// </summary>
	public class ActiveSessionWithAllowedSpaces
	{
		/// <summary>
		/// Server session.
		/// </summary>
		public UserSessionBase UserSession { get; }
		/// <summary>
		/// Real client user id (in case/mapped domain).
		/// </summary>
		public FSharpOption<string> UserName { get; }
		/// <summary>
		/// Restricted space name.
		/// </summary>
		public FSharpOption<string> SpaceName { get; }
		/// <summary>
		/// A set of spaces accessible for a given user session.
		/// </summary>
		public HashSet<string> AllowedSpacesHashSet { get; }
		/// <summary>
		/// Array of spaces accessible for a given user session.
		/// </summary>
		public string[] AllowedSpaces { get; set; }

		/// <summary>
		/// DI constructor.
		/// </summary>
		public ActiveSessionWithAllowedSpaces(
			UserSessionBase userSession,
			FSharpOption<string> userName,
			FSharpOption<string> spaceName,
			string[] allowedSpaces)
		{
			// UserName and SpaceName are options and are not checked for null.
			this.UserSession = userSession ?? throw new ArgumentNullException(nameof(userSession));
			this.UserName = userName;
			this.SpaceName = spaceName;
			// AllowedSpaces has a public setter, but the hash set is filled only here. Assigning a
			// new array later leaves AllowedSpacesHashSet stale.
			this.AllowedSpaces = allowedSpaces ?? throw new ArgumentNullException(nameof(allowedSpaces));
			// Case-insensitive ordinal lookup, so "Default" and "default" match the same space.
			// Duplicates collapse into one entry.
			this.AllowedSpacesHashSet = new HashSet<string>(allowedSpaces, StringComparer.OrdinalIgnoreCase);
		}
	}
}

using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Model.Journal;

namespace Morph.Server.BusinessLogic.Interfaces
{
	/// <summary>
	/// The user sessions the administration lists, with the spaces each may reach.
	/// </summary>
	public interface IJournalUserActionsDashboardService
	{
		/// <summary>
		/// The active sessions (of those that may reach the space, where one is given).
		/// </summary>
		ActiveSessionWithAllowedSpaces[] GetActiveUserSessions(FSharpOption<string> spaceName);
	}
}

using Morph.CSContracts;
using Morph.CSContracts.Logging;
using Morph.Server.Sdk.Client;
using System.Threading.Tasks;

namespace Morph.DataDrivers.MorphServer
{
	/// <summary>
	/// No implementation for GUI applications as they will remember API token on success
	/// </summary>
	public class NoAutoSignInMigrationRepository : IAutoSignInMigrationRepository
	{
		/// <summary>
		/// Public constructor kept, but the shared Instance is used elsewhere.
		/// </summary>
		public NoAutoSignInMigrationRepository() { }
		private static readonly IAutoSignInMigrationRepository instance = new NoAutoSignInMigrationRepository();
		public static IAutoSignInMigrationRepository Instance => instance;

		/// <summary>
		/// Nothing is stored, and IsCompleted always returns true, so no migration is ever
		/// attempted.
		/// </summary>
		public Task MarkCompleted(bool success)
		{
			return Task.CompletedTask;
		}

		public bool IsCompleted()
		{
			return true;
		}
	}
}

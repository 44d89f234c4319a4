using System;
using Morph.CSContracts.Logging;
using Morph.Scheduler;

namespace Morph.Server.Monitor.Services
{
	/// <summary>
	/// Decides whether to remind the user to export the master key.
	/// </summary>
	internal static class MasterKeyExportReminder
	{
		/// <summary>
		/// Whether the reminder should be offered: the active key has a thumbprint that has not
		/// been recorded as exported. Returns false on any failure.
		/// </summary>
		/// <param name="vaultService">Vault service providing the active key's thumbprint.</param>
		/// <param name="hubRegistry">Registry reader holding the export flag.</param>
		public static bool ShouldRemind(VaultManipulationService vaultService, HubRegistryService hubRegistry)
		{
			try
			{
				string thumbprint = vaultService.GetActiveKeyThumbprint();
				// A key with no thumbprint cannot be looked up in the registry, so no reminder is
				// offered.
				if (string.IsNullOrEmpty(thumbprint))
				{
					return false;
				}

				return !hubRegistry.IsMasterKeyExported(thumbprint);
			}
			catch (Exception exception)
			{
				// Any failure, from the vault or the registry file, is logged and treated as no
				// reminder, so this check never throws to its caller.
				Loggers.App.Error(exception, "Failed to determine whether the master key has been exported");
				return false; // can't tell -> don't nag
			}
		}
	}
}

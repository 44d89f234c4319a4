using System.IO;
using Morph.Server.FSLogic.Services;

namespace Morph.Server.Monitor.Services
{
	/// <summary>
	/// Reads and updates the registry file kept under the system folder.
	/// </summary>
	internal sealed class HubRegistryService
	{
		private readonly string _registryFilePath;

		public HubRegistryService(string systemFolderRoot)
		{
			if (string.IsNullOrWhiteSpace(systemFolderRoot))
			{
				// A blank root is rejected here, so the registry path is never built from an empty
				// or whitespace folder.
				throw new System.ArgumentException("System folder root is not specified.", nameof(systemFolderRoot));
			}

			// The path is fixed when the service is built; moving the system folder later needs a
			// new instance.
			_registryFilePath = Path.Combine(systemFolderRoot, "config", "registry.xml");
		}

		/// <summary>
		/// Whether the master key with the given thumbprint has been recorded as exported.
		/// </summary>
		public bool IsMasterKeyExported(string thumbprint)
		{
			return RegistryFile.IsMasterKeyExported(_registryFilePath, thumbprint);
		}

		/// <summary>
		/// Records the master key with the given thumbprint as exported in the registry file.
		/// </summary>
		public void NoteExportedMasterKey(string thumbprint)
		{
			// Export state is keyed by thumbprint, so a rotated key shows as not exported until it
			// is recorded too.
			RegistryFile.NoteExportedMasterKey(_registryFilePath, thumbprint);
		}
	}
}

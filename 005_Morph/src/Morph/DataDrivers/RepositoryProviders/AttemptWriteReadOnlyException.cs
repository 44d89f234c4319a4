/*
 * Signals a write to a read-only entity; the parameterless constructor chains to a default
 * message.
 */
#nullable disable

namespace Morph.DataDrivers.RepositoryProviders
{
	public class AttemptWriteReadOnlyException : RepositoryProviderException
	{
		public AttemptWriteReadOnlyException(string message):base(message)
		{
		}

		public AttemptWriteReadOnlyException():this("Attempt to write read-only entity")
		{
		}
	}
}

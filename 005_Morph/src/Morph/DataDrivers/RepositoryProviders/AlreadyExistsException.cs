/*
 * Signals that an entity already exists; the parameterless constructor chains to a default
 * message.
 */
#nullable disable

namespace Morph.DataDrivers.RepositoryProviders
{
	public class AlreadyExistsException : RepositoryProviderException
	{
		public AlreadyExistsException(string message):base(message)
		{
		}

		public AlreadyExistsException():this("Entity already exists!")
		{
		}
	}
}

/*
 * A contract for validating a password and caching it.
 */
using System.Threading;

namespace Morph.DataDrivers.RepositoryProviders
{
    public interface ICanSetPassword
    {
        bool ValidateAndCachePassword( string password, CancellationToken cancellationToken );
    }
}

/*
 * Declares a migrator that runs the auto sign-in migration for one server, and a repository that
 * records whether that migration is complete and whether it succeeded.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.ServerLink;
using Morph.Server.Sdk.Helper;

namespace Morph.DataDrivers.MorphServer
{
    public interface IAutoSignInMigrationRepository
    {
        Task MarkCompleted(bool success);
        bool IsCompleted();
    }

    public interface IAutoSignInMigrator
    {
        Task Migrate(ServerIdentifier serverIdentifier, CancellationToken token);
    }
}

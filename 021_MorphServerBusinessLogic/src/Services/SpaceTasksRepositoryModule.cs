/*
 * Wraps a space's ServerTasksRepository feature state in a FeatureModule, adding no setup of its
 * own.
 */
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    public sealed class SpaceTasksRepositoryModule
        : FeatureModule<ServerTasksRepository>
    {
        public SpaceTasksRepositoryModule(
            string spaceName,
            SpaceFeatureState<ServerTasksRepository> featureState)
            : base(spaceName, featureState)
        {
        }

        /// <summary>
        /// Shutdown does no work on the repository state and completes at once.
        /// </summary>
        protected override Task ShutdownAsync(SpaceFeatureState<ServerTasksRepository> state) => Task.CompletedTask;
    }
}

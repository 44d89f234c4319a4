/*
 * Makes an ISpaceConfigurationReader from a SpaceStorageConfiguration.
 */
using Morph.Scheduler;

namespace Morph.Server.FSLogic.Models
{
    public interface ISpaceConfigurationReaderFactory
    {
        ISpaceConfigurationReader Create(SpaceStorageConfiguration spaceStorageConfiguration);
    }
}

using Morph.Scheduler;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using System.IO.Abstractions;

namespace Morph.Server.BusinessLogic.Services;

/// <summary>
/// Creates the storage configuration of a space.
/// </summary>
public interface ISpaceStorageConfigurationFactory
{
    SpaceStorageConfiguration Create();
}

/*
 * Builds a SpaceStorageConfiguration from the spaces root folder in the settings manager's current
 * settings, together with the injected file system. Create reads CurrentSettings on each call, so
 * a changed root folder takes effect at the next call.
 */
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using System.IO.Abstractions;

namespace Morph.Server.BusinessLogic.Services;

/// <summary>
/// <inheritdoc/>
/// </summary>
public sealed class SpaceStorageConfigurationFactory : ISpaceStorageConfigurationFactory
{
    private readonly ISettingsManager _settingsManager;
    private readonly IFileSystem _fileSystem;

    /// <summary> ctor </summary>
    public SpaceStorageConfigurationFactory(ISettingsManager settingsManager, IFileSystem fileSystem)
    {
        _settingsManager = settingsManager;
        _fileSystem = fileSystem;
    }

    /// <inheritdoc/>
    public SpaceStorageConfiguration Create()
    {
        return new(_settingsManager.CurrentSettings.SpacesRootFolder, _fileSystem);
    }
}

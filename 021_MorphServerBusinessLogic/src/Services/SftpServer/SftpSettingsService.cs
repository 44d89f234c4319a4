/*
 * Backs the SFTP settings page. It reads the server state, configuration, host key metadata and
 * the spaces with SFTP enabled, saves port and algorithm settings, and regenerates the host key.
 * Saving and key generation are refused while the configuration marks the server as enabled.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.Server.BusinessLogic.Model.SftpServer;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.BusinessLogic.Services.SftpServer;

public class SftpSettingsService : ISftpSettingsService
{
  public SftpSettingsService(
    ISftpServerService serverService,
    ISftpServerConfigurationResolver configurationResolver,
    ISftpServerHostKeyStore hostKeysStore,
    ISpacesService spacesService)
  {
    _serverService = serverService;
    _configurationResolver = configurationResolver;
    _hostKeysStore = hostKeysStore;
    _spacesService = spacesService;
  }

  public Task<SftpServerSettingsPageData> GetSettingsPageData(CancellationToken cancellationToken)
  {
    var serverState = _serverService.GetState();
    var settings = new SftpServerSettings(_configurationResolver.SftpServerConfiguration);
    var hostKeyMetadata = _hostKeysStore.FetchStoredKey()?.GetMetadata();

    // A missing stored key is accepted only when the server is disabled or in error, and a new key
    // is then generated so the page has metadata to show. An enabled, error-free server without a
    // stored key is treated as a system failure.
    if (hostKeyMetadata == null)
    {
      if (serverState.IsEnabled && !serverState.IsError)
        throw new SystemFailureException("Unexpected SFTP Server state");

      hostKeyMetadata = _hostKeysStore.GenerateNewKey().GetMetadata();
    }

    // Lists only spaces whose SFTP feature is enabled.
    var spaces = _spacesService.Spaces.Where(s => s.SpaceFeatures.SftpServer.IsEnabled).ToArray();
    return Task.FromResult(new SftpServerSettingsPageData(serverState, settings, hostKeyMetadata, spaces));
  }

  public Task SaveSettings(SftpServerSettings settings, CancellationToken cancellationToken)
  {
    if (settings == null) throw new ArgumentNullException(nameof(settings));
    if (_configurationResolver.SftpServerConfiguration.ServerEnabled)
      throw new Exception("Can't save SFTP server settings while it's running");

    // ServerEnabled is copied from the current configuration, which the check above has shown to
    // be false. Saving therefore changes only the port and the obsolete-algorithms flag.
    var configuration = new SftpServerConfiguration(
      _configurationResolver.SftpServerConfiguration.ServerEnabled,
      settings.SftpPort,
      settings.AllowObsoleteAlgorithms);

    _configurationResolver.Update(new SaveSftpServerConfigurationRequest(configuration));
    return Task.CompletedTask;
  }

  public SftpServerHostKeyMetadata GenerateNewHostKey()
  {
    if (_configurationResolver.SftpServerConfiguration.ServerEnabled)
      throw new Exception("Can't generate new SFTP server host key while it's running");

    return new SftpServerHostKeyMetadata(_hostKeysStore.GenerateNewKey());
  }

  private readonly ISftpServerService _serverService;
  private readonly ISftpServerConfigurationResolver _configurationResolver;
  private readonly ISftpServerHostKeyStore _hostKeysStore;
  private readonly ISpacesService _spacesService;
}

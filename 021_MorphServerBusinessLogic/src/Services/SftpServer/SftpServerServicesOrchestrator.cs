/*
 * Supplies the SFTP-specific parts that BaseSpaceFeatureOrchestrator needs to run the SFTP server
 * feature per space. Creating the feature model first checks that the server-wide SFTP service is
 * enabled and not in error. It then checks that the space's root folder is set, is not blank, and
 * exists on the space's computing agent. Only after that does it ask the SFTP service for a
 * file-system provider and wrap it in an SftpServerFeature. Licensing is all or nothing: a
 * licensed server allows Int32.MaxValue spaces and an unlicensed one none. Over-limit requests
 * become user-facing messages, and state changes are wrapped in SFTP-specific single and multi
 * change events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.SpaceTasks;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Models.Spaces.Features;

namespace Morph.Server.BusinessLogic.Services.SftpServer;

  public sealed class SftpServerServicesOrchestrator :
    BaseSpaceFeatureOrchestrator<SftpServerFeatureConfiguration, ISftpServerServicesFeatureModule, ISftpServerFeature>,
    ISftpServerServicesOrchestrator
  {
    public SftpServerServicesOrchestrator(ISpacesService spacesService,
                                          ISftpServerService sftpServerService,
                                          IServerFeaturesService serverFeaturesService,
                                          IComputingAgentResolvingService computingAgentResolvingService,
                                          IEventBusPipe<SftpServerServicesOrchestrator> pipe)
      : base(spacesService, pipe, SpaceFeatureType.SftpServer)
    {
      _spacesService = spacesService;
      _sftpServerService = sftpServerService;
      _serverFeaturesService = serverFeaturesService;
      _computingAgentResolvingService = computingAgentResolvingService;
    }

    /// <summary>
    /// New modules start in the Initializing state, before any feature model exists for the space.
    /// </summary>
    protected override ISftpServerServicesFeatureModule newFeatureModule_Initialized(IServerSpace space)
    {
      return new SftpServerServicesFeatureModule(space.Name, SpaceFeatureState<ISftpServerFeature>.Initializing);
    }

    protected override bool IsFeatureEnabled(ServerSpaceFeatures valueSpaceFeatures) => valueSpaceFeatures.SftpServer.IsEnabled;

    /// <summary>
    /// Each failed precondition throws SftpServerFeatureGenericException with its own message.
    /// Because of the order, the agent's file system is queried only after the server state and the
    /// root-folder setting have passed.
    /// </summary>
    protected override async Task<ISftpServerFeature> CreateAndInitializeFeatureModelAsync(IServerSpace serverSpace)
    {
      var sftpServerState = _sftpServerService.GetState();
      if (!sftpServerState.IsEnabled)
        throw new SftpServerFeatureGenericException("The SFTP server is currently either disabled or inactive.");

      if (sftpServerState.IsError)
        throw new SftpServerFeatureGenericException("The SFTP server is in an error state. " + sftpServerState.StatusMessage);

      // An unset option and a blank value get separate messages, and the Value reads below rely on
      // both checks having passed.
      if (OptionExt.IsNone(serverSpace.SpaceFeatures.SftpServer.RootFolder))
        throw new SftpServerFeatureGenericException("The root folder is not set for the SFTP server feature.");

      if (string.IsNullOrWhiteSpace(serverSpace.SpaceFeatures.SftpServer.RootFolder.Value))
        throw new SftpServerFeatureGenericException(
          "The root folder is set to empty string for the SFTP server feature.");

      var computingAgent = _computingAgentResolvingService.ResolveAgent(serverSpace);
      // Existence is checked through the file system of the computing agent resolved for this
      // space, with no cancellation token.
      var directoryExists =
        await computingAgent.FileSystem.DirectoryExistsAsync(serverSpace.SpaceFeatures.SftpServer.RootFolder.Value, default(CancellationToken));
      if (directoryExists == false)
        throw new SftpServerFeatureGenericException("The root folder does not exist.");

      // The provider is created for the space name and the validated root folder. The feature
      // model is then given the provider, the folder and the SFTP service.
      var providerResult = await _sftpServerService.CreateProviderAsync(
                             serverSpace.Name,
                             serverSpace.SpaceFeatures.SftpServer.RootFolder.Value,
                             CancellationToken.None);

      return new SftpServerFeature(serverSpace.Name, providerResult, serverSpace.SpaceFeatures.SftpServer.RootFolder.Value, _sftpServerService);
    }

    /// <summary>
    /// Examples: licensed 0 and requested 2 returns the "doesn't allow" message; licensed 1 and
    /// requested 3 returns the "only on one space" message; licensed 5 and requested 5 returns an
    /// empty array. The two conditions exclude each other, so at most one message is returned.
    /// </summary>
    protected override string[] GetLicenseErrors(int licensedCount, int requestedCount)
    {
      if (requestedCount <= licensedCount)
        return new string[]{};

      var errors = new List<string>(2);

      if (licensedCount == 0)
        errors.Add("Your license doesn't allow Sftp Server.");

      if (licensedCount > 0 && requestedCount > licensedCount)
      {
        // Uses singular wording for a count of one; otherwise it uses the number, for example "3
        // spaces".
        var spaces = licensedCount == 1
          ? "one space"
          : $"{licensedCount} spaces";

        var text =
          $"Your current Server licenses permits the Sftp Server only on {spaces}. Please disable the Sftp Server in all spaces except one.";

        errors.Add(text);
      }

      return errors.ToArray();
    }

    /// <summary>
    /// A licensed server returns Int32.MaxValue, which no requested count exceeds. An unlicensed
    /// server returns 0, which any positive request exceeds.
    /// </summary>
    protected override int GetMaxLicensedSpacesCount() =>
      _serverFeaturesService.IsFeatureLicensed(ServerFeature.Sftp_Server) ? Int32.MaxValue : 0;

    protected override EventBase CreateChangedMultiEvent(
      SpaceFeatureStateChangedData<ISftpServerFeature>[] change)
    {
      // Both event factories reject a null change before wrapping it in the SFTP-specific event
      // type.
      if (change == null) throw new ArgumentNullException(nameof(change));
      return new SftpServerSpaceFeatureMultiStateChanged(change);
    }

    protected override EventBase CreateChangedSingleEvent(SpaceFeatureStateChangedData<ISftpServerFeature> change)
    {
      if (change == null) throw new ArgumentNullException(nameof(change));
      return new SftpServerSpaceFeatureStateChanged(change);
    }

    private readonly ISpacesService _spacesService;
    private readonly ISftpServerService _sftpServerService;
    private readonly IServerFeaturesService _serverFeaturesService;
    private readonly IComputingAgentResolvingService _computingAgentResolvingService;
  }

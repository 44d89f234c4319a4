/*
 * Looks up SFTP features through the orchestrator, which is fetched from the service provider on
 * every call rather than in the constructor.
 */
using Microsoft.Extensions.DependencyInjection;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models;
using System;
using System.Linq;

namespace Morph.Server.BusinessLogic.Services.SftpServer;

public class SftpServerFeatureResolver : ISftpServerFeatureResolver
{
    private readonly IServiceProvider _serviceProvider;

    public SftpServerFeatureResolver(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public ISftpServerFeature GetForSpace(string spaceName)
    {
        if (spaceName == null)
            throw new ArgumentNullException(nameof(spaceName));

        // GetRequiredService throws if no orchestrator is registered.
        var featureOption = _serviceProvider.GetRequiredService<ISftpServerServicesOrchestrator>().GetForSpace(spaceName);

        // A missing feature and a feature whose state holds no data both end in an exception, so a
        // returned feature is always ready.
        if (featureOption.IsNone())
            throw new Exception("Sftp server feature not found");

        return featureOption.Value.FeatureState.GetData().ValueOrRaiseException(new Exception("Feature is not ready"));
    }

    public ISftpServerFeature[] GetAllActiveSftpFeatures()
    {
        // If any one active feature isn't ready, the whole call throws rather than skipping that
        // feature.
        return _serviceProvider.GetRequiredService<ISftpServerServicesOrchestrator>().GetAllActiveFeatures().Select(x => x.FeatureState.GetData().ValueOrRaiseException(new Exception("Feature is not ready"))).ToArray();
    }

    public ISftpServerFeature GetForSpace(IServerSpace serverSpace)
    {
        if (serverSpace == null)
            throw new ArgumentNullException(nameof(serverSpace));

        return GetForSpace(serverSpace.Name);
    }
}

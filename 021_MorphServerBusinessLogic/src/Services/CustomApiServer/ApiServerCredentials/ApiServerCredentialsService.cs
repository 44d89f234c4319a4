/*
 * Keeps one ApiServerCredentialsManager per space, keyed by the space's normalized name and built
 * on first request or during InitAsync; each manager is loaded from the vault when it is created.
 * A timer flushes every manager's usage stats to the vault every 30 minutes. Flushes from the
 * timer, InitAsync and shutdown are serialized through _semaphoreSlim. Timer callbacks disable the
 * timer, run the flush on the task pool and re-arm it when done, so the interval counts from the
 * end of the previous flush.
 */
using Microsoft.Extensions.DependencyInjection;
using Morph.CSContracts.Encryption;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiServerCredentials;

public class ApiServerCredentialsService : IApiServerCredentialsService
{
    private ConcurrentDictionary<string, IApiServerCredentialsManager> _dictionary =
        new ConcurrentDictionary<string, IApiServerCredentialsManager>();

    private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
    private readonly IServiceProvider _serviceProvider;
    private readonly ISpacesManager _spacesManager;
    private readonly IEventBusPipe<ApiServerCredentialsService> _eventBusPipe;
    private readonly Timer _flushTimer;
    private readonly TimeSpan _flushInterval = TimeSpan.FromMinutes(30);

    public ApiServerCredentialsService(
        IServiceProvider serviceProvider, ISpacesManager spacesManager,
        IEventBusPipe<ApiServerCredentialsService> eventBusPipe)
    {
        _serviceProvider = serviceProvider;
        _spacesManager = spacesManager;
        _eventBusPipe = eventBusPipe;

        _flushTimer = new Timer(
            FlushData,
            null,
            _flushInterval,
            _flushInterval);
    }

    private void FlushData(object state)
    {
        // Change(-1, -1) disables the timer until TimerAsyncHandler's finally block re-arms it, so
        // a slow flush cannot trigger another.
        _flushTimer?.Change(-1, -1);
        // CancellationToken.None goes in as the state object, which TimerAsyncHandler unboxes.
        Task.Factory.StartNew(TimerAsyncHandler, CancellationToken.None);
    }

    public async Task InitAsync()
    {
        // Managers already in the dictionary save their stats before it is cleared, so last-used
        // times held in memory survive re-initialization.
        await FlushKeyUsageStatsAsync(CancellationToken.None);

        _dictionary.Clear();
        foreach (var space in _spacesManager.Spaces)
        {
            _BuildService(space);
        }
    }

    private IApiServerCredentialsManager _BuildService(IServerSpace serverSpace)
    {
        var spaceNameNormalized = serverSpace.NameNormalized;

        // AddOrUpdate with an update that returns the existing value works as get-or-add; under
        // contention the factory may run more than once, but only one manager is stored.
        return _dictionary.AddOrUpdate(
            spaceNameNormalized,
            _ => CreateManagerInstance(serverSpace),
            (state, x) => x);
    }

    public IApiServerCredentialsManager GetForSpace(IServerSpace serverSpace) => _BuildService(serverSpace);


    public async Task ServiceShutdownAsync(CancellationToken cancellationToken)
    {
        try
        {
            _eventBusPipe.LogDebug(nameof(ApiServerCredentialsService) + " begin shutdown");
            await FlushKeyUsageStatsAsync(cancellationToken);
            _eventBusPipe.LogDebug(nameof(ApiServerCredentialsService) + " shutdown completed");
        }
        catch (Exception e)
        {
            // Errors are logged, not rethrown, so shutdown does not fail on a flush error.
            _eventBusPipe.LogException(e, nameof(ApiServerCredentialsService) + " service shutdown failed");
        }
    }

    protected async Task TimerAsyncHandler(object boxedCancellationToken)
    {
        try
        {
            var cancellationToken = (CancellationToken)boxedCancellationToken;
            await FlushKeyUsageStatsAsync(cancellationToken);
        }
        catch (Exception e)
        {
            _eventBusPipe.LogException(e, nameof(TimerAsyncHandler) + " failed");
        }
        finally
        {
            // Re-armed in finally so a failed or cancelled flush still schedules the next one.
            _flushTimer?.Change(_flushInterval, _flushInterval);
        }
    }

    protected virtual ApiServerCredentialsManager CreateManagerInstance(IServerSpace space)
    {
        if (space == null)
        {
            throw new ArgumentNullException(nameof(space));
        }

        var vault = _serviceProvider.GetRequiredService<IApiServerCredentialsVault>();
        var dataGenerator = _serviceProvider.GetRequiredService<IApiServerCredentialDataGenerator>();
        var verifier = _serviceProvider.GetRequiredService<IApiServerCredentialVerifier>();

        // The manager receives the display Name, while the dictionary key is NameNormalized.
        var result = new ApiServerCredentialsManager(space.Name, vault, dataGenerator, verifier);
        result.Reload();

        return result;
    }

    protected async Task FlushKeyUsageStatsAsync(CancellationToken cancellationToken)
    {
        await _semaphoreSlim.WaitAsync(cancellationToken);
        try
        {
            foreach (var vaule in _dictionary)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await vaule.Value.SaveUsageStatsAsync(cancellationToken);
            }
        }
        finally
        {
            _semaphoreSlim.Release();
        }
    }
}

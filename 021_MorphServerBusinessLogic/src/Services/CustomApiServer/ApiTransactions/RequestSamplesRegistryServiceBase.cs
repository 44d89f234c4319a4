/*
 * Collects API request samples per space. Register filters a transaction by the module's sample
 * setting and by its result, then pushes it into the space's store, which the subclass creates and
 * fills. TryGetFor hands that store back to readers. Stores live in one concurrent dictionary for
 * the lifetime of the instance, and nothing in this class removes them.
 */
using System.Collections.Concurrent;

using Microsoft.FSharp.Core;

using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

/// <summary>
/// Shared registry plumbing: a per-space store keyed by normalized space name, with
/// restriction filtering (none/only-failed/both) and result-type filtering. The
/// kind-specific store type is a generic parameter.
/// </summary>
public abstract class RequestSamplesRegistryServiceBase<TStore>
    where TStore : class
{
    private readonly ConcurrentDictionary<string, TStore> _dictionary = new ();

    protected abstract TStore CreateStore();

    protected abstract void PushToStore(TStore store, ApiServerTransaction transaction);

    public void Register(ApiServerTransaction transaction, ApiServerModule apiServerModule)
    {
        ArgumentNullException.ThrowIfNull(transaction);

        if (!CanCollectByRestrictions(
                transaction.Result,
                apiServerModule.Environment.Settings.RequestSamples))
        {
            return;
        }

        if (!CanCollectByResultType(transaction.Result))
        {
            return;
        }

        // Space names are normalized on both write and read, so names that normalize alike share
        // one store.
        var normalized = SpaceBaseHelper.NormalizeName(transaction.SpaceName);
        // Acts as a get-or-add because the update delegate keeps the existing store. Under
        // concurrent calls CreateStore may run more than once, but only one store per normalized
        // name is kept.
        var store = _dictionary.AddOrUpdate(
            normalized,
            _ => CreateStore(),
            (_, resultRequest) => resultRequest);

        PushToStore(store, transaction);
    }

    public FSharpOption<TStore> TryGetFor(ApiServerModule apiServerModule)
    {
        ArgumentNullException.ThrowIfNull(apiServerModule);

        var normalized = SpaceBaseHelper.NormalizeName(apiServerModule.SpaceName);

        if (!_dictionary.TryGetValue(normalized, out var store))
        {
            // No sample has yet been registered for this space.
            return FSharpOption<TStore>.None;
        }

        return store.SomeIfNotNull();
    }

    private static bool CanCollectByRestrictions(ApiTransactionResultType transactionResult, RequestSamples settingsRequestSamples)
    {
        // None collects nothing, OnlyFailed collects only failures, and Both collects successes
        // and failures. Any other setting case throws NotSupportedException.
        return settingsRequestSamples switch
        {
            _ when settingsRequestSamples.IsNone => false,
            _ when settingsRequestSamples.IsOnlyFailed => transactionResult is ApiTransactionResultType.Failure,
            _ when settingsRequestSamples.IsBoth => transactionResult is ApiTransactionResultType.Failure or ApiTransactionResultType.Success,
            _ => throw new NotSupportedException()
        };
    }

    private static bool CanCollectByResultType(ApiTransactionResultType transactionResult)
    {
        return transactionResult is ApiTransactionResultType.Success or ApiTransactionResultType.Failure;
    }
}

using System.Collections.Concurrent;

using Microsoft.FSharp.Core;

using Morph.FSContracts;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

/// <summary>
/// Default implementation of `IModuleRequestSamples`. `TKey` is the module's kind-specific key,
/// e.g. `ODataEndpointId` for OData endpoints.
/// </summary>
public abstract class ModuleRequestSamplesBase<TKey> : IModuleRequestSamples<TKey>
    where TKey : notnull
{
    /// <summary>
    /// One transaction set per module key; entries live until Delete, and purges empty them without
    /// removing the key.
    /// </summary>
    private readonly ConcurrentDictionary<TKey, ApiServerEndpointTransactionsByHttpMethod> _moduleRequests = new ();

    /// <summary>
    /// Extracts the store key from a transaction. Returns a none option when the transaction
    /// does not relate to the concrete module — the request is ignored by the base store.
    /// </summary>
    protected abstract FSharpOption<TKey> TryGetKey(ApiServerTransaction transaction);

    public void Push(ApiServerTransaction transaction)
    {
        ArgumentNullException.ThrowIfNull(transaction);

        var keyOption = TryGetKey(transaction);
        if (OptionExt.IsNone(keyOption))
        {
            return;
        }

        // The update delegate returns the existing value, so this is get-or-add; under a race the
        // factory may run twice, but only one instance is kept.
        _moduleRequests
        .AddOrUpdate(keyOption.Value, _ => new ApiServerEndpointTransactionsByHttpMethod(), (_, resultRequest) => resultRequest)
        .Push(transaction);
    }

    public ApiServerTransaction[] GetAllBy(TKey key, ApiTransactionResultType resultType, FSharpOption<string> httpMethod)
    {
        // An unknown key yields an empty array, never null.
        if (!_moduleRequests.TryGetValue(key, out var apiServerEndpointTransactionsByHttpMethod))
        {
            return [];
        }

        return apiServerEndpointTransactionsByHttpMethod.GetAllBy(resultType, httpMethod);
    }

    public void Purge(TKey key, ApiTransactionResultType state, FSharpOption<string> httpMethod)
    {
        if (_moduleRequests.TryGetValue(key, out var apiServerEndpointTransactionsByHttpMethod))
        {
            apiServerEndpointTransactionsByHttpMethod.Purge(state, httpMethod);
        }
    }

    public void MassPurge(ApiTransactionResultType resultType)
    {
        foreach (var kvp in _moduleRequests)
        {
            // None for the HTTP method is passed to purge across all methods.
            kvp.Value.Purge(resultType, FSharpOption<string>.None);
        }
    }

    /// <summary>
    /// Removing a key that is absent is a no-op.
    /// </summary>
    public void Delete(TKey key)
    {
        _moduleRequests.TryRemove(key, out _);
    }
}

/*
 * Collects request samples of finished transactions, one sample store per normalized space name.
 * Register applies two filters: the module's request-sample setting and the transaction's result
 * type. Only when both pass does it push the transaction into the space's store, which is created
 * by the first qualifying transaction. TryGetFor returns that store as an option, or None when the
 * space has none yet.
 */
using System.Collections.Concurrent;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

public class ApiServerRequestSamplesRegistryService : IApiServerRequestSamplesRegistryService
{
    private ConcurrentDictionary<string, IApiServerModuleRequestSamples> _dictionary = new();

    public void Register(ApiServerTransaction transaction, ApiServerModule apiServerModule)
    {
        transaction = transaction ?? throw new System.ArgumentNullException(nameof(transaction));
        ApiTransactionResultType transactionResult = transaction.Result;

        //request samples collect restrictions
        if (!CanCollectByRestrictions(transactionResult, apiServerModule.Environment.Settings.RequestSamples))
        {
            return;
        }

        if (!CanCollectByResultType(transactionResult))
        {
            return;
        }

        string normalizeName = SpaceBaseHelper.NormalizeName(transaction.SpaceName);
        // The update delegate returns the existing store unchanged, so this acts as get-or-create.
        // Push is then applied to whichever store comes back.
        _dictionary.AddOrUpdate(
            normalizeName,
            _ => new ApiServerModuleRequestSamples(),
            (state, resultRequest) => resultRequest).Push(transaction);
    }

    private bool CanCollectByRestrictions(ApiTransactionResultType transactionResult,
        RequestSamples settingsRequestSamples)
    {
        var requestSamples = settingsRequestSamples;
        // A setting of None turns collection off for the module.
        if (requestSamples.IsNone)
        {
            return false;
        }

        // With the failed-only setting, just RequestUnhandledException results are kept, so
        // successes are dropped here.
        if (requestSamples.IsOnlyFailed)
        {
            return transactionResult == ApiTransactionResultType.RequestUnhandledException;
        }

        if (requestSamples.IsBoth)
        {
            return transactionResult == ApiTransactionResultType.RequestUnhandledException ||
                   transactionResult == ApiTransactionResultType.Success;
        }

        // Any setting case other than None, OnlyFailed and Both throws, so Register throws for it.
        throw new System.NotSupportedException();
    }

    /// <summary>
    /// Second, overridable filter. With the Both setting it accepts exactly the same results as the
    /// restriction check.
    /// </summary>
    protected virtual bool CanCollectByResultType(ApiTransactionResultType transactionResult)
    {
        return transactionResult == ApiTransactionResultType.RequestUnhandledException ||
               transactionResult == ApiTransactionResultType.Success;
    }

    public FSharpOption<IApiServerModuleRequestSamples> TryGetFor(ApiServerModule apiServerModule)
    {
        apiServerModule = apiServerModule ?? throw new System.ArgumentNullException(nameof(apiServerModule));
        string normalizeName = SpaceBaseHelper.NormalizeName(apiServerModule.SpaceName);
        if (!_dictionary.TryGetValue(normalizeName, out IApiServerModuleRequestSamples apiServerModuleRequestSamples))
        {
            return FSharpOption<IApiServerModuleRequestSamples>.None;
        }

        return apiServerModuleRequestSamples.SomeIfNotNull();
    }
}

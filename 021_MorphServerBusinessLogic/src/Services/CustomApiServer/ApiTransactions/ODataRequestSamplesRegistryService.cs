/*
 * Binds the generic samples registry to OData: each space gets its own ODataModuleRequestSamples
 * store, created on first registration, and each accepted transaction is pushed into it.
 */
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

public class ODataRequestSamplesRegistryService : RequestSamplesRegistryServiceBase<IODataModuleRequestSamples>, IODataRequestSamplesRegistryService
{
    protected override IODataModuleRequestSamples CreateStore() => new ODataModuleRequestSamples();

    protected override void PushToStore(IODataModuleRequestSamples store, ApiServerTransaction transaction) => store.Push(transaction);
}

/*
 * Supplies the OData key for the shared per-module sample store: transactions are grouped by their
 * OData endpoint id, and the base Push ignores those without one.
 */
using Microsoft.FSharp.Core;

using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

public class ODataModuleRequestSamples : ModuleRequestSamplesBase<ODataEndpointId>, IODataModuleRequestSamples
{
    protected override FSharpOption<ODataEndpointId> TryGetKey(ApiServerTransaction transaction) => transaction.ODataEndpointId;
}

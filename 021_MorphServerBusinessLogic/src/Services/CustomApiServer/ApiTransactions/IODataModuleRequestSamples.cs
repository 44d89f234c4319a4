using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

/// <summary>
/// Keeps recent request samples of an OData module, by endpoint.
/// </summary>
public interface IODataModuleRequestSamples : IModuleRequestSamples<ODataEndpointId>
{
}

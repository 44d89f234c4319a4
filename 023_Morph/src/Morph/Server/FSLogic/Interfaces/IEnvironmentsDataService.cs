using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.CustomApiServer.DataServiceRequests;
using Morph.Server.FSLogic.Models.CustomApiServer.DbEntities;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Service for retrieving morph environments information
/// </summary>
public interface IEnvironmentsDataService
{

    /// <summary>
    /// Retrieves environment
    /// </summary>
    FSharpOption<EnvironmentEntity> Get();
    /// <summary>
    /// Adds new environment info
    /// </summary>
    /// <param name="request"></param>
    EnvironmentEntity Add(CreateEnvironmentDataRequest request);

    /// <summary>
    /// Updates environment info
    /// </summary>
    /// <param name="request"></param>
    EnvironmentEntity Update(UpdateEnvironmentDataRequest request);
}

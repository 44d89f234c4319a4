/*
 * Reads and updates a space's API environment settings; GetAsync returns an F# option, so callers
 * must handle None, while UpdateAsync returns the settings directly.
 */
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

public interface IApiEnvironmentsConfigurationsAccessLayer
{
    public Task<FSharpOption<ApiServerEnvironmentSettings>> GetAsync(IServerSpace space);
    Task<ApiServerEnvironmentSettings> UpdateAsync(IServerSpace space, UpdateEnvironmentRequest request);
}

/*
 * Declares writing and deleting endpoint configurations per space and environment, generic over
 * definition and configuration types.
 */
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public interface IEndpointsConfigurationsWriter<TDefinition, in TConfiguration>
    {
        /// <summary>
        /// The previous definition is an F# option, so a write may have nothing before it.
        /// </summary>
        Task WriteConfigurationAsync(IServerSpace space, ApiServerEnvironment environment, TConfiguration configuration, FSharpOption<TDefinition> previousDefinition);
        Task DeleteConfigurationAsync (IServerSpace space, ApiServerEnvironment environment, TConfiguration configuration);
    }
}

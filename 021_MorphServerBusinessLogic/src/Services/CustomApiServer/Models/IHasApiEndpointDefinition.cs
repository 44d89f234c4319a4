/*
 * Marks a type that exposes the API server endpoint definition it relates to, so code can read
 * that definition without knowing the concrete type. The single read-only property is the only
 * requirement.
 */
using System.Security.Claims;
using Microsoft.Extensions.DependencyInjection;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiMiddleware;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.Models
{
    public interface IHasApiEndpointDefinition
    {
        ApiServerEndpointDefinition ApiEndpointDefinition { get; }
    }
}

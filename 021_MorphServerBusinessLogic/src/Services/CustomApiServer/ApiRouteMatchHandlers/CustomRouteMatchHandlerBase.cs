/*
 * Empty abstract base that the route-match error handlers share; it declares no members at all.
 */
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;


public abstract class CustomRouteMatchHandlerBase
{ }

/*
 * Gathers the attributes shared by the identity-provider admin controllers: the admin access
 * policy, the initiator-context filter, and IdP-specific error handling with its preamble; it adds
 * no members.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Server.WebConsole.ApiExceptionHandlers;
using Morph.Server.WebConsole.Filters;

namespace Morph.Server.WebConsole.Controllers.Api.V1.Admin
{
    [AuthorizeAccessRoles(Policy = "AdminAccess")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    [ApiErrorHandlingConfiguration(ErrorPreamble = "IdP error", ExceptionHandlerType = typeof(IdPApiErrorExceptionHandler))]
    public class BaseIdPApiController: BaseApiController
    {
    }
}

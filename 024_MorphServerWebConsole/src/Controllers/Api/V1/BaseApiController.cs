using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// The base of the v1 API controllers. The filters, routes and access policies stand on each
    /// controller; the base answers a refused request as the access filters do: 401 to an anonymous
    /// initiator, 403 with a message to a known one. Each request is first authenticated by its session key
    /// (AuthenticateByHeader, the lowest filter order), which stores the initiator the access filters read.
    /// An exception of an action is answered by the API error filter (which reads the actions'
    /// ApiErrorHandlingConfiguration), as the controllers outside this base name it themselves.
    /// </summary>
    [AuthenticateByHeader]
    [ServiceFilter(typeof(ApiErrorFilterAttribute))]
    public abstract class BaseApiController : Controller
    {
        private const string DefaultForbiddenMessage = "Accessing to this resource is forbidden.";

        protected virtual IActionResult Challenge(ICurrentContext currentContext)
        {
            return Challenge(currentContext, DefaultForbiddenMessage);
        }

        /// <summary>
        /// The same answer for a controller that holds only the initiator of the request (no space).
        /// </summary>
        protected virtual IActionResult Challenge(ICurrentInitiatorContext currentContext)
        {
            return Challenge(currentContext, DefaultForbiddenMessage);
        }

        protected virtual IActionResult Challenge(ICurrentInitiatorContext currentContext, string forbiddenMessage)
        {
            if (currentContext.InitiatorContext != null && currentContext.InitiatorContext.InitiatorAuthentication.IsAnonymous)
                return ErrorResponseBuilder.Unauthorized("Unauthorized");
            return ErrorResponseBuilder.Forbidden(forbiddenMessage);
        }

        protected virtual IActionResult Challenge(ICurrentContext currentContext, string forbiddenMessage)
        {
            if (currentContext.InitiatorContext != null && currentContext.InitiatorContext.InitiatorAuthentication.IsAnonymous)
                return ErrorResponseBuilder.Unauthorized("Unauthorized");
            return ErrorResponseBuilder.Forbidden(forbiddenMessage);
        }

        /// <summary>
        /// A refused authorization check: the reasons of its failed requirements make the message,
        /// the default one stands when they give none.
        /// </summary>
        protected virtual IActionResult AuthorizationChallengeResponse(ICurrentContext currentContext, AuthorizationResult authorizationResult, string defaultForbiddenMessage)
        {
            var reasons = authorizationResult.GetFailureReasons()
                .Select(reason => reason?.Message)
                .Where(message => !string.IsNullOrEmpty(message))
                .ToList();
            return Challenge(currentContext, reasons.Count > 0 ? string.Join("; ", reasons) : defaultForbiddenMessage);
        }
    }

    /// <summary>
    /// The base of the API controllers that serve one space feature (tasks, files, pages...): the space
    /// of the route and the initiator are set on the request context before the action runs.
    /// </summary>
    [ServiceFilter(typeof(RequireSpaceContextAttribute))]
    public abstract class FeatureBaseApiController : BaseApiController
    {
        /// <summary>The space and initiator of the request.</summary>
        protected ICurrentContext CurrentContext => HttpContext.RequestServices.GetRequiredService<ICurrentContext>();

        /// <summary>
        /// Answers the DTO with the document version of what it shows as its ETag, which the client
        /// sends back (If-Match) on its next change.
        /// </summary>
        protected IActionResult OkWithDocumentVersionETag(object dto, IHasDocumentVersion versionSource)
        {
            Response.Headers.ETag = "\"" + versionSource.DocumentVersion.AsString() + "\"";
            return Ok(dto);
        }

        /// <summary>
        /// Answers 201 with the location of what was created and the DTO, with the document version of what it
        /// shows as its ETag (as OkWithDocumentVersionETag does).
        /// </summary>
        protected IActionResult CreatedWithDocumentVersionETag(Uri location, object dto, IHasDocumentVersion versionSource)
        {
            Response.Headers.ETag = "\"" + versionSource.DocumentVersion.AsString() + "\"";
            return Created(location, dto);
        }

        /// <summary>
        /// The document version the request's If-Match header names; without one, no version is asked for.
        /// </summary>
        protected DocumentVersionMatchCondition GetDocumentVersionMatchCondition()
        {
            var ifMatch = Request.Headers.IfMatch.ToString().Trim();
            if (string.IsNullOrEmpty(ifMatch))
            {
                return DocumentVersionMatchCondition.NotSpecified;
            }

            return DocumentVersionMatchCondition.NewIfMatch(DocumentVersion.FromString(ifMatch.Trim('"')));
        }
    }
}

/*
 * Serves the Web Automation environment configuration of the current space through one read-only
 * GET action. The action first checks that the initiator may view the environment on the space. It
 * then combines three inputs into one DTO: the feature state from the feature resolver, the
 * environment config from the configuration retriever, and the permissions evaluated for the
 * initiator on that space.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.WebAutomation.Environment;
using Morph.Server.FSLogic.Authorization.DiscoveryEvaluator;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.WebHooks.Interfaces;
using Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// Web Automation access point for environment configuration
    /// </summary>
    [TrackRecentSection(TrackedFeature.WebAutomation)]
    [Route("api/v1/space/{spaceid}/web-automation/environment")]
    public class GatewayEnvironmentController : FeatureBaseApiController
    {
        private readonly ICurrentContext _currentContext;
        private readonly IAuthorizationService _authorizationService;
        private readonly IWebAutomationFeatureResolver _webAutomationFeatureResolver;
        private readonly IWebAutomationConfigurationRetriever _webAutomationConfigurationRetriever;

        public GatewayEnvironmentController(ICurrentContext currentContext, 
            IAuthorizationService authorizationService, 
            IWebAutomationFeatureResolver webAutomationFeatureResolver,
            IWebAutomationConfigurationRetriever webAutomationConfigurationRetriever)
        {
            _currentContext = currentContext;
            _authorizationService = authorizationService;
            _webAutomationFeatureResolver = webAutomationFeatureResolver;
            _webAutomationConfigurationRetriever = webAutomationConfigurationRetriever;
        }

        /// <summary>
        /// Retrieves the Web Automation environment config
        /// </summary>
        [HttpGet]
        [AllowNoLicenceAccess]
        public async Task<IActionResult> Get(CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            // Authorization is called with CancellationToken.None, so only the configuration
            // retrieval observes the request's cancellation token.
            var hasAccess = await _authorizationService.AuthorizeAsync(
                principal: _currentContext.InitiatorContext,
                resource: new WebSpaceResource(space),
                operations: WebAutomationOperations.ViewEnvironment,
                token: CancellationToken.None);
            if (!hasAccess.Succeeded)
            {
                return Challenge(_currentContext);
            }

            // The feature state is read separately from the configuration, and the mapper receives
            // both, so the response carries the state alongside the retrieved config.
            var featureState = _webAutomationFeatureResolver.GetFeatureState(space);
            var config = _webAutomationConfigurationRetriever.RetrieveEnvironment(space, cancellationToken);
            // Permissions are evaluated from the initiator and the space rather than taken from
            // the authorization result above. The DTO therefore describes the caller's evaluated
            // Web Automation permissions, not just the outcome of the ViewEnvironment check.
            var evaluatedPermissions = WebAutomationPermissionsDiscoveryEvaluator.Evaluate(_currentContext.InitiatorContext, space);
            var dto = WebAutomationEnvironmentDtoMapper.ToDto(featureState, config, evaluatedPermissions);
            return Ok(dto);
        }
    }
}

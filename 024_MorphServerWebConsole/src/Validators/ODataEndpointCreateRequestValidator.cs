/*
 * Checks a request to create an OData endpoint, adding every error to the controller's ModelState.
 * UrlPath is parsed as a route only when it is non-empty. A non-empty name must be a valid OData
 * identifier, and the name is also measured against the endpoints folder's path length limits
 * through ODataEndpointFileHelper. Data annotation validation runs last. The errors accumulate
 * rather than stop at the first one, so a single name can carry both an identifier error and a
 * length error under "EndpointName".
 */
using Microsoft.AspNetCore.Mvc;
using System;

namespace Morph.Server.WebConsole.Validators
{
    public sealed class ODataEndpointCreateRequestValidator
        : ModelStateExtendedValidatorBase<Dto.V1.CustomApiServer.Endpoints.ODataEndpointCreateRequestDto>
    {
        public ODataEndpointCreateRequestValidator(ControllerBase controllerBase) : base(controllerBase)
        {
        }

        public void Validate(
            FSLogic.Models.CustomApiServer.ApiServerEnvironment apiServerEnvironment,
            Dto.V1.CustomApiServer.Endpoints.ODataEndpointCreateRequestDto dto)
        {
            if (apiServerEnvironment == null) throw new ArgumentNullException(nameof(apiServerEnvironment));
            if (dto == null) throw new ArgumentNullException(nameof(dto));

            if (!string.IsNullOrEmpty(dto.UrlPath))
            {
                if (new BusinessLogic.Services.CustomRouting.CustomApiRouteParser().Parse(dto.UrlPath, true) is FSLogic.Models.CustomApiServer.CustomRouteParseResult.Error parseError)
                {
                    ModelStateDictionary.AddModelError(nameof(dto.UrlPath), parseError.ex.Message);
                }
            }

            if (!string.IsNullOrEmpty(dto.EndpointName) && !BusinessLogic.Services.OData.ODataWriter.IsValidIdentifier(dto.EndpointName))
            {
                ModelStateDictionary.AddModelError(nameof(dto.EndpointName), "Endpoint name may contain only Latin letters, digits, and underscores, and cannot start with a digit.");
            }

            // This check runs even when EndpointName is empty, and the helper decides what an
            // empty name means. Its results use the same ApiEndpointFileValidationResult cases as
            // the API endpoint validators.
            var endpointFileValidationResult = FSLogic.Models.CustomApiServer.ODataEndpointFileHelper.ValidateEndpointName(
                         apiServerEnvironment.EndpointsLocationPath.value, dto.EndpointName);
            if (!endpointFileValidationResult.IsOk)
            {
                // An unknown failure type throws NotSupportedException, so it reaches the caller
                // as an exception instead of a ModelState entry.
                switch (endpointFileValidationResult)
                {
                    case FSLogic.Models.CustomApiServer.ApiEndpointFileValidationResult.EmptyLengthExceeded emptyLengthExceeded:
                        ModelStateDictionary.AddModelError(
                            nameof(dto.EndpointName),
                            $"Maximum endpoint file path length exceeded. Specify the endpoint name with no more than {emptyLengthExceeded.maxAllowedEndpointNameLength} characters.");
                        break;
                    case FSLogic.Models.CustomApiServer.ApiEndpointFileValidationResult.TotalLengthExceeded totalLengthExceeded:
                        ModelStateDictionary.AddModelError(
                            nameof(dto.EndpointName),
                            $"Maximum endpoint file path length exceeded. Limit endpoint name to {totalLengthExceeded.maxAllowedEndpointNameLength} characters.");
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }

            ControllerBase.TryValidateModel(dto);
        }
    }
}

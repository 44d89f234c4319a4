/*
 * Checks a request to create an API endpoint and adds errors straight to the controller's
 * ModelState. The route in UrlPath is parsed unless the caller allows an empty path and the path
 * is null or empty. The endpoint name is then checked against the file path length limits of the
 * environment's endpoints folder, with each failure kind getting its own message. Validate returns
 * void and does not call TryValidateModel, so annotation validation is left to the caller.
 */
using Microsoft.AspNetCore.Mvc;
using System;

namespace Morph.Server.WebConsole.Validators
{
    public sealed class ApiServerEndpointCreateRequestValidator
        : ModelStateExtendedValidatorBase<Dto.V1.CustomApiServer.Endpoints.ApiServerEndpointCreateRequestDto>
    {
        public void Validate(
            FSLogic.Models.CustomApiServer.ApiServerEnvironment apiServerEnvironment,
            Dto.V1.CustomApiServer.Endpoints.ApiServerEndpointCreateRequestDto dto,
            bool allowEmptyUrlPath)
        {
            if (apiServerEnvironment == null) throw new ArgumentNullException(nameof(apiServerEnvironment));
            if (dto == null) throw new ArgumentNullException(nameof(dto));

            // With allowEmptyUrlPath true, an empty UrlPath skips parsing. With it false, "" is
            // still parsed and the parser decides, and any non-empty path is parsed in both cases.
            if (!(allowEmptyUrlPath && string.IsNullOrEmpty(dto.UrlPath)))
            {
                if (new BusinessLogic.Services.CustomRouting.CustomApiRouteParser().Parse(dto.UrlPath, true) is FSLogic.Models.CustomApiServer.CustomRouteParseResult.Error parseError)
                {
                    ModelStateDictionary.AddModelError(nameof(dto.UrlPath), parseError.ex.Message);
                }
            }
            
            var endpointFileValidationResult = FSLogic.Models.CustomApiServer.ApiEndpointFileHelper.ValidateEndpointName(
                         apiServerEnvironment.EndpointsLocationPath.value, dto.EndpointName);
            // When the name fits, the method ends here; nothing follows the length check.
            if (endpointFileValidationResult.IsOk)
            {
                return;
            }

            // Each known failure adds its message and returns. An unrecognised failure type throws
            // NotSupportedException.
            switch (endpointFileValidationResult)
            {
                case FSLogic.Models.CustomApiServer.ApiEndpointFileValidationResult.EmptyLengthExceeded emptyLengthExceeded:
                    ModelStateDictionary.AddModelError(
                        nameof(dto.EndpointName),
                        $"Maximum endpoint file path length exceeded. Specify the endpoint name with no more than {emptyLengthExceeded.maxAllowedEndpointNameLength} characters.");
                    return;
                case FSLogic.Models.CustomApiServer.ApiEndpointFileValidationResult.TotalLengthExceeded totalLengthExceeded:
                    ModelStateDictionary.AddModelError(
                        nameof(dto.EndpointName),
                        $"Maximum endpoint file path length exceeded. Limit endpoint name to {totalLengthExceeded.maxAllowedEndpointNameLength} characters.");
                    return;
                default:
                    throw new NotSupportedException();
            }
        }

        public ApiServerEndpointCreateRequestValidator(ControllerBase modelStateDictionary) : base(modelStateDictionary)
        {
            
        }
    }
}

/*
 * Checks a JSON Patch update of an API endpoint and writes any errors into the controller's
 * ModelState. It receives the environment, the updated DTO and the patch document. The URL path is
 * parsed as a route only when the patch replaces "/urlPath". The endpoint name is always checked
 * against the path length limits of the environment's endpoints folder. Data annotation validation
 * runs last, and the method returns itself so calls can be chained. Callers read the outcome from
 * ModelStateDictionary.
 */
using Microsoft.AspNetCore.JsonPatch;
using System;
using System.Linq;
using Microsoft.AspNetCore.JsonPatch.Operations;

namespace Morph.Server.WebConsole.Validators
{
    public sealed class ApiServerEndpointConfigurationPatchRequestValidator
        : ModelStateExtendedValidatorBase<Dto.V1.CustomApiServer.Endpoints.ApiServerEndpointConfigurationUpdateRequestDto>
    {
        public ApiServerEndpointConfigurationPatchRequestValidator(
            Microsoft.AspNetCore.Mvc.ControllerBase controllerBase) : base(controllerBase)
        {
        }
        
        public ApiServerEndpointConfigurationPatchRequestValidator Validate(
            FSLogic.Models.CustomApiServer.ApiServerEnvironment apiServerEnvironment,
            Dto.V1.CustomApiServer.Endpoints.ApiServerEndpointConfigurationUpdateRequestDto updateRequestDto,
            IJsonPatchDocument patchDocument)
        {
            if (apiServerEnvironment == null) throw new ArgumentNullException(nameof(apiServerEnvironment));
            if (updateRequestDto == null) throw new ArgumentNullException(nameof(updateRequestDto));

            // Only a Replace operation on "/urlPath" triggers route parsing; the match ignores
            // case, so "/URLPath" also counts. Add or Remove operations, and patches that do not
            // touch the path, leave UrlPath unchecked.
            if(patchDocument.GetOperations().Any(x=> x.OperationType == OperationType.Replace && x.path.Equals("/urlPath", StringComparison.InvariantCultureIgnoreCase)))
            {
                // Only an Error result is reported. Its exception message becomes the ModelState
                // error under the key "UrlPath", and any other result type counts as success.
                if (new BusinessLogic.Services.CustomRouting.CustomApiRouteParser().Parse(updateRequestDto.UrlPath, true) is FSLogic.Models.CustomApiServer.CustomRouteParseResult.Error parseError)
                {
                    ModelStateDictionary.AddModelError(nameof(updateRequestDto.UrlPath), parseError.ex.Message);
                }
            }
            
            // The name is measured against EndpointsLocationPath.value, and each failure result
            // carries the longest name that would still fit.
            var endpointFileValidationResult = FSLogic.Models.CustomApiServer.ApiEndpointFileHelper.ValidateEndpointName(
                         apiServerEnvironment.EndpointsLocationPath.value, updateRequestDto.EndpointName);
            if (!endpointFileValidationResult.IsOk)
            {
                // The two length failures map to two messages. Any other non-OK result throws
                // NotSupportedException instead of adding a model error.
                switch (endpointFileValidationResult)
                {
                    case FSLogic.Models.CustomApiServer.ApiEndpointFileValidationResult.EmptyLengthExceeded emptyLengthExceeded:
                        ModelStateDictionary.AddModelError(
                            nameof(updateRequestDto.EndpointName),
                            $"Maximum endpoint file path length exceeded. Set endpoint name with no more than {emptyLengthExceeded.maxAllowedEndpointNameLength} characters.");
                        break;
                    case FSLogic.Models.CustomApiServer.ApiEndpointFileValidationResult.TotalLengthExceeded totalLengthExceeded:
                        ModelStateDictionary.AddModelError(
                            nameof(updateRequestDto.EndpointName),
                            $"Maximum endpoint file path length exceeded. The possible name lenght is {totalLengthExceeded.maxAllowedEndpointNameLength} characters.");
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }

            // Annotation errors go into the same ModelState as the errors above. The bool that
            // TryValidateModel returns is discarded, so ModelState alone holds the outcome.
            ControllerBase.TryValidateModel(updateRequestDto);

            return this;
        }
    }
}

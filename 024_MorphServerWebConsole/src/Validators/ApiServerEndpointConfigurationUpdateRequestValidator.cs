/*
 * Checks a full update of an API endpoint configuration. UrlPath is always parsed as a route, and
 * an Error result adds its exception message under "UrlPath". Data annotation validation follows,
 * and the validator returns itself for chaining. Unlike the patch validator, this one does no
 * endpoint name length check.
 */
using System;

namespace Morph.Server.WebConsole.Validators
{
    public sealed class ApiServerEndpointConfigurationUpdateRequestValidator : ModelStateExtendedValidatorBase<Dto.V1.CustomApiServer.Endpoints.ApiServerEndpointConfigurationUpdateRequestDto>
    {
        public ApiServerEndpointConfigurationUpdateRequestValidator(
            Microsoft.AspNetCore.Mvc.ControllerBase controllerBase) : base(controllerBase)
        {
        }
        
        public ApiServerEndpointConfigurationUpdateRequestValidator Validate(Dto.V1.CustomApiServer.Endpoints.ApiServerEndpointConfigurationUpdateRequestDto updateRequestDto)
        {
            if (updateRequestDto == null) throw new ArgumentNullException(nameof(updateRequestDto));

            // There is no empty-path shortcut here, so the parser alone decides whether a null or
            // empty UrlPath is an error.
            if (new BusinessLogic.Services.CustomRouting.CustomApiRouteParser().Parse(updateRequestDto.UrlPath, true) is FSLogic.Models.CustomApiServer.CustomRouteParseResult.Error parseError)
            {
                ModelStateDictionary.AddModelError(nameof(updateRequestDto.UrlPath), parseError.ex.Message);
            }

            ControllerBase.TryValidateModel(updateRequestDto);

            return this;
        }
    }
}

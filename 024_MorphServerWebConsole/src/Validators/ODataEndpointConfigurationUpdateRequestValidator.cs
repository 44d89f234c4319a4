/*
 * Checks an OData endpoint configuration update. UrlPath is always parsed as a route, and an Error
 * result adds its exception message. A non-empty endpoint name must pass
 * ODataWriter.IsValidIdentifier. Data annotation validation follows, and the validator returns
 * itself for chaining.
 */
using Microsoft.AspNetCore.Mvc;
using System;

namespace Morph.Server.WebConsole.Validators
{
    public sealed class ODataEndpointConfigurationUpdateRequestValidator
        : ModelStateExtendedValidatorBase<Dto.V1.CustomApiServer.Endpoints.ODataEndpointConfigurationUpdateRequestDto>
    {
        public ODataEndpointConfigurationUpdateRequestValidator(ControllerBase controllerBase)
            : base(controllerBase)
        {
        }

        public ODataEndpointConfigurationUpdateRequestValidator Validate(
            Dto.V1.CustomApiServer.Endpoints.ODataEndpointConfigurationUpdateRequestDto dto)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));

            if (new BusinessLogic.Services.CustomRouting.CustomApiRouteParser().Parse(dto.UrlPath, true) is FSLogic.Models.CustomApiServer.CustomRouteParseResult.Error parseError)
            {
                ModelStateDictionary.AddModelError(nameof(dto.UrlPath), parseError.ex.Message);
            }

            // A null or empty name skips the identifier check, so an absent name is left to
            // annotation validation. A name that fails the check gets the fixed message shown.
            if (!string.IsNullOrEmpty(dto.EndpointName) && !BusinessLogic.Services.OData.ODataWriter.IsValidIdentifier(dto.EndpointName))
            {
                ModelStateDictionary.AddModelError(nameof(dto.EndpointName), "Endpoint name may contain only Latin letters, digits, and underscores, and cannot start with a digit.");
            }

            ControllerBase.TryValidateModel(dto);

            return this;
        }
    }
}

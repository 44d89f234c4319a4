/*
 * Validates Active Directory connection settings posted by an administrator and, on success,
 * returns the server, the login and an encoded handle of the checked request. ValidateSettings
 * builds a connection model from the request and passes it to the integration service. It then
 * encodes the request through IHandleEncoder, and ActiveDirectorySettingsDtoBuilder.ToSaveRequest
 * can later decode that handle. Every failure comes back as a general error response, not as an
 * exception.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.Dto.V1.Settings;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Models;
using Morph.Server.WebConsole.Services;
using Morph.Server.Dto.V1.Admin.ActiveDirectory;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/admin/activedirectory")]
    [AuthorizeAccessRoles(Policy = "AdminAccess")]
    public class ActiveDirectoryApiController : BaseApiController
    {
        private readonly IHandleEncoder _handleEncoder;

        public ActiveDirectoryApiController(IHandleEncoder handleEncoder)
        {
            _handleEncoder = handleEncoder;
        }

        /// <summary>
        /// Checks Microsoft Active Directory settings updated in the request.
        /// </summary>
        [AllowNoLicenceAccess]
        [HttpPost("validatesettings")]
        public IActionResult ValidateSettings([FromBody] ActiveDirectoryValidateSettingsRequestDto requestDto, [FromServices] IActiveDirectoryIntegrationService activeDirectoryIntegrationService)
        {
            try
            {
                // With a blank server, the login and password are cleared on the request itself,
                // so both the model and the handle encoded later carry empty credentials.
                if (string.IsNullOrWhiteSpace(requestDto.Server))
                {
                    requestDto.UserLogin = requestDto.Password = string.Empty;
                }
                var modelData = new ActiveDirectoryConnectionSettings
                                    {
                                        Password = requestDto.Password,
                                        Server = requestDto.Server,
                                        UserLogin = requestDto.UserLogin
                                    };

                // Any return value is ignored, so failures reach the client only through the catch
                // blocks below, and then no handle is produced.
                activeDirectoryIntegrationService.ValidateConnectionSettings(modelData);

                // The handle encodes the whole request, password included, so the response itself
                // never carries the password.
                var requestHandle = _handleEncoder.EncodeModel(requestDto);

                var result = new ValidateSettingsResponseDto()
                {
                    Handle = requestHandle.Value,
                    UserLogin = modelData.UserLogin,
                    Server = modelData.Server
                };
                return Ok(result);
            }
            catch (COMException exception)
            when (exception.ErrorCode == -2147016646) // DC inaccessible
            {
                // This one COM error code gets a "Domain is not valid" prefix; every other
                // exception's message is returned unchanged by the next catch.
                return ErrorResponseBuilder.GeneralError($"Domain is not valid: {exception.Message}");
            }
            catch (Exception exception)
            {
                return ErrorResponseBuilder.GeneralError(exception.Message);
            }
        }
    }
}

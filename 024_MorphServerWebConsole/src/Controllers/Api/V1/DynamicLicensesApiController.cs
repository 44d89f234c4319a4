/*
 * Serves two desktop-client licensing endpoints that turn a validated request body into an
 * ObtainLicenseRequest and pass it to the dynamic user licenses service. ObtainLicense returns an
 * encoded token with its assignment id and expiry. PreviewLicense returns expiry and licensee
 * details but no token. Both actions share the same validation and request-building steps and map
 * service failures through BuildErrorResponse.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.Dto.Error;
using Morph.Server.Dto.V1.DynamicLicenses;
using Morph.Server.FSLogic.Constants;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.DynamicLicensing;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using Morph.Server.FSLogic.DynamicLicensing;
using Morph.Server.WebConsole.Extensions;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/dynamicLicenses")]
    [ProtectionTokenRequired]
    public class DynamicLicensesApiController(
        IDynamicUserLicensesService dynamicUserLicensesService,
        IEventBusPipe<DynamicLicensesApiController> eventBusPipe)
        : BaseApiController
    {
        [AllowNoLicenceAccess]
        [HttpPost("obtainLicense")]
        [IgnoreValidation]
        public async Task<IActionResult> ObtainLicense([FromBody] ObtainLicenseRequestDto requestDto)
        {
            // A missing or unparseable body throws here instead of producing a validation
            // response.
            if (requestDto == null) throw new ArgumentNullException(nameof(requestDto));
            if (!ModelState.IsValid)
            {
                // Collects the first error message of each invalid field, puts a header line in
                // front, logs them all at Debug level and then answers with BadArguments.
                var errList = ModelState.Where(x => x.Value.Errors is { Count: >= 1 })
                    .Select(x => x.Value.Errors.First().ErrorMessage)
                    .ToList();
                errList.Insert(0, "ObtainLicense model validation failed");
                eventBusPipe.LogMulti(LogLevel.Debug, errList);
                
                return ErrorResponseBuilder.BadArguments(ModelState);
            }

            // Version.Parse throws on a malformed AppVersion string. The caller's remote IP
            // address is recorded in the initiator details next to the signature, client time and
            // supported token version.
            var d = new DesktopInitiatorDetails(requestDto.Signature,
                UserApplicationType.NewNamed(requestDto.AppName, Version.Parse(requestDto.AppVersion)), requestDto.ClientDateTime, 
                requestDto.SupportedTokenVersion, Request.HttpContext.Connection.RemoteIpAddress.ToString());
            
            var ObtainReq = new ObtainLicenseRequest(requestDto.UserName, 
                ObtainLicenseInitiator.NewDesktop(d));
            
            // Either folds the service result: the success branch maps to an
            // ObtainLicenseResponseDto and the exception branch to an error response.
            var res = await dynamicUserLicensesService.ObtainLicenseAsync(ObtainReq);
            
            var ok = new Func<ObtainLicenseResponse, IActionResult>(ok =>
            {
                var resDto = new ObtainLicenseResponseDto()
                {
                    EncodedToken = ok.EncodedToken,
                    AssignmentId = ok.AssignmentId,
                    ExpiresAt = ok.TokenExpiresAt
                };
                return Ok(resDto);
            });
            var err = new Func<Exception,IActionResult>(e =>
            {
                // No intro is passed, so the error text is the exception's own message.
                return BuildErrorResponse(null,e);
            });

            return res.Either(ok, err);
        }
        
        [AllowNoLicenceAccess]
        [HttpPost("previewLicense")]
        [IgnoreValidation]
        public async Task<IActionResult> PreviewLicense([FromBody] ObtainLicenseRequestDto requestDto)
        {
            if (requestDto == null) throw new ArgumentNullException(nameof(requestDto));
            if (!ModelState.IsValid)
            {
                var errList = ModelState.Where(x => x.Value.Errors is { Count: >= 1 })
                    .Select(x => x.Value.Errors.First().ErrorMessage)
                    .ToList();
                errList.Insert(0, "PreviewLicense model validation failed");
                eventBusPipe.LogMulti(LogLevel.Debug, errList);
                
                return ErrorResponseBuilder.BadArguments(ModelState);
            }

            var d = new DesktopInitiatorDetails(requestDto.Signature,
                UserApplicationType.NewNamed(requestDto.AppName, Version.Parse(requestDto.AppVersion)), requestDto.ClientDateTime, 
                requestDto.SupportedTokenVersion, Request.HttpContext.Connection.RemoteIpAddress.ToString());
            
            var ObtainReq = new ObtainLicenseRequest(requestDto.UserName, 
                ObtainLicenseInitiator.NewDesktop(d));
            
            // This is the same request as in ObtainLicense, sent to the preview call instead.
            var res = await dynamicUserLicensesService.PreviewLicenseAsync(ObtainReq);
            
            var ok = new Func<PreviewLicenseResponse, IActionResult>(ok =>
            {
                // Returns the pack expiration and the licensee name and email, but no token or
                // assignment id.
                var resDto = new PreviewLicenseResponseDto()
                {
                    ExpiresAt = ok.TokenExpiresAt,
                    PackExpirationDate = ok.PackExpirationDate,
                    LicenseeName = ok.LicenseeName,
                    LicenseeEmail = ok.LicenseeEmail
                };
                return Ok(resDto);
            });
            var err = new Func<Exception,IActionResult>(e =>
            {
                return BuildErrorResponse(null,e);
            });

            return res.Either(ok, err);
        }

        internal IActionResult BuildErrorResponse(string intro, Exception error)
        {
            // With intro 'Denied' and message 'No seats' the text is 'Denied. No seats'; a null or
            // empty intro leaves just 'No seats'.
            string buildCustomMsg(Exception e) => !string.IsNullOrEmpty(intro) ? $"{intro}. {e.Message}" : e.Message;
            
            // Token-obtain failures become a dynamic-licensing error that carries the contact
            // email when one is present and null when it is not. Any other exception becomes a
            // general error.
            if (error is DynamicLicenseTokenObtainException dynamicLicErr)
            {
                var errorDto = new DynamicLicensesTokenObtainInnerErrorDto(
                        dynamicLicErr.ContactEmail.Match(x => x, () => null));
                return ErrorResponseBuilder.DynamicLicensingError(buildCustomMsg(dynamicLicErr), errorDto);
            }

            return ErrorResponseBuilder.GeneralError(buildCustomMsg(error));
        }
    }
}

/*
 * Serves the admin HTTP API for dynamic licensing: a usage dashboard, user and consumer-space
 * license assignments, and checking and installing license key files. Each assignment action
 * builds a request from the route and body, awaits a service that returns a two-way result, and
 * maps success through a DTO builder to 200 OK or failure to a general error carrying its message.
 * Installing a license saves the file path in settings first and then reloads the cached license
 * key. The two upload actions stream a multipart body, reject files over 2,000,000 bytes, and pick
 * a destination folder from the system folder root or a rooted "systemFolder" form field.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.Dto.V1.Admin.ConsumerSpaceLicenses;
using Morph.Server.Dto.V1.Admin.DynamicLicenses;
using Morph.Server.Dto.V1.Settings;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.DynamicLicensing;
using Morph.Server.FSLogic.Models.DynamicLicensing;
using Morph.Server.WebConsole.Attributes;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

/// <summary>
/// The route prefix and the AdminAccess policy apply to every action, and every action except the
/// three consumer-space ones also carries AllowNoLicenceAccess.
/// </summary>
[Microsoft.AspNetCore.Mvc.Route("api/v1/admin/dynamicLicenses")]
[AuthorizeAccessRoles(Policy = "AdminAccess")]
public class DynamicLicensesAdminApiController : BaseApiController
{
    private readonly IDynamicUserLicensesService _dynamicUserLicensesService;
    private readonly IDynamicLicensingDashboardService _dynamicLicensingDashboardService;
    private readonly ICachedLicenseManager _licenseManager;
    private readonly ISettingsManager _settingsManager;
    private readonly IDynamicConsumerSpacesLicensesService _dynamicConsumerSpacesLicensesService;
    private readonly IServerLicensePreflightValidationService _serverLicensePreflightValidationService;
    private readonly ISystemFolderProvider _systemFolderProvider;

    /// <summary>
    /// All seven collaborators come from dependency injection, and the constructor only stores
    /// them.
    /// </summary>
    public DynamicLicensesAdminApiController(
        IDynamicUserLicensesService dynamicUserLicensesService,
        IDynamicLicensingDashboardService dynamicLicensingDashboardService,
        ICachedLicenseManager cachedLicenseManager,
        ISettingsManager settingsManager,
        IDynamicConsumerSpacesLicensesService dynamicConsumerSpacesLicensesService,
        IServerLicensePreflightValidationService serverLicensePreflightValidationService,
        ISystemFolderProvider systemFolderProvider)
    {
        _dynamicUserLicensesService = dynamicUserLicensesService;
        _dynamicLicensingDashboardService = dynamicLicensingDashboardService;
        _licenseManager = cachedLicenseManager;
        _settingsManager = settingsManager;
        _dynamicConsumerSpacesLicensesService = dynamicConsumerSpacesLicensesService;
        _serverLicensePreflightValidationService = serverLicensePreflightValidationService;
        _systemFolderProvider = systemFolderProvider;
    }

    /// <summary>
    /// Get summary of dynamic licensing configuration and used licenses
    /// </summary>
    [HttpGet("dashboard")]
    [AllowNoLicenceAccess]
    public async Task<IActionResult> Dashboard()
    {
        // An empty ListAssignmentsRequest is passed, so the dashboard is built with the request's
        // defaults rather than any client-supplied filter.
        LicensesDashboard licensesDashboard =
            await _dynamicLicensingDashboardService.GetLicensesDashboardAsync(new ListAssignmentsRequest());

        // The signature of the cached license key is combined with the usage data into one DTO.
        var licenseSignature = _licenseManager.GetSignature();
        var dto = DynamicLicensesDashboardDtoBuilder.ToDto(licensesDashboard, licenseSignature);

        return Ok(dto);
    }

    [HttpPost("assigned")]
    [AllowNoLicenceAccess]
    public async Task<IActionResult> AddUserAsync([FromBody] AddUserRequestDto request)
    {
        // Either takes the success branch when the service assigned the pack, giving 200 with the
        // new assignment, and otherwise gives a general error built from the failure message; the
        // actions below follow the same pattern.
        return (await _dynamicUserLicensesService.AssignAsync(new AddUserRequest(request.UserName, request.PackName, request.Tags)))
            .Either(data =>
            {
                DynamicLicenseAssignmentDto dto = DynamicLicenseAssigmentDtoBuilder.ToDto(data);
                return Ok(dto);
            },
            e => ErrorResponseBuilder.GeneralError(e.Message));
    }

    [AllowNoLicenceAccess]
    [HttpPut("assigned/{id:guid}")]
    public async Task<IActionResult> UpdateAssigned(Guid id, [FromBody] ChangeAssignmentRequestDto requestDto)
    {
        // The id comes from the route, while the row version, user name, pack and tags come from
        // the body.
        return (await _dynamicUserLicensesService.ChangeAsync(
                new ChangeAssignmentRequest(id, requestDto.UserFieldsRowVersion, requestDto.UserName, requestDto.PackName,
                    requestDto.Tags)))
            .Either(
                r =>
                {
                    ChangeAssignmentResponseDto responseDto = DynamicLicenseAssigmentDtoBuilder.ToDto(r);
                    return Ok(responseDto);
                },
                e => ErrorResponseBuilder.GeneralError(e.Message)
            );
    }

    /// <summary>
    /// Removal uses POST on a /remove route; if the query omits rowVersion, model binding leaves
    /// Guid.Empty in it.
    /// </summary>
    [HttpPost("assigned/{id:guid}/remove")]
    [AllowNoLicenceAccess]
    public async Task<IActionResult> DeleteAssigned(Guid id, [FromQuery] Guid rowVersion)
    {
        return (await _dynamicUserLicensesService.DeleteAsync(new DeleteAssignmentRequest(id, rowVersion)))
            .Either(
                r =>
                {
                    var responseDto = DynamicLicenseAssigmentDtoBuilder.ToDto(r);

                    return Ok(responseDto);
                },
                e => ErrorResponseBuilder.GeneralError(e.Message)
            );
    }

    [AllowNoLicenceAccess]
    [HttpPost("assigned/{id:guid}/revert")]
    public async Task<IActionResult> RevertRemoval(Guid id)
    {
        // Reverting takes only the id, with no row version, and calls the service's
        // quarantine-revert operation.
        return (await _dynamicUserLicensesService.RevertQuarantineAsync(new RevertQuarantineRequest(id)))
            .Either(
                r =>
                {
                    RevertDeletionResponseDto responseDto = DynamicLicenseAssigmentDtoBuilder.ToDto(r);
                    return Ok(responseDto);
                }
                ,
                e => ErrorResponseBuilder.GeneralError(e.Message)
            );
    }

    [AllowNoLicenceAccess]
    [HttpPost("prevalidateFile")]
    public async Task<IActionResult> PrevalidateLicenseFile([FromBody] PrevalidateLicenseFileRequestDto requestDto)
    {
        // The path names a file already on the server; the false flag fills the same result field
        // that prevalidateContent sets from whether the destination file exists.
        return (await _serverLicensePreflightValidationService.PrevalidateLicenseFileAsync(requestDto.FilePath)).Either(
            x => Ok(LicensePrevalidationResultDtoBuilder.ToDto(x, false)),
            e => ErrorResponseBuilder.GeneralError(e.Message));
    }

    [AllowNoLicenceAccess]
    [HttpPost("installFile")]
    public IActionResult InstallLicenseFile([FromBody] InstallLicenseFileRequestDto requestDto)
    {
        // No prevalidation happens here: the path is saved as given, then the key is reloaded, and
        // 204 is returned whatever the reload found.
        _settingsManager.Update(new SaveLicenseFilePathRequest() { LicenseFilePath = requestDto.FilePath });
        _licenseManager.ReloadLicenseKey();
        return NoContent();
    }

    [AllowNoLicenceAccess]
    [HttpPost("reloadLicense")]
    public IActionResult ReloadLicense([FromServices] ICachedLicenseFileCanRefreshEvaluator licenseFileCanRefreshEvaluator)
    {
        // The reload happens only when the evaluator allows it, yet both outcomes return 204, so
        // the response does not show which one happened.
        if (licenseFileCanRefreshEvaluator.EvaluateCanRefreshCurrentLicenseKey())
        {
            _licenseManager.ReloadLicenseKey();
        }

        return NoContent();
    }

    [HttpPost("prevalidateLicenseContent")]
    [DisableFormValueModelBinding]
    [DisableRequestSizeLimit]
    [AllowNoLicenceAccess]
    public async Task<IActionResult> prevalidateContent(string id, [FromServices] IFileSystem fileSystem)
    {
        // This root is the default destination, used unless the form supplies a rooted
        // systemFolder.
        var destDir = _systemFolderProvider.Root;
        byte[] keyContent = null;
        string inputFileName = null;

        // StreamFiles calls this callback for each file part; every call overwrites inputFileName
        // and keyContent, so the last part wins.
        FileStreamingHelper.FormValueAccumulator formKeyValueAccumulator = await FileStreamingHelper.StreamFiles(Request,
            async (input, filename, fileSize, _, metadata, __) =>
            {
                // When the part reports no size, the X-Files-Size header is used instead;
                // long.Parse throws if that header is not a number.
                if (!fileSize.HasValue)
                {
                    if (Request.Headers.TryGetValue("X-Files-Size", out var value))
                    {
                        var fileSizeLong = long.Parse(value[0]);
                        fileSize = fileSizeLong;
                    }
                }

                // Exactly 2,000,000 bytes passes and 2,000,001 fails; when no size is known from
                // either source, no limit is applied.
                if (fileSize is { } fsize and > 2000000)
                {
                    throw new Exception("File too large");
                }

                inputFileName = filename;

                // The key is only buffered in memory here; prevalidation never writes it to disk.
                await using var ms = new MemoryStream();
                await input.CopyToAsync(ms);
                keyContent = ms.ToArray();
            });

        // A blank or relative value such as "keys" is ignored, while a rooted one such as
        // "/opt/keys" replaces the root.
        var systemFolder = formKeyValueAccumulator.GetValue("systemFolder").FirstValue;
        if (!string.IsNullOrWhiteSpace(systemFolder) && fileSystem.Path.IsPathRooted(systemFolder))
        {
            destDir = systemFolder;
        }

        // The destination folder is created even though this action only validates.
        if (!fileSystem.Directory.Exists(destDir))
        {
            fileSystem.Directory.CreateDirectory(destDir);
        }

        // GetFileName keeps only the last segment of the uploaded name, so "a/b/key.lic" becomes
        // "key.lic" inside destDir.
        var destFileName = fileSystem.Path.Combine(destDir, fileSystem.Path.GetFileName(inputFileName));
        // This flag goes into the result to show whether installing under the same name would
        // replace an existing file.
        bool fileExists = fileSystem.File.Exists(destFileName);

        // The in-memory bytes are validated together with the destination path they would be
        // installed to.
        return (await _serverLicensePreflightValidationService.PrevalidateLicenseFileAsync(destFileName, keyContent)).Either(
            x => Ok(LicensePrevalidationResultDtoBuilder.ToDto(x, fileExists)),
            e => ErrorResponseBuilder.GeneralError(e.Message));
    } 
    
    [HttpPost("installContent")]
    [DisableFormValueModelBinding]
    [DisableRequestSizeLimit]
    [AllowNoLicenceAccess]
    public async Task<IActionResult> installContent(string id, [FromServices] IFileSystem fileSystem)
    {
        var destDir = _systemFolderProvider.Root;
        // The temporary file is placed under the root before any systemFolder override is read, so
        // it never lands in the client-chosen folder.
        var tmpFilePath = fileSystem.Path.Combine(destDir, FileSystemUtil.GenerateRandomTempFileName(".key", true));
        string inputFileName = null;
        
        // The try ensures the temporary file is removed whether the upload, the replacement or the
        // reload succeeds or throws.
        try
        {
            FileStreamingHelper.FormValueAccumulator formKeyValueAccumulator = await FileStreamingHelper.StreamFiles(Request,
            async (input, filename, fileSize, _, metadata, __) =>
            {
                if (!fileSize.HasValue)
                {
                    if (Request.Headers.TryGetValue("X-Files-Size", out var value))
                    {
                        var fileSizeLong = long.Parse(value[0]);
                        fileSize = fileSizeLong;
                    }
                }

                if (fileSize is { } fsize and > 2000000)
                {
                    throw new Exception("File too large");
                }

                inputFileName = filename;
                
                // Unlike prevalidation, the upload goes straight to the temporary file;
                // File.Create truncates it, so with several parts only the last one remains.
                await using var dest = fileSystem.File.Create(tmpFilePath);
                await input.CopyToAsync(dest);
            });

            var systemFolder = formKeyValueAccumulator.GetValue("systemFolder").FirstValue;
            if (!string.IsNullOrWhiteSpace(systemFolder) && fileSystem.Path.IsPathRooted(systemFolder))
            {
                destDir = systemFolder;
            }

            if (!fileSystem.Directory.Exists(destDir))
            {
                fileSystem.Directory.CreateDirectory(destDir);
            }
            
            var destFileName = fileSystem.Path.Combine(destDir, fileSystem.Path.GetFileName(inputFileName));
            // The streamed content replaces any existing file of the same name at the final path.
            FileSystemUtil.ReplaceTargetFileWithTempFile(destFileName, tmpFilePath);
            
            // As in InstallLicenseFile, the new path is saved before the license key is reloaded.
            _settingsManager.Update(new SaveLicenseFilePathRequest() { LicenseFilePath = destFileName });
            _licenseManager.ReloadLicenseKey();
        
            // The response reports the final path the key was installed to.
            return Ok(new UploadLicenseFileResultDto() { LicenseKeyFile = destFileName });
        }
        finally
        {
            // File.Delete does not throw when the file is already gone, for example after it was
            // moved into place.
            fileSystem.File.Delete(tmpFilePath);
        }
    }

    [HttpPost("consumerSpace")]
    public async Task<IActionResult> AddConsumerSpaceAsync([FromBody] AddConsumerSpaceRequestDto request)
    {
        // Like the other consumer-space actions, this one lacks AllowNoLicenceAccess, so it does
        // not opt out of the license requirement the way the user-assignment actions do.
        return (await _dynamicConsumerSpacesLicensesService.AssignAsync(new AddConsumerSpaceRequest(request.SpaceName, request.PackName, request.Tags)))
            .Either(data =>
                {
                    DynamicConsumerSpaceLicenseAssignmentDto dto = ConsumerSpaceLicenseAssignmentDtoBuilder.ToDto(data);
                    return Ok(dto);
                },
                e => ErrorResponseBuilder.GeneralError(e.Message));
    }
    
    [HttpPut("consumerSpace/{id:guid}")]
    public async Task<IActionResult> UpdateConsumerSpaceAsync(Guid id, [FromBody] ChangeConsumerSpaceAssignmentRequestDto requestDto)
    {
        return (await _dynamicConsumerSpacesLicensesService.ChangeAsync(
                new ChangeConsumerSpaceAssignmentRequest(id, requestDto.UserFieldsRowVersion, requestDto.SpaceName, requestDto.PackName,
                    requestDto.Tags)))
            .Either(
                r =>
                {
                    ChangeConsumerSpaceAssignmentResponseDto responseDto = ConsumerSpaceLicenseAssignmentDtoBuilder.ToDto(r);
                    return Ok(responseDto);
                },
                e => ErrorResponseBuilder.GeneralError(e.Message)
            );
    }

    /// <summary>
    /// Takes rowVersion from the query, as DeleteAssigned does, and maps the result the same way.
    /// </summary>
    [HttpPost("consumerSpace/{id:guid}/remove")]
    public async Task<IActionResult> DeleteConsumerSpaceAsync(Guid id, [FromQuery] Guid rowVersion)
    {
        return (await _dynamicConsumerSpacesLicensesService.DeleteAsync(new DeleteConsumerSpaceAssignmentRequest(id, rowVersion)))
            .Either(
                r =>
                {
                    DeleteConsumerSpaceAssignmentResponseDto responseDto = ConsumerSpaceLicenseAssignmentDtoBuilder.ToDto(r);

                    return Ok(responseDto);
                },
                e => ErrorResponseBuilder.GeneralError(e.Message)
            );
    }
}

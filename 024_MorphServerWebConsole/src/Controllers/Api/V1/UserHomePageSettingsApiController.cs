using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FSharp.Core;
using Morph.Server.Dto.V1.Admin.UserHomePage;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.WebConsole.Attributes;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

/// <summary>
/// Admin settings for the deployment-wide "User Home" landing page: its name, title,
/// description, links, the picked background color, and the optional logo / hero background
/// images.
/// </summary>
[Route("api/v1/admin/user-homepage")]
[AuthorizeAccessRoles(Policy = "AdminAccess")]
[ServiceFilter(typeof(RequireInitiatorContextAttribute))]
public class UserHomePageSettingsApiController : BaseApiController
{
    // Allow-list for raster image uploads (PNG, JPEG, GIF, WebP - no SVG, so no
    // HTML/script vector), mapping each content type to the stored file's extension.
    static readonly System.Collections.Generic.IReadOnlyDictionary<string, string> RasterImageExtensions =
        new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        {
            ["image/png"] = ".png",
            ["image/jpeg"] = ".jpg",
            ["image/gif"] = ".gif",
            ["image/webp"] = ".webp"
        };

    private readonly ICurrentInitiatorContext _currentInitiatorContext;
    private readonly ISettingsManager _settingsManager;
    private readonly IEventBusPipe<UserHomePageSettingsApiController> _eventBusPipe;

    public UserHomePageSettingsApiController(
        ICurrentInitiatorContext currentInitiatorContext,
        ISettingsManager settingsManager,
        IEventBusPipe<UserHomePageSettingsApiController> eventBusPipe)
    {
        _currentInitiatorContext = currentInitiatorContext;
        _settingsManager = settingsManager;
        _eventBusPipe = eventBusPipe;
    }

    /// <summary>
    /// Returns the deployment-wide user home page settings.
    /// </summary>
    [HttpGet]
    [AllowNoLicenceAccess]
    public IActionResult Get()
    {
        UserHomePageSettings home = _settingsManager.CurrentSettings.UserHomePageSettings;

        UserHomePageSettingDto dto = new UserHomePageSettingDto
        {
            Name = home.Name,
            Title = home.Title,
            Description = home.Description,
            BackgroundColor = OrNull(home.BackgroundColor),
            Links = home.Links.Select(l => new HomePageLinkDto { Text = l.Text, Url = l.Url }).ToList(),
            LogoUrl = OptionModule.IsSome(home.LogoFileName) ? "api/v1/user-home/logo" : null,
            HeroUrl = OptionModule.IsSome(home.HeroFileName) ? "api/v1/user-home/hero" : null
        };

        return Ok(dto);
    }

    /// <summary>
    /// Updates the deployment-wide user home page settings (name, title, description,
    /// background color and links); the logo / hero images have their own endpoints.
    /// </summary>
    [HttpPut]
    public IActionResult Put([FromBody] UserHomePageSettingDto dto)
    {
        // A missing Links array saves as an empty list, so a PUT without links clears every
        // existing link.
        var links = (dto.Links ?? new List<HomePageLinkDto>())
            .Select(l => new HomePageLink(l.Text, l.Url))
            .ToArray();

        _settingsManager.Update(new SaveUserHomePageSettingsRequest(
            dto.Name, dto.Title, dto.Description,
            ToOption(dto.BackgroundColor),
            links));

        return NoContent();
    }

    #region Logo / Hero images

    /// <summary>
    /// Uploads (and replaces) the user home page logo. Streams the uploaded image to disk
    /// under the deployment's global config folder and records the storage name as the logo.
    /// </summary>
    [HttpPost("logo")]
    [DisableFormValueModelBinding]
    [DisableRequestSizeLimit]
    public Task<IActionResult> UploadLogo(
        [FromServices] ISystemPathResolver pathResolver,
        CancellationToken token)
    {
        return UploadBrandingImage(pathResolver, isLogo: true, maxBytes: 2_000_000, token);
    }

    /// <summary>
    /// Uploads (and replaces) the user home page hero background. Streams the uploaded
    /// image to disk under the deployment's global config folder and records the storage
    /// name as the hero.
    /// </summary>
    [HttpPost("hero")]
    [DisableFormValueModelBinding]
    [DisableRequestSizeLimit]
    public Task<IActionResult> UploadHero(
        [FromServices] ISystemPathResolver pathResolver,
        CancellationToken token)
    {
        return UploadBrandingImage(pathResolver, isLogo: false, maxBytes: 5_000_000, token);
    }

    /// <summary>
    /// Removes the user home page logo (deletes the stored file).
    /// </summary>
    [HttpDelete("logo")]
    public IActionResult DeleteLogo([FromServices] ISystemPathResolver pathResolver)
    {
        // The file is deleted before the settings are cleared, because DeleteExistingBrandingFile
        // reads the stored name from the current settings.
        DeleteExistingBrandingFile(pathResolver, isLogo: true);
        _settingsManager.SetUserHomePageLogo(null, null);
        return NoContent();
    }

    /// <summary>
    /// Removes the user home page hero background (deletes the stored file).
    /// </summary>
    [HttpDelete("hero")]
    public IActionResult DeleteHero([FromServices] ISystemPathResolver pathResolver)
    {
        DeleteExistingBrandingFile(pathResolver, isLogo: false);
        _settingsManager.SetUserHomePageHero(null, null);
        return NoContent();
    }

    private async Task<IActionResult> UploadBrandingImage(
        ISystemPathResolver pathResolver,
        bool isLogo,
        long maxBytes,
        CancellationToken token)
    {
        // Require an explicit client-declared size in the X-Files-Size header.

        string sizeHeader = Request.Headers["X-Files-Size"].FirstOrDefault();
        // A missing header is rejected before any body is read, so an upload without a declared
        // size never reaches the disk.
        if (sizeHeader == null)
        {
            return BadRequest("The X-Files-Size header is required.");
        }

        if (!long.TryParse(sizeHeader, out var declaredSize))
        {
            return BadRequest("The X-Files-Size header must be an integer byte count.");
        }

        // Only the declared size is checked against maxBytes; the streamed copy below does not
        // count bytes, so the limit holds only as far as the header is honest. A negative value
        // parses and passes.
        if (declaredSize > maxBytes)
        {
            return BadRequest($"File is too large, max size is {maxBytes}");
        }

        string storedFileName = null;
        string storedContentType = null;
        bool alreadyUploaded = false;

        await FileStreamingHelper.StreamFiles(Request,
            async (inputStream, fileName, fileSize, contentType, uploadedMetadata, formAccumulator) =>
            {
                // Set only after a file is fully written, so a second file part in the same
                // multipart body aborts the request instead of overwriting the first.
                if (alreadyUploaded)
                {
                    throw new Exception("Multiple files are not allowed");
                }

                // A missing content type is looked up as an empty string, which no allow-list key
                // matches, so it is rejected like any other unsupported type.
                if (!RasterImageExtensions.TryGetValue(contentType ?? string.Empty, out string extension))
                {
                    throw new Exception($"Unsupported image type '{contentType}'. Allowed: PNG, JPEG, GIF, WebP.");
                }

                // Stores under the deployment's global config folder, creating it on demand,
                // using a fixed name plus the image type's extension.
                string logoBaseDir = pathResolver.MapGlobalConfigPath("branding");
                Directory.CreateDirectory(logoBaseDir);

                // The new image is written under a temporary name; the old file is removed only
                // after the whole request has been read, because the extension can change
                // (logo.png to logo.jpg), and File.Create alone would leave the old file behind.

                // The name comes only from the fixed prefix and the allow-listed extension, never
                // from the client's file name, so every upload lands directly in the branding
                // folder.
                storedFileName = (isLogo ? "logo" : "hero") + extension;
                storedContentType = contentType;

                await using (FileStream fs = System.IO.File.Create(Path.Combine(logoBaseDir, storedFileName + ".upload")))
                {
                    await inputStream.CopyToAsync(fs, token);
                }

                alreadyUploaded = true;
            },
            token);

        // Also reached when the body held form fields but no file part; settings are only touched
        // after a file was written.
        if (!alreadyUploaded)
        {
            return BadRequest("No file was uploaded");
        }

        string brandingDir = pathResolver.MapGlobalConfigPath("branding");
        DeleteExistingBrandingFile(pathResolver, isLogo);
        System.IO.File.Move(Path.Combine(brandingDir, storedFileName + ".upload"), Path.Combine(brandingDir, storedFileName), true);

        // Settings are updated after the file is on disk, so the stored name never points at a
        // file that was not written.
        if (isLogo)
            _settingsManager.SetUserHomePageLogo(storedFileName, storedContentType);
        else
            _settingsManager.SetUserHomePageHero(storedFileName, storedContentType);

        // The returned URL is the fixed public path, not the stored file name, so clients stay
        // valid across extension changes.
        return Ok(new { url = isLogo ? "api/v1/user-home/logo" : "api/v1/user-home/hero" });
    }

    private void DeleteExistingBrandingFile(ISystemPathResolver pathResolver, bool isLogo)
    {
        UserHomePageSettings home = _settingsManager.CurrentSettings.UserHomePageSettings;
        FSharpOption<string> existing = isLogo ? home.LogoFileName : home.HeroFileName;

        if (!OptionModule.IsSome(existing))
        {
            return;
        }

        // The stored name is combined with the same branding folder the upload wrote to, so both
        // paths must change together.
        string path = Path.Combine(pathResolver.MapGlobalConfigPath("branding"), existing.Value);
        if (System.IO.File.Exists(path))
        {
            System.IO.File.Delete(path);
        }
    }

    #endregion

    #region F#/C# helpers

    /// <summary>
    /// Blank or whitespace-only input becomes None, so clearing the colour field removes the
    /// setting instead of storing an empty string.
    /// </summary>
    private static FSharpOption<string> ToOption(string value)
        => string.IsNullOrWhiteSpace(value) ? FSharpOption<string>.None : FSharpOption<string>.Some(value);

    /// <summary>
    /// Unwraps an F# option for the outgoing DTO, serializing Some v to v and None to null.
    /// </summary>
    private static string OrNull(FSharpOption<string> opt)
        => OptionModule.IsSome(opt) ? opt.Value : null;

    #endregion
}

/*
 * Serves the user home page: its configured elements combined with the caller's recently used
 * sections, plus the logo and hero images stored on disk. Settings are read from the settings
 * manager's current snapshot on every request. Both image actions share ServeBrandingImage. It
 * answers 404 when no file is configured or the file is missing, and otherwise streams the file
 * from the branding folder under the global config path.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.UserHome;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.WebConsole.DtoBuilders.V1.UserHome;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.FSharp.Core;
using Microsoft.AspNetCore.WebUtilities;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/user-home")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public class UserHomeApiController : BaseApiController
    {
        private readonly ICurrentInitiatorContext _currentInitiatorContext;

        public UserHomeApiController(ICurrentInitiatorContext currentInitiatorContext)
        {
            _currentInitiatorContext = currentInitiatorContext;
        }

        [HttpGet]
        [AllowNoLicenceAccess]
        public async Task<IActionResult> Get([FromServices] IRecentSectionsRetriever recentSectionsRetriever, [FromServices] ISettingsManager settingsManager)
        {
            var currentSettings = settingsManager.CurrentSettings.UserHomePageSettings;
            var currentUserRecentSections =
                await recentSectionsRetriever.GetRecentSectionsForUser(_currentInitiatorContext.InitiatorContext.UserIdentity.UserId);
            var response = UserHomeElementsDtoBuilder.ToDto(currentSettings, currentUserRecentSections);
            return Ok(response);
        }

        [HttpGet("logo")]
        [AllowNoLicenceAccess]
        public IActionResult GetLogo([FromServices] ISettingsManager settingsManager, [FromServices] ISystemPathResolver pathResolver)
        {
            var homePageSettings = settingsManager.CurrentSettings.UserHomePageSettings;
            return ServeBrandingImage(pathResolver, homePageSettings.LogoFileName, homePageSettings.LogoContentType);
        }

        [HttpGet("hero")]
        [AllowNoLicenceAccess]
        public IActionResult GetHero([FromServices] ISettingsManager settingsManager, [FromServices] ISystemPathResolver pathResolver)
        {
            var homePageSettings = settingsManager.CurrentSettings.UserHomePageSettings;
            return ServeBrandingImage(pathResolver, homePageSettings.HeroFileName, homePageSettings.HeroContentType);
        }

        private IActionResult ServeBrandingImage(ISystemPathResolver pathResolver, FSharpOption<string> fileName, FSharpOption<string> contentType)
        {
            // The static get_IsSome is used because an F# None is represented as null, and reading
            // IsSome through that null instance would fail.
            if (!FSharpOption<string>.get_IsSome(fileName))
            {
                return NotFound();
            }

            var brandingDir = pathResolver.MapGlobalConfigPath("branding");
            // For a LogoFileName of Some logo.png, this points at logo.png inside the branding
            // directory.
            var physicalPath = Path.Combine(brandingDir, fileName.Value);
            if (!System.IO.File.Exists(physicalPath))
            {
                return NotFound();
            }

            // When no content type is stored, e.g. None, the file is served as
            // application/octet-stream.
            var resolvedContentType = FSharpOption<string>.get_IsSome(contentType) ? contentType.Value : "application/octet-stream";
            return PhysicalFile(physicalPath, resolvedContentType);
        }
    }
}

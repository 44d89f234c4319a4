/*
 * Answers GET requests for a space's folders, at the base route or any nested path below it, with
 * 404 Not Found. Requests must pass the space service filter and the AdminAccess policy before the
 * action runs.
 */
using Morph.Server.WebConsole.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.Dto.Enums;
using Morph.Server.Dto.Metadata;
using Morph.Server.Dto.Modules;
using Morph.Server.FSLogic;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/space/{spaceid}/folders")]
    [ServiceFilter(typeof(RequireSpaceAttribute))]
    [Authorize(Policy = "AdminAccess")]
    public class SpaceFoldersController : BaseApiController
    {
        private readonly ICurrentContext _currentContext;
        private readonly ILogger logger;

        public SpaceFoldersController(ICurrentContext currentContext, ILogger logger)
        {
            _currentContext = currentContext;
            this.logger = logger;
        }

        /// <summary>
        /// The catch-all {*path} takes the rest of the URL, slashes included, so
        /// api/v1/space/x/folders/a/b gives path a/b, while the bare route leaves path null.
        /// </summary>
        [HttpGet, HttpGet("{*path}")]
        public IActionResult GetFolder(string path)
        {
            // Every path, null included, gets a 404 with no body.
            return NotFound();
        }
    }
}

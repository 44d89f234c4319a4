/*
 * Serves files from a space's configured web-pages root folder. The space comes from the current
 * context, which the RequireSpaceContextAttribute filter requires. The method checks that the
 * feature is configured and that the caller may see web pages. It then maps the requested path
 * onto the computing agent's file system, confines the result to the root, and streams the file
 * with a MIME type taken from its name. Every refusal or failure gives the same 404 text, so the
 * caller cannot tell a missing file from a forbidden one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.CSContracts.Util;
using System.Security.Claims;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.Controllers;

[ServiceFilter(typeof(RequireSpaceContextAttribute))]
public class PagesController: WebController
{
    private readonly ICurrentContext _currentContext;
    private readonly IAuthorizationService _authorizationService;
    private readonly IComputingAgentResolvingService _computingAgentResolvingService;

    public PagesController(ICurrentContext currentContext, IAuthorizationService authorizationService, IComputingAgentResolvingService computingAgentResolvingService)
    {
        _currentContext = currentContext;
        _authorizationService = authorizationService;
        _computingAgentResolvingService = computingAgentResolvingService;
    }
    
    // The route the pages list (SpacePagesApiController) builds its frame links on, under the space's web routes.
    [HttpGet("space/{spaceid}/pages/doccontent/{**path}", Name = "pagesdoccontent")]
    [ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
    public async Task<IActionResult> doccontent(string path, CancellationToken cancellationToken, [FromQuery] bool encoded = false)
    {
        var space = _currentContext.Space;
        
        var webPagesSpaceFeatures = space.SpaceFeatures.WebPages;
        // A space without a configured web-pages root gives 404, not an error.
        if(!webPagesSpaceFeatures.IsConfigured)
            return PageNotFound();

        var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
            new SpaceResource(space),
            WebPagesOperations.SeeWebPages,
            cancellationToken);

        // A failed authorization also ends in PageNotFound rather than a challenge, so the page's
        // existence is not revealed.
        if(!authorizationResult.Succeeded)
            return PageNotFound();

        // The file system belongs to the agent resolved for this space, so the root folder is
        // interpreted on that agent.
        var computingAgent = _computingAgentResolvingService.ResolveAgent(space);
        var fileSystem = computingAgent.FileSystem;

        // A trailing separator on the root makes the prefix check below match only paths inside
        // the folder, not a sibling folder sharing the prefix.
        var rootFolder = webPagesSpaceFeatures.RootFolder.NoneAsEmptyString().AppendIfNotEndsWith(System.IO.Path.DirectorySeparatorChar.ToString());

        // Whatever MapPathAsync returns must still start with the separator-terminated root. For
        // example, with root "pages/", a result of "pages/a.html" passes, while "pagesX/a.html" or
        // a path outside the root is refused.
        var fullPath = await fileSystem.MapPathAsync(rootFolder, path);
        if(!fullPath.StartsWith(rootFolder))
            return PageNotFound();

        try
        {
            var fileInfo = await fileSystem.GetFileInfoAsync(fullPath);

            if(!fileInfo.Exists)
                return PageNotFound();

            var contentType = MimeMappingExtended.GetMimeType(fileInfo.Name);

            var fileStream = fileInfo.OpenRead();
            try
            {
                // The response owns the stream after registration and disposes it when the request
                // ends. The inner catch disposes it only if File throws before that hand-off.
                Response.RegisterForDispose(fileStream);
                return File(fileStream, contentType);
            }
            catch
            {
                fileStream.Dispose();
                throw;
            }
        }
        catch (Exception)
        {
            return PageNotFound();
        }
    }

    /// <summary>
    /// Sets the 404 status and returns a plain text body. Content's default status is overridden by
    /// the status set beforehand.
    /// </summary>
    private IActionResult PageNotFound()
    {
        Response.StatusCode = StatusCodes.Status404NotFound;
        return Content("The requested page was not found or couldn't be accessed.");
    }
}

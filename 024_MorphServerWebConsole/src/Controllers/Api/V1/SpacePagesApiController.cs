/*
 * Lists the files a space publishes as web pages. After a SeeWebPages check, it resolves the
 * space's computing agent, confirms the configured root folder exists on that agent, and fetches
 * files matching a fixed set of extensions under it. Each file becomes a path relative to the root
 * plus a frame URL under the "pagesdoccontent" route. The default page is the first file named
 * index.html (case-insensitive), or else the first file returned. A space without web page
 * configuration gets a NotSupportedException.
 */
#nullable disable
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using OptionExt = Morph.FSContracts.OptionExt;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
	[Route("api/v1/space/{spaceid}/pages")]
	[TrackRecentSection(TrackedFeature.Pages)]
	public class SpacePagesApiController : FeatureBaseApiController
	{
		private readonly ICurrentContext _currentContext;
		private readonly IAuthorizationService _authorizationService;
		private readonly IComputingAgentResolvingService _computingAgentResolvingService;

		public SpacePagesApiController(ICurrentContext currentContext, IAuthorizationService authorizationService, IComputingAgentResolvingService computingAgentResolvingService)
		{
			_currentContext = currentContext;
			_authorizationService = authorizationService;
			_computingAgentResolvingService = computingAgentResolvingService;
		}

		[HttpGet("")]
        public async Task<IActionResult> List()
		{
			var space = _currentContext.Space;
			var authResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), WebPagesOperations.SeeWebPages);
			if (!authResult.Succeeded)
			{
				return ErrorResponseBuilder.Forbidden("Getting a list of Web pages is forbidden.");
			}

			var webPagesConfig = space.SpaceFeatures.WebPages;
			// When web pages are not configured, control falls through to the
			// NotSupportedException at the end of the method.
			if (webPagesConfig.IsConfigured)
			{
				var computingAgent = _computingAgentResolvingService.ResolveAgent(space);
				var agentFileSystem = computingAgent.FileSystem;

				// The trailing separator makes the root a folder URI, so MakeRelativeUri yields
				// paths inside it rather than paths relative to its parent.
				var rootFolderNormalized = StringUtil.AppendIfNotEndsWith(OptionExt.NoneAsEmptyString(webPagesConfig.RootFolder), System.IO.Path.DirectorySeparatorChar.ToString());
				var rootFolderNormalizedUri = new Uri(rootFolderNormalized);
				if (!await agentFileSystem.DirectoryExistsAsync(rootFolderNormalized))
				{
					return ErrorResponseBuilder.NotFound("The server can't access the specified WebPages root folder. Please contact your Hub administrator.");
				}

				var filter = new []
				{
					"*.html",
					"*.png",
					"*.jpg",
					"*.jpeg",
					"*.bmp",
					"*.svg",
					"*.pdf",
					"*.csv",
					"*.json",
					"*.xml",
					"*.txt",
				};
				
				var files = await agentFileSystem.DirectoryGetFilesInfoAsync(rootFolderNormalized, filter, true);
				var result = new SpacePagesListDto {SpaceName = space.Name};
				// The space is handed on: ASP.NET Core takes no ambient route value once the controller and action differ.
				var routePath = Url.RouteUrl("pagesdoccontent", new {frameUrl = "", spaceid = space.Name});
				// With no matching files, Values stays empty and DefaultPage stays unset.
				if (files.Length > 0)
				{
					foreach (var fileInfo in files)
					{
						var fileDto = _BuildPageDto(rootFolderNormalizedUri, routePath, fileInfo);
						result.Values.Add(fileDto);
					}
					// The name match ignores folders, so an index.html in a subfolder can be
					// chosen if the listing returns it first.
					var indexPage = files.FirstOrDefault(x => string.Equals(x.Name, "index.html", StringComparison.OrdinalIgnoreCase)) ?? files.First();
					result.DefaultPage = _BuildPageDto(rootFolderNormalizedUri, routePath, indexPage);
				}

				return Ok(result);
			}
			throw new NotSupportedException("WebPages still need to be configured. Please contact your Hub administrator.");
		}

		private SpacePageDto _BuildPageDto(Uri rootFolderUri, string routePath, Server.BusinessLogic.Services.ComputingAgentsProviders.Model.AgentFileInfoBase file)
		{
			// For example, with root C:\pages\ and file C:\pages\docs\my page.html,
			// MakeRelativeUri gives "docs/my%20page.html", the display path becomes "docs/my
			// page.html", and each segment is escaped again so the frame URL ends in
			// "/docs/my%20page.html".
			var relativeFilePath = rootFolderUri.MakeRelativeUri(new Uri(file.FullName)).ToString();
			var relativeFilePathUnescaped = Uri.UnescapeDataString(relativeFilePath); /* this is to decode Unicode chars */
			var fileDto = new SpacePageDto
			{
				PageRelativePath = relativeFilePathUnescaped,
				FrameContentUrl = routePath + "/" + string.Join("/", relativeFilePathUnescaped.Split('/').Select(Uri.EscapeDataString))
			};
			return fileDto;
		}
	}
}

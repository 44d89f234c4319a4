/*
 * Serves a file and folder browser for a tree widget: a POST to jstreelist returns either the
 * top-level nodes for a picker scope (when id is "#") or the children of one node whose id is a
 * Base64-encoded UTF-8 path. Each scope string chooses the file system to read (a space's
 * computing agent or the in-process agent), the authorization check, the roots or active locations
 * to show and the file mask. Both entry paths authorize first, then resolve the file system, then
 * call LoadDirectoriesAndFilesAsync, which lists subdirectories and matching files and expands
 * only the directories on the selected path, leaving the others as lazy nodes. Node ids carry
 * paths that are either absolute or trimmed by a prefix length (subIdx), so API server nodes hold
 * paths relative to the environment base folder. Any exception raised while serving the request
 * becomes a 400 reply carrying an ErrorResponse.
 */
namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.IO;
    using Microsoft.AspNetCore.Mvc;
    using Morph.Server.BusinessLogic.Interfaces;
    using Morph.Server.BusinessLogic.Services;
    using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
    using Morph.Server.FSLogic.Models.Exceptions;
    using Morph.Server.Dto.V1.FilePicker;
    using System.Threading.Tasks;
    using Morph.CSContracts.Util;
    using Morph.Server.FSLogic.Authorization.Resources;
    using Morph.Server.FSLogic.Authorization.Operations;
    using Morph.Server.WebConsole.Filters;
    using Morph.Server.BusinessLogic.Helper;
    using FSharpOption = Microsoft.FSharp.Core.FSharpOption<string>;
    using Morph.Server.BusinessLogic.Services.ComputingAgents;
    using Morph.Server.BusinessLogic.Services.CustomApiServer;
    using Morph.CSContracts.Logging;
    using Morph.FSContracts;
    using Morph.Server.FSLogic.Models.Spaces;
    using Morph.Server.FSLogic.Models.DriveMapping;
    using Morph.Server.WebConsole.Services;
    using Morph.Server.FSLogic.Models;

    /// <summary>
    /// All actions of this controller sit under api/v1/filepicker and go through the listed service
    /// filters and cookie authentication before the action body runs.
    /// </summary>
    [Route("api/v1/filepicker")]
    [ServiceFilter(typeof(ForbidNoLicenseAttribute))]
    [ServiceFilter(typeof(ApiErrorFilterAttribute))]
    [AuthenticateByCookie]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public class FilePicker : Controller
    {
        /// <summary>
        /// Body of the 400 reply. id echoes the node id from the request, or is null when only the
        /// message is wanted for a folder's error text. type is "accessdenied" for access,
        /// not-found and I/O failures, and "other" for everything else.
        /// </summary>
        public class ErrorResponse
        {
            public string id { get; set; }
            public string message { get; set; }
            public string type { get; set; }
        }

        private class Drive
        {
            public string Name { get; set; }
            public string VolumeLabel { get; set; }
        }

        /// <summary>
        /// spacesManager looks up spaces by id, authorizationService checks operations for the
        /// caller held in _currentInitiatorContext, computingAgentResolvingService picks the file
        /// system that is read, locationsResolvingService lists the active drives and folders, and
        /// _apiServerModulesOrchestrator gives the API server module of a space.
        /// </summary>
        private readonly ISpacesManager spacesManager;
        private readonly Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces.IAuthorizationService authorizationService;
        private readonly IComputingAgentResolvingService computingAgentResolvingService;
        private readonly ILocationsResolvingService locationsResolvingService;
        readonly IApiServerModulesOrchestrator _apiServerModulesOrchestrator;
        readonly ICurrentInitiatorContext _currentInitiatorContext;

        /// <summary>
        /// The only values the type parameter may take for scopes that read a mask from it. The set
        /// ignores case, so "*.MORPH" is accepted and passed on exactly as the caller wrote it.
        /// </summary>
        private static readonly HashSet<string> AllowedFileMasks = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "*.morph",
            "*.dset"
        };

        public FilePicker(
            ISpacesManager spacesManager,
            IAuthorizationService authorizationService,
            IComputingAgentResolvingService computingAgentResolvingService,
            ILocationsResolvingService locationsResolvingService,
            IApiServerModulesOrchestrator apiServerModulesOrchestrator,
            ICurrentInitiatorContext currentInitiatorContext
        )
        {
            this.spacesManager = spacesManager;
            this.authorizationService = authorizationService;
            this.computingAgentResolvingService = computingAgentResolvingService;
            this.locationsResolvingService = locationsResolvingService;
            _apiServerModulesOrchestrator = apiServerModulesOrchestrator;
            _currentInitiatorContext = currentInitiatorContext;
        }

        /// <summary>
        /// Turns off response caching so that every expand reads the file system again instead of
        /// getting a stored listing.
        /// </summary>
        [ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
        [HttpPost("jstreelist")]
        [AllowNoLicenceAccess]
        public async Task<IActionResult> GetJsTreeBrowsingList(string type, string scope, string selected, string spaceid, string id)
        {
            // Any failure in either branch, including a malformed Base64 id, authorization refusal
            // or an unknown scope, is caught below and returned as a 400.
            try
            {
                List<JsTreeItemBase> responseJson;
                // The id "#" asks for the top level of the tree; any other id names a node whose
                // children are wanted.
                if (id == "#")
                {
                    responseJson = await GetInitialList(type, scope, selected, spaceid);
                    return Ok(responseJson);
                }
                else
                {
                    // Other ids are the Base64 UTF-8 strings built for nodes below, so decoding
                    // yields the path (absolute, or relative for API server nodes) that the node
                    // stands for. Text that is not valid Base64 throws a FormatException, which is
                    // reported with type "other".
                    var idItem = Encoding.UTF8.GetString(Convert.FromBase64String(id));
                    responseJson = await GetBrowsingList(type, scope, idItem, spaceid);
                    return Ok(responseJson);
                }

            }
            catch (Exception x)
            {
                // The raw id from the request, not the decoded path, goes back so the client can
                // match the error to the node it tried to expand.
                return BadRequest(BuildErrorResponse(id, x));
            }
        }

        /// <summary>
        /// Maps an exception to a short client message. Case order matters:
        /// DirectoryNotFoundException and FileNotFoundException derive from IOException, so they
        /// must come before the IOException case, or they would pass their own message through
        /// instead of "not found".
        /// </summary>
        private ErrorResponse BuildErrorResponse(string id, Exception ex)
        {
            switch (ex)
            {
                case UnauthorizedAccessException _: 
                    return new ErrorResponse() { id = id, message = "access denied", type = "accessdenied" };
                case DirectoryNotFoundException _:
                case FileNotFoundException _:
                case ApiNotFoundException _:
                    return new ErrorResponse() { id = id, message = "not found", type = "accessdenied" };
                // Any other I/O failure keeps its own message but is still classed as
                // "accessdenied".
                case IOException iox:
                    return new ErrorResponse() { id = id, message = iox.Message, type = "accessdenied" };
                default:
                    // Everything else, such as NotImplementedException for an unknown scope or
                    // NotSupportedException for a bad mask, keeps its message and is classed as
                    // "other".
                    return new ErrorResponse() { id = id, message = ex.Message, type = "other" };
            }
        }

        /// <summary>
        /// Returns the children of one expanded node. id is the decoded node path, and each scope
        /// checks or rebases that path against its own root before listing it. Errors are not
        /// ignored here, so an unreadable folder fails the request instead of yielding an empty
        /// list.
        /// </summary>
        private async Task<List<JsTreeItemBase>> GetBrowsingList(string type, string scope, string id, string spaceid)
        {
            var response = new List<JsTreeItemBase>();
            // Runs before the scope switch. A non-blank spaceid is resolved here, so an unknown
            // space or one without a public folder fails at this point; a blank spaceid allows
            // hidden entries.
            bool includeHidden = await CanSeeHiddenIn(spaceid);
            switch (scope)
            {
                // API server projects: ids here are relative to the environment base path and are
                // combined with it before listing.
                case "apiserver_morph_projects":
                    {
                        var space = await GetSpaceOrFail(spaceid);
                        await EnsureAuthorizationForSpace(scope, space);

                        var computingAgent = computingAgentResolvingService.ResolveAgent(space);

                        // ValueOrRaiseException throws the given ApiNotFoundException when the
                        // space has no API server module, which the client sees as "not found".
                        var apiServerModule =
                            _apiServerModulesOrchestrator.GetFor(space)
                            .ValueOrRaiseException(new ApiNotFoundException("APIServer not configured"));

                        var apiEnvironmentFolder = PathUtilityHelper.NormalizePathBackslash(
                            apiServerModule.Environment.Settings.EnvironmentBasePath, false);

                        // Prefix length used to trim the base folder off every child path, so
                        // child ids stay relative like the id that was sent.
                        var subIdx = GetSubIdx(apiEnvironmentFolder.SomeIfNotNull());

                        id = PathUtilityHelper.NormalizePartialPath(id);

                        // Joins the relative id onto the base folder using the agent's own path
                        // rules, since the agent's file system may differ from the web server's.
                        var combinedPath = await computingAgent.FileSystem.PathCombineAsync(apiEnvironmentFolder, id);
                        // Both sides are resolved to full paths and given a trailing separator
                        // before the prefix test, so "D:\env2" does not pass as being inside
                        // "D:\env". An id such as "..\other" resolves outside the base, and the
                        // listing then falls back to the base folder itself.
                        var combinedNormalized = StringUtil.AppendIfNotEndsWith(await computingAgent.FileSystem.PathGetFullPathAsync(combinedPath), Path.DirectorySeparatorChar.ToString());
                        var rootNormalized = StringUtil.AppendIfNotEndsWith(
                            await computingAgent.FileSystem.PathGetFullPathAsync(apiEnvironmentFolder), Path.DirectorySeparatorChar.ToString());
                        if (!combinedNormalized.StartsWith(rootNormalized))
                        {
                            combinedPath = apiEnvironmentFolder;
                        }


                        // Lists *.morph files with no selection. Child ids are trimmed by subIdx
                        // so they remain relative to the base folder.
                        response.AddRange(
                            await LoadDirectoriesAndFilesAsync(
                                computingAgent.FileSystem,
                                combinedPath,
                                "*.morph",
                                true,
                                null,
                                false,
                                includeHidden,
                                subIdx
                            )
                        );
                        break;
                    }
                // Project files in the space's public folder: ids are absolute paths, and any path
                // that resolves outside the public folder is replaced with null before listing.
                case "morph_projects_root":
                    {
                        var space = await GetSpaceOrFail(spaceid);
                        await EnsureAuthorizationForSpace(scope, space);
                        var spaceRoot = space.SpaceSettings.PublicFolder;

                        var computingAgent = computingAgentResolvingService.ResolveAgent(space);

                        // The trailing separator on both full paths keeps a sibling folder whose
                        // name merely starts with the root's name from passing the prefix test.
                        var idNormalized = StringUtil.AppendIfNotEndsWith(await computingAgent.FileSystem.PathGetFullPathAsync(id), Path.DirectorySeparatorChar.ToString());
                        var rootNormalized = StringUtil.AppendIfNotEndsWith(
                            await computingAgent.FileSystem.PathGetFullPathAsync(spaceRoot), Path.DirectorySeparatorChar.ToString());
                        if (!idNormalized.StartsWith(rootNormalized))
                        {
                            id = null;
                        }

                        response.AddRange(
                            await LoadDirectoriesAndFilesAsync(
                                computingAgent.FileSystem,
                                id,
                                "*.morph",
                                true,
                                null,
                                false,
                                includeHidden
                            )
                        );
                        break;
                    }
                // Any file in any active location of the space. The mask comes from type and falls
                // back to "*". The path must pass EnsurePathInSpaceLocations, which throws "access
                // denied" otherwise.
                case "spacelocation_any_file":
                    {
                        var space = await GetSpaceOrFail(spaceid);
                        await EnsureAuthorizationForSpace(scope, space);
                        var computingAgent = computingAgentResolvingService.ResolveAgent(space);
                        await EnsurePathInSpaceLocations(computingAgent.FileSystem, id, space);

                        response.AddRange(
                            await LoadDirectoriesAndFilesAsync(
                                computingAgent.FileSystem,
                                id,
                                GetFileMaskOrDefault(type, "*"),
                                true,
                                null,
                                false,
                                includeHidden
                            )
                        );
                        break;
                    }
                // Same public-folder containment rule as morph_projects_root, but the mask is
                // taken from type instead of being fixed to *.morph.
                case "spacelocation_public_folder":
                    {
                        var space = await GetSpaceOrFail(spaceid);
                        await EnsureAuthorizationForSpace(scope, space);
                        var computingAgent = computingAgentResolvingService.ResolveAgent(space);
                        var spaceRoot = space.SpaceSettings.PublicFolder;

                        var idNormalized = StringUtil.AppendIfNotEndsWith(await computingAgent.FileSystem.PathGetFullPathAsync(id), Path.DirectorySeparatorChar.ToString());
                        var rootNormalized = StringUtil.AppendIfNotEndsWith(
                            await computingAgent.FileSystem.PathGetFullPathAsync(spaceRoot), Path.DirectorySeparatorChar.ToString());
                        if (!idNormalized.StartsWith(rootNormalized))
                        {
                            id = null;
                        }

                        response.AddRange(
                            await LoadDirectoriesAndFilesAsync(
                                computingAgent.FileSystem,
                                id,
                                GetFileMaskOrDefault(type, "*"),
                                true,
                                null,
                                false,
                                includeHidden
                            )
                        );
                        break;
                    }
                // Computer-level scope: it is authorized without a space, reads the in-process
                // agent's file system and lists only *.key files.
                case "license_key":
                    {
                        await EnsureAuthorizationNoSpace(scope);
                        response.AddRange(
                            await LoadDirectoriesAndFilesAsync(
                                computingAgentResolvingService.GetInProcAgentFileSystem(),
                                id,
                                "*.key",
                                true,
                                null,
                                false,
                                includeHidden
                            )
                        );
                        break;
                    }
                // Computer-level scope like license_key, listing only *.sqlite files.
                case "repository":
                    {
                        await EnsureAuthorizationNoSpace(scope);
                        response.AddRange(
                            await LoadDirectoriesAndFilesAsync(
                                computingAgentResolvingService.GetInProcAgentFileSystem(),
                                id,
                                "*.sqlite",
                                true,
                                null,
                                false,
                                includeHidden
                            )
                        );
                        break;
                    }
                // Space-wide folder browsing under the same location check as
                // spacelocation_any_file, passing an empty mask with includeFiles set.
                case "spacelocation_any_folder":
                    {
                        var space = await GetSpaceOrFail(spaceid);
                        await EnsureAuthorizationForSpace(scope, space);
                        var computingAgent = computingAgentResolvingService.ResolveAgent(space);
                        await EnsurePathInSpaceLocations(computingAgent.FileSystem, id, space);

                        response.AddRange(
                            await LoadDirectoriesAndFilesAsync(
                                computingAgent.FileSystem,
                                id,
                                "",
                                true,
                                null,
                                false,
                                includeHidden
                            )
                        );
                        break;
                    }
                // Computer-level folder browsing on the in-process agent, with an empty mask.
                case "computer_folder":
                    {
                        await EnsureAuthorizationNoSpace(scope);
                        response.AddRange(
                            await LoadDirectoriesAndFilesAsync(
                                computingAgentResolvingService.GetInProcAgentFileSystem(),
                                id,
                                "",
                                true,
                                null,
                                false,
                                includeHidden
                            )
                        );
                        break;
                    }
                // An unrecognised scope throws, and the client gets a 400 of type "other".
                default: //unknown scope
                    throw new NotImplementedException();
            }
            return response;
        }

        /// <summary>
        /// Accepts a path if it lies under the public folder, or if its drive letter equals an
        /// active local or network drive. Otherwise it throws. The trailing separator on both sides
        /// keeps "C:\pub" from matching "C:\public\x".
        /// </summary>
        private async Task EnsurePathInSpaceLocations(IAgentFileSystem fileSystem, string path, IServerSpace space)
        {
            var fullPath = StringUtil.AppendIfNotEndsWith(await fileSystem.PathGetFullPathAsync(path), Path.DirectorySeparatorChar.ToString());
            var pathRoot = await fileSystem.PathGetPathRootAsync(fullPath);
            // Keeps the first two characters of the root, e.g. "C:" from "C:\". A null or
            // one-character root leaves it null, and then only the public-folder rule can accept
            // the path.
            var driveLetter = pathRoot != null && pathRoot.Length >= 2 ? pathRoot.Substring(0, 2) : null;
            // With an empty list no case can return, so every path is refused.
            var locations = await locationsResolvingService.ForSpace(space).GetSpaceActiveLocationsAsync().ConfigureAwait(false);
            foreach (var locationPointer in locations)
            {
                switch (locationPointer.Location)
                {
                    case Location.PublicFolder _:
                        {
                            var root = StringUtil.AppendIfNotEndsWith(
                                await fileSystem.PathGetFullPathAsync(space.SpaceSettings.PublicFolder), Path.DirectorySeparatorChar.ToString());
                            // Unlike the checks in GetBrowsingList, this prefix test ignores case.
                            if (fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                                return;
                            break;
                        }
                    case Location.LocalDrive localDrive:
                        {
                            if (driveLetter != null && string.Equals(localDrive.localDrive.LocalDrive, driveLetter, StringComparison.OrdinalIgnoreCase))
                                return;
                            break;
                        }
                    case Location.NetworkDrive networkDrive:
                        {
                            if (driveLetter != null && string.Equals(networkDrive.mappedDrive.NetworkDrive, driveLetter, StringComparison.OrdinalIgnoreCase))
                                return;
                            break;
                        }
                }
            }
            // Reached only when no active location accepted the path.
            throw new UnauthorizedAccessException("Access to this location is denied");
        }

        /// <summary>
        /// The operation carries the scope string, so permission is granted per scope within the
        /// given space. A refusal becomes UnauthorizedAccessException, which the client sees as
        /// "access denied".
        /// </summary>
        private async Task EnsureAuthorizationForSpace(string scope, IServerSpace space)
        {
            var result =
                await authorizationService.AuthorizeAsync(
                    _currentInitiatorContext.InitiatorContext,
                    new SpaceResource(space),
                    FilePickerOperations.UseFilePickerInSpace(scope));
            if (!result.Succeeded)
            {
                throw new UnauthorizedAccessException("Access to this space is denied");
            }
        }
        /// <summary>
        /// Computer-level scopes pass a null space and always get hidden entries. For a space, the
        /// caller needs the see-hidden-files permission on that space.
        /// </summary>
        private async Task<bool> CanSeeHiddenIn(IServerSpace space)
        {
            if (space == null)
                return true;

            var result =
                await authorizationService.AuthorizeAsync(
                    _currentInitiatorContext.InitiatorContext,
                    new SpaceResource(space),
                    FilesOperations.SeeHiddenFilesAndFolders);
            return result.Succeeded;
        }
        /// <summary>
        /// A blank id counts as no space and returns true. Otherwise the space must exist and have
        /// a public folder, or GetSpaceOrFail throws.
        /// </summary>
        private async Task<bool> CanSeeHiddenIn(string spaceId)
        {
            if (string.IsNullOrWhiteSpace(spaceId))
                return true;
            var space = await GetSpaceOrFail(spaceId);
            return await CanSeeHiddenIn(space);
        }
        /// <summary>
        /// Checks the scope-specific picker permission without any space resource, for
        /// computer-level scopes. A refusal becomes "access denied".
        /// </summary>
        private async Task EnsureAuthorizationNoSpace(string scope)
        {
            var result =
                await authorizationService.AuthorizeAsync(_currentInitiatorContext.InitiatorContext, FilePickerOperations.UseFilePickerNoSpace(scope));
            if (!result.Succeeded)
            {
                throw new UnauthorizedAccessException("Access to this resource is denied");
            }
        }

        /// <summary>
        /// The lookup is synchronous and wrapped in a completed Task. A missing space gives
        /// ApiNotFoundException ("not found" to the client), and a blank public folder gives a
        /// plain Exception (type "other"). Every space-bound scope can therefore rely on
        /// PublicFolder being non-blank.
        /// </summary>
        private Task<IServerSpace> GetSpaceOrFail(string spaceid)
        {
            var sps = spacesManager.GetSpace(spaceid);
            if (sps == null)
            {
                throw new ApiNotFoundException("Space not found");
            }
            if (string.IsNullOrWhiteSpace(sps.SpaceSettings.PublicFolder))
            {
                throw new Exception("Public folder is not specified");
            }
            return Task.FromResult(sps);
        }

        /// <summary>
        /// Builds the top level of the tree for a scope and, where selected points inside a root,
        /// expands the branch leading to it so the picker opens at the current value.
        /// </summary>
        private async Task<List<JsTreeItemBase>> GetInitialList(string type, string scope, string selected, string spaceid)
        {
            var response = new List<JsTreeItemBase>();
            switch (scope)
            {
                case "apiserver_morph_projects":
                    {
                        var space = await GetSpaceOrFail(spaceid);
                        await EnsureAuthorizationForSpace(scope, space);
                        // In this method the hidden-entry permission is checked after
                        // authorization and per scope, instead of once at the start as in
                        // GetBrowsingList.
                        bool includeHidden = await CanSeeHiddenIn(space);
                        var computingAgent = computingAgentResolvingService.ResolveAgent(space);

                        var apiServerModule =
                            _apiServerModulesOrchestrator.GetFor(space)
                                .ValueOrRaiseException(new ApiNotFoundException("APIServer not configured"));

                        // A fully qualified selection only has its separators normalised; a
                        // relative one is joined onto the environment base folder and checked to
                        // stay inside it.
                        if (PathUtilityHelper.IsPathFullyQualified(selected))
                        {
                            selected = PathUtilityHelper.NormalizePathBackslash(selected, false);
                        }
                        else
                        {
                            var apiEnvironmentFolder =
                                PathUtilityHelper.NormalizePathBackslash(
                                    apiServerModule.Environment.Settings.EnvironmentBasePath, false);

                            selected = PathUtilityHelper.NormalizePartialPath(selected);

                            selected = await computingAgent.FileSystem.PathCombineAsync(apiEnvironmentFolder, selected);

                            var selectedNormalized = await computingAgent.FileSystem.PathGetFullPathAsync(selected);
                            var rootNormalized =
                                await computingAgent.FileSystem.PathGetFullPathAsync(apiEnvironmentFolder);
                            // A selection that resolves outside the base folder is replaced with
                            // the base folder itself.
                            if (!selectedNormalized.StartsWith(rootNormalized))
                            {
                                selected = apiEnvironmentFolder;
                            }
                        }

                        // The base folder serves both as the listed root and as the relative root,
                        // so the nodes under it get ids relative to the base through subIdx.
                        await AddFilesFolderAsync(
                            computingAgent.FileSystem,
                            apiServerModule.Environment.Settings.EnvironmentBasePath,
                            selected,
                            "*.morph",
                            response,
                            apiServerModule.Environment.Settings.EnvironmentBasePath.SomeIfNotNull(),
                            includeHidden);
                        break;
                    }
                // Public folder root with no relative root, so node ids are absolute paths.
                case "morph_projects_root":
                    {
                        var serverSpace = await GetSpaceOrFail(spaceid);
                        await EnsureAuthorizationForSpace(scope, serverSpace);
                        bool includeHidden = await CanSeeHiddenIn(serverSpace);
                        var computingAgent = computingAgentResolvingService.ResolveAgent(serverSpace);
                        await AddFilesFolderAsync(
                            computingAgent.FileSystem,
                            serverSpace.SpaceSettings.PublicFolder,
                            selected,
                            "*.morph",
                            response,
                            FSharpOption.None,
                            includeHidden);
                        break;
                    }
                case "spacelocation_any_file":
                    {
                        var serverSpace = await GetSpaceOrFail(spaceid);
                        await EnsureAuthorizationForSpace(scope, serverSpace);
                        var computingAgent = computingAgentResolvingService.ResolveAgent(serverSpace);

                        // Every active location of the space becomes one root node.
                        var locations = await locationsResolvingService.ForSpace(serverSpace).GetSpaceActiveLocationsAsync().ConfigureAwait(false);

                        await FillInitialItemsList(
                            computingAgent.FileSystem,
                            GetFileMaskOrDefault(type, "*"),
                            selected,
                            response,
                            locations,
                            serverSpace);

                        break;
                    }
                case "spacelocation_public_folder":
                    {
                        var serverSpace = await GetSpaceOrFail(spaceid);
                        await EnsureAuthorizationForSpace(scope, serverSpace);
                        var computingAgent = computingAgentResolvingService.ResolveAgent(serverSpace);

                        // Keeps only public-folder entries, so this scope shows a single root even
                        // when drives are active for the space.
                        var locations = (await locationsResolvingService.ForSpace(serverSpace).GetSpaceActiveLocationsAsync().ConfigureAwait(false))
                            .Where(x => x.Location is Location.PublicFolder)
                            .ToList();

                        await FillInitialItemsList(
                            computingAgent.FileSystem,
                            GetFileMaskOrDefault(type, "*"),
                            selected,
                            response,
                            locations,
                            serverSpace);

                        break;
                    }
                case "spacelocation_any_folder":
                    {
                        var serverSpace = await GetSpaceOrFail(spaceid);
                        await EnsureAuthorizationForSpace(scope, serverSpace);
                        var computingAgent = computingAgentResolvingService.ResolveAgent(serverSpace);

                        var locations = await locationsResolvingService.ForSpace(serverSpace).GetSpaceActiveLocationsAsync().ConfigureAwait(false);
                        // A null mask makes includeFiles false further down, so only folders are
                        // listed.
                        await FillInitialItemsList(
                            computingAgent.FileSystem,
                            null,
                            selected,
                            response,
                            locations,
                            serverSpace);
                        break;
                    }
                case "license_key":
                    {
                        await EnsureAuthorizationNoSpace(scope);
                        var computingAgent = computingAgentResolvingService.ResolveDefaultAgent();
                        // Computer-level scopes pass a null space, which also makes
                        // FillInitialItemsList allow hidden entries.
                        var locations = await locationsResolvingService.ForComputer().GetComputerActiveLocationsAsync().ConfigureAwait(false);
                        await FillInitialItemsList(
                            computingAgentResolvingService.GetInProcAgentFileSystem(),
                            "*.key",
                            selected,
                            response,
                            locations,
                            null);

                        break;
                    }
                case "repository":
                    {
                        await EnsureAuthorizationNoSpace(scope);
                        var locations = await locationsResolvingService.ForComputer().GetComputerActiveLocationsAsync().ConfigureAwait(false);
                        await FillInitialItemsList(
                            computingAgentResolvingService.GetInProcAgentFileSystem(),
                            "*.sqlite",
                            selected,
                            response,
                            locations,
                            null);

                        break;
                    }
                case "computer_folder":
                    {
                        await EnsureAuthorizationNoSpace(scope);
                        var locations = await locationsResolvingService.ForComputer().GetComputerActiveLocationsAsync().ConfigureAwait(false);
                        await FillInitialItemsList(
                            computingAgentResolvingService.GetInProcAgentFileSystem(),
                            null,
                            selected,
                            response,
                            locations,
                            null);

                        break;
                    }
                default: //unknown scope
                    throw new NotImplementedException();
            }
            return response;
        }

        /// <summary>
        /// Blank type gives the fallback ("*" at every call here); a type in AllowedFileMasks is
        /// returned as given. Any other value, e.g. "*.txt", throws NotSupportedException, which
        /// reaches the client as a 400 of type "other".
        /// </summary>
        private static string GetFileMaskOrDefault(string type, string fallback)
        {
            if (string.IsNullOrWhiteSpace(type))
                return fallback;

            if (AllowedFileMasks.Contains(type))
                return type;

            throw new NotSupportedException($"File type '{type}' is not supported");
        }

        /// <summary>
        /// Adds one eagerly expanded root node for a folder. An unreadable folder does not fail the
        /// request: the node carries an error text and an empty or partial child list instead.
        /// </summary>
        private async Task AddFilesFolderAsync(
            IAgentFileSystem agentFileSystem,
            string filesFolder,
            string selected,
            string filesMask,
            List<JsTreeItemBase> response,
            FSharpOption pathRelativeTo,
            bool includeHidden
        )
        {
            filesFolder = PathUtilityHelper.NormalizePathBackslash(filesFolder, false);
            // OptionMap normalises the relative root only when it is present; None stays None.
            pathRelativeTo = pathRelativeTo.OptionMap(x => PathUtilityHelper.NormalizePathBackslash(x, false));

            // The root node's id is Base64 of the fixed word "publicFolder", not of the folder
            // path; the path itself goes into data and text.
            var filesFolderItem = new JsTreeItem()
            {
                type = "publicFolder",
                id = Convert.ToBase64String(Encoding.UTF8.GetBytes("publicFolder")),
                data = filesFolder,
            };

            filesFolderItem.text = filesFolder;

            // Trial listing whose result is discarded; it only detects whether the folder can be
            // read. A failure is turned into a message such as "access denied" or "not found" and
            // shown on the node.
            try
            {
                await agentFileSystem.DirectoryGetFilesAsync(filesFolder, "*", includeHidden);
            }
            catch (Exception e)
            {
                filesFolderItem.errorText = BuildErrorResponse(null, e).message;
            }

            // Resolves the selection against the relative root if there is one, then drops it when
            // it lies outside the folder. Any exception also drops it, so a bad selection only
            // leaves the tree collapsed instead of failing.
            if (!String.IsNullOrWhiteSpace(selected))
            {
                try
                {
                    selected = pathRelativeTo.IsSome()
                        ? await agentFileSystem.PathCombineAsync(pathRelativeTo.Value, selected)
                        : selected;

                    if (selected != null && PathUtilityHelper.IsPathFullyQualified(selected))
                    {
                        selected = PathUtilityHelper.NormalizePathBackslash(selected, false);
                    }

                    var selectedNormalized = await agentFileSystem.PathGetFullPathAsync(selected);
                    var rootNormalized = await agentFileSystem.PathGetFullPathAsync(filesFolder);
                    if (!selectedNormalized.StartsWith(rootNormalized))
                    {
                        selected = null;
                    }
                }
                catch (Exception)
                {
                    selected = null;
                }
            }

            // -1 when there is no relative root, which keeps child ids as full paths.
            var subIdx = GetSubIdx(pathRelativeTo);
            // Files are included only when a mask was given. Errors are ignored, so an unreadable
            // branch ends with whatever children were read before the failure.
            filesFolderItem.children = await LoadDirectoriesAndFilesAsync(
                agentFileSystem,
                filesFolder,
                filesMask,
                filesMask != null,
                selected,
                true,
                includeHidden,
                subIdx);
            
            response.Add(filesFolderItem);
        }

        /// <summary>
        /// Length of the relative root without trailing spaces or separators, plus one for the
        /// separator that follows it. Example: "D:\env\" trims to "D:\env" (6 characters), giving
        /// 7, so "D:\env\proj\a.morph".Substring(7) is "proj\a.morph". None returns -1.
        /// </summary>
        private int GetSubIdx(FSharpOption pathRelativeTo)
        {
            return pathRelativeTo.Match(
                x => x.TrimEnd(' ', '/', '\\').Length + 1,
                () => -1
            );
        }

        /// <summary>
        /// Emits one root node per location in list order. The public folder is delegated to
        /// AddFilesFolderAsync. A drive whose letter matches the selection's drive is expanded down
        /// to the selection, and every other drive becomes a lazy node loaded on expand.
        /// </summary>
        private async Task FillInitialItemsList(IAgentFileSystem agentFileSystem, string filesMask, string selected, List<JsTreeItemBase> response,
            List<LocationPointer> locations, IServerSpace serverSpace)
        {
            var includeHidden = await CanSeeHiddenIn(serverSpace);

            string selectedDriveLetter = null;
            string selecteddrivePathRoot = null;
            // Only a fully qualified selection can name a drive. Any failure leaves both values
            // null, so no drive is expanded, but the selection is still passed on.
            if (selected != null && PathUtilityHelper.IsPathFullyQualified(selected))
            {
                try
                {
                    selecteddrivePathRoot = await agentFileSystem.PathGetPathRootAsync(selected);
                    selectedDriveLetter = selecteddrivePathRoot.Substring(0, 2); // delete intenvisible trailing slash
                }
                catch (Exception)
                {
                }
            }

            if (selected != null)
            {
                // A trailing backslash lets a selected directory match its own node in the prefix
                // test of LoadDirectoriesAndFilesAsync, where directory paths also end in a
                // separator.
                selected = StringUtil.AppendIfNotEndsWith(selected, @"\");
            }

            foreach (var locationPointer in locations)
            {
                var location = locationPointer.Location;
                switch (location)
                {
                    case Location.PublicFolder _ :
                        {
                            await AddFilesFolderAsync(
                                agentFileSystem,
                                serverSpace.SpaceSettings.PublicFolder,
                                selected,
                                filesMask,
                                response,
                                FSharpOption.None,
                                includeHidden
                            );
                            break;
                        }
                    case Location.LocalDrive locationLocalDrives:
                        {
                            // Exact, case-sensitive match on the two-character drive. When it
                            // matches, the drive's children are loaded at once with errors not
                            // ignored, so an unreadable drive fails the whole request.
                            if (locationLocalDrives.localDrive.LocalDrive == selectedDriveLetter)
                            {
                                var item = new JsTreeItem()
                                {
                                    type = EntityType.Drive,
                                    children = await LoadDirectoriesAndFilesAsync(
                                            agentFileSystem,
                                            selecteddrivePathRoot,
                                            filesMask,
                                            filesMask != null,
                                            selected,
                                            false,
                                            includeHidden
                                    ),
                                    id = Convert.ToBase64String(
                                        Encoding.UTF8.GetBytes(locationLocalDrives.localDriveInfo.Value.DriveName)),
                                    data = locationLocalDrives.localDriveInfo.Value.DriveName,
                                    text = FormatDriveTitle(locationLocalDrives.localDriveInfo.Value)
                                };
                                response.Add(item);
                            }
                            else
                            {
                                // children = true tells the tree the node can be expanded. Its
                                // Base64 id is then sent back to GetBrowsingList to load the
                                // drive's contents.
                                var item = new JsTreeItemLazy()
                                {
                                    type = EntityType.Drive,
                                    children = true,
                                    id =
                                        Convert.ToBase64String(
                                            Encoding.UTF8.GetBytes(locationLocalDrives.localDriveInfo.Value.DriveName)),
                                    data = locationLocalDrives.localDriveInfo.Value.DriveName,
                                    text = FormatDriveTitle(locationLocalDrives.localDriveInfo.Value)
                                };
                                response.Add(item);
                            }
                            break;
                        }
                    case Location.NetworkDrive locationNetworkDrive:
                        {
                            // Network drives use the mapped letter plus a backslash for id and
                            // data, e.g. "Z:" becomes "Z:\", so the path sent back on expand is
                            // the drive root.
                            if (locationNetworkDrive.mappedDrive.NetworkDrive == selectedDriveLetter)
                            {
                                var item = new JsTreeItem()
                                {
                                    type = EntityType.Drive,
                                    children = await LoadDirectoriesAndFilesAsync(
                                        agentFileSystem,
                                        selecteddrivePathRoot,
                                        filesMask,
                                        filesMask != null,
                                        selected,
                                        false,
                                        includeHidden
                                    ),
                                    id = Convert.ToBase64String(
                                        Encoding.UTF8.GetBytes(locationNetworkDrive.mappedDrive.NetworkDrive + '\\')),
                                    data = locationNetworkDrive.mappedDrive.NetworkDrive + '\\',
                                    text = FormatDriveTitle(locationNetworkDrive.mappedDrive)
                                };
                                response.Add(item);
                            }
                            else
                            {
                                var item = new JsTreeItemLazy()
                                {
                                    type = EntityType.Drive,
                                    children = true,
                                    id = Convert.ToBase64String(
                                        Encoding.UTF8.GetBytes(locationNetworkDrive.mappedDrive.NetworkDrive + '\\')),
                                    data = locationNetworkDrive.mappedDrive.NetworkDrive + '\\',
                                    text = FormatDriveTitle(locationNetworkDrive.mappedDrive)
                                };
                                response.Add(item);
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Title shows the mapped drive and its shared resource; drive "Z:" mapped to share S gives
        /// "Z:\ [S]".
        /// </summary>
        private static string FormatDriveTitle(LocationMappedDrive locationMappedDrive)
        {
            return locationMappedDrive.NetworkDrive + @"\ [" + locationMappedDrive.SharedResourceUnc + ']';
        }

        /// <summary>
        /// Drive name followed by its volume label in brackets, e.g. name N with label "Data" gives
        /// "N [Data]". A blank label leaves just the name.
        /// </summary>
        private static string FormatDriveTitle(LocalDriveInfo drive)
        {
            return drive.DriveName + (string.IsNullOrWhiteSpace(drive.VolumeLabel) ? String.Empty : $" [{drive.VolumeLabel}]");
        }

        /// <summary>
        /// Lists one directory: subdirectories first, then matching files when includeFiles is set,
        /// each group sorted with the default string comparer. A subdirectory on the path to
        /// selected is expanded recursively; others become lazy nodes. subIdx, when not -1, trims
        /// that many leading characters off each path before it becomes an id.
        /// </summary>
        private async Task<List<JsTreeItemBase>> LoadDirectoriesAndFilesAsync(
            IAgentFileSystem fileSystem,
            string dir,
            string filesMask,
            bool includeFiles,
            string selected,
            bool ignoreErrors,
            bool includeHidden,
            int subIdx = -1)
        {
            var list = new List<JsTreeItemBase>();
            try
            {
                    var dirs = await fileSystem.DirectoryGetDirectoriesAsync(dir, includeHidden);
                    foreach (var d in dirs.OrderBy(x => x))
                    {
                        // The full path with a trailing separator is used both to read the
                        // directory info and as the prefix in the selection test.
                        var dNormalized = await fileSystem.PathGetFullPathAsync(d);
                        dNormalized = StringUtil.AppendIfNotEndsWith(dNormalized, Path.DirectorySeparatorChar.ToString());
                        var directoryInfo = await fileSystem.GetDirectoryInfoAsync(dNormalized);
                        // A directory is on the selected branch when the full selected path starts
                        // with the directory plus a separator. This comparison ignores case.
                        var fit = !string.IsNullOrWhiteSpace(selected);
                        if (fit)
                        {
                            fit =
                                (await fileSystem.PathGetFullPathAsync(selected)).StartsWith(dNormalized,
                                    StringComparison.CurrentCultureIgnoreCase);
                        }
                        if (fit)
                        {
                            // The id is cut from the raw listed path d, not from the normalised
                            // one, so subIdx must match the prefix form that the file system
                            // returns.
                            var id = subIdx != -1 ? d.Substring(subIdx) : d;
                            // The recursive call passes ignoreErrors = true, so an unreadable
                            // subfolder on the selected branch yields empty children instead of
                            // failing the whole tree.
                            var item = new JsTreeItem()
                            {
                                id = Convert.ToBase64String(Encoding.UTF8.GetBytes(id)),
                                data = id,
                                type = EntityType.Directory,
                                text = directoryInfo.Name,
                                children = await LoadDirectoriesAndFilesAsync(fileSystem, d, filesMask, includeFiles, selected, true, includeHidden, subIdx),
                                isHidden = directoryInfo.IsHidden
                            };
                            list.Add(item);
                        }
                        else
                        {
                            var id = subIdx != -1 ? d.Substring(subIdx) : d;
                            var item = new JsTreeItemLazy()
                            {
                                id = Convert.ToBase64String(Encoding.UTF8.GetBytes(id)),
                                data = id,
                                type = EntityType.Directory,
                                text = directoryInfo.Name,
                                children = true,
                                isHidden = directoryInfo.IsHidden
                            };
                            list.Add(item);
                        }
                    }

                    // The dirs variable is reused to hold file paths. Files are always leaves with
                    // no children.
                    if (includeFiles)
                    {
                        dirs = await fileSystem.DirectoryGetFilesAsync(dir, filesMask, includeHidden);
                        foreach (var d in dirs.OrderBy(x => x))
                        {
                            var fileInfo = await fileSystem.GetFileInfoAsync(d);
                            var id = subIdx != -1 ? d.Substring(subIdx) : d;
                            var item = new JsTreeItem()
                            {
                                id = Convert.ToBase64String(Encoding.UTF8.GetBytes(id)),
                                data = id,
                                type = EntityType.File,
                                text = fileInfo.Name,
                                isHidden = fileInfo.IsHidden
                            };
                            list.Add(item);
                        }
                    }
            }
            catch (Exception ex)
            {
                // Every failure is logged at debug level. When errors are ignored, the method
                // returns the items already added before the failure, so a listing can come back
                // partial.
                Loggers.WebConsole.Debug(ex, "LoadDirectoriesAndFiles: error while reading dir `{dir}`", dir);
                if (!ignoreErrors)
                {
                    throw;
                }
            }
            return list;
        }
    }
}

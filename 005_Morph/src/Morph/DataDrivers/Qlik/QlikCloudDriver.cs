/*
 * Wraps a Qlik Cloud tenant's REST API under /api/v1 for listing apps, spaces and data files,
 * uploading and deleting files, and starting app reloads. The constructor builds one request
 * service with OAuth2 auth, throttling, retries and a Qlik error service, then a query executor on
 * top of it that follows "links.next.href" paging. Before file operations, space and app selectors
 * given by id, by name or as none are resolved to ids or names through list calls and the
 * connector's caches. An upload first posts raw content to temp storage, then creates a data file
 * from it, deleting and retrying once on a 409 conflict when overwrite is requested. Reloads are
 * posted and, unless fire-and-forget, polled every two seconds until Failed or Succeeded.
 */
using Morph.DataDrivers.Integrators;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.Qlik.CloudDTO;
using Newtonsoft.Json.Linq;
using Morph.CSContracts.Logging;
using Morph.DataDrivers.Common.Uri;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.RestApi.Model;
using Morph.Server.Sdk.Helper;

namespace Morph.DataDrivers.Qlik
{
    /// <summary>
    /// Bound to one connector for its whole life; all fields are readonly and set in the
    /// constructor, so instances hold no mutable state of their own beyond the connector's caches.
    /// </summary>
    public class QlikCloudDriver
    {
        /// <summary>
        /// Supplies TenantUrl, Throttle, OAuth2 settings and the four name/id caches consulted
        /// during entity resolution.
        /// </summary>
        private readonly QlikCloudDataConnector Connector;
        /// <summary>
        /// The single-argument constructor creates this client with GZip decompression; the second
        /// constructor accepts an injected one.
        /// </summary>
        private readonly HttpClient _client;
        private readonly TimeSpan _maxTimeout = TimeSpan.FromSeconds(25);

        /// <summary>
        /// Shared by every call: both the direct POST/GET/DELETE requests and the paged queries run
        /// through it, so auth, throttle and retry rules apply everywhere.
        /// </summary>
        private readonly IntegratorRequestService _requestService;
        /// <summary>
        /// Builds paged GET queries; each For&lt;T&gt;(endpoint) call sets QueryArg.Endpoint, and
        /// the paging rules below decide when to fetch the next page.
        /// </summary>
        private readonly QueryExecutor _dataProviderFactory;

        /// <summary>
        /// Creates driver
        /// </summary>
        /// <param name="connector"></param>
        public QlikCloudDriver(QlikCloudDataConnector connector) : this(connector, new HttpClient(new HttpClientHandler() { AutomaticDecompression = DecompressionMethods.GZip }))
        { }
        /// <summary>
        /// Creates driver
        /// </summary>
        /// <param name="connector"></param>
        /// <param name="client"></param>
        public QlikCloudDriver(QlikCloudDataConnector connector, HttpClient client)
        {
            // Null checks run before CheckDataConnector so a null connector gives
            // ArgumentNullException rather than a NullReferenceException.
            Connector = connector ?? throw new ArgumentNullException(nameof(connector));
            _client = client ?? throw new ArgumentNullException(nameof(client));

            // Validating here means a missing tenant URL fails at construction, before any request
            // service is built.
            CheckDataConnector(connector);

            // The error service maps failed responses to ApiException, which DeleteFileById and
            // CreateDataFile catch by status code (404 and 409).
            _requestService = IntegratorRequestService.ForClient(_client)
                .ConfigureAuth(a => a.UseOAuth2(connector))
                .WithThrottle(connector.Throttle.Value)
                .UsingRfc2616RetryStrategy(3)
                .WithErrorService(new QlikCloudErrorService());

            // Paging continues while a response has links.next.href; that href is stored in
            // QueryArg.Next, and GetRequestUrl then uses it verbatim instead of rebuilding the URL
            // from the endpoint.
            _dataProviderFactory = QueryExecutor.Create(_requestService)
                .ConfigureResourceFunction(GetRequestUrl)
                .ConfigurePaging((ctx, data) => data.SelectToken("links.next.href") != null,
                    (ctx, data) => { ctx.QueryArgs[QueryArg.Next] = data.SelectToken("links.next.href")?.Value<string>(); });
        }

        private void CheckDataConnector(QlikCloudDataConnector c)
        {
            // Whitespace-only tenant URLs are rejected too, since every request URL is built by
            // prefixing TenantUrl.
            if (string.IsNullOrWhiteSpace(c.TenantUrl)) throw new Exception($"{nameof(c.TenantUrl)} connection property is required.");
        }

        /// <summary>
        /// The first page has no Next argument, so endpoint "spaces" becomes
        /// TenantUrl/api/v1/spaces; later pages return the stored next href unchanged.
        /// </summary>
        private string GetRequestUrl(IntegratorContext context)
        {
            if (context.QueryArgs.Contains(QueryArg.Next))
                return context.QueryArgs[QueryArg.Next];

            return GetApiUrl(context.QueryArgs.GetRequired(QueryArg.Endpoint));
        }

        /// <summary>
        /// Appends the path as given; callers escape any query values themselves, as
        /// UploadTempContent and GetFileById do.
        /// </summary>
        private string GetApiUrl(string path) => $"{Connector.TenantUrl}/api/v1/{path}";

        public const string WildcardAnyApp = "*";

        /// <summary>
        /// List apps including ones the user can't see the content in.
        /// </summary>
        /// <param name="token"></param>
        /// <returns>List of all Qlik items descriptors (apps, files), including ones that user can't read.</returns>
        public async Task<IList<QlikItemDescriptor>> ListApps(CancellationToken token)
         => (await _dataProviderFactory.For<QlikItemDescriptor>("items?resourceType=app").ExecuteGet(requestService: _requestService, token: token)).ToList();       

        /// <summary>
        /// Check if space exists. 
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="token"></param>
        /// <exception cref="Exception">Throws the error message if the space isn't found.</exception>
        private async Task SpaceExists(EntityDefinition.ById entity, CancellationToken token)
        {
            // Fetches every page of spaces and compares ids ignoring case, so one existence check
            // costs a full listing.
            var spaces = await this.ListSpaces(token);
            if (!spaces.Any(a => string.Equals(entity.Id, a.Id, StringComparison.OrdinalIgnoreCase)))
            {
                // A plain Exception is thrown so the caller sees the message; nothing is cached
                // from this check.
                throw new Exception("Space not found!");                
            }            
        }

        /// <summary>
        /// Check if app exists. 
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="token"></param>
        /// <exception cref="Exception">Throws the error message if the app isn't found.</exception>
        private async Task AppExists(EntityDefinition.ById entity, CancellationToken token)
        {
            // Same pattern as SpaceExists but over all app items, including apps whose content the
            // user cannot read.
            var apps = await this.ListApps(token);
            if (!apps.Any(a => string.Equals(entity.Id, a.Id, StringComparison.OrdinalIgnoreCase)))
            {
                throw new Exception("App not found!");
            }
        }

        /// <summary>
        /// List apps enriched with space details if available (apps the user has access to)
        /// </summary>
        /// <param name="token"></param>
        /// <returns>List of all Qlik apps with matching space descriptor (if the app is in a space).</returns>
        public async Task<IList<QlikAppDescriptorEx>> ListAppsEx(CancellationToken token)
        {
            // Space ids become dictionary keys, so ToDictionary throws if the listing ever holds a
            // duplicate id.
            var spaces = await this.ListSpaces(token);
            var spaceMap = spaces.ToDictionary(a => a.Id, a => a);

            // Apps with a null SpaceId look up the empty-string key, which matches no space, so
            // their Space stays null.
            return (await this.ListApps(token)).Select(a => new QlikAppDescriptorEx
                {
                    App = a,
                    Space = spaceMap.TryGetValue(a.SpaceId ?? string.Empty, out var res) ? res : null
                }).ToList();
        }

        /// <summary>
        /// Lists spaces
        /// </summary>
        /// <param name="token"></param>
        /// <returns>List of all Qlik spaces</returns>
        public async Task<IList<QlikSpaceDescriptor>> ListSpaces(CancellationToken token)
            => (await _dataProviderFactory.For<QlikSpaceDescriptor>("spaces").ExecuteGet(requestService: _requestService, token: token)).ToList();     

        /// <summary>
        /// Get files in app, in space or at root (if spaceId/appId is null)
        /// </summary>
        public async Task<IList<QlikFileDescriptor>> ListFiles(EntityDefinition spaceDefinition, EntityDefinition appDefinition, CancellationToken token)
        {
            // Both selectors must resolve to at most one entity; ambiguous or unknown names throw
            // before any file request is made.
            var appId = await GetAppId(appDefinition, true, true, token);
            var spaceId = await GetSpaceId(spaceDefinition, true, true, token);

            // Picks the data connection owned by the space, or the fallback connection, which then
            // filters the file listing.
            var ds = await this.GetDataConnectionDescriptor(spaceId, token);
            var files = await this.ListFiles(ds, appId, token);

            // Each file triggers an app-name and a space-name lookup; on a cache miss each lookup
            // lists all apps or spaces, so many files can mean many list calls.
            foreach (var file in files)
            {
                file.AppName = await GetAppName(new EntityDefinition.ById(file.AppId), token);
                file.SpaceName = await GetSpaceName(new EntityDefinition.ById(file.SpaceId), token);
            }

            return files;
        }

        /// <summary>
        /// Get file metadata
        /// </summary>
        public async Task<QlikFileDescriptor> GetFileById(string fileId, CancellationToken token)
            => (await _dataProviderFactory.For<QlikFileDescriptor>($"data-files?Id={Uri.EscapeDataString(fileId)}").ExecuteGet(_requestService, token)).Single();

        /// <summary>
        /// genFile id
        /// </summary>
        public async Task<string> GetFileId(string fileName, string optionalSpaceId, string optionalAppId, CancellationToken token)
        {
            // Returns null when no file in that connection and app has a name equal to fileName
            // ignoring case.
            var ds = await GetDataConnectionDescriptor(optionalSpaceId, token);
            return await ResolveFileId(fileName, ds, optionalAppId, token);
        }

        /// <summary>
        /// Ok means the data file was created; AlreadyExistsConflict means the tenant answered 409
        /// on create.
        /// </summary>
        public enum FileUploadResult { Ok, AlreadyExistsConflict };

        /// <summary>
        /// Upload file 
        /// </summary>
        public async Task<FileUploadResult> UploadFile(string sourceFilePath, string targetFileName, EntityDefinition space, EntityDefinition app, bool overwrite, CancellationToken token)
        {
            if (sourceFilePath == null) throw new ArgumentNullException(nameof(sourceFilePath), "Source file path is required.");
            if (targetFileName == null) throw new ArgumentNullException(nameof(targetFileName), "Target file name is required.");
            // Checks the local source file before any network call, so a bad path fails without
            // contacting the tenant.
            FileSystemUtil.CheckFile(sourceFilePath, true);
            // The space is resolved before the app; both must match at most one entity by name,
            // and ids are verified against the tenant.
            var spaceId = await GetSpaceId(space, true, true, token);
            var appId = await GetAppId(app, true, true, token);
            // The stream is disposed only after the inner upload, including any delete-and-retry,
            // has finished.
            using var fileStream = File.OpenRead(sourceFilePath);
            return await UploadFile(fileStream, targetFileName, spaceId, appId, overwrite, token);
        }

        /// <summary>
        /// Upload file
        /// </summary>
        public async Task<FileUploadResult> UploadFile(Stream fileStream, string fileName, string optionalSpaceId, string optionalAppId, bool overwrite, CancellationToken token)
        {
            // Step one: the bytes go to temporary storage, and the returned id is reused for both
            // create attempts below.
            var tempContentFileId = await UploadTempContent(fileStream, fileName, token);
            // An empty id means no usable Location header segment came back, so no data file can
            // be created from it.
            if (string.IsNullOrWhiteSpace(tempContentFileId)) throw new Exception("Failed to upload the file content.");

            // The connection is resolved once and shared by create, delete and retry so all three
            // target the same place.
            var ds = await GetDataConnectionDescriptor(optionalSpaceId, token);

            var result = await CreateDataFile(fileName, tempContentFileId, ds, optionalAppId, token);
            if (result == FileUploadResult.Ok)
                return FileUploadResult.Ok;

            // Without overwrite, the existing file is kept and the conflict is reported to the
            // caller instead of thrown.
            if (result == FileUploadResult.AlreadyExistsConflict && !overwrite)
                return FileUploadResult.AlreadyExistsConflict;

            // With overwrite, the existing file is found by name within the same connection and
            // app filter and deleted; a false result (no match) does not stop the retry.
            await DeleteFile(fileName, ds, optionalAppId, token);

            // The retry reuses the same temp content id; the temp upload was made with ttl=3600,
            // so no second upload is made.
            result = await CreateDataFile(fileName, tempContentFileId, ds, optionalAppId, token);
            // A second conflict means the delete did not clear the name, and this is treated as an
            // error rather than returned.
            if (result == FileUploadResult.AlreadyExistsConflict)
                throw new Exception("File '" + fileName + "' already exists.");

            return result;
        }

        /// <summary>
        /// Delete a file.
        /// </summary>
        public async Task<bool> DeleteFile(string fileName, EntityDefinition space, EntityDefinition app, CancellationToken token)
        {
            // Resolution order matches UploadFile so names behave the same way in both operations.
            string spaceId = await GetSpaceId(space, true, true, token);
            string appId = await GetAppId(app, true, true, token);
            var ds = await this.GetDataConnectionDescriptor(spaceId, token); 

            return await DeleteFile(fileName, ds, appId, token);
        }

        /// <summary>
        /// Delete a file.
        /// </summary>
        public async Task<bool> DeleteFileById(string fileId, CancellationToken token)
        {
            // Deleting by id skips name resolution; a missing file is reported as false rather
            // than thrown.
            if (fileId == null) throw new ArgumentNullException(nameof(fileId));

            try
            {
                // The id is joined as a path segment of data-files; only response headers are
                // read, since a successful delete has no needed body.
                await _requestService.DeleteRequest($"{Connector.TenantUrl}/api/v1/{UrlHelper.JoinUrl("data-files", fileId)}").NoBody().ExecuteGetHeaders(token);
            }
            catch (ApiException apiEx) when (apiEx.Code == 404)
            {
                // Only 404 is swallowed; other API errors still propagate to the caller.
                return false;
            }

            return true;
        }

        private async Task<IList<QlikFileDescriptor>> ListFiles(QlikDataConnectionDescriptor ds, string appId, CancellationToken token)
        {
            // Filters are optional: a null connection or blank app id lists data files without
            // that restriction.
            var filters = new List<(string, string)>();
            if (ds != null) filters.Add(("connectionId", ds.Id));
            if (!string.IsNullOrWhiteSpace(appId)) filters.Add(("appId", appId));
            var endpoint = new System.Text.StringBuilder("data-files");
            // BuildQueryString appends the collected pairs onto "data-files" as query parameters.
            QueryArgs.BuildQueryString(endpoint, filters.ToArray());
            var dataFilesRequest = _dataProviderFactory.For<QlikFileDescriptor>(endpoint.ToString());
            return (await dataFilesRequest.ExecuteGet(_requestService, token)).ToList();
        }

        private async Task<string> ResolveFileId(string fileName, QlikDataConnectionDescriptor ds, string appId, CancellationToken token)
        {
            // Name comparison ignores case and the first match wins, so other files with the same
            // name in the listing are ignored.
            var exsitingFile = (await ListFiles(ds, appId, token)).FirstOrDefault(a => a.Name.Equals(fileName, StringComparison.OrdinalIgnoreCase));
            return exsitingFile?.Id;
        }

        private async Task<string> UploadTempContent(Stream fileStream, string fileName, CancellationToken token)
        {
            var command = new StreamCommandObject(fileStream, true);
            // Raw bytes are sent as octet-stream; the tenant names the temp content through the
            // escaped filename query parameter.
            command.SetContentType("application/octet-stream");

            var result = await _requestService.PostRequest(GetApiUrl("temp-contents") + "?filename=" + Uri.EscapeDataString(fileName) + "&ttl=3600").WithBody(command).ExecuteGetHeaders(token);
            // The new temp content id is the last path segment of the Location header, e.g. a
            // location ending in "/temp-contents/abc" gives "abc".
            return result.Headers.Location.ToString().Split('/').LastOrDefault();
        }

        private async Task<bool> DeleteFile(string fileName, QlikDataConnectionDescriptor ds, string appId, CancellationToken token)
        {
            // An empty name is rejected here because ResolveFileId would otherwise compare against
            // it and could match nothing or anything unexpected.
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentException("File name is required.", nameof(fileName));

            var existingFileId = await ResolveFileId(fileName, ds, appId, token);

            // No matching file means nothing to delete, which is reported as false.
            if (string.IsNullOrWhiteSpace(existingFileId))
                return false;

            return await DeleteFileById(existingFileId, token);
        }

        private async Task<FileUploadResult> CreateDataFile(string fileName, string tempContentFileId, QlikDataConnectionDescriptor ds, string appId, CancellationToken token)
        {
            try
            {
                // The JSON body names the file and points at the uploaded temp content; appId and
                // connectionId are added only when known.
                var requestObj = new JObject
                {
                    { "name", fileName },
                    { "tempContentFileId", tempContentFileId }
                };
                if (!string.IsNullOrWhiteSpace(appId)) requestObj.Add("appId", appId);
                if (ds != null) requestObj.Add("connectionId", ds.Id);

                // Sent as multipart with the JSON in a text part named "Json" and no file part,
                // since the bytes were already uploaded as temp content.
                var command = new MultipartIntegratorCommand(null, requestObj);
                command.SetTextPartName("Json");

                await _requestService.PostRequest(GetApiUrl("data-files")).WithBody(command).ExecuteGetHeaders(token);

                return FileUploadResult.Ok;
            }
            catch (ApiException apiEx) when (apiEx.Code == 409)
            {
                return FileUploadResult.AlreadyExistsConflict;
            }
        }

        /// <summary>
        /// Reload the app.
        /// </summary>
        public async Task<QlikReloadDescriptor> PerformAppReload(string appId, bool isPartial, bool fireAndForget, CancellationToken token)
        {
            // The reload is started first; fire-and-forget returns that initial descriptor, whose
            // status may still be queued or running.
            var reloadDescriptor = await PerformReload(appId, isPartial, token);

            if (fireAndForget)
            {
                return reloadDescriptor;
            }

            // The loop ends only when the status becomes Failed or Succeeded or the token cancels
            // the delay; a Failed reload is returned, not thrown.
            while (!IsReloadFinished(reloadDescriptor.Status))
            {
                // Two-second pause between status polls; cancellation during the delay throws from
                // Task.Delay.
                await Task.Delay(2000, token);
                reloadDescriptor = await GetAppReloadStatus(reloadDescriptor.Id, token);
            }

            return reloadDescriptor;
        }

        /// <summary>
        /// Reload the app.
        /// </summary>
        public async Task<QlikReloadDescriptor> PerformAppReloadByName(string appName, bool isPartial, bool fireAndForget, CancellationToken token)
        {
            if (appName == null) throw new ArgumentNullException(nameof(appName), "App name is required.");

            // Resolution must give exactly one app; an ambiguous or unknown name throws before any
            // reload is started.
            string appId = await GetAppId(new EntityDefinition.ByName(appName), true, true, token);
            return await PerformAppReload(appId, isPartial, fireAndForget, token);
        }

        private async Task<QlikReloadDescriptor> PerformReload(string appId, bool isPartial, CancellationToken token)
        {
            if (appId == null) throw new ArgumentNullException(nameof(appId));

            // Posts appId and the partial flag to the reloads endpoint and maps the JSON reply to
            // a descriptor that carries the reload id and status.
            var json = await _requestService.PostRequest(GetApiUrl("reloads")).WithBody(new JsonCommand(new JObject
                {
                    { "appId", appId },
                    { "partial", isPartial }
                })).ExecuteGetJToken(token);
            return json.ToObject<QlikReloadDescriptor>();
        }

        private async Task<QlikReloadDescriptor> GetAppReloadStatus(string reloadId, CancellationToken token)
        {
            if (reloadId == null) throw new ArgumentNullException(nameof(reloadId));

            // The reload id is joined as a path segment under reloads; the reply is deserialized
            // into the same descriptor type used by the polling loop.
            return await _requestService.GetRequest($"{Connector.TenantUrl}/api/v1/{UrlHelper.JoinUrl("reloads", reloadId)}").Execute<QlikReloadDescriptor>(token);
        }

        /// <summary>
        /// Returns the first connection owned by spaceId, else the first whose name starts with
        /// ProtoDataConnectionName, else null.
        /// </summary>
        private async Task<QlikDataConnectionDescriptor> GetDataConnectionDescriptor(string spaceId, CancellationToken token)
        {
            QlikDataConnectionDescriptor result = null;
            
            // A null spaceId is interpolated as an empty ownerId value in the query string.
            var items = await _dataProviderFactory.For<QlikDataConnectionDescriptor>($"data-connections?ownerId={spaceId}").ExecuteGet(requestService: _requestService, token: token);
            if (items.Any())
                result = items.First();

            // The fallback lists every data connection page and matches the name prefix ignoring
            // case.
            result ??= (await _dataProviderFactory.For<QlikDataConnectionDescriptor>($"data-connections").ExecuteGet(requestService: _requestService, token: token)).FirstOrDefault(a => a.Name.StartsWith(QlikCloudDataConnector.ProtoDataConnectionName, StringComparison.OrdinalIgnoreCase));

            return result;
        }

        /// <summary>
        /// Only Failed and Succeeded count as terminal; every other status keeps PerformAppReload
        /// polling.
        /// </summary>
        internal static bool IsReloadFinished(QlikReloadStatus status) => status == QlikReloadStatus.Failed || status == QlikReloadStatus.Succeeded;

        /// <summary>
        /// Walks all data-file pages directly and logs one line per file, reading fields from raw
        /// JSON rather than descriptors.
        /// </summary>
        private async Task LogAllFiles(CancellationToken token)
        {
            var hash = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var url = GetApiUrl("data-files");
            var anyFile = false;
            // The set of visited URLs stops the loop if a next link repeats, comparing URLs
            // ignoring case.
            while (!string.IsNullOrWhiteSpace(url) && hash.Add(url))
            {
                var response = await _requestService.GetRequest(url).ExecuteGetJToken(token);
                // Pages without a data array are skipped but their next link is still followed.
                if (response.SelectToken("data") as JArray is { } filesData)
                {
                    foreach (var file in filesData.OfType<JObject>())
                    {
                        anyFile = true;
                        Morph.CSContracts.Logging.Loggers.Connectors.Information("{FileId} {FileName} {SpaceId} {AppId} {Definition} {Size}", file.Value<string>("id") ?? string.Empty, file.Value<string>("name") ?? string.Empty, file.Value<string>("spaceId") ?? string.Empty, file.Value<string>("appId") ?? string.Empty, file.Value<string>("definition") ?? string.Empty, file.Value<string>("size") ?? string.Empty);
                    }
                }
                // Next links may be absolute or relative, so they are normalized; a missing link
                // yields null and ends the loop.
                url = GetActualUrl(response.SelectToken("links.next.href")?.Value<string>());
            }

            // The empty-result message is logged only when no page contained any file object.
            if (!anyFile)
                Morph.CSContracts.Logging.Loggers.Connectors.Information("No data files found.");
        }

        /// <summary>
        /// Get app ID from a connector or an optional override
        /// </summary>
        /// <returns>appId</returns>
        private async Task<string> GetAppId(EntityDefinition app, bool requireSingle, bool verifyExists, CancellationToken cancellationToken)
        {
            // Despite the tuple field name, foundName carries the app id here, taken from the
            // matching item.
            var optionalApp = await ResolveEntity<QlikItemDescriptor>(
                app,
                (token) => ListApps(token),
                (optionalName, entities) => entities.Where(a => string.Equals(a.Name, optionalName, StringComparison.OrdinalIgnoreCase)).ToArray(),
                a => a?.Id,
                Connector.AppNameToIdCache,
                cancellationToken);

            // With requireSingle, ambiguity and absence throw; otherwise a MoreThanOne result
            // would return the first match's id.
            if (requireSingle)
            {
                if (optionalApp.entityAmount == EntityAmount.MoreThanOne)
                    throw new Exception("More than one app matches the specified name.");
                if (optionalApp.entityAmount == EntityAmount.Zero)
                    throw new Exception("App not found.");
            }

            // Only id selectors are checked against the tenant, since a name match already came
            // from the app listing.
            if (verifyExists && app is EntityDefinition.ById appById && appById.Id != null)
                await AppExists(appById, cancellationToken);

            return optionalApp.foundName;
        }

        /// <summary>
        /// Get app name from a connector or an optional override
        /// </summary>
        /// <returns>app name</returns>
        private async Task<string> GetAppName(EntityDefinition app, CancellationToken cancellationToken)
        {
            // Reverse lookup: an id selector is mapped to the app name via the id-to-name cache or
            // a full app listing.
            var optionalApp = await ResolveEntityById<QlikItemDescriptor>(
                app,
                (token) => ListApps(token),
                (optionalId, entities) => entities.Where(a => string.Equals(a.Id, optionalId, StringComparison.OrdinalIgnoreCase)).ToArray(),
                a => a?.Name,
                Connector.AppIdToNameCache,
                cancellationToken);

            return optionalApp.foundName;
        }

        /// <summary>
        /// Get space ID from a connector or an optional override
        /// </summary>
        /// <returns>spaceID</returns>
        private async Task<string> GetSpaceId(EntityDefinition space, bool requireSingle, bool verifyExists, CancellationToken cancellationToken)
        {
            // Same resolution as GetAppId but over spaces and the space name-to-id cache.
            var optionalSpace = await ResolveEntity<QlikSpaceDescriptor>(
                space,
                (token) => ListSpaces(token),
                (optionalName, entities) => entities.Where(a => string.Equals(a.Name, optionalName, StringComparison.OrdinalIgnoreCase)).ToArray(),
                a => a?.Id,
                Connector.SpaceNameToIdCache,
                cancellationToken);

            if (requireSingle)
            {
                if (optionalSpace.entityAmount == EntityAmount.MoreThanOne)
                    throw new Exception("More than one space matches the specified name.");
                if (optionalSpace.entityAmount == EntityAmount.Zero)
                    throw new Exception("Space not found.");
            }

            // As with apps, only id selectors cost an extra listing to confirm existence.
            if (verifyExists && space is EntityDefinition.ById spaceById && spaceById.Id != null)
                await SpaceExists(spaceById, cancellationToken);

            return optionalSpace.foundName;
        }

        /// <summary>
        /// Get space name from a connector or an optional override
        /// </summary>
        /// <returns>space name</returns>
        private async Task<string> GetSpaceName(EntityDefinition space, CancellationToken cancellationToken)
        {
            // Used for display in ListFiles; a null or unknown id yields a null name rather than
            // an error.
            var optionalSpace = await ResolveEntityById<QlikSpaceDescriptor>(
                space,
                (token) => ListSpaces(token),
                (optionalId, entities) => entities.Where(a => string.Equals(a.Id, optionalId, StringComparison.OrdinalIgnoreCase)).ToArray(),
                a => a?.Name,
                Connector.SpaceIdToNameCache,
                cancellationToken);

            return optionalSpace.foundName;
        }

        /// <summary>
        /// Turns a selector into an id: ById passes through, ByName consults the cache then the
        /// filtered listing, None and null give null.
        /// </summary>
        private static async Task<(EntityAmount entityAmount, string foundName)> ResolveEntity<TEntity>(EntityDefinition entity, Func<CancellationToken, Task<IList<TEntity>>> listEntities, Func<string, IList<TEntity>, IList<TEntity>> filterEntities, Func<TEntity, string> exractName, SimpleCache<string> cache, CancellationToken cancellationToken)
        {
            // A null selector is treated like None, so optional parameters need no special
            // handling by callers.
            if (entity == null) return (EntityAmount.Ok, null);

            string foundId;
            switch (entity)
            {
                case EntityDefinition.ById eId:
                    return (EntityAmount.Ok, eId.Id);

                case EntityDefinition.ByName eName:
                    // Cache keys are lower-cased names, so a name lookup ignores case; a null name
                    // skips the cache and goes to the listing.
                    if (eName.Name != null && cache.TryGetValue(eName.Name.ToLowerInvariant(), out foundId))
                        return (EntityAmount.Ok, foundId);
                    var entities = await listEntities(cancellationToken);
                    var result = filterEntities(eName.Name, entities);

                    // For example two apps named "Sales" give MoreThanOne with the first one's id,
                    // no match gives Zero with null, and one match gives Ok with its id.
                    return result.Count > 1 ? (EntityAmount.MoreThanOne, exractName(result.FirstOrDefault())) :
                        result.Count < 1 ? (EntityAmount.Zero, null) :
                        (EntityAmount.Ok, exractName(result.First()));

                case EntityDefinition.None _:
                    return (EntityAmount.Ok, null);

                default:
                    // Reached only for a selector subclass other than ById, ByName or None.
                    throw new ArgumentOutOfRangeException("Error in GetEntityId.");
            }
        }

        /// <summary>
        /// Mirror of ResolveEntity that maps an id to a name: ById goes through the id-to-name
        /// cache and listing, and ByName already holds the name.
        /// </summary>
        private static async Task<(EntityAmount entityAmount, string foundName)> ResolveEntityById<TEntity>(EntityDefinition entity, Func<CancellationToken, Task<IList<TEntity>>> listEntities, Func<string, IList<TEntity>, IList<TEntity>> filterEntities, Func<TEntity, string> exractName, SimpleCache<string> cache, CancellationToken cancellationToken)
        {
            if (entity == null) return (EntityAmount.Ok, null);

            string foundName;
            switch (entity)
            {
                case EntityDefinition.ById eId:
                    var entityId = eId.Id; // Qlik IDs are case sensitive
                    // Unlike the name path, the id key is used as given, without lower-casing.
                    if (entityId != null && cache.TryGetValue(entityId, out foundName))
                        return (EntityAmount.Ok, foundName);
                    var entities = await listEntities(cancellationToken);
                    var result = filterEntities(eId.Id, entities);

                    return result.Count > 1 ? (EntityAmount.MoreThanOne, exractName(result.FirstOrDefault())) :
                        result.Count < 1 ? (EntityAmount.Zero, null) :
                        (EntityAmount.Ok, exractName(result.First()));

                case EntityDefinition.ByName eName:
                    // A name selector already holds the answer, so no listing is made.
                    return (EntityAmount.Ok, eName.Name);

                case EntityDefinition.None _:
                    return (EntityAmount.Ok, null);     

                default:
                    throw new ArgumentOutOfRangeException("Error in GetEntityId.");
            }
        }

        /// <summary>
        /// Checks if all the configuration properties are valid
        /// </summary>
        public async Task TestConnection(CancellationToken token)
        {
            // Any authenticated call failure surfaces as an exception from the request service;
            // success returns nothing.
            await _requestService.GetRequest($"{Connector.TenantUrl}/api/v1/users/me").ExecuteGetJToken(token);
        }

        /// <summary>
        /// Returns actual URL to request. Actual URL may be the one returned by the vendor or a relative path with the tenant URL added.
        /// </summary>
        private string GetActualUrl(string url)
        {
            // Blank input returns null, which LogAllFiles treats as the end of paging.
            if (string.IsNullOrWhiteSpace(url)) return null;
            if (!Uri.TryCreate(url, UriKind.Absolute, out var absoluteUrl))
            {
                // A root-relative link like "/api/v1/data-files?next=x" is appended to the tenant
                // URL with its trailing slash trimmed; other relative links like
                // "data-files?page=2" go under /api/v1/.
                return url.StartsWith("/", StringComparison.Ordinal) ? Connector.TenantUrl.TrimEnd('/') + url : GetApiUrl(url.TrimStart('/'));
            }

            // Absolute links from the vendor are used as they are, in the form Uri.ToString gives
            // them.
            return absoluteUrl.ToString();
        }

        /// <summary>
        /// Outcome count for a name or id match; only Zero and MoreThanOne can make the resolvers'
        /// callers throw.
        /// </summary>
        private enum EntityAmount
        {
            Ok,
            Zero,
            MoreThanOne
        }

        /// <summary>
        /// Selector for a space or app: ById, ByName, or None for no selection; a null reference
        /// behaves like None.
        /// </summary>
        public class EntityDefinition
        {
            /// <summary>
            /// Id is settable after construction; during resolution a null Id skips the cache and
            /// the existence check.
            /// </summary>
            public class ById : EntityDefinition
            {
                public ById(string id)
                {
                    Id = id;
                }

                public string Id { get; set; }
            }

            /// <summary>
            /// Name is fixed at construction and matched ignoring case against listed entities.
            /// </summary>
            public class ByName : EntityDefinition
            {
                public ByName(string name)
                {
                    Name = name;
                }

                public string Name { get; }
            }

            /// <summary>
            /// Resolves to a null id or name, which the file operations read as no space or app
            /// filter.
            /// </summary>
            public class None : EntityDefinition
            {
            }
        }
    }
}

/*
 * Wraps the Dropbox HTTP API for folder listing, chunked upload, download, existence checks,
 * delete, create, move, copy, token revoke and a connection test. The constructor builds one
 * HttpClient and one request service that carry OAuth2 auth, throttling, retry and error mapping.
 * A paged query executor is layered on that service for folder listings. Most low-level methods
 * post a JSON body, or a JSON header beside a stream body, to URLs of the form
 * base/version/endpoint. The command-level *Async methods resolve paths from parameters and
 * datasets, hand the work to a new DropboxFileTransferClient, and return the input dataset's
 * fields.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common.Uri;
using Morph.DataDrivers.Dropbox.Dto;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.RestApi.Model;
using Morph.DataDrivers.Util;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Dropbox
{
    /// <summary>
    /// Owns the HttpClient that integratorService and integratorExecutor both use. Calls made
    /// through them after Dispose run on a disposed client, so no instance method except
    /// RevokeToken, which is static, may be used once the driver is disposed.
    /// </summary>
    public class DropboxDriver : IDisposable
    {
        /// <summary>
        /// Chunk size in bytes for upload sessions: 4194304 = 4 × 1024 × 1024, or 4 MiB. Each
        /// append request carries at most this many bytes.
        /// </summary>
        private const int DefaultSessionSizeChunk = 4194304;

        /// <summary>
        /// Supplies the OAuth2 settings and the throttle value to the request service. It is also
        /// passed to every DropboxFileTransferClient the command methods create.
        /// </summary>
        private readonly DropboxDataConnector connector;
        /// <summary>
        /// Not readonly because Dispose sets it to null after disposing it.
        /// </summary>
        private HttpClient httpClient;
        /// <summary>
        /// Paged listing executor used only by Explore. Its URL and request-body callbacks switch
        /// to the continue form once a cursor is stored in QueryArg.Next.
        /// </summary>
        private readonly QueryExecutor integratorExecutor;
        /// <summary>
        /// Shared request pipeline for every call except RevokeToken: auth, throttle, retry and
        /// error translation are all set up once in the constructor.
        /// </summary>
        private readonly IntegratorRequestService integratorService;
        /// <summary>
        /// Never used directly here; it is only forwarded to the DropboxFileTransferClient
        /// instances.
        /// </summary>
        private readonly IFileSessionPool fileSessionPool;

        /// <summary>
        /// Both arguments are required and are checked before anything is built, so a null argument
        /// fails fast with ArgumentNullException and no HttpClient is created.
        /// </summary>
        public DropboxDriver(DropboxDataConnector connector, IFileSessionPool fileSessionPool)
        {
            this.connector = connector ?? throw new ArgumentNullException(nameof(connector));
            this.fileSessionPool = fileSessionPool ?? throw new ArgumentNullException(nameof(fileSessionPool));

            // Must be created before integratorService, because ForClient captures this client for
            // all later requests.
            this.httpClient = new HttpClient();
            // Order of the fluent calls sets the pipeline: OAuth2 from the connector, the
            // connector's Throttle value, a fallback retry strategy with fixed arguments, and
            // DropboxErrorService for error responses. Throttle.Value is read once here, so a
            // later change on the connector does not reach this driver.
            this.integratorService = IntegratorRequestService
                                        .ForClient(this.httpClient)
                                        .ConfigureAuth(b => b.UseOAuth2(this.connector))
                                        .WithThrottle(this.connector.Throttle.Value)
                                        .UsingFallbackRetryStrategy(2000, 1000, 3)
                                        .WithErrorService(new DropboxErrorService());

            // Builds the paging executor. The response handler fires only when a response has the
            // has-more flag set to true and a non-blank cursor. It then copies the cursor into
            // ctx.QueryArgs[QueryArg.Next], and GetRelativePath and ReqBodyGen read that key to
            // build the continue request. If the flag is true but the cursor is blank, Next is not
            // set from that response.
            this.integratorExecutor = QueryExecutor
                                      .Create(this.integratorService)
                                      .CreateUriIntegrator(this.GetRelativePath)
                                      .AddResponseHandler(
                                            (ctx, token) => token.Value<bool>(DropboxCommandParameterStrings.HasMoreField) && !string.IsNullOrWhiteSpace(token.Value<string>(DropboxCommandParameterStrings.CursorField)),
                                            (ctx, token) => { ctx.QueryArgs[QueryArg.Next] = token.Value<string>(DropboxCommandParameterStrings.CursorField); });
        }

        /// <summary>
        /// Host for JSON RPC endpoints such as listing, metadata, delete, create, move, copy and
        /// account lookup.
        /// </summary>
        public string ServiceBaseUri => DropboxCommandParameterStrings.DropboxServiceBaseUri;

        /// <summary>
        /// Host for content endpoints that move file bytes: upload session start, append and
        /// finish, and download.
        /// </summary>
        public string ServiceContentUri => DropboxCommandParameterStrings.DropboxFileUploaDownloadEndpoint;

        /// <summary>
        /// API version segment placed between the host and the endpoint name in every URL built
        /// here.
        /// </summary>
        public string ServiceVersion => DropboxCommandParameterStrings.DropboxVersion_2;

        /// <summary>
        /// URL callback for integratorExecutor. Before any cursor is stored it targets the
        /// list-folder endpoint. After the response handler stores a cursor in Next it targets the
        /// continue endpoint, so every follow-up page goes to the continue URL.
        /// </summary>
        private string GetRelativePath(IntegratorContext context)
        {
            var uri = context.QueryArgs.Contains(QueryArg.Next) ?
                $"{ServiceBaseUri}/{ServiceVersion}/{DropboxCommandParameterStrings.ListFolderEndpointContinue}" :
                $"{ServiceBaseUri}/{ServiceVersion}/{DropboxCommandParameterStrings.ListFolderEndpoint}";

            return uri;
        }

        /// <summary>
        /// Body callback for integratorExecutor; it mirrors GetRelativePath. The presence of
        /// QueryArg.Next picks between the cursor-only continue body and the full initial list
        /// request. listRecursively is captured by the lambda in Explore, so it only affects the
        /// first request; continue requests carry the cursor alone.
        /// </summary>
        private static IntegratorCommandObject ReqBodyGen(IntegratorContext context, bool listRecursively)
        {
            JObject jobject;
            // A continue request must carry only the cursor, because the original listing options
            // are already bound to that cursor.
            if (context.QueryArgs.Contains(QueryArg.Next))
            {
                jobject = new JObject
                {
                    { DropboxCommandParameterStrings.CursorField, context.QueryArgs[QueryArg.Next] }
                };
            }
            else
            {
                // Initial request: media info, deleted entries and explicit shared-member flags
                // are turned off, shared links and mounted folders are turned on, and the path
                // comes from the RawQuery argument that Explore sets to relativeItemPath.
                jobject = new JObject
                {
                    { DropboxCommandParameterStrings.IncludeMediaInfo, false },
                    { DropboxCommandParameterStrings.SharedLink, true },
                    { DropboxCommandParameterStrings.IncludeMountedFolders, true },
                    { DropboxCommandParameterStrings.IncludeDeleted, false },
                    { DropboxCommandParameterStrings.IncludeHasExplicitSharedMembers, false },
                    { DropboxCommandParameterStrings.Recursive, listRecursively },
                    { DropboxCommandParameterStrings.PathField, context.QueryArgs[QueryArg.RawQuery] }
                };
            }

            // Wrapped as a JsonCommand so RequestBodyFactory can post it with HttpMethod.Post.
            return new JsonCommand(jobject);
        }

        /// <summary>
        ///     Returns list of DropBox items by path simulating interactive file system explorer.
        /// </summary>
        /// <param name="relativeItemPath">Path to DropBox folder (not including "/"), e.g. 'MyFolder/Subfolder1'. For root folder use ''.</param>
        /// <param name="listRecursively"> List files and folders in the given folder and all its subfolders. Default is false. </param>
        /// <returns>An array of DropBoxItems which matches the given path.</returns>
        public async Task<DropboxItem[]> Explore(string relativeItemPath, CancellationToken token, bool listRecursively = false)
        {
            // The cancellation token passed in is forwarded to the paged listing.
            var list = await this.integratorExecutor
                            .GetTokensAsync(
                                        QueryArgs.RawQuery(relativeItemPath),
                                        new RequestBodyFactory(HttpMethod.Post, ctx => ReqBodyGen(ctx, listRecursively)),
                                        FilterArgs.None,
                                         token);
            // Each element of list is one page's JSON. Every page's entries array is flattened
            // into one sequence in page order, and each entry is deserialized into a DropboxItem.
            // A page with no entries adds nothing, and if every page is empty the result is an
            // empty array rather than null.
            return list.SelectMany(node => node.SelectTokens("entries[*]")).ToArray()
                .Select(node => node.ToObject<DropboxItem>())
                .ToArray();
        }

        /// <summary>
        ///     https://www.dropbox.com/developers/documentation/http/documentation#files-upload
        /// </summary>
        public async Task UploadStream(Stream uploadStream, string remotePath, bool overwriteIfExists, CancellationToken cancellationToken)
        {
            // Always takes the chunked session route at DefaultSessionSizeChunk, whatever the
            // stream's size, so even tiny or empty streams need a start call and a finish call.
            await this.ExecuteSession(uploadStream, remotePath, DefaultSessionSizeChunk, overwriteIfExists, cancellationToken);
        }

        /// <summary>
        /// Runs a full upload session: start to get a session id, append the stream in order in
        /// chunks of at most sessionSizeChunk bytes, then finish with the total byte count. For
        /// example, a 10 MiB stream with 4 MiB chunks gives appends at offsets 0, 4194304 and
        /// 8388608, and a commit at offset 10485760. An empty stream skips every append and commits
        /// at offset 0.
        /// </summary>
        private async Task ExecuteSession(Stream localStream, string remoteFile, int sessionSizeChunk, bool overwriteIfExists, CancellationToken cancellationToken)
        {
            // The session id is needed by every later append and by the commit, so start must
            // finish before any bytes are sent.
            string sessionId = await this.StartSession(cancellationToken);
            // Running count of bytes already appended. Each append and the final commit send it as
            // the cursor offset, so it must equal the exact byte count sent so far.
            long offset = 0;
            var buffer = new byte[sessionSizeChunk];
            while (true)
            {
                // ReadStreamAsync fills the whole buffer unless the stream ends first, so a short
                // count can only mean the last chunk.
                int totalRead = await ReadStreamAsync(localStream, buffer, 0, sessionSizeChunk, cancellationToken);
                if (totalRead == 0)
                    // stream has no more content to read
                    break;

                // MemoryStream(data) in AppendSession sends the whole array. Trimming the buffer
                // to the bytes actually read keeps stale or zero bytes out of the last chunk. For
                // example, a 2 MiB tail shrinks the 4 MiB buffer to 2097152 bytes.
                if (totalRead < sessionSizeChunk)
                    Array.Resize(ref buffer, totalRead);

                await this.AppendSession(sessionId, offset, buffer, cancellationToken);

                // Advanced only after the append completes, so the next append and the commit
                // report where the server data ends.
                offset += totalRead;

                // A full-size buffer is reused as is. After a trim the loop needs a fresh
                // full-size buffer, although the next read on an ended stream returns 0 and exits.
                if (buffer.Length == sessionSizeChunk)
                    continue;

                buffer = new byte[sessionSizeChunk];
            }

            // Commit carries the final offset and the destination. The session's data becomes a
            // file only here, so an exception during the appends leaves nothing committed at
            // remoteFile.
            await this.CommitSession(sessionId, offset, remoteFile, overwriteIfExists, cancellationToken);
        }

        /// <summary>
        /// Stream.ReadAsync may return fewer bytes than requested even before the end. This loop
        /// keeps reading into the next free slot until size bytes are read or a read returns 0. It
        /// returns the total, which is less than size only at end of stream.
        /// </summary>
        private async Task<int> ReadStreamAsync(Stream stream, byte[] buffer, int offset, int size, CancellationToken cancellationToken)
        {
            int totalRead = 0;
            while (totalRead < size)
            {
                int numberOfBytesRead = await stream.ReadAsync(buffer, offset + totalRead, size - totalRead, cancellationToken);
                if (numberOfBytesRead == 0)
                    break;

                totalRead += numberOfBytesRead;
            }

            return totalRead;
        }

        /// <summary>
        ///     https://www.dropbox.com/developers/documentation/http/documentation#files-start
        /// </summary>
        private async Task<string> StartSession(CancellationToken cancellationToken)
        {
            // The close flag is false so more appends can follow; the finish call ends the
            // session.
            var sessionArgs = new JObject
            {
                { DropboxCommandParameterStrings.Close, false },
            };

            // The start call sends an empty octet-stream body. All arguments travel in the
            // Dropbox-API-Arg header, not in the body.
            using (var dataStream = new MemoryStream(Array.Empty<byte>()))
            {
                var streamBody = new StreamCommandObject(dataStream, false);
                // Content endpoints take raw bytes, so the body is typed as an octet stream, not
                // JSON.
                streamBody.SetContentType(DropboxCommandParameterStrings.ContentTypeOctetStream);

                // Formatting.None serializes the arguments as one line of JSON with no line
                // breaks, which a single HTTP header value needs. The same pattern is used for
                // append, finish and download.
                var list = await this.integratorService.PostRequest($"{ServiceContentUri}/{ServiceVersion}/{DropboxCommandParameterStrings.UploadStartEndpoint}")
                                            .WithBody(streamBody)
                                            .WithRequestHeaders(new List<Tuple<string, IEnumerable<string>>>()
                                            {
                                                Tuple.Create("Dropbox-API-Arg", (IEnumerable<string>)new string [] { sessionArgs.ToString(Newtonsoft.Json.Formatting.None) })
                                            })
                                            .ExecuteGetJToken(cancellationToken);

                // Returns the session id from the response. If the field is missing, the result is
                // null because of the null-conditional ToString.
                return list.SelectToken(DropboxCommandParameterStrings.SessionIdField)?.ToString();
            }
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-append
        /// </summary>
        private async Task AppendSession(string sessionId, long offset, byte[] data, CancellationToken cancellationToken)
        {
            // The cursor pairs the session id with the offset where this chunk starts. close stays
            // false because CommitSession ends the session separately.
            var sessionArgs = new JObject
            {
                { DropboxCommandParameterStrings.Close, false },
                { DropboxCommandParameterStrings.CursorField, new JObject
                    {
                        { DropboxCommandParameterStrings.Offset, offset },
                        { DropboxCommandParameterStrings.SessionIdField, sessionId }
                    }
                }
            };

            // The chunk array itself becomes the request body. ExecuteSession trims the last
            // chunk, so every byte in data is real content.
            using (var dataStream = new MemoryStream(data))
            {
                var streamBody = new StreamCommandObject(dataStream, false);
                streamBody.SetContentType(DropboxCommandParameterStrings.ContentTypeOctetStream);

                // The JSON response is awaited only so failures surface; its content is not used.
                await this.integratorService.PostRequest($"{ServiceContentUri}/{ServiceVersion}/{DropboxCommandParameterStrings.UploadAppendEndpoint}")
                            .WithBody(streamBody)
                            .WithRequestHeaders(new List<Tuple<string, IEnumerable<string>>>()
                            {
                                Tuple.Create("Dropbox-API-Arg", (IEnumerable<string>)new string [] { sessionArgs.ToString(Newtonsoft.Json.Formatting.None) })
                            })
                            .ExecuteGetJToken(cancellationToken);
            }
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-finish
        /// </summary>
        private async Task CommitSession(string sessionId, long offset, string destinationFile, bool overwriteIfExists, CancellationToken cancellationToken)
        {
            // The finish call needs the cursor with the final total offset plus commit options.
            // Mode picks overwrite when overwriteIfExists is true and add otherwise. Autorename
            // and strict conflict are off and notifications are not muted, so an existing file is
            // only replaced when overwrite mode is chosen.
            var sessionArgs = new JObject
            {
                { DropboxCommandParameterStrings.CursorField, new JObject
                    {
                        { DropboxCommandParameterStrings.Offset, offset },
                        { DropboxCommandParameterStrings.SessionIdField, sessionId }
                    }
                },
                { DropboxCommandParameterStrings.Commit, new JObject
                    {
                        { DropboxCommandParameterStrings.AutoRename, false },
                        { DropboxCommandParameterStrings.Mode, overwriteIfExists ? DropboxCommandParameterStrings.OverwriteMode : DropboxCommandParameterStrings.AddMode },
                        { DropboxCommandParameterStrings.StrictConflict, false },
                        { DropboxCommandParameterStrings.PathField, destinationFile },
                        { DropboxCommandParameterStrings.Mute, false }
                    }
                }
            };

            // The finish call carries no bytes; the body is an empty stream typed as octet stream
            // like the other content requests.
            using (var dataStream = new MemoryStream())
            {
                var streamBody = new StreamCommandObject(dataStream, false);
                streamBody.SetContentType(DropboxCommandParameterStrings.ContentTypeOctetStream);

                var tupleList = new List<Tuple<string, IEnumerable<string>>>();
                tupleList.Add(Tuple.Create("Dropbox-API-Arg", (IEnumerable<string>)new string[] { sessionArgs.ToString(Newtonsoft.Json.Formatting.None) }));

                await this.integratorService.PostRequest($"{ServiceContentUri}/{ServiceVersion}/{DropboxCommandParameterStrings.UploadFinishEndpoint}")
                                            .WithBody(streamBody)
                                            .WithRequestHeaders(tupleList)
                                            .ExecuteGetJToken(cancellationToken);
            }
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-download
        /// </summary>
        public async Task<Tuple<string, long?>> DownloadFileToStream(string filePath, Stream destinationStream, CancellationToken cancellationToken)
        {
            // Takes the last non-blank path segment as the name, so "/a/b/report.csv/" gives
            // "report.csv". A path with no non-blank segment gives null, which becomes
            // string.Empty in the returned tuple.
            var fileName = filePath.Split('/').LastOrDefault(element => !string.IsNullOrWhiteSpace(element));

            // Download takes only the path, sent in the Dropbox-API-Arg header, and the request
            // has no body.
            var jObject = new JObject
            {
                { DropboxCommandParameterStrings.PathField, filePath }
            };

            var tupleList = new List<Tuple<string, IEnumerable<string>>>();
            tupleList.Add(Tuple.Create("Dropbox-API-Arg", (IEnumerable<string>)new string[] { jObject.ToString(Newtonsoft.Json.Formatting.None) }));

            // The response stream is disposed by the using block once copying ends, so the
            // caller's destinationStream gets the data but not the HTTP stream.
            using (var fileStream = await this.integratorService.PostRequest($"{ServiceContentUri}/{ServiceVersion}/{DropboxCommandParameterStrings.DownloadFileEndpoint}")
                                        .NoBody()
                                        .WithRequestHeaders(tupleList)
                                        .ExecuteGetStream(cancellationToken))
            {
                // Returns the file name with the number from CopyToStreamAsync, cast to a nullable
                // long. The copy happens inside the using block, before the response stream is
                // disposed.
                return Tuple.Create(fileName ?? string.Empty, (long?)(await fileStream.CopyToStreamAsync(destinationStream, cancellationToken)));
            }
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-list_folder
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-get_metadata
        /// </summary>
        public async Task<bool> CheckFileOrFolderExists(string remotePath, CancellationToken cancellationToken, bool checkFile = true)
        {
            // Uses get_metadata. A 409 API error means the path does not resolve and maps to
            // false. Any other failure, including other status codes, propagates to the caller.
            try
            {
                var jObject = new JObject
                {
                    { DropboxCommandParameterStrings.IncludeMediaInfo, false },
                    { DropboxCommandParameterStrings.IncludeDeleted, false },
                    { DropboxCommandParameterStrings.IncludeHasExplicitSharedMembers, false },
                    { DropboxCommandParameterStrings.PathField, remotePath }
                };

                var jToken = await this.integratorService
                                       .PostRequest($"{ServiceBaseUri}/{ServiceVersion}/{DropboxCommandParameterStrings.ListFolderEndpointGetMetadata}")
                                       .WithBody(jObject)
                                       .ExecuteGetJToken(cancellationToken);

                // The tag field tells whether the metadata is for a file or a folder. If the field
                // is missing, the cast gives null, which matches neither tag.
                var result = (string)jToken.SelectToken(DropboxCommandParameterStrings.TagField);
                // checkFile true accepts only a file tag and false accepts only a folder tag. For
                // example, an existing folder checked with checkFile true returns false, just like
                // a missing path.
                if (((checkFile && result != DropboxCommandParameterStrings.FileTag) || (!checkFile && result != DropboxCommandParameterStrings.FolderTag)))
                    return false;

                return true;
            }
            catch (ApiException ex) when (ex.Code == 409)
            {
                return false;
            }
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-delete_v2
        /// </summary>
        public async Task DeleteFile(string remoteFile, CancellationToken cancellationToken)
        {
            // delete_v2 takes only the path. The response body is not read; only the headers are
            // fetched, so success means the call did not throw.
            var deleteObject = new JObject
            {
                { DropboxCommandParameterStrings.PathField, remoteFile }
            };

            await this.integratorService.PostRequest($"{ServiceBaseUri}/{ServiceVersion}/{DropboxCommandParameterStrings.DeleteFileEndpoint}")
                           .WithBody(deleteObject)
                           .ExecuteGetHeaders(cancellationToken);
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#auth-token-revoke
        /// </summary>
        public static async Task RevokeToken(string accessOrRefreshToken, DropboxDataConnector connector, CancellationToken cancellationToken)
        {
            // Static, and uses its own short-lived HttpClient and request, so it works without a
            // driver instance and does not touch the shared pipeline, auth or retry settings. The
            // target URL comes from connector.RevokeUrl.
            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(HttpMethod.Post, connector.RevokeUrl))
            {
                // Sends the token form-encoded under the name token, whether it is an access token
                // or a refresh token.
                request.Content = new FormUrlEncodedContent(new KeyValuePair<string, string>[]
                {
                    new KeyValuePair<string, string>("token", accessOrRefreshToken) // access_token or refresh_token
                });

                // The response is not inspected; only transport errors or cancellation surface as
                // exceptions.
                await client.SendAsync(request, cancellationToken);
            }
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-create_folder_v2
        /// </summary>
        public async Task CreateFolder(string newFolderPath, CancellationToken cancellationToken)
        {
            // Autorename is false, so a name clash is reported by the API instead of creating a
            // renamed folder.
            var folderObject = new JObject
            {
                { DropboxCommandParameterStrings.AutoRename, false },
                { DropboxCommandParameterStrings.PathField, newFolderPath }
            };

            // Only the headers are fetched; the created folder's metadata is not read.
            await this.integratorService.PostRequest($"{ServiceBaseUri}/{ServiceVersion}/{DropboxCommandParameterStrings.CreateFolderEndpoint}")
                .WithBody(folderObject)
                .ExecuteGetHeaders(cancellationToken);
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-move_v2
        /// </summary>
        public async Task RenameFolder(string oldPath, string newPath, CancellationToken cancellationToken)
        {
            // move_v2 arguments: shared-folder moves and ownership transfer are disallowed and
            // autorename is off, so the move either lands exactly at newPath or fails.
            var folderObject = new JObject
            {
                { DropboxCommandParameterStrings.AllowSharedFolder, false },
                { DropboxCommandParameterStrings.AllowOwnershipTransfer, false },
                { DropboxCommandParameterStrings.AutoRename, false },
                { DropboxCommandParameterStrings.FromPath, oldPath },
                { DropboxCommandParameterStrings.ToPath, newPath }
            };

            await this.integratorService.PostRequest($"{ServiceBaseUri}/{ServiceVersion}/{DropboxCommandParameterStrings.RenameFolderEndpoint}")
                .WithBody(folderObject)
                .ExecuteGetHeaders(cancellationToken);
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-copy_v2
        /// </summary>
        public async Task CopyFile(string sourcePath, string destinationPath, CancellationToken cancellationToken)
        {
            // The destination is treated as a folder: the source's file name with extension is
            // appended to it, so the copy keeps its name inside destinationPath.
            var destinationFilePath = NixBasedPathUtil.Combine(destinationPath, NixBasedPathUtil.GetFileNameWithExtension(sourcePath));

            // Autorename is false, so an existing file at the destination makes the copy fail
            // rather than be renamed.
            var folderObject = new JObject
            {
                { DropboxCommandParameterStrings.AutoRename, false },
                { DropboxCommandParameterStrings.AllowSharedFolder, false },
                { DropboxCommandParameterStrings.AllowOwnershipTransfer, false },
                { DropboxCommandParameterStrings.FromPath, sourcePath },
                { DropboxCommandParameterStrings.ToPath, destinationFilePath }
            };

            // Posts to the endpoint held in CopyFolderEndpoint, which is also used here for single
            // files; only the headers are read back.
            await this.integratorService.PostRequest($"{ServiceBaseUri}/{ServiceVersion}/{DropboxCommandParameterStrings.CopyFolderEndpoint}")
                .WithBody(folderObject)
                .ExecuteGetHeaders(cancellationToken);
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-download
        /// </summary>
        public async Task<Field[]> DownloadFileAsync(DropboxCommandDownloadFile command, Project project, ParameterCollection parameters, MetaDataset input, CancellationToken cancellationToken)
        {
            // command, project and parameters are all required. input may be null; then path
            // resolution receives null and the method returns an empty field array.
            if (command == null)
                throw new ArgumentNullException(nameof(command));
            if (project == null)
                throw new ArgumentNullException(nameof(project));
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            // A fresh transfer client per command, built from the same connector and session pool;
            // this driver's HttpClient is not shared with it.
            var dropboxFileTransferClient = new DropboxFileTransferClient(this.connector, this.fileSessionPool);

            // Remote path is text resolved from parameters and input. The local folder is resolved
            // against the project to an absolute path.
            var remoteFilePath = command.RemoteFilePath.GetTextValue(parameters, input);
            var localFolderPath = command.LocalFolderPath.GetAbsolutePathValue(project, parameters, input);

            // DefaultContext is passed instead of a per-call context. FileExistsOption decides
            // what happens when the local file already exists.
            await dropboxFileTransferClient.DownloadFileAsync(
                FileTransferCommandContextBase.DefaultContext,
                remoteFilePath,
                localFolderPath,
                command.FileExistsOption,
                cancellationToken);

            // The command passes its input schema through unchanged; with no input or no dataset
            // the result is an empty array.
            return input?.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-upload
        /// </summary>
        public async Task<Field[]> UploadFileAsync(DropboxCommandUploadFile command, Project project, ParameterCollection parameters, MetaDataset input, CancellationToken cancellationToken)
        {
            // parameters is not checked here, unlike in DownloadFileAsync; only command and
            // project are required.
            if (command == null)
                throw new ArgumentNullException(nameof(command));
            if (project == null)
                throw new ArgumentNullException(nameof(project));

            var dropboxFileTransferClient = new DropboxFileTransferClient(this.connector, this.fileSessionPool);

            // The remote value is a folder path; the local value is a file path made absolute
            // against the project.
            var remoteFilePath = command.RemoteFolderPath.GetTextValue(parameters, input);
            var localFilePath = command.LocalFilePath.GetAbsolutePathValue(project, parameters, input);

            // The literal false is a fixed argument of UploadFileAsync; FileExistsOption comes
            // from the command.
            await dropboxFileTransferClient.UploadFileAsync(
                FileTransferCommandContextBase.DefaultContext,
                localFilePath,
                remoteFilePath,
                command.FileExistsOption,
                false,
                cancellationToken);

            // Same pass-through rule as the other single-file commands: input fields, or an empty
            // array.
            return input?.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-list_folder
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-list_folder-continue
        /// </summary>
        public async Task<Field[]> ListFilesAsync(DropboxCommandListFiles command, ParameterCollection parameters, CancellationToken cancellationToken)
        {
            // There is no input parameter; the path is resolved against command.Action.FirstInput.
            if (command == null)
                throw new ArgumentNullException(nameof(command));
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            var dropboxFileTransferClient = new DropboxFileTransferClient(this.connector, this.fileSessionPool);

            var remotePath = command.RemoteFolderPath.GetTextValue(parameters, command.Action.FirstInput);
            // IncludeSubfolders sets whether the client lists below the given folder.
            var listFilesResult = await dropboxFileTransferClient.ListFilesAsync(
                FileTransferCommandContextBase.DefaultContext,
                remotePath,
                cancellationToken,
                command.IncludeSubfolders);

            // Converts the listing into fields limited to command.Columns; cancellation is checked
            // during the conversion too.
            return CloudFilesHelper.ConvertCloudFilesListToFiledSet(listFilesResult, command.Columns, cancellationToken);
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-delete_v2
        /// </summary>
        public async Task<Field[]> DeleteFileAsync(DropboxCommandDeleteFile command, Project project, ParameterCollection parameters, MetaDataset input, CancellationToken cancellationToken)
        {
            // parameters is not null-checked here; it is only passed on to GetTextValue.
            if (command == null)
                throw new ArgumentNullException(nameof(command));
            if (project == null)
                throw new ArgumentNullException(nameof(project));

            var dropboxFileTransferClient = new DropboxFileTransferClient(this.connector, this.fileSessionPool);
            var remoteFilePath = command.RemoteFilePath.GetTextValue(parameters, input);

            // FileNotFoundOption decides how a missing remote file is handled.
            await dropboxFileTransferClient.DeleteFileAsync(
                         FileTransferCommandContextBase.DefaultContext,
                         remoteFilePath,
                         command.FileNotFoundOption,
                         cancellationToken);

            // Returns the input fields unchanged, or an empty array.
            return input?.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-download
        /// </summary>
        public async Task<Field[]> DownloadFilesAsync(DropboxCommandDownloadFiles command, Project project, ParameterCollection parameters, MetaDataset input, CancellationToken cancellationToken)
        {
            // input is required here because the file list comes from its dataset.
            if (command == null)
                throw new ArgumentNullException(nameof(command));
            if (project == null)
                throw new ArgumentNullException(nameof(project));
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            var dropboxFileTransferClient = new DropboxFileTransferClient(this.connector, this.fileSessionPool);
            var localFolderPath = command.LocalFolderPath.GetAbsolutePathValue(project, parameters, input);
            // Remote paths come from the named column of the input dataset with duplicates
            // removed, so each file is requested once.
            var remoteFiles = FileListUtil.GetUniqueFilePathsFromDataset(input.Dataset, command.FileListColumnName);

            // Every listed file goes into the single localFolderPath; no per-file options are
            // passed.
            await dropboxFileTransferClient.DownloadListOfFilesAsync(
                FileTransferCommandContextBase.DefaultContext,
                remoteFiles,
                localFolderPath,
                cancellationToken);

            // input is known to be non-null here, so only Dataset needs a null check.
            return input.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-upload
        /// </summary>
        public async Task<Field[]> UploadFilesAsync(DropboxCommandUploadFiles command, Project project, ParameterCollection parameters, MetaDataset input, CancellationToken cancellationToken)
        {
            // All three of command, project and input are required; the list of files comes from
            // input.
            if (command == null)
                throw new ArgumentNullException(nameof(command));
            if (project == null)
                throw new ArgumentNullException(nameof(project));
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            var dropboxFileTransferClient = new DropboxFileTransferClient(this.connector, this.fileSessionPool);
            // Paths from the named dataset column are made unique and absolute against the
            // project; these are the files to send.
            var remoteFiles = FileListUtil.GetUniqueAbsoluteFilePathsFromDataset(input.Dataset, command.FileListColumnName, project);
            var remoteFolderPath = command.RemoteFolderPath.GetTextValue(parameters, input);

            // Each file goes into remoteFolderPath; the literal false is a fixed argument of
            // UploadListOfFilesAsync.
            await dropboxFileTransferClient.UploadListOfFilesAsync(
                FileTransferCommandContextBase.DefaultContext,
                remoteFiles,
                remoteFolderPath,
                false,
                cancellationToken);

            // Returns the input dataset's fields, or an empty array when the dataset is null.
            return input.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-delete_v2
        /// </summary>
        public async Task<Field[]> DeleteFilesAsync(DropboxCommandDeleteFiles command, Project project, MetaDataset input, CancellationToken cancellationToken)
        {
            // No ParameterCollection is taken, since the file list comes entirely from input's
            // dataset.
            if (command == null)
                throw new ArgumentNullException(nameof(command));
            if (project == null)
                throw new ArgumentNullException(nameof(project));
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            var dropboxFileTransferClient = new DropboxFileTransferClient(this.connector, this.fileSessionPool);
            // Remote paths come unique from the named column, so a file listed twice is deleted
            // once.
            var remoteFiles = FileListUtil.GetUniqueFilePathsFromDataset(input.Dataset, command.FileListColumnName);

            await dropboxFileTransferClient.DeleteListOfFiles(
                FileTransferCommandContextBase.DefaultContext,
                remoteFiles,
                command.FileNotFoundOption,
                cancellationToken);

            // Returns the input fields, or an empty array.
            return input.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-list_folder
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-list_folder-continue
        /// </summary>
        public async Task<Field[]> ListFoldersAsync(DropboxCommandListFolders command, ParameterCollection parameters, CancellationToken cancellationToken, MetaDataset metaDataset = null)
        {
            // metaDataset is accepted but not used; the path is resolved against
            // command.Action.FirstInput.
            if (command == null)
                throw new ArgumentNullException(nameof(command));
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            var dropboxFileTransferClient = new DropboxFileTransferClient(this.connector, this.fileSessionPool);

            var remotePath = command.RemoteFolderPath.GetTextValue(parameters, command.Action.FirstInput);
            // Unlike ListFilesAsync, no subfolder flag is passed.
            var listFilesResult = await dropboxFileTransferClient.ListFoldersAsync(
                FileTransferCommandContextBase.DefaultContext,
                remotePath,
                cancellationToken);

            // Folder entries are turned into fields limited to command.Columns.
            return CloudFilesHelper.ConvertCloudFoldersListToFiledSet(listFilesResult, command.Columns, cancellationToken);
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-create_folder_v2
        /// </summary>
        public async Task<Field[]> CreateFolderAsync(DropboxCommandCreateFolder command, ParameterCollection parameters, CancellationToken cancellationToken, MetaDataset metaDataset = null)
        {
            // Only command is checked; parameters and metaDataset flow into GetTextValue as given.
            if (command == null)
                throw new ArgumentNullException(nameof(command));

            var dropboxFileTransferClient = new DropboxFileTransferClient(this.connector, this.fileSessionPool);

            var parentFolder = command.ParentFolderPath.GetTextValue(parameters, metaDataset);
            var folderName = command.FolderName.GetTextValue(parameters, metaDataset);
            // Path is parent plus name, so an empty folder name resolves to the parent path
            // itself.
            var newPath = NixBasedPathUtil.Combine(parentFolder, folderName);

            // FolderExistsOption from the command decides the outcome when newPath already exists.
            await dropboxFileTransferClient.CreateFolderAsync(
                FileTransferCommandContextBase.DefaultContext,
                newPath,
                command.FolderExistsOption,
                cancellationToken);

            // Returns metaDataset's fields, or an empty array when either it or its dataset is
            // null.
            return metaDataset?.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-move_v2
        /// </summary>
        public async Task<Field[]> RenameFolderAsync(DropboxCommandRenameFolder command, ParameterCollection parameters, CancellationToken cancellationToken, MetaDataset metaDataset = null)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));

            var dropboxFileTransferClient = new DropboxFileTransferClient(this.connector, this.fileSessionPool);

            var folderPath = command.FolderPath.GetTextValue(parameters, metaDataset);
            var newName = command.NewName.GetTextValue(parameters, metaDataset);
            // Rename keeps the folder in its current parent: for example, "/docs/old" with new
            // name "new" becomes "/docs/new". A new name containing separators would move it
            // deeper under that parent.
            var newPath = NixBasedPathUtil.Combine(NixBasedPathUtil.GetParentFolderPath(folderPath), newName);

            // Missing-folder and conflict handling are fixed here rather than taken from the
            // command; a conflict uses HaltProjectExecution.
            await dropboxFileTransferClient.RenameFolderAsync(
                FileTransferCommandContextBase.DefaultContext,
                folderPath,
                newPath,
                FolderNotFoundOption.None,
                FolderConflictOption.HaltProjectExecution,
                cancellationToken);

            return metaDataset?.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-copy_v2
        /// </summary>
        public async Task<Field[]> CopyFolderAsync(DropboxCommandCopyFolder command, ParameterCollection parameters, CancellationToken cancellationToken, MetaDataset metaDataset = null)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));

            var dropboxFileTransferClient = new DropboxFileTransferClient(this.connector, this.fileSessionPool);

            // Source and destination are both text paths; CopyFolderExistsOption governs a clash
            // at the destination.
            var pathFolder = command.FolderPath.GetTextValue(parameters, metaDataset);
            var destinationPath = command.DestinationPath.GetTextValue(parameters, metaDataset);

            await dropboxFileTransferClient.CopyFolderAsync(
                FileTransferCommandContextBase.DefaultContext,
                pathFolder,
                destinationPath,
                command.CopyFolderExistsOption,
                cancellationToken);

            // Returns the input fields or an empty array.
            return metaDataset?.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-delete_v2
        /// </summary>
        public async Task<Field[]> DeleteFolderAsync(DropboxCommandDeleteFolder command, ParameterCollection parameters, CancellationToken cancellationToken, MetaDataset metaDataset = null)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));

            var dropboxFileTransferClient = new DropboxFileTransferClient(this.connector, this.fileSessionPool);

            // The folder path is text resolved from parameters and metaDataset.
            var pathRemoteFolder = command.RemoteFolderPath.GetTextValue(parameters, metaDataset);

            // FolderNotFoundOption decides whether a missing folder is an error.
            await dropboxFileTransferClient.DeleteFolderAsync(
                    FileTransferCommandContextBase.DefaultContext,
                    pathRemoteFolder,
                    command.FolderNotFoundOption,
                    cancellationToken);

            // Returns the input fields or an empty array.
            return metaDataset?.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        /// https://www.dropbox.com/developers/documentation/http/documentation#files-download
        /// </summary>
        public async Task<Field[]> DownloadFolderAsync(DropboxCommandDownloadFolder command, Project project, ParameterCollection parameters, MetaDataset input, CancellationToken cancellationToken)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));
            if (project == null)
                throw new ArgumentNullException(nameof(project));

            // Argument order to DownloadFolderAsync is local folder first, then remote folder.
            var dropboxFileTransferClient = new DropboxFileTransferClient(this.connector, this.fileSessionPool);
            var localFolderPath = command.LocalFolderPath.GetAbsolutePathValue(project, parameters, input);
            var remoteFolderPath = command.RemoteFolderPath.GetTextValue(parameters, input);

            // DownloadFolderExistsOption governs an existing local target.
            await dropboxFileTransferClient.DownloadFolderAsync(
                FileTransferCommandContextBase.DefaultContext,
                localFolderPath,
                remoteFolderPath,
                command.DownloadFolderExistsOption,
                cancellationToken);

            // Returns the input fields or an empty array.
            return input?.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        ///     https://www.dropbox.com/developers/documentation/http/documentation#files-upload
        /// </summary>
        public async Task<Field[]> UploadFolderAsync(DropboxCommandUploadFolder command, Project project, ParameterCollection parameters, MetaDataset input, CancellationToken cancellationToken)
        {
            // No argument checks: a null command fails on the next line with
            // NullReferenceException rather than ArgumentNullException.
            var dropboxFileTransferClient = new DropboxFileTransferClient(this.connector, this.fileSessionPool);
            var localFolderPath = command.LocalFolderPath.GetAbsolutePathValue(project, parameters, input);
            var remoteFolderPath = command.RemoteFolderPath.GetTextValue(parameters, input);

            // The local folder comes first, then the remote folder; UploadFolderExistsOption
            // governs an existing remote target.
            await dropboxFileTransferClient.UploadFolderAsync(
                FileTransferCommandContextBase.DefaultContext,
                localFolderPath,
                remoteFolderPath,
                command.UploadFolderExistsOption,
                cancellationToken);

            // Returns the input fields or an empty array.
            return input?.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        ///     https://www.dropbox.com/developers/documentation/http/documentation#users-get_current_account
        /// </summary>
        public async Task TestConnectionAsync(CancellationToken token)
        {
            // The account endpoint is posted a body with one entry whose key and value come from
            // NullArgument and Null.
            var jObject = new JObject()
            {
                { DropboxCommandParameterStrings.NullArgument, DropboxCommandParameterStrings.Null }
            };

            var result = await this.integratorService.PostRequest($"{ServiceBaseUri}/{ServiceVersion}/{DropboxCommandParameterStrings.UserCurrentAccount}")
                .WithBody(jObject)
                .ExecuteGetJToken(token);

            // The check passes only when the email value read from the response equals the Null
            // constant. Any other value, including a missing field, throws a plain Exception, so
            // any result besides returning means the test failed.
            if (result.SelectToken(DropboxCommandParameterStrings.EmailField)?.Value<string>() != DropboxCommandParameterStrings.Null)
                throw new Exception("Error while verifying the connection. /users/get_current_account should respond with 'email'=null");
        }

        public void Dispose()
        {
            // Disposes the client shared by integratorService and integratorExecutor. Calling
            // Dispose a second time dereferences the null field.
            this.httpClient.Dispose();
            this.httpClient = null;
        }
    }
}

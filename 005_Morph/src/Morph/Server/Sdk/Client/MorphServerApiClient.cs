using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Dto;
using Morph.Server.Sdk.Events;
using Morph.Server.Sdk.Exceptions;
using Morph.Server.Sdk.Helper;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.Commands;
using Morph.Server.Sdk.Model.InternalModels;
using Newtonsoft.Json.Linq;

namespace Morph.Server.Sdk.Client
{
    /// <summary>
    /// The client of one server. Every call runs with the time limit of its kind (a short call or a file
    /// transfer); a call whose session the server no longer accepts is sent once more after the
    /// configuration's session refresher got a new token.
    /// </summary>
    public partial class MorphServerApiClient : IMorphServerApiClient, IHasConfig
    {
        /// <summary>The header a session's token travels in.</summary>
        public const string AuthHeaderName = "X-TordaNix-Auth";

        private bool disposed;

        public MorphServerApiClient(Uri apiHost)
            : this(new ClientConfiguration { ApiUri = apiHost })
        {
        }

        public MorphServerApiClient(ClientConfiguration clientConfiguration)
        {
            Config = clientConfiguration ?? throw new ArgumentNullException(nameof(clientConfiguration));
            if (Config.ApiUri == null)
            {
                throw new ArgumentException("The server address is not set", nameof(clientConfiguration));
            }
            HttpSecurityState = Config.HttpSecurityState;
            var baseAddress = ApplySecurityState(Config.ApiUri, Config.HttpSecurityState);
            var handler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                // Answers only a server's challenge (the Windows sign-in route asks for it).
                UseDefaultCredentials = true
            };
            if (Config.ServerCertificateCustomValidationCallback != null)
            {
                handler.ServerCertificateCustomValidationCallback = Config.ServerCertificateCustomValidationCallback;
            }
            RestClient = ConstructRestApiClient(BuildHttpClient(Config, handler), baseAddress, Config);
        }

        public ClientConfiguration Config { get; }

        public HttpSecurityState HttpSecurityState { get; protected set; }

        protected IRestClient RestClient { get; }

        public event EventHandler<FileTransferProgressEventArgs> OnDataDownloadProgress;

        public event EventHandler<FileTransferProgressEventArgs> OnDataUploadProgress;

        protected virtual HttpClient BuildHttpClient(ClientConfiguration config, HttpClientHandler httpClientHandler)
        {
            // Time limits are set per call (see Wrapped*), so that a file transfer may run longer than a short call.
            return new HttpClient(httpClientHandler, disposeHandler: true)
            {
                Timeout = Timeout.InfiniteTimeSpan
            };
        }

        protected virtual IRestClient ConstructRestApiClient(HttpClient httpClient, Uri baseAddress, ClientConfiguration clientConfiguration)
        {
            return new MorphServerRestClient(httpClient, baseAddress, new NewtonsoftJsonSerializer(), clientConfiguration.LegacySessionRefresher, clientConfiguration.HttpSecurityState);
        }

        protected internal void TriggerOnDataDownloadProgress(FileTransferProgressEventArgs e)
        {
            OnDataDownloadProgress?.Invoke(this, e);
        }

        protected internal void TriggerOnDataUploadProgress(FileTransferProgressEventArgs e)
        {
            OnDataUploadProgress?.Invoke(this, e);
        }

        /// <summary>The data of a succeeded result, mapped; the error of a failed one is thrown.</summary>
        protected TResult MapOrFail<TDto, TResult>(ApiResult<TDto> apiResult, Func<TDto, TResult> map)
        {
            if (apiResult == null)
            {
                throw new ArgumentNullException(nameof(apiResult));
            }
            if (!apiResult.IsSucceed)
            {
                throw apiResult.Error;
            }
            return map(apiResult.Data);
        }

        /// <summary>Runs a call that needs no session, within the time limit of its kind.</summary>
        protected internal async Task<TResult> WrappedNoSession<TResult>(Func<CancellationToken, Task<TResult>> operation, CancellationToken cancellationToken, OperationType operationType)
        {
            EnsureNotDisposed();
            using (var linked = LinkWithTimeout(cancellationToken, operationType))
            {
                try
                {
                    return await operation(linked.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested && linked.IsCancellationRequested)
                {
                    throw new TimeoutException($"The server did not answer within {TimeoutOf(operationType)}.");
                }
            }
        }

        /// <summary>
        /// Runs a call of a session. When the server no longer accepts the session's token and a refresher
        /// is configured, the call is sent once more with the token the refresher got.
        /// </summary>
        protected internal async Task<TResult> WrappedWithSession<TResult>(Func<ApiSession, CancellationToken, Task<TResult>> operation, CancellationToken cancellationToken, OperationType operationType, ApiSession apiSession)
        {
            if (apiSession == null)
            {
                throw new ArgumentNullException(nameof(apiSession));
            }
            if (apiSession.IsClosed)
            {
                throw new ObjectDisposedException(nameof(ApiSession), "The session is closed");
            }
            try
            {
                return await WrappedNoSession(t => operation(apiSession, t), cancellationToken, operationType).ConfigureAwait(false);
            }
            catch (MorphApiUnauthorizedException) when (Config.LegacySessionRefresher != null && !apiSession.IsAnonymous)
            {
                if (!await Config.LegacySessionRefresher.RefreshSessionAsync(apiSession, cancellationToken).ConfigureAwait(false))
                {
                    throw;
                }
                return await WrappedNoSession(t => operation(apiSession, t), cancellationToken, operationType).ConfigureAwait(false);
            }
        }

        public Task<ServerStatus> GetServerStatusAsync(CancellationToken cancellationToken)
        {
            return WrappedNoSession(async t =>
            {
                var result = await RestClient.GetAsync<JObject>(UrlHelper.JoinUrl("server", "status"), null, null, t).ConfigureAwait(false);
                return MapOrFail(result, ToServerStatus);
            }, cancellationToken, OperationType.ShortOperation);
        }

        public Task<SpacesList> GetSpacesListAsync(CancellationToken cancellationToken)
        {
            return WrappedNoSession(async t =>
            {
                var result = await RestClient.GetAsync<JObject>(UrlHelper.JoinUrl("spaces", "list"), null, null, t).ConfigureAwait(false);
                return MapOrFail(result, ToSpacesList);
            }, cancellationToken, OperationType.ShortOperation);
        }

        /// <summary>The spaces the session may open (GET spaces/list/accessible).</summary>
        public Task<SpacesList> GetSpacesAccessibleListAsync(ApiSession apiSession, CancellationToken cancellationToken)
        {
            return WrappedWithSession(async (s, t) =>
            {
                var result = await RestClient.GetAsync<JObject>(UrlHelper.JoinUrl("spaces", "list", "accessible"), null, Headers(s), t).ConfigureAwait(false);
                return MapOrFail(result, ToSpacesList);
            }, cancellationToken, OperationType.ShortOperation, apiSession);
        }

        private static SpacesList ToSpacesList(JObject dto) => new SpacesList
        {
            Items = (dto?["Values"] as JArray ?? dto?["values"] as JArray ?? new JArray())
                .OfType<JObject>()
                .Select(ToSpacesListItem)
                .ToList()
        };

        private static SpacesListItem ToSpacesListItem(JObject x) => new SpacesListItem
        {
            SpaceName = Value<string>(x, "SpaceName"),
            IsPublic = Value<bool>(x, "IsPublic"),
            SpaceAuthenticationProviderTypes = ((x.GetValue("AuthenticationProviders", StringComparison.OrdinalIgnoreCase) as JArray) ?? new JArray())
                .Select(ToIdPType)
                .ToList()
        };

        /// <summary>The server sends a sign-in kind by its name or its number.</summary>
        private static IdPType ToIdPType(JToken token)
        {
            if (token.Type == JTokenType.Integer)
            {
                return (IdPType)(int)token;
            }
            return Enum.TryParse(token.ToString(), true, out IdPType type) ? type : IdPType.Unknown;
        }

        /// <summary>
        /// Looks spaces up by name (POST spaces/list/lookup): one result per requested name, with the space
        /// or the error that tells why it was not found.
        /// </summary>
        public Task<SpacesLookupResponse> SpacesLookupAsync(SpacesLookupRequest request, CancellationToken cancellationToken)
        {
            return WrappedNoSession(async t =>
            {
                var result = await RestClient.PostAsync<JObject, JObject>(UrlHelper.JoinUrl("spaces", "list", "lookup"),
                    new JObject { ["SpaceNames"] = new JArray(request.SpaceNames ?? new List<string>()) }, null, null, t).ConfigureAwait(false);
                return MapOrFail(result, dto => new SpacesLookupResponse
                {
                    Values = (dto?.GetValue("Values", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray())
                        .OfType<JObject>()
                        .Select(x =>
                        {
                            var error = x.GetValue("Error", StringComparison.OrdinalIgnoreCase) as JObject;
                            var data = x.GetValue("Data", StringComparison.OrdinalIgnoreCase) as JObject;
                            return new SpacesLookupResultItem
                            {
                                SpaceName = Value<string>(x, "SpaceName"),
                                Data = data == null ? null : ToSpacesListItem(data),
                                Error = error == null ? null : new SpacesLookupError { Code = Value<string>(error, "code"), Message = Value<string>(error, "message") }
                            };
                        })
                        .ToList()
                });
            }, cancellationToken, OperationType.ShortOperation);
        }

        public Task<SpaceStatus> GetSpaceStatusAsync(ApiSession apiSession, string spaceName, CancellationToken cancellationToken)
        {
            EnsureSpaceName(spaceName);
            return WrappedWithSession(async (s, t) =>
            {
                var result = await RestClient.GetAsync<JObject>(UrlHelper.JoinUrl("spaces", spaceName, "status"), null, Headers(s), t).ConfigureAwait(false);
                return MapOrFail(result, dto => new SpaceStatus
                {
                    SpaceName = Value<string>(dto, "SpaceName"),
                    IsPublic = Value<bool>(dto, "IsPublic"),
                    SpaceDescription = Value<string>(dto, "SpaceDescription"),
                    UserPermissions = (dto?.GetValue("UserPermissions", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray())
                        .Select(x => Enum.TryParse<UserSpacePermission>(x.ToString(), true, out var p) ? p : UserSpacePermission.Unknown)
                        .Where(p => p != UserSpacePermission.Unknown)
                        .ToList()
                });
            }, cancellationToken, OperationType.ShortOperation, apiSession);
        }

        /// <summary>
        /// Opens a session on a space. A space without a password gives an anonymous session; otherwise the
        /// password is proven by the server's challenge (a nonce) and never sent itself.
        /// </summary>
        public async Task<ApiSession> OpenSessionAsync(OpenSessionRequest openSessionRequest, CancellationToken cancellationToken)
        {
            if (openSessionRequest == null)
            {
                throw new ArgumentNullException(nameof(openSessionRequest));
            }
            EnsureSpaceName(openSessionRequest.SpaceName);
            if (string.IsNullOrEmpty(openSessionRequest.Password))
            {
                return ApiSession.Anonymous(openSessionRequest.SpaceName);
            }
            var token = await SignInWithPasswordAsync(openSessionRequest.SpaceName, openSessionRequest.Password, "Unknown", cancellationToken).ConfigureAwait(false);
            return ApiSession.Create(token, this);
        }

        /// <summary>
        /// Opens a legacy session on a space: the same space sign-in as <see cref="OpenSessionAsync"/>, kept as a
        /// <see cref="LegacyApiSession"/> that knows its space.
        /// </summary>
        public async Task<LegacyApiSession> OpenLegacySessionAsync(OpenLegacySessionRequest openLegacySessionRequest, CancellationToken cancellationToken)
        {
            if (openLegacySessionRequest == null)
            {
                throw new ArgumentNullException(nameof(openLegacySessionRequest));
            }
            EnsureSpaceName(openLegacySessionRequest.SpaceName);
            if (string.IsNullOrEmpty(openLegacySessionRequest.Password))
            {
                return LegacyApiSession.AnonymousLegacy(openLegacySessionRequest.SpaceName);
            }
            var token = await SignInWithPasswordAsync(openLegacySessionRequest.SpaceName, openLegacySessionRequest.Password, "Unknown", cancellationToken).ConfigureAwait(false);
            return LegacyApiSession.CreateLegacy(token, openLegacySessionRequest.SpaceName, this);
        }

        /// <summary>A session without signing in, on a server whose providers include anonymous access.</summary>
        public Task<ApiSession> OpenAnonymousSessionAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(ApiSession.Anonymous(null));
        }

        /// <summary>Signs a user of the server's own identity provider in with a user name and password.</summary>
        public async Task<ApiSession> OpenSessionAsync(InternalIdP identityProvider, string userName, string password, CancellationToken cancellationToken)
        {
            if (identityProvider == null)
            {
                throw new ArgumentNullException(nameof(identityProvider));
            }
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("The user name is empty", nameof(userName));
            }
            var token = await SignInWithPasswordAsync(userName, password ?? string.Empty, "IntegrationId", cancellationToken).ConfigureAwait(false);
            return ApiSession.Create(token, this);
        }

        /// <summary>
        /// Windows sign-in: the server reads the identity of the account this process runs under (the client sends
        /// its default credentials when the server asks for them) and answers with a session token; kept signed in,
        /// the session is a <see cref="PersitableApiSession"/>.
        /// </summary>
        public Task<ApiSession> OpenSessionAsync(AdSeamlessIdP identityProvider, bool keepSignedIn, CancellationToken cancellationToken)
        {
            if (identityProvider == null)
            {
                throw new ArgumentNullException(nameof(identityProvider));
            }
            return WrappedNoSession(async t =>
            {
                var nonce = await GetNonceAsync(null, t).ConfigureAwait(false);
                var route = string.IsNullOrEmpty(identityProvider.IdPId)
                    ? UrlHelper.JoinUrl("auth", "external", "windows")
                    : UrlHelper.JoinUrl("auth", "external", "windows", identityProvider.IdPId);
                var query = new System.Collections.Specialized.NameValueCollection { ["keepSignedIn"] = keepSignedIn ? "true" : "false" };
                var loginResult = await RestClient.PostAsync<JObject, JObject>(route, new JObject { ["RequestToken"] = nonce }, query, null, t).ConfigureAwait(false);
                var token = MapOrFail(loginResult, dto => Value<string>(dto, "Token"));
                // A session kept signed in is one a session repository may store (it does not sign out when disposed).
                return keepSignedIn ? PersitableApiSession.CreatePersitable(token, null, null) : ApiSession.Create(token, this);
            }, cancellationToken, OperationType.ShortOperation);
        }

        /// <summary>Who the server takes the session's holder for: a user, a space (legacy session) or anonymous.</summary>
        public Task<AuthenticatedUser> GetCurrentAuthenticatedUserAsync(ApiSession apiSession, CancellationToken cancellationToken)
        {
            if (apiSession == null)
            {
                throw new ArgumentNullException(nameof(apiSession));
            }
            return WrappedWithSession(async (s, t) =>
            {
                var result = await RestClient.GetAsync<JObject>(UrlHelper.JoinUrl("user", "authenticated"), null, Headers(s), t).ConfigureAwait(false);
                return MapOrFail(result, ToAuthenticatedUser);
            }, cancellationToken, OperationType.ShortOperation, apiSession);
        }

        private static AuthenticatedUser ToAuthenticatedUser(JObject dto)
        {
            if (dto?.GetValue("realUser", StringComparison.OrdinalIgnoreCase) is JObject real)
            {
                return new RealAuthenticatedUser { UserName = Value<string>(real, "userName") };
            }
            if (dto?.GetValue("legacyUser", StringComparison.OrdinalIgnoreCase) is JObject legacy)
            {
                return new LegacyAuthenticatedUser { SpaceName = Value<string>(legacy, "spaceName") };
            }
            if (dto?.GetValue("anonymous", StringComparison.OrdinalIgnoreCase) is JObject anonymous)
            {
                return new AnonumousAuthenticatedUser { AnonymousDueWrongSession = Value<bool?>(anonymous, "anonymousDueWrongSession") ?? false };
            }
            throw new ResponseParseException("The server named no kind of user", null);
        }

        private async Task<string> GetNonceAsync(string userName, CancellationToken cancellationToken)
        {
            var nonceResult = await RestClient.PostAsync<JObject, JObject>(UrlHelper.JoinUrl("auth", "nonce"),
                new JObject { ["UserName"] = userName }, null, null, cancellationToken).ConfigureAwait(false);
            return MapOrFail(nonceResult, dto => Value<string>(dto, "Nonce"));
        }

        /// <summary>The password is proven by the server's challenge (a nonce) and never sent itself; gives the session token.</summary>
        private Task<string> SignInWithPasswordAsync(string userName, string password, string provider, CancellationToken cancellationToken)
        {
            return WrappedNoSession(async t =>
            {
                var nonce = await GetNonceAsync(userName, t).ConfigureAwait(false);
                var clientSeed = Guid.NewGuid().ToString("N");
                var passwordHash = HexSha256(StringUtil.GetPasswordHash(password) + nonce + clientSeed);
                // The server signs a space password in (its provider Unknown, the legacy space sign-in) only at its account
                // login (/Account/Login, beside the api root); api/v1/auth/login takes the internal provider alone.
                var route = provider == "Unknown" ? "../../Account/Login" : UrlHelper.JoinUrl("auth", "login");
                var loginResult = await RestClient.PostAsync<JObject, JObject>(route, new JObject
                {
                    ["RequestToken"] = nonce,
                    ["ClientSeed"] = clientSeed,
                    ["Password"] = passwordHash,
                    ["UserName"] = userName,
                    ["Provider"] = provider
                }, null, null, t).ConfigureAwait(false);
                return MapOrFail(loginResult, dto => Value<string>(dto, "Token"));
            }, cancellationToken, OperationType.ShortOperation);
        }

        public Task CloseSessionAsync(ApiSession apiSession, CancellationToken cancellationToken)
        {
            if (apiSession == null)
            {
                throw new ArgumentNullException(nameof(apiSession));
            }
            if (apiSession.IsAnonymous || disposed)
            {
                return Task.CompletedTask;
            }
            return WrappedNoSession(async t =>
            {
                var result = await RestClient.PostAsync<NoContentRequest, NoContentResult>(UrlHelper.JoinUrl("auth", "logout"), null, null, Headers(apiSession), t).ConfigureAwait(false);
                return MapOrFail(result, x => x);
            }, cancellationToken, OperationType.ShortOperation);
        }

        public Task<SpaceBrowsingInfo> SpaceBrowseAsync(ApiSession apiSession, string spaceName, string folderPath, CancellationToken cancellationToken)
        {
            EnsureSpaceName(spaceName);
            return WrappedWithSession(async (s, t) =>
            {
                var result = await RestClient.GetAsync<JObject>(UrlHelper.JoinUrl("space", spaceName, "browse", folderPath), null, Headers(s), t).ConfigureAwait(false);
                return MapOrFail(result, ToSpaceBrowsingInfo);
            }, cancellationToken, OperationType.ShortOperation, apiSession);
        }

        /// <summary>
        /// Finds the files of a space whose names hold the lookup string, in the folder asked and below
        /// (POST space/{space}/files-search/quick?offset=&amp;limit=), grouped by folder.
        /// </summary>
        public Task<SpaceFilesQuickSearchResponse> SpaceFilesQuickSearchAsync(ApiSession apiSession, string spaceName, SpaceFilesQuickSearchRequest request, CancellationToken cancellationToken, int offset = 0, int limit = 100)
        {
            EnsureSpaceName(spaceName);
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            var body = new JObject
            {
                ["LookupString"] = request.LookupString,
                ["FolderPath"] = request.FolderPath,
                ["FileExtensions"] = request.FileExtensions == null ? null : new JArray(request.FileExtensions)
            };
            var query = new System.Collections.Specialized.NameValueCollection
            {
                ["offset"] = offset.ToString(CultureInfo.InvariantCulture),
                ["limit"] = limit.ToString(CultureInfo.InvariantCulture)
            };
            return WrappedWithSession(async (s, t) =>
            {
                var result = await RestClient.PostAsync<JObject, JObject>(UrlHelper.JoinUrl("space", spaceName, "files-search", "quick"), body, query, Headers(s), t).ConfigureAwait(false);
                return MapOrFail(result, dto => new SpaceFilesQuickSearchResponse
                {
                    HasMore = Value<bool>(dto, "HasMore"),
                    Values = (dto?.GetValue("Values", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray())
                        .OfType<JObject>()
                        .Select(folder => new FoundSpaceFolderItem
                        {
                            Name = Value<string>(folder, "Name"),
                            Path = Value<string>(folder, "Path"),
                            LastModified = Value<DateTime>(folder, "LastModified"),
                            Files = (folder.GetValue("Files", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray())
                                .OfType<JObject>()
                                .Select(file => new FoundSpaceFileItem
                                {
                                    Name = Value<string>(file, "Name"),
                                    Extension = Value<string>(file, "Extension"),
                                    FileSizeBytes = Value<long>(file, "FileSizeBytes"),
                                    LastModified = Value<DateTime>(file, "LastModified")
                                })
                                .ToArray()
                        })
                        .ToArray()
                });
            }, cancellationToken, OperationType.ShortOperation, apiSession);
        }

        public Task<bool> SpaceFileExistsAsync(ApiSession apiSession, string spaceName, string serverFilePath, CancellationToken cancellationToken)
        {
            EnsureSpaceName(spaceName);
            if (string.IsNullOrEmpty(serverFilePath))
            {
                throw new ArgumentException("The file path is empty", nameof(serverFilePath));
            }
            return WrappedWithSession(async (s, t) =>
            {
                var result = await RestClient.HeadAsync<NoContentResult>(UrlHelper.JoinUrl("space", spaceName, "files", serverFilePath), null, Headers(s), t).ConfigureAwait(false);
                if (result.IsSucceed)
                {
                    return true;
                }
                if (result.Error is MorphApiNotFoundException)
                {
                    return false;
                }
                throw result.Error;
            }, cancellationToken, OperationType.ShortOperation, apiSession);
        }

        public Task SpaceDeleteFileAsync(ApiSession apiSession, string spaceName, string serverFilePath, CancellationToken cancellationToken)
        {
            EnsureSpaceName(spaceName);
            return WrappedWithSession(async (s, t) =>
            {
                var result = await RestClient.DeleteAsync<NoContentResult>(UrlHelper.JoinUrl("space", spaceName, "files", serverFilePath), null, Headers(s), t).ConfigureAwait(false);
                return MapOrFail(result, x => x);
            }, cancellationToken, OperationType.ShortOperation, apiSession);
        }

        public Task SpaceRenameFileAsync(ApiSession apiSession, string spaceName, string folderPath, string oldFileName, string newFileName, CancellationToken cancellationToken)
        {
            EnsureSpaceName(spaceName);
            var request = new JObject
            {
                ["FolderPath"] = folderPath,
                ["Name"] = oldFileName ?? throw new ArgumentNullException(nameof(oldFileName)),
                ["NewName"] = newFileName ?? throw new ArgumentNullException(nameof(newFileName))
            };
            return PostSpaceOperationAsync(apiSession, spaceName, "filesops", "rename", request, cancellationToken);
        }

        /// <summary>Creates a folder; <paramref name="createIfDoesNotExist"/> true makes an existing folder an error.</summary>
        public Task SpaceCreateFolderAsync(ApiSession apiSession, string spaceName, string parentFolderPath, string folderName, bool createIfDoesNotExist, CancellationToken cancellationToken)
        {
            EnsureSpaceName(spaceName);
            var request = new JObject
            {
                ["FolderPath"] = parentFolderPath,
                ["FolderName"] = folderName ?? throw new ArgumentNullException(nameof(folderName)),
                ["FailIfExists"] = createIfDoesNotExist
            };
            return PostSpaceOperationAsync(apiSession, spaceName, "foldersops", "create", request, cancellationToken);
        }

        /// <summary>Deletes a folder with all it holds; <paramref name="deleteFilesInside"/> true makes a missing folder an error.</summary>
        public Task SpaceDeleteFolderAsync(ApiSession apiSession, string spaceName, string folderPath, bool deleteFilesInside, CancellationToken cancellationToken)
        {
            EnsureSpaceName(spaceName);
            var request = new JObject
            {
                ["FolderPath"] = folderPath ?? throw new ArgumentNullException(nameof(folderPath)),
                ["FailIfNotFound"] = deleteFilesInside
            };
            return PostSpaceOperationAsync(apiSession, spaceName, "foldersops", "delete", request, cancellationToken);
        }

        public Task SpaceRenameFolderAsync(ApiSession apiSession, string spaceName, string parentFolderPath, string oldFolderName, string newFolderName, bool replaceIfExists, CancellationToken cancellationToken)
        {
            EnsureSpaceName(spaceName);
            var request = new JObject
            {
                ["FolderPath"] = parentFolderPath,
                ["Name"] = oldFolderName ?? throw new ArgumentNullException(nameof(oldFolderName)),
                ["NewName"] = newFolderName ?? throw new ArgumentNullException(nameof(newFolderName)),
                ["FailIfExists"] = !replaceIfExists
            };
            return PostSpaceOperationAsync(apiSession, spaceName, "foldersops", "rename", request, cancellationToken);
        }

        public Task<ServerStreamingData> SpaceOpenStreamingDataAsync(ApiSession apiSession, string spaceName, string remoteFilePath, CancellationToken cancellationToken)
        {
            EnsureSpaceName(spaceName);
            return WrappedWithSession(async (s, t) =>
            {
                var result = await RestClient.RetrieveFileGetAsync(UrlHelper.JoinUrl("space", spaceName, "files", remoteFilePath), null, Headers(s), TriggerOnDataDownloadProgress, t).ConfigureAwait(false);
                return MapOrFail(result, x => new ServerStreamingData(x.Stream, x.FileName, x.FileSize));
            }, cancellationToken, OperationType.File, apiSession);
        }

        /// <summary>Uploads a file whose body the callback writes; an existing file is replaced only when the request says so.</summary>
        public Task SpaceUploadPushDataStreamAsync(ApiSession apiSession, string spaceName, SpaceUploadContiniousStreamRequest request, PushStreamCallback pushStreamCallback, CancellationToken cancellationToken)
        {
            EnsureSpaceName(spaceName);
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            if (pushStreamCallback == null)
            {
                throw new ArgumentNullException(nameof(pushStreamCallback));
            }
            return WrappedWithSession(async (s, t) =>
            {
                var data = new PushFileStreamData
                {
                    FileName = request.FileName,
                    IfMatch = request.IfMatch,
                    PushCallback = pushStreamCallback
                };
                var method = request.OverwriteExistingFile ? HttpMethod.Put : HttpMethod.Post;
                var result = await RestClient.PushStreamAsync<NoContentResult>(method, UrlHelper.JoinUrl("space", spaceName, "files", request.ServerFolder), data, null, Headers(s), t).ConfigureAwait(false);
                return MapOrFail(result, x => x);
            }, cancellationToken, OperationType.File, apiSession);
        }

        /// <summary>
        /// Uploads a file read from the request's stream into a folder of the space (POST api/v1/space/{space}/files/{folder};
        /// PUT when an existing file may be replaced). Progress goes to <see cref="OnDataUploadProgress"/>.
        /// </summary>
        public Task SpaceUploadDataStreamAsync(ApiSession apiSession, string spaceName, SpaceUploadDataStreamRequest spaceUploadFileRequest, CancellationToken cancellationToken)
        {
            EnsureSpaceName(spaceName);
            if (spaceUploadFileRequest == null)
            {
                throw new ArgumentNullException(nameof(spaceUploadFileRequest));
            }
            return WrappedWithSession(async (s, t) =>
            {
                var data = new SendFileStreamData(spaceUploadFileRequest.DataStream, spaceUploadFileRequest.FileName, spaceUploadFileRequest.FileSize);
                var method = spaceUploadFileRequest.OverwriteExistingFile ? HttpMethod.Put : HttpMethod.Post;
                var result = await RestClient.SendFileStreamAsync<NoContentResult>(method, UrlHelper.JoinUrl("space", spaceName, "files", spaceUploadFileRequest.ServerFolder), data, null, Headers(s), TriggerOnDataUploadProgress, t).ConfigureAwait(false);
                return MapOrFail(result, x => x);
            }, cancellationToken, OperationType.File, apiSession);
        }

        /// <summary>
        /// Asks the server which tasks of the space that run the project file name parameters the project lacks
        /// (POST api/v1/commands/validatetasks).
        /// </summary>
        public Task<ValidateTasksResult> ValidateTasksAsync(ApiSession apiSession, string spaceName, string projectPath, CancellationToken cancellationToken)
        {
            EnsureSpaceName(spaceName);
            var request = new JObject
            {
                ["SpaceName"] = spaceName,
                ["ProjectPath"] = projectPath ?? throw new ArgumentNullException(nameof(projectPath))
            };
            return WrappedWithSession(async (s, t) =>
            {
                var result = await RestClient.PostAsync<JObject, JObject>(UrlHelper.JoinUrl("commands", "validatetasks"), request, null, Headers(s), t).ConfigureAwait(false);
                return MapOrFail(result, dto => new ValidateTasksResult
                {
                    Message = Value<string>(dto, "Message"),
                    FailedTasks = (dto?.GetValue("FailedTasks", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray())
                        .OfType<JObject>()
                        .Select(x => new FailedTaskInfo { TaskId = Value<string>(x, "TaskId"), Message = Value<string>(x, "Message") })
                        .ToList()
                });
            }, cancellationToken, OperationType.ShortOperation, apiSession);
        }

        public virtual void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            RestClient?.Dispose();
        }

        private Task PostSpaceOperationAsync(ApiSession apiSession, string spaceName, string controller, string operation, JObject request, CancellationToken cancellationToken)
        {
            return WrappedWithSession(async (s, t) =>
            {
                var result = await RestClient.PostAsync<JObject, NoContentResult>(UrlHelper.JoinUrl("space", spaceName, controller, operation), request, null, Headers(s), t).ConfigureAwait(false);
                return MapOrFail(result, x => x);
            }, cancellationToken, OperationType.ShortOperation, apiSession);
        }

        /// <summary>The headers of a session's request: its token, unless it is anonymous.</summary>
        protected static HeadersCollection Headers(ApiSession apiSession)
        {
            var headers = new HeadersCollection();
            if (apiSession != null && !apiSession.IsAnonymous && !string.IsNullOrEmpty(apiSession.AuthToken))
            {
                headers.Add(AuthHeaderName, apiSession.AuthToken);
            }
            return headers;
        }

        private CancellationTokenSource LinkWithTimeout(CancellationToken cancellationToken, OperationType operationType)
        {
            var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var timeout = TimeoutOf(operationType);
            if (timeout > TimeSpan.Zero && timeout != Timeout.InfiniteTimeSpan)
            {
                linked.CancelAfter(timeout);
            }
            return linked;
        }

        private TimeSpan TimeoutOf(OperationType operationType)
        {
            return operationType == OperationType.File ? Config.FileTransferTimeout : Config.OperationTimeout;
        }

        private void EnsureNotDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(MorphServerApiClient));
            }
        }

        private static void EnsureSpaceName(string spaceName)
        {
            if (string.IsNullOrWhiteSpace(spaceName))
            {
                throw new ArgumentException("The space name is empty", nameof(spaceName));
            }
        }

        private static Uri ApplySecurityState(Uri uri, HttpSecurityState state)
        {
            var builder = new UriBuilder(uri);
            if (state == HttpSecurityState.ForceHttps && builder.Scheme == Uri.UriSchemeHttp)
            {
                builder.Scheme = Uri.UriSchemeHttps;
                if (builder.Port == 80)
                {
                    builder.Port = -1;
                }
            }
            else if (state == HttpSecurityState.ForceHttp && builder.Scheme == Uri.UriSchemeHttps)
            {
                builder.Scheme = Uri.UriSchemeHttp;
                if (builder.Port == 443)
                {
                    builder.Port = -1;
                }
            }
            return builder.Uri;
        }

        private static string HexSha256(string text)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
            }
        }

        private static T Value<T>(JObject obj, string name)
        {
            var token = obj?.GetValue(name, StringComparison.OrdinalIgnoreCase);
            if (token == null || token.Type == JTokenType.Null)
            {
                return default(T);
            }
            return token.ToObject<T>();
        }

        private static ServerStatus ToServerStatus(JObject dto)
        {
            var status = new ServerStatus
            {
                StatusMessage = Value<string>(dto, "StatusMessage")
            };
            var code = dto?.GetValue("StatusCode", StringComparison.OrdinalIgnoreCase);
            // The server names its states Started, Stopping and Error (as text, or as their number 0, 1, 2); an older one also Starting.
            var codeText = code == null ? null : code.Type == JTokenType.Integer ? ((int)code).ToString(CultureInfo.InvariantCulture) : code.ToString();
            switch (codeText?.ToLowerInvariant())
            {
                case "started":
                case "ready":
                case "0":
                    status.StatusCode = ServerStatusCode.Ready;
                    break;
                case "starting":
                case "working":
                    status.StatusCode = ServerStatusCode.Working;
                    break;
                case "stopping":
                case "1":
                    status.StatusCode = ServerStatusCode.ServerIsStopping;
                    break;
                default:
                    status.StatusCode = ServerStatusCode.Error;
                    break;
            }
            if (Version.TryParse(Value<string>(dto, "Version") ?? string.Empty, out var version))
            {
                status.Version = version;
            }
            if (Guid.TryParse(Value<string>(dto, "InstanceRunId") ?? string.Empty, out var runId))
            {
                status.InstanceRunId = runId;
            }
            return status;
        }

        private static SpaceBrowsingInfo ToSpaceBrowsingInfo(JObject dto)
        {
            IEnumerable<JObject> Items(string name) => (dto?.GetValue(name, StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray()).OfType<JObject>();
            return new SpaceBrowsingInfo
            {
                SpaceName = Value<string>(dto, "SpaceName"),
                FreeSpaceBytes = Value<long>(dto, "FreeSpaceBytes"),
                Files = Items("Files").Select(x => new SpaceFileInfo
                {
                    Name = Value<string>(x, "Name"),
                    Extension = Value<string>(x, "Extension"),
                    FileSizeBytes = Value<long>(x, "FileSizeBytes"),
                    LastModified = Value<DateTime>(x, "LastModified"),
                    LastModifiedTimestamp = Value<long?>(x, "LastModifiedTimestamp") ?? 0,
                    IsHidden = Value<bool>(x, "IsHidden")
                }).ToList(),
                Folders = Items("Folders").Select(x => new SpaceFolderInfo
                {
                    Name = Value<string>(x, "Name"),
                    LastModified = Value<DateTime>(x, "LastModified"),
                    IsHidden = Value<bool>(x, "IsHidden")
                }).ToList()
            };
        }
    }
}

/*
 * Wraps the server's REST routes as one method per call on a single IRestClient. The routes cover
 * server endpoints, device sign-in, boards, the catalog, computations, shared connectors,
 * licences, web hooks, computed metrics and states, mutable and shared state, uploads, issues and
 * the users directory. Most public methods check their arguments, join route segments with
 * UrlHelper.JoinUrl, add session and protection headers through ApiSessionExtensions.BuildHeaders,
 * and return the client's ApiResult task unchanged. A later group of helpers builds on those
 * calls: they flatten results into arrays, treat Not Found as a normal outcome, open bodies as
 * streams that throw on failure, or follow issue cursors page by page.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Events;
using Morph.Server.Sdk.Exceptions;
using Morph.Server.Sdk.Helper;
using Morph.Server.Sdk.Model.InternalModels;
using ApiSession = Morph.Server.Sdk.Model.ApiSession;
using NoContentResult = Morph.Server.Sdk.Dto.NoContentResult;
using NoContentRequest = Morph.Server.Sdk.Dto.NoContentRequest;
using EndpointSampleType = Morph.CSContracts.EndpointSampleType;
using CatalogItem = Morph.CSContracts.Catalog.CatalogItem;
using DatasetResult = Morph.CSContracts.Catalog.Results.DatasetResult;
using MutableStateCompositeKey = Morph.CSContracts.MutableStateProvider.MutableStateCompositeKey;
using OnConflict = Morph.DataDrivers.ExtendedMorphSdk.ExtendedMorphServerApiClient.OnConflict;
using ServerStreamingData = Morph.Server.Sdk.Model.ServerStreamingData;
using ScalarSuccessComputationState = Morph.CSContracts.Computations.ScalarSuccessComputationState;

internal sealed class ExtendedApiEndpoints
{
	/// <summary>
	/// The client that sends every request. It is the class's only state: it is set once in the
	/// constructor and never replaced, and no method changes anything else on the instance.
	/// </summary>
	private readonly IRestClient restClient;

	public ExtendedApiEndpoints(IRestClient restClient)
	{
		// A null client is rejected up front, so none of the methods below has to check restClient
		// before using it.
		this.restClient = restClient ?? throw new ArgumentNullException(nameof(restClient));
	}

	/// <summary>
	/// Returns a list of server API endpoints registered in the space.
	/// </summary>
	public Task<ApiResult<ApiServerEndpointsListDto>> GetServerEndpoints(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, CancellationToken ct)
	{
		// Only the session is checked here. This admin collection URL is also the one
		// CreateServerEndpoint posts to, and DeleteServerEndpoint adds one child segment to it.
		if (session == null) { throw new ArgumentNullException(nameof(session)); }

		// The method is not async, so the session check above throws at the call itself, and the
		// client's task is returned as is.
		return restClient.GetAsync<ApiServerEndpointsListDto>(
			url: UrlHelper.JoinUrl(
				Routes.Space,
				spaceName,
				Routes.Admin,
				Routes.ApiServerEndpoints),
			query: null,
			headers: ApiSessionExtensions.BuildHeaders(session, protectionOtpToken),
			ct);
	}

	/// <summary>
	/// Registers a new server API endpoint.
	/// An endpoint is a server project associated with an arbitrary URL segment within the space.
	/// </summary>
	public Task<ApiResult<ApiServerEndpointDto>> CreateServerEndpoint(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string endpointName, string urlPath, string projectPathAndName, EndpointMethodDto[] methods, CancellationToken ct)
	{
		// These checks run synchronously, so a missing name, path or project throws at the call
		// rather than inside the returned task. The methods array is copied into the handler as
		// passed.
		if (session == null) { throw new ArgumentNullException(nameof(session)); }
		if (endpointName == null) { throw new ArgumentNullException(nameof(endpointName)); }
		if (urlPath == null) { throw new ArgumentNullException(nameof(urlPath)); }
		if (projectPathAndName == null) { throw new ArgumentNullException(nameof(projectPathAndName)); }

		// Enabled is always true, so every endpoint made through this call starts enabled. The
		// project path and the allowed methods go inside the handler object, not at the top level
		// of the request.
		var request = new ApiServerEndpointCreateRequestDto()
		{
			Enabled = true,
			EndpointName = endpointName,
			UrlPath = urlPath,
			Handler = new CustomEndpointHandlerDto
			{
				ProjectPath = projectPathAndName,
				Methods = methods
			}
		};
		// Posts to the same collection URL that GetServerEndpoints reads, and returns the client's
		// ApiResult untouched.
		return restClient.PostAsync<ApiServerEndpointCreateRequestDto, ApiServerEndpointDto>(
			url: UrlHelper.JoinUrl(
				Routes.Space,
				spaceName,
				Routes.Admin,
				Routes.ApiServerEndpoints), request, query: null, headers: ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// Deletes a server API endpoint.
	/// </summary>
	public async Task<ApiResult<NoContentResult>> DeleteServerEndpoint(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string endpointName, CancellationToken ct)
	{
		// This method is async, so unlike the non-async methods here, a null session or endpoint
		// name does not throw at the call. The exception is stored in the returned task and
		// surfaces when that task is awaited.
		if (session == null) { throw new ArgumentNullException(nameof(session)); }
		if (endpointName == null) { throw new ArgumentNullException(nameof(endpointName)); }

		// The endpoint name becomes the last path segment under the admin collection URL. It must
		// therefore match the EndpointName the endpoint was created with.
		return await restClient.DeleteAsync<NoContentResult>(
			UrlHelper.JoinUrl(
				Routes.Space,
				spaceName,
				Routes.Admin,
				Routes.ApiServerEndpoints,
				endpointName),
			query: null,
			headers: ApiSessionExtensions.BuildHeaders(session, protectionOtpToken),
			ct);
	}

	/// <summary>
	/// Returns request samples recorded for a server API endpoint.
	/// </summary>
	public Task<ApiResult<ApiEndpointRequestSamplesListDto>> GetEndpointRequestSamples(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string endpointName, EndpointSampleType sampleType, string sampleId, ApiEndpointRequestSampleSegment? segments, CancellationToken ct)
	{
		// Session, endpoint name and space are checked in that order, and the order decides which
		// exception a call with several bad arguments gets. The space must be non-empty, while the
		// endpoint name only has to be non-null.
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (endpointName == null)
		{
			throw new ArgumentNullException(nameof(endpointName));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// Builds the Segments query value from the flags enum. With a mask, each member whose bits
		// are all set in it is kept, in the ascending value order Enum.GetValues uses; with null,
		// every member is sent. For members A, B and C and a mask of A|C, the value is A and C
		// joined by ParameterNames.ValueSeparator. A member whose value is zero passes the bit
		// test for any mask.
		string segmentList = segments.HasValue
			? string.Join(ParameterNames.ValueSeparator, Enum.GetValues(typeof(ApiEndpointRequestSampleSegment)).Cast<ApiEndpointRequestSampleSegment>().Where(segment => (segments.Value & segment) == segment))
			: string.Join(ParameterNames.ValueSeparator, Enum.GetValues(typeof(ApiEndpointRequestSampleSegment)).Cast<ApiEndpointRequestSampleSegment>());
		var query = new NameValueCollection
		{
			[ParameterNames.Segments] = segmentList
		};
		// The sample type enters the path as its member name from ToString. Renaming an
		// EndpointSampleType member therefore changes the URL the server sees.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Admin,
			Routes.ApiServerEndpoints,
			endpointName,
			Routes.Samples,
			Routes.Recall,
			sampleType.ToString());
		// The sample id is added as one more segment only when it is non-empty. Null and empty
		// both leave the URL ending at the sample type segment.
		if (!string.IsNullOrEmpty(sampleId))
		{
			url = UrlHelper.JoinUrl(url, sampleId);
		}
		return restClient.GetAsync<ApiEndpointRequestSamplesListDto>(url, query, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// Starts a device authorization request for the specified identity provider.
	/// </summary>
	public Task<ApiResult<DeviceAuthTicketDto>> InitiateDeviceAuth(string idpId, bool keepSignedIn, CancellationToken ct)
	{
		// Null and empty ids both throw, and both as ArgumentNullException rather than
		// ArgumentException. No session is taken, because this call starts a sign-in.
		if (string.IsNullOrEmpty(idpId))
		{
			throw new ArgumentNullException(nameof(idpId));
		}

		// The three device-auth calls share the Api and Auth route prefix and send null headers,
		// so they carry no session and no protection token.
		var url = UrlHelper.JoinUrl(
			Routes.Api,
			Routes.Auth,
			Routes.WebAuthDeviceAuthRequest);
		return restClient.PostAsync<DeviceAuthInitiationDto, DeviceAuthTicketDto>(
			url, new DeviceAuthInitiationDto()
			{
				IdPId = idpId,
				KeepSignedIn = keepSignedIn
			}, query: null, headers: null, ct);
	}

	/// <summary>
	/// Checks a device authorization ticket and returns the login result.
	/// </summary>
	public Task<ApiResult<LoginResponseDto>> RedeemDeviceAuthTicket(string ticketId, CancellationToken ct)
	{
		// An empty ticket id throws ArgumentNullException, the same as null.
		if (string.IsNullOrEmpty(ticketId))
		{
			throw new ArgumentNullException(nameof(ticketId));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Api,
			Routes.Auth,
			Routes.WebAuthDeviceAuthResultCheck);
		// The ticket id travels in the POST body, not the URL. SessionFromDeviceToken reads the
		// Token of the LoginResponseDto returned here.
		return restClient.PostAsync<DeviceAuthTicketRedeemDto, LoginResponseDto>(
			url, new DeviceAuthTicketRedeemDto()
			{
				TicketId = ticketId
			}, query: null, headers: null, ct);
	}

	/// <summary>
	/// Cancels a pending device authorization request.
	/// </summary>
	public Task<ApiResult<object>> CancelDeviceAuthTicket(string ticketId, CancellationToken ct)
	{
		if (string.IsNullOrEmpty(ticketId))
		{
			throw new ArgumentNullException(nameof(ticketId));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Api,
			Routes.Auth,
			Routes.WebAuthDeviceAuthCancel);
		// The response is typed as object, so no DTO shape is imposed on whatever the server sends
		// back for a cancel.
		return restClient.PostAsync<DeviceAuthTicketCancelDto, object>(
			url, new DeviceAuthTicketCancelDto()
			{
				TicketId = ticketId
			}, query: null, headers: null, ct);
	}

	/// <summary>
	/// Returns a list of enabled authentication providers
	/// </summary>
	public Task<ApiResult<AuthProvidersDto>> GetAuthProviders(CancellationToken ct)
	{
		// Sent with null headers, so the provider list can be read before any session exists.
		// GetAuthProvidersAsync unwraps it into a plain array.
		return restClient.GetAsync<AuthProvidersDto>(
			url: UrlHelper.JoinUrl(
				Routes.Api,
				Routes.WebIdPList),
			query: null,
			headers: null,
			ct);
	}

	public Task<ApiResult<BoardDto>> GetBoard(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid id, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		// From here on, most space-scoped methods reject an empty space name as well as a null
		// one, and throw ArgumentException for both.
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// id.ToString() uses the default D format: 36 characters in hyphenated groups of
		// 8-4-4-4-12 hex digits. GetComputedState writes its id in the 32-digit N form instead, so
		// the two routes write ids differently.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Boards,
			Routes.Item,
			id.ToString());
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// An empty collection is passed, so this method adds no query parameters of its own.
		var query = new NameValueCollection();
		return restClient.GetAsync<BoardDto>(url, query, headers, ct);
	}

	public Task<ApiResult<BoardDto>> GetBoardByCode(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string boardCode, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		// Only null is rejected for the code; an empty code still goes to the URL builder.
		if (boardCode == null)
		{
			throw new ArgumentNullException(nameof(boardCode));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// The ByCode segment sits between Item and the code, which keeps code lookups apart from
		// the id route of GetBoard. The code goes into the path as given.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Boards,
			Routes.Item,
			Routes.ByCode,
			boardCode);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		var query = new NameValueCollection();
		return restClient.GetAsync<BoardDto>(url, query, headers, ct);
	}

	public Task<ApiResult<BoardDto>> CreateBoard(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, CreateBoardRequestDto request, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// CreateBoard and UpdateBoard build this same URL, and it holds no board id. Only the verb
		// differs: POST here and PUT in UpdateBoard.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Boards,
			Routes.Item);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		var query = new NameValueCollection();
		return restClient.PostAsync<CreateBoardRequestDto, BoardDto>(url, request, query, headers, ct);
	}

	public Task<ApiResult<BoardDto>> UpdateBoard(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, UpdateBoardRequestDto request, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Boards,
			Routes.Item);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		var query = new NameValueCollection();
		// A PUT on the shared Item URL. Neither the URL nor the query names the board being
		// updated.
		return restClient.PutAsync<UpdateBoardRequestDto, BoardDto>(url, request, query, headers, ct);
	}

	public Task<ApiResult<BoardListDto>> GetBoards(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, int startIndex, int maxCount, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Boards,
			Routes.Lists);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// Paging is by offset and count. startIndex 100 with maxCount 50 sends Offset 100 and
		// Limit 50, which asks for up to 50 boards after the first 100. Both ints are formatted
		// with the current culture.
		var query = new NameValueCollection
		{
			[ParameterNames.Offset] = startIndex.ToString(),
			[ParameterNames.Limit] = maxCount.ToString()
		};
		return restClient.GetAsync<BoardListDto>(url, query, headers, ct);
	}

	/// <summary>
	/// Async like DeleteServerEndpoint, so argument errors surface when the task is awaited. The
	/// result is handed back as received.
	/// </summary>
	public async Task<ApiResult<NoContentResult>> DeleteBoard(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid boardId, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// Same URL as GetBoard; the DELETE verb alone makes this a delete.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Boards,
			Routes.Item,
			boardId.ToString());
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		var result = await restClient.DeleteAsync<NoContentResult>(url,
			new NameValueCollection(),
			headers,
			ct);
		return result;
	}

	public Task<ApiResult<FetchFileStreamData>> DownloadItemFile(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid itemId, Guid fileId, string fileName, Action<FileTransferProgressEventArgs> progressCallback, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// The path nests the attachment id under the board item. The FileContent segment plus a
		// FileName query is what sets this apart from DownloadItemFileStream, which ends in
		// FileStream and sends no query.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Boards,
			Routes.Item,
			itemId.ToString(),
			Routes.Attachments,
			fileId.ToString(),
			Routes.FileContent);
		var query = new NameValueCollection()
		{
			[ParameterNames.FileName] = fileName
		};
		// RetrieveFileGetAsync returns the body as a stream inside an ApiResult, and
		// progressCallback is passed through for transfer progress.
		return restClient.RetrieveFileGetAsync(
			url,
			query,
			ApiSessionExtensions.BuildHeaders(session, protectionOtpToken),
			progressCallback,
			ct);
	}

	public Task<ApiResult<FetchFileStreamData>> DownloadItemFileStream(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid itemId, Guid fileId, Action<FileTransferProgressEventArgs> progressCallback, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// Same item and attachment path as DownloadItemFile, but it ends in the FileStream segment
		// and has a null query, so no file name is suggested to the server.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Boards,
			Routes.Item,
			itemId.ToString(),
			Routes.Attachments,
			fileId.ToString(),
			Routes.FileStream);
		return restClient.RetrieveFileGetAsync(
			url,
			null,
			ApiSessionExtensions.BuildHeaders(session, protectionOtpToken),
			progressCallback,
			ct);
	}

	public Task<ApiResult<RawStringResponse>> GetCatalogItemRaw(ApiSession session,
		string spaceName, ProtectionOtpToken protectionOtpToken, Guid itemId, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// Raw reads return the body as a RawStringResponse. This one addresses a catalog item by
		// id under Boards, Raw and Catalog; GetRawStringByKey uses a ByKey segment and a string
		// key instead.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Boards,
			Routes.Raw,
			Routes.Catalog,
			itemId.ToString());
		return restClient.GetAsync<RawStringResponse>(url, query: null, headers: ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	public Task<ApiResult<RawStringResponse>> GetRawStringByKey(ApiSession session,
		string spaceName, ProtectionOtpToken protectionOtpToken, string key, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (key == null)
		{
			throw new ArgumentNullException(nameof(key));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// The key is required and becomes the last path segment as given.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Boards,
			Routes.Raw,
			Routes.ByKey,
			key);
		return restClient.GetAsync<RawStringResponse>(url, query: null, headers: ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// Retrieves a board code that is not used yet.
	/// </summary>
	public async Task<ApiResult<FreeBoardCodeDto>> GetFreeBoardCode(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, CancellationToken ct)
	{
		// Only the session is checked. Because the method is async, that check surfaces only when
		// the returned task is awaited.
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Boards,
			Routes.FreeBoardCode);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		return await restClient.GetAsync<FreeBoardCodeDto>(url,
			query: new NameValueCollection(),
			headers: headers,
			ct);
	}

	/// <summary>
	/// Retrieves a currently alive computation.
	/// </summary>
	/// <param name="session">User session</param>
	/// <param name="spaceName">Space name (case insensitive, can't contain '/' or '\' characters)</param>
	/// <param name="protectionOtpToken">OTP token for protected spaces (optional)</param>
	/// <param name="computationId">Global identifier of a computation to retrieve.</param>
	/// <param name="needed">If true, computation will be kept alive until the next GET request</param>
	/// <param name="ct">Cancellation token to abort the request</param>
	public Task<ApiResult<ComputationItemDto>> GetComputationItem(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken,
		string computationId, bool needed, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(computationId))
		{
			throw new ArgumentException($"{nameof(computationId)} cannot be empty", nameof(computationId));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// needed picks the URL. When it is true, the Routes.Needed segment is appended after the
		// computation id; when it is false, the path ends at the id.
		var url = needed
			? UrlHelper.JoinUrl(Routes.Space, spaceName, Routes.Computations, computationId, Routes.Needed)
			: UrlHelper.JoinUrl(Routes.Space, spaceName, Routes.Computations, computationId);
		return restClient.GetAsync<ComputationItemDto>(url, query: null, headers: ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	public Task<ApiResult<ActiveComputationsResponseDto>> GetActiveComputations(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, bool needed, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// needed travels as a query string made by bool.ToString, so the server receives True or
		// False with a capital first letter.
		var query = new NameValueCollection()
		{
			[ParameterNames.Needed] = needed.ToString()
		};
		// The active list sits under the List, Catalog and Active segments of the computations
		// route. GetMyComputationsAsync reads it and flattens its Values.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Computations,
			Routes.List,
			Routes.Catalog,
			Routes.Active);
		// Besides the space, the needed flag and the session headers are the only inputs.
		return restClient.GetAsync<ActiveComputationsResponseDto>(url, query, headers: ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// Deletes the specified computation
	/// </summary>
	/// <param name="session">User session</param>
	/// <param name="spaceName">Space name (case insensitive, can't contain '/' or '\' characters)</param>
	/// <param name="protectionOtpToken">OTP token for protected spaces (optional)</param>
	/// <param name="computationId">Computation to delete.</param>
	public Task<ApiResult<NoContentResult>> DeleteComputation(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string computationId, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(computationId))
		{
			throw new ArgumentException($"{nameof(computationId)} cannot be empty", nameof(computationId));
		}

		// The id must be non-empty. The URL matches GetComputationItem with needed false, so the
		// same id that reads a computation also deletes it.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Computations,
			computationId);
		// A DELETE on the computation's own URL; a success carries no content.
		return restClient.DeleteAsync<NoContentResult>(url,
			query: null,
			headers: ApiSessionExtensions.BuildHeaders(session, protectionOtpToken),
			ct);
	}

	/// <summary>
	/// Starts a new catalog computation
	/// </summary>
	public Task<ApiResult<ComputationItemDto>> StartCatalogEntity(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, CatalogEntityStartRequestDto requestDto, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (requestDto == null)
		{
			throw new ArgumentNullException(nameof(requestDto));
		}

		// StartCatalogEntity and StartCatalogEntityRun post the same DTO, and both answer with a
		// computation item. Only the last segment differs: Catalog here and Folders there.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Computations,
			Routes.Start,
			Routes.Catalog);
		// The request DTO is the body, and the query is null.
		return restClient.PostAsync<CatalogEntityStartRequestDto, ComputationItemDto>(url,
			requestDto,
			query: null,
			headers: ApiSessionExtensions.BuildHeaders(session, protectionOtpToken),
			ct);
	}

	/// <summary>
	/// Starts a new catalog computation for a folder
	/// </summary>
	public Task<ApiResult<ComputationItemDto>> StartCatalogEntityRun(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, CatalogEntityStartRequestDto requestDto, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (requestDto == null)
		{
			throw new ArgumentNullException(nameof(requestDto));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Computations,
			Routes.Start,
			Routes.Folders);
		return restClient.PostAsync<CatalogEntityStartRequestDto, ComputationItemDto>(url,
			requestDto,
			query: null,
			headers: ApiSessionExtensions.BuildHeaders(session, protectionOtpToken),
			ct);
	}

	/// <summary>
	/// Creates an input dataset by uploading a file.
	/// </summary>
	public Task<ApiResult<CatalogInputDatasetTicketDto>> UploadInputDataset(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Stream stream, string filename,
		Action<FileTransferProgressEventArgs> progressCallback, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (stream == null)
		{
			throw new ArgumentNullException(nameof(stream));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Catalog,
			Routes.InputDatasetUpload);
		// The length is read from the stream before sending, so the stream must support Length. A
		// non-seekable stream throws NotSupportedException here, before any request goes out.
		var sendFileStreamData = new SendFileStreamData(
			stream: stream,
			fileName: filename,
			length: stream.Length);
		return restClient.PostFileStreamAsync<CatalogInputDatasetTicketDto>(url,
			sendFileStreamData,
			null,
			ApiSessionExtensions.BuildHeaders(session, protectionOtpToken),
			progressCallback,
			ct);
	}

	/// <summary>
	/// Creates an input dataset from the space file
	/// </summary>
	public Task<ApiResult<CatalogInputDatasetTicketDto>> CreateInputDatasetFromSpaceFile(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string path, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		// The path is checked with IsNullOrWhiteSpace, so a path of only spaces is rejected. The
		// space name is checked only with IsNullOrEmpty.
		if (string.IsNullOrWhiteSpace(path))
		{
			throw new ArgumentException($"{nameof(path)} cannot be empty", nameof(path));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// Three ways to create an input dataset share the InputDatasetUpload segment. A raw upload
		// stops there, a space file adds SpaceFileUpload, and a previous result adds ResultUpload.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Catalog,
			Routes.InputDatasetUpload,
			Routes.SpaceFileUpload);
		// The body holds only the path; the space comes from the URL.
		return restClient.PostAsync<CatalogInputDatasetFromSpaceFileRequestDto, CatalogInputDatasetTicketDto>(
			url,
			new CatalogInputDatasetFromSpaceFileRequestDto()
			{
				Path = path
			},
			query: null,
			headers: ApiSessionExtensions.BuildHeaders(session, protectionOtpToken),
			ct);
	}

	/// <summary>
	/// Creates an input dataset from a previous result by its id
	/// </summary>
	public Task<ApiResult<CatalogInputDatasetTicketDto>> CreateInputDatasetFromResult(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string resultId, string filterBase64, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrWhiteSpace(resultId))
		{
			throw new ArgumentException($"{nameof(resultId)} cannot be empty", nameof(resultId));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Catalog,
			Routes.InputDatasetUpload,
			Routes.ResultUpload);
		// Only the result id is required. filterBase64 goes into the body as passed, null
		// included.
		return restClient.PostAsync<CatalogInputDatasetFromResultRequestDto, CatalogInputDatasetTicketDto>(
			url,
			new CatalogInputDatasetFromResultRequestDto()
			{
				ResultId = resultId,
				FilterBase64 = filterBase64
			},
			query: null,
			headers: ApiSessionExtensions.BuildHeaders(session, protectionOtpToken),
			ct);
	}

	/// <summary>
	/// Retrieves the list of shared connectors
	/// </summary>
	public Task<ApiResult<SharedConnectorsGetListV6ResponseDto>> GetSharedConnectorsV6(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, CancellationToken ct)
	{
		// The V6 methods validate with ArgumentNullException.ThrowIfNull, which throws the same
		// exception type as the explicit checks in the older methods.
		ArgumentNullException.ThrowIfNull(session);
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// Shared connectors are listed at the space's SharedConnectors root, the same URL that
		// both create methods post to.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.SharedConnectors);

		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// The V6 methods use the same URLs as their unversioned counterparts below. Apart from the
		// DTO types, this API version header, added after BuildHeaders, is the only difference in
		// the request.
		headers.Add(ParameterNames.ApiVersionHeader, ParameterNames.ApiVersionV6);

		return restClient.GetAsync<SharedConnectorsGetListV6ResponseDto>(
			url, null, headers, ct);
	}

	/// <summary>
	/// Updates an existing shared connector
	/// </summary>
	public Task<ApiResult<SharedConnectorV6Dto>> UpdateSharedConnectorV6(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid sharedConnectorId, SharedConnectorUpdateRequestV6Dto updateConnectorRequest, CancellationToken ct)
	{
		ArgumentNullException.ThrowIfNull(session);
		ArgumentNullException.ThrowIfNull(updateConnectorRequest);
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// The connector id is the last segment, written in the default hyphenated GUID form, and
		// the PUT verb makes the call an update.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.SharedConnectors,
			sharedConnectorId.ToString());

		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		headers.Add(ParameterNames.ApiVersionHeader, ParameterNames.ApiVersionV6);

		// The PUT carries the update DTO with a null query and the versioned headers.
		return restClient.PutAsync<SharedConnectorUpdateRequestV6Dto, SharedConnectorV6Dto>(
			url,
			updateConnectorRequest,
			null,
			headers,
			ct);
	}

	/// <summary>
	/// Creates a new shared connector
	/// </summary>
	public Task<ApiResult<SharedConnectorV6Dto>> CreateSharedConnectorV6(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, SharedConnectorCreateRequestV6Dto createConnectorRequest, CancellationToken ct)
	{
		ArgumentNullException.ThrowIfNull(session);
		ArgumentNullException.ThrowIfNull(createConnectorRequest);
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.SharedConnectors);

		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		headers.Add(ParameterNames.ApiVersionHeader, ParameterNames.ApiVersionV6);
		return restClient.PostAsync<SharedConnectorCreateRequestV6Dto, SharedConnectorV6Dto>(
			url,
			createConnectorRequest,
			null,
			headers,
			ct);
	}

	/// <summary>
	/// Deletes a shared connector
	/// </summary>
	public Task<ApiResult<NoContentResult>> DeleteSharedConnectorV6(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid sharedConnectorId, SharedConnectorDeleteRequestV6Dto deleteConnectorRequest, CancellationToken ct)
	{
		ArgumentNullException.ThrowIfNull(session);
		ArgumentNullException.ThrowIfNull(deleteConnectorRequest);
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// Deletion is a POST to a Delete segment placed before the id, with a request body, not an
		// HTTP DELETE. DeleteSharedConnector below does the same without the version header.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.SharedConnectors,
			Routes.Delete,
			sharedConnectorId.ToString());

		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		headers.Add(ParameterNames.ApiVersionHeader, ParameterNames.ApiVersionV6);
		return restClient.PostAsync<SharedConnectorDeleteRequestV6Dto, NoContentResult>(
			url,
			deleteConnectorRequest,
			null,
			headers,
			ct);
	}

	/// <summary>
	/// Retrieves the list of shared connectors
	/// </summary>
	public Task<ApiResult<SharedConnectorsGetListResponseDto>> GetSharedConnectors(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// Same URL as GetSharedConnectorsV6, but without the API version header, and read into the
		// older response DTO.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.SharedConnectors);

		return restClient.GetAsync<SharedConnectorsGetListResponseDto>(
			url, null, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// Creates a new shared connector
	/// </summary>
	public Task<ApiResult<SharedConnectorDto>> CreateSharedConnector(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, SharedConnectorCreateRequestDto createConnectorRequest, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (createConnectorRequest == null)
		{
			throw new ArgumentNullException(nameof(createConnectorRequest));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.SharedConnectors);

		return restClient.PostAsync<SharedConnectorCreateRequestDto, SharedConnectorDto>(
			url,
			createConnectorRequest,
			null,
			ApiSessionExtensions.BuildHeaders(session, protectionOtpToken),
			ct);
	}

	/// <summary>
	/// Updates an existing shared connector
	/// </summary>
	public Task<ApiResult<SharedConnectorDto>> UpdateSharedConnector(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid sharedConnectorId, SharedConnectorUpdateRequestDto updateConnectorRequest, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (updateConnectorRequest == null)
		{
			throw new ArgumentNullException(nameof(updateConnectorRequest));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.SharedConnectors,
			sharedConnectorId.ToString());

		return restClient.PutAsync<SharedConnectorUpdateRequestDto, SharedConnectorDto>(
			url,
			updateConnectorRequest,
			null,
			ApiSessionExtensions.BuildHeaders(session, protectionOtpToken),
			ct);
	}

	/// <summary>
	/// Deletes a shared connector
	/// </summary>
	public Task<ApiResult<NoContentResult>> DeleteSharedConnector(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid sharedConnectorId, SharedConnectorDeleteRequestDto deleteConnectorRequest, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (deleteConnectorRequest == null)
		{
			throw new ArgumentNullException(nameof(deleteConnectorRequest));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// The same Delete-segment POST as the V6 variant, with the older request DTO and no
		// version header.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.SharedConnectors,
			Routes.Delete,
			sharedConnectorId.ToString());

		return restClient.PostAsync<SharedConnectorDeleteRequestDto, NoContentResult>(
			url,
			deleteConnectorRequest,
			null,
			ApiSessionExtensions.BuildHeaders(session, protectionOtpToken),
			ct);
	}

	/// <summary>
	/// Validates the connector password
	/// </summary>
	public Task<ApiResult<IsOkOrFailResponseDto>> ValidateSharedConnectorPassword(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, SharedConnectorValidatePasswordRequestDto request, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (request == null)
		{
			throw new ArgumentNullException(nameof(request));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// The password check is posted as a request DTO to the ValidatePassword segment, and the
		// answer is read as an IsOkOrFailResponseDto.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.SharedConnectors,
			Routes.ValidatePassword);
		return restClient.PostAsync<SharedConnectorValidatePasswordRequestDto, IsOkOrFailResponseDto>(url, request, null, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// Writes a new password to a connector
	/// </summary>
	public Task<ApiResult<NoContentResult>> ChangeSharedConnectorWritePassword(
		ApiSession session,
		string spaceName,
		ProtectionOtpToken protectionOtpToken,
		SharedConnectorChangeWritePasswordRequestDto request,
		CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (request == null)
		{
			throw new ArgumentNullException(nameof(request));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// The request is posted to the ChangeSecret segment, and a success carries no content.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.SharedConnectors,
			Routes.ChangeSecret);
		return restClient.PostAsync<SharedConnectorChangeWritePasswordRequestDto, NoContentResult>(url, request, null, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// Retrieves a licencing token to use catalog features
	/// </summary>
	public Task<ApiResult<ObtainLicenseResponseDto>> ObtainLicense(ObtainLicenseRequestDto request, ProtectionOtpToken protectionOtpToken, CancellationToken ct)
	{
		if (request == null)
		{
			throw new ArgumentNullException(nameof(request));
		}

		// License calls are not tied to a space and take no session. Their only headers come from
		// the protection token's ToHeadersCollection.
		var url = UrlHelper.JoinUrl(
			Routes.License,
			Routes.ObtainLicense);
		return restClient.PostAsync<ObtainLicenseRequestDto, ObtainLicenseResponseDto>(url, request, null, protectionOtpToken.ToHeadersCollection(), ct);
	}

	/// <summary>
	/// Checks if the unlicensed user can open a preview project
	/// </summary>
	public Task<ApiResult<PreviewLicenseResponseDto>> PreviewLicense(ObtainLicenseRequestDto request, ProtectionOtpToken protectionOtpToken, CancellationToken ct)
	{
		if (request == null)
		{
			throw new ArgumentNullException(nameof(request));
		}

		// Sends the same request DTO as ObtainLicense to the PreviewLicense segment, and reads the
		// answer into a different response type.
		var url = UrlHelper.JoinUrl(
			Routes.License,
			Routes.PreviewLicense);
		return restClient.PostAsync<ObtainLicenseRequestDto, PreviewLicenseResponseDto>(url, request, null, protectionOtpToken.ToHeadersCollection(), ct);
	}

	public Task<ApiResult<WebHookGetMessagesResponseDto>> GetWebHookMessages(ProtectionOtpToken protectionOtpToken, WebHookGetMessagesRequestDto requestDto, CancellationToken ct)
	{
		if (requestDto == null)
		{
			throw new ArgumentNullException(nameof(requestDto));
		}

		// Web-hook calls use the versioned WebHooksV1 route and, like the license calls, carry
		// only the protection token's headers. Reading messages is a POST whose body holds the
		// request.
		var url = UrlHelper.JoinUrl(Routes.WebHooks, Routes.WebHooksV1, Routes.WebHookGetMessages);
		return restClient.PostAsync<WebHookGetMessagesRequestDto, WebHookGetMessagesResponseDto>(url,
			requestDto,
			query: null,
			protectionOtpToken.ToHeadersCollection(),
			ct);
	}

	public Task<ApiResult<WebHookAcknowledgeMessagesResponseDto>> AcknowledgeWebHookMessages(ProtectionOtpToken protectionOtpToken, WebHookAcknowledgeMessagesRequestDto requestDto, CancellationToken ct)
	{
		if (requestDto == null)
		{
			throw new ArgumentNullException(nameof(requestDto));
		}

		// Acknowledging posts to a sibling segment of the same versioned route.
		var url = UrlHelper.JoinUrl(Routes.WebHooks, Routes.WebHooksV1, Routes.WebHookAcknowledgeMessages);
		return restClient.PostAsync<WebHookAcknowledgeMessagesRequestDto, WebHookAcknowledgeMessagesResponseDto>(url,
			requestDto,
			query: null,
			protectionOtpToken.ToHeadersCollection(),
			ct);
	}

	/// <summary>
	/// Retrieves a configuration of the server device manager
	/// </summary>
	public Task<ApiResult<DeviceManagementConfigurationDto>> GetDeviceManagementConfiguration(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Devices);
		return restClient.GetAsync<DeviceManagementConfigurationDto>(
			url, null, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// Creates a computed metric
	/// </summary>
	public Task<ApiResult<CatalogComputedMetricDto>> CreateComputedMetric(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, CatalogEntityDto itemDto, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// Posts a catalog entity DTO to the New segment and gets the metric DTO back.
		// CreateComputedState does the same under the ComputedState route.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.ComputedMetric,
			Routes.New);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		var query = new NameValueCollection();
		return restClient.PostAsync<CatalogEntityDto, CatalogComputedMetricDto>(url, itemDto, query, headers, ct);
	}

	/// <summary>
	/// Gets a metric of an element
	/// </summary>
	public Task<ApiResult<CatalogComputedMetricDto>> GetComputedMetric(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid id, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.ComputedMetric,
			Routes.Value);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// The item id travels as a query value in the default hyphenated form. GetComputedState
		// instead puts its id in the path, in the N form.
		var query = new NameValueCollection
		{
			[ParameterNames.ItemId] = id.ToString()
		};
		return restClient.GetAsync<CatalogComputedMetricDto>(
			url, query, headers, ct);
	}

	/// <summary>
	/// Gets a state of an element
	/// </summary>
	public Task<ApiResult<CatalogComputedStateDto>> GetComputedState(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid id, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// id.ToString("N") writes the GUID as 32 hex digits with no hyphens. The default D form
		// used by most other routes would give a different path.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.ComputedState,
			Routes.Item,
			id.ToString("N"),
			Routes.Value);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		var query = new NameValueCollection();
		return restClient.GetAsync<CatalogComputedStateDto>(
			url, query, headers, ct);
	}

	/// <summary>
	/// Sets a value of a computed metric
	/// </summary>
	public Task<ApiResult<CatalogComputedMetricDto>> SetComputedMetric(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid id, decimal? value, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.ComputedMetric,
			Routes.Value);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// The metric is chosen by the ItemId in the body, so the URL is the same for every metric.
		// A null Value is sent as given.
		var setDto = new SetMetricValueDto()
		{
			ItemId = id,
			Value = value,
		};
		var query = new NameValueCollection();
		return restClient.PutAsync<SetMetricValueDto, CatalogComputedMetricDto>(
			url, setDto, query, headers, ct);
	}

	/// <summary>
	/// Sets a state of an element
	/// </summary>
	public Task<ApiResult<CatalogComputedStateDto>> SetComputedState(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid id, string value, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.ComputedState,
			Routes.Value);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// The body carries the item id and the new state value. Unlike the URL of
		// GetComputedState, this one has no Item or id segment.
		var setDto = new SetStateValueDto()
		{
			ItemId = id,
			Value = value,
		};
		var query = new NameValueCollection();
		return restClient.PutAsync<SetStateValueDto, CatalogComputedStateDto>(
			url, setDto, query, headers, ct);
	}

	/// <summary>
	/// Creates a computed state
	/// </summary>
	public Task<ApiResult<CatalogComputedStateDto>> CreateComputedState(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, CatalogEntityDto itemDto, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.ComputedState,
			Routes.New);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		var query = new NameValueCollection();
		return restClient.PostAsync<CatalogEntityDto, CatalogComputedStateDto>(url, itemDto, query, headers, ct);
	}

	/// <summary>
	/// List of possible states of an element
	/// </summary>
	public Task<ApiResult<CatalogStateMeaningsListDto>> GetStateMeanings(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// Reads the list of state meanings from the ComputedState route; no item id is involved.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.ComputedState,
			Routes.StateMeanings
		);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		var query = new NameValueCollection();
		return restClient.GetAsync<CatalogStateMeaningsListDto>(
			url,
			query,
			headers,
			ct);
	}

	/// <summary>
	/// Increments the value of the metric
	/// </summary>
	public Task<ApiResult<CatalogComputedMetricDto>> IncrementComputedMetric(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid id, decimal? value, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.ComputedMetric,
			Routes.Increment);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// A POST to the Increment segment, with the item id and the nullable value in the body.
		var setDto = new IncrementMetricValueDto()
		{
			ItemId = id,
			Value = value
		};
		var query = new NameValueCollection();
		return restClient.PostAsync<IncrementMetricValueDto, CatalogComputedMetricDto>(url, setDto, query, headers, ct);
	}

	/// <summary>
	/// Gets the mutable shared state value
	/// </summary>
	public Task<ApiResult<MutableStateDto>> GetMutableState(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, TimeSpan lockTime, MutableStateCompositeKey key, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		// The key is required because both its ConnectorId and its ToString output form the path.
		if (key == null)
		{
			throw new ArgumentNullException(nameof(key));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// The path is the connector id followed by the whole key as text. The key's ToString
		// output therefore decides the address, and two keys with the same text reach the same
		// state.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.CatalogValues,
			key.ConnectorId.ToString(),
			key.ToString());

		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// The lock time goes in a header in the constant c format with the invariant culture. Five
		// minutes gives 00:05:00, and one day and two hours gives 1.02:00:00, whatever the
		// machine's culture.
		headers.Add(ParameterNames.LockExpiration, lockTime.ToString("c", CultureInfo.InvariantCulture));
		return restClient.GetAsync<MutableStateDto>(
			url,
			query: null, headers: headers,
			ct);
	}

	/// <summary>
	/// Sets a <see cref="MutableStateDto"/> value
	/// </summary>
	public Task<ApiResult<MutableStateDto>> SetMutableState(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, TimeSpan lockTime, SetMutableStateDto stateDto, CancellationToken ct)
	{
		// Only the session and the space are checked; the key is read from stateDto.Key below.
		if (session == null) throw new ArgumentNullException(nameof(session));
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}
		// The key is rebuilt from the DTO's ConnectorId, TypeId and DynamicId with ForTypeId. The
		// URL therefore takes the same connector-then-key shape as in GetMutableState.
		var key = MutableStateCompositeKey.ForTypeId(stateDto.Key.ConnectorId, stateDto.Key.TypeId, stateDto.Key.DynamicId);

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.CatalogValues,
			key.ConnectorId.ToString(),
			key.ToString()
		);

		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// The write sends the same lock header that GetMutableState sends.
		headers.Add(ParameterNames.LockExpiration, lockTime.ToString("c", CultureInfo.InvariantCulture));
		// The state DTO is posted to the key URL and a MutableStateDto comes back.
		return restClient.PostAsync<SetMutableStateDto, MutableStateDto>(
			url,
			stateDto,
			null,
			headers,
			ct);
	}

	/// <summary>
	/// Deletes the key of a mutable state
	/// </summary>
	public Task<ApiResult<long>> DeleteMutableStateKey(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, MutableStateCompositeKey key, bool ignorePreviousValue, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		// Here only a null space name is rejected, with ArgumentNullException.
		if (spaceName == null)
		{
			throw new ArgumentNullException(nameof(spaceName));
		}
		// The same key URL as GetMutableState, sent as a DELETE. The answer is a long.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.CatalogValues,
			key.ConnectorId.ToString(),
			key.ToString());

		// ignorePreviousValue goes out as True or False from bool.ToString.
		var query = new NameValueCollection
		{
			[ParameterNames.IgnorePreviousValue] = ignorePreviousValue.ToString(),
		};

		// The DELETE carries the ignorePreviousValue query, and the long answer comes back inside
		// the ApiResult.
		return restClient.DeleteAsync<long>(
			url, query, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// Deletes all the items in the mutable storage of a connector
	/// </summary>
	public Task<ApiResult<long>> DeleteConnectorMutableState(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid connectorId, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// With no key segment, the DELETE addresses the connector id alone, and the long answer is
		// passed back as received.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.CatalogValues,
			connectorId.ToString());
		return restClient.DeleteAsync<long>(
			url, null, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// Returns chunk of key list in the specified mutable storage
	/// </summary>
	public Task<ApiResult<MutableStateKeyListDto>> ListMutableStateKeys(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, MutableStateCompositeKey mutableStateId, int offset, int limit, CancellationToken ct)
	{
		if (session == null) throw new ArgumentNullException(nameof(session));
		if (mutableStateId == null) throw new ArgumentNullException(nameof(mutableStateId));
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}
		// The List segment sits between the connector id and the key text, so listing and reading
		// under the same key use different paths.
		string url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.CatalogValues,
			mutableStateId.ConnectorId.ToString(),
			Routes.List,
			mutableStateId.ToString()
		);

		// offset and limit page through the keys. Offset 200 with limit 100 asks for up to 100
		// keys after the first 200.
		var query = new NameValueCollection()
		{
			[ParameterNames.Offset] = offset.ToString(),
			[ParameterNames.Limit] = limit.ToString()
		};

		return restClient.GetAsync<MutableStateKeyListDto>(url, query, headers: ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// Returns a snapshot of the shared state value
	/// </summary>
	public Task<ApiResult<MutableStateSnapshotDto>> GetMutableStateSnapshot(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid keyId, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// The snapshot path puts keyId where the other mutable-state routes put the connector id,
		// followed by the SnapshotView segment.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.CatalogValues,
			keyId.ToString(),
			Routes.SnapshotView
		);
		return restClient.GetAsync<MutableStateSnapshotDto>(url, query: null, headers: ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// Returns the current server date and time in the UTC timezone.
	/// </summary>
	public Task<ApiResult<ServerTimeDto>> GetServerTime(CancellationToken ct)
	{
		// Unlike the other requests, the URL here is Routes.Time itself rather than a JoinUrl
		// result. It is sent with an empty headers collection, so the time can be read without a
		// session.
		return restClient.GetAsync<ServerTimeDto>(
			url: Routes.Time,
			query: null,
			headers: new HeadersCollection(),
			ct);
	}

	/// <summary>
	/// Increments a shared memory counter and returns its current value
	/// </summary>
	public Task<ApiResult<SharedMemoryNumberValueDto>> IncrementSharedMemoryValue(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, TimeSpan leaseTime, IncrementSharedMemoryValueDto incrementSharedMemoryValueDto, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// A counter increment is a PUT to the Counters and Next segments, with the DTO in the
		// body.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.SharedMemory,
			Routes.Counters,
			Routes.Next);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// The lease time is sent under the same LockExpiration header name that the mutable-state
		// calls use, in the invariant c format: 30 seconds becomes 00:00:30.
		headers.Add(ParameterNames.LockExpiration, leaseTime.ToString("c", CultureInfo.InvariantCulture));

		return restClient.PutAsync<IncrementSharedMemoryValueDto, SharedMemoryNumberValueDto>(url, incrementSharedMemoryValueDto,
			null,
			headers,
			ct);
	}

	/// <summary>
	/// Sets a shared memory value (the overwrite behavior: "overwrite", "ignore" or "fail") and returns the value kept
	/// </summary>
	public Task<ApiResult<SharedMemoryValueDto>> SetSharedMemoryValue(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, SetSharedMemoryValueDto requestDto, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// Set, get and delete all use this one Item URL and differ by verb. Set sends a DTO body,
		// while get and delete name the key in a key query value.
		var url = UrlHelper.JoinUrl(Routes.Space, spaceName, Routes.SharedMemoryValues, Routes.Item);

		return restClient.PutAsync<SetSharedMemoryValueDto, SharedMemoryValueDto>(
			url, requestDto, null, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// Gets the shared memory value of a key (a missing key is an error)
	/// </summary>
	public Task<ApiResult<SharedMemoryValueDto>> GetSharedMemoryValue(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string key, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(Routes.Space, spaceName, Routes.SharedMemoryValues, Routes.Item);

		// The query name is the literal key, not a ParameterNames constant.
		return restClient.GetAsync<SharedMemoryValueDto>(
			url, new NameValueCollection { { "key", key } }, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// Deletes the shared memory value of a key and returns how many were deleted
	/// </summary>
	public Task<ApiResult<DeleteSharedMemoryResponseDto>> DeleteSharedMemoryValue(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string key, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(Routes.Space, spaceName, Routes.SharedMemoryValues, Routes.Item);

		return restClient.DeleteAsync<DeleteSharedMemoryResponseDto>(
			url, new NameValueCollection { { "key", key } }, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// Lists a page of the shared memory values whose keys start with the prefix
	/// </summary>
	public Task<ApiResult<SharedMemoryListResponseDto>> ListSharedMemoryValues(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string keyPrefix, int offset, int limit, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(Routes.Space, spaceName, Routes.SharedMemoryValues, Routes.List);
		// A null prefix becomes an empty startsWith value. Offset and limit are formatted with the
		// invariant culture here, while the other paging methods use the current culture.
		var query = new NameValueCollection
		{
			{ "startsWith", keyPrefix ?? string.Empty },
			{ "offset", offset.ToString(CultureInfo.InvariantCulture) },
			{ "limit", limit.ToString(CultureInfo.InvariantCulture) }
		};

		return restClient.GetAsync<SharedMemoryListResponseDto>(
			url, query, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// Gets shared memory items list by the pattern
	/// </summary>
	public Task<ApiResult<SharedMemoryListResponseDto>> GetSharedMemoryRecallList(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, SharedMemoryRecallListRequestDto requestDto, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// Recall posts a request DTO and returns the same list DTO as ListSharedMemoryValues.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.SharedMemoryValues,
			Routes.Recall);

		return restClient.PostAsync<SharedMemoryRecallListRequestDto, SharedMemoryListResponseDto>(
			url, requestDto, null, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// Retrieves a catalog item by its globally unique identifier
	/// </summary>
	/// <param name="session">User session</param>
	/// <param name="spaceName">Space name (case insensitive, can't contain '/' or '\' characters)</param>
	/// <param name="protectionOtpToken">OTP token for protected spaces (optional)</param>
	/// <param name="itemId">Item ID in the catalog</param>
	/// <param name="includeChildren">Should collection of child nodes be fetched</param>
	/// <param name="includeEvaluatedData">Should data schema or data preview be fetched</param>
	/// <param name="includeMetadata">Should metadata be fetched</param>
	/// <param name="includeAttributes">Should calculated attributes be fetched</param>
	/// <param name="ct">Cancellation token to abort the request</param>
	public Task<ApiResult<CatalogEntityDto>> GetCatalogEntity(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid itemId,
		bool includeChildren, bool includeEvaluatedData, bool includeMetadata, bool includeAttributes,
		CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Catalog,
			itemId.ToString());
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// All four flags are always sent, as True or False. includeEvaluatedData travels under the
		// IncludeDatasetSchema name.
		var query = new NameValueCollection
		{
			[ParameterNames.IncludeChildren] = includeChildren.ToString(),
			[ParameterNames.IncludeDatasetSchema] = includeEvaluatedData.ToString(),
			[ParameterNames.Metadata] = includeMetadata.ToString(),
			[ParameterNames.IncludeItemAttributes] = includeAttributes.ToString()
		};
		return restClient.GetAsync<CatalogEntityDto>(
			url, query, headers, ct);
	}

	/// <summary>
	/// Retrieves a catalog item by its path
	/// </summary>
	public Task<ApiResult<CatalogEntityDto>> GetCatalogEntityByPath(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string itemPath, bool includeChildren, bool includeMetadata, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Catalog,
			Routes.GetItemByPath);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// The item path is a query value, not a path segment. This lookup sends only the children
		// and metadata flags.
		var query = new NameValueCollection
		{
			[ParameterNames.Path] = itemPath,
			[ParameterNames.IncludeChildren] = includeChildren.ToString(),
			[ParameterNames.Metadata] = includeMetadata.ToString()
		};
		return restClient.GetAsync<CatalogEntityDto>(
			url, query, headers, ct);
	}

	public Task<ApiResult<CatalogEntityDto>> CreateCatalogDirectory(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string displayName, Guid? parent, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		// A null, empty or whitespace name all throw ArgumentNullException with the message given.
		if (string.IsNullOrWhiteSpace(displayName))
		{
			throw new ArgumentNullException(nameof(displayName), "Display name must be non-whitespace");
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// Directories are created on the plural Items collection, which the move and rename calls
		// and DeleteCatalogItem also use. CreateCatalogEntity uses the singular Item route.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Catalog,
			Routes.Items);
		// AddCurrentOsUserHeaderValue adds the local OS account to the collection that
		// BuildHeaders returned.
		var headers = AddCurrentOsUserHeaderValue(ApiSessionExtensions.BuildHeaders(session, protectionOtpToken));
		// A parent id is sent as ParentItemId. Without one, the query is null and only the body
		// describes the directory.
		var query = parent.HasValue
			? new NameValueCollection()
			{
				[ParameterNames.ParentItemId] = parent.Value.ToString(),
			}
			: null;

		// The body holds only the display name; the parent travels in the query and the OS user in
		// the headers.
		return restClient.PostAsync<CatalogCreateDirectoryDto, CatalogEntityDto>(url, new CatalogCreateDirectoryDto()
		{
			Name = displayName
		}, query, headers, ct);
	}

	public Task<ApiResult<CatalogEntityDto>> MoveCatalogEntity(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid itemId, Guid? destinationContainerId, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Catalog,
			Routes.Items,
			itemId.ToString(),
			Routes.MoveItem);
		var headers = AddCurrentOsUserHeaderValue(ApiSessionExtensions.BuildHeaders(session, protectionOtpToken));
		// The destination goes into the Target query value only when one is given.
		var query = destinationContainerId.HasValue
			? new NameValueCollection()
			{
				[ParameterNames.Target] = destinationContainerId.Value.ToString(),
			}
			: null;

		// The generic arguments fix the request type to NoContentRequest, and null is sent for it,
		// so the PUT has no body.
		return restClient.PutAsync<NoContentRequest, CatalogEntityDto>(url, null, query, headers, ct);
	}

	public Task<ApiResult<CatalogEntityDto>> RenameCatalogEntity(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid itemId, string newDisplayName, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrWhiteSpace(newDisplayName))
		{
			throw new ArgumentException("Display name must be non-whitespace", nameof(newDisplayName));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Catalog,
			Routes.Items,
			itemId.ToString(),
			Routes.RenameItem);
		var headers = AddCurrentOsUserHeaderValue(ApiSessionExtensions.BuildHeaders(session, protectionOtpToken));
		// The new name is sent as the Target query value of a body-less PUT, not inside a DTO.
		var query = new NameValueCollection()
		{
			[ParameterNames.Target] = newDisplayName,
		};

		return restClient.PutAsync<NoContentRequest, CatalogEntityDto>(url, null, query, headers, ct);
	}

	public Task<ApiResult<CatalogEntityDto>> ReplaceCatalogEntity(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid itemId, string newSlug, OnConflict onConflict, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrWhiteSpace(newSlug))
		{
			throw new ArgumentException("Display name must be non-whitespace", nameof(newSlug));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// Unlike RenameCatalogEntity, this uses the singular Item route with the RenameItem
		// segment, and it also sends an OnConflict value. onConflict.ToString() writes the enum
		// member name.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Catalog,
			Routes.Item,
			itemId.ToString(),
			Routes.RenameItem);
		var headers = AddCurrentOsUserHeaderValue(ApiSessionExtensions.BuildHeaders(session, protectionOtpToken));
		var query = new NameValueCollection()
		{
			[ParameterNames.Target] = newSlug,
			[ParameterNames.OnConflict] = onConflict.ToString(),
		};

		return restClient.PutAsync<NoContentRequest, CatalogEntityDto>(url, null, query, headers, ct);
	}

	public Task<ApiResult<CatalogEntityDto>> CreateCatalogEntity(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, CatalogEntityDto itemDto, Guid? parent, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		// nameof(itemDto.DisplayName) yields just DisplayName, so that is the parameter name the
		// exception reports.
		if (string.IsNullOrWhiteSpace(itemDto.DisplayName))
		{
			throw new ArgumentNullException(nameof(itemDto.DisplayName), "Display name must be non-whitespace");
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Catalog,
			Routes.Item);
		// The OS user header is added here, as in the other catalog writes.
		var headers = AddCurrentOsUserHeaderValue(ApiSessionExtensions.BuildHeaders(session, protectionOtpToken));
		var query = parent.HasValue
			? new NameValueCollection()
			{
				[ParameterNames.ParentItemId] = parent.Value.ToString(),
			}
			: null;
		return restClient.PostAsync<CatalogEntityDto, CatalogEntityDto>(url, itemDto, query, headers, ct);
	}

	public Task<ApiResult<CatalogEntityDto>> UpdateCatalogEntity(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, CatalogEntityDto itemDto, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrWhiteSpace(itemDto.DisplayName))
		{
			throw new ArgumentNullException(nameof(itemDto.DisplayName), "Display name must be non-whitespace");
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Catalog,
			Routes.Item);
		var headers = AddCurrentOsUserHeaderValue(ApiSessionExtensions.BuildHeaders(session, protectionOtpToken));
		// A PUT on the same Item URL that CreateCatalogEntity posts to. No id appears in the URL,
		// and there is no query.
		return restClient.PutAsync<CatalogEntityDto, CatalogEntityDto>(url, itemDto, query: null, headers, ct);
	}

	public Task<ApiResult<CatalogEntityDto>> UpsertCatalogEntity(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid itemId, Guid? destinationContainerId, OnConflict onConflict, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Catalog,
			Routes.Item,
			itemId.ToString(),
			Routes.MoveItem);
		var headers = AddCurrentOsUserHeaderValue(ApiSessionExtensions.BuildHeaders(session, protectionOtpToken));
		// The query starts empty. Target is added only when a destination is given, and OnConflict
		// is always set, so a call with no destination sends OnConflict alone.
		var query = new NameValueCollection();
		if (destinationContainerId.HasValue)
		{
			query.Add(ParameterNames.Target, destinationContainerId.Value.ToString());
		}
		query[ParameterNames.OnConflict] = onConflict.ToString();

		// The same body-less PUT as MoveCatalogEntity, but on the singular Item route.
		return restClient.PutAsync<NoContentRequest, CatalogEntityDto>(url, null, query, headers, ct);
	}

	public Task<ApiResult<CatalogEntityListDto>> ListCatalogEntities(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid? parentId, bool recursive, int offset, int limit, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// The parent id, when present, becomes the last segment; when absent, its null string is
		// passed to JoinUrl as is.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Catalog,
			Routes.List,
			parentId?.ToString());
		// offset, limit and recursive are always sent, with recursive as True or False.
		var query = new NameValueCollection
		{
			[ParameterNames.Offset] = offset.ToString(),
			[ParameterNames.Limit] = limit.ToString(),
			[ParameterNames.Recursive] = recursive.ToString()
		};
		return restClient.GetAsync<CatalogEntityListDto>(url, query, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	public Task<ApiResult<CatalogSearchResultsDto>> SearchCatalog(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string searchText, string tag, string itemType, bool exactMatch, Guid? parentId, bool recursive, int offset, int limit, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Catalog,
			Routes.Search);
		var query = new NameValueCollection
		{
			[ParameterNames.Offset] = offset.ToString(),
			[ParameterNames.Limit] = limit.ToString(),
			[ParameterNames.Recursive] = recursive.ToString()
		};
		// Each text filter is added only when it has a non-whitespace value, so a blank tag or
		// type does not narrow the search.
		if (!string.IsNullOrWhiteSpace(itemType))
		{
			query[ParameterNames.Type] = itemType;
		}
		if (!string.IsNullOrWhiteSpace(tag))
		{
			query[ParameterNames.Tag] = tag;
		}
		if (!string.IsNullOrWhiteSpace(searchText))
		{
			query[ParameterNames.Search] = searchText;
		}
		// A parent scope is sent as a ScopeType equal to the Items route value and a ScopeId in
		// the 32-digit N form.
		if (parentId.HasValue)
		{
			query[ParameterNames.ScopeType] = Routes.Items;
			query[ParameterNames.ScopeId] = parentId.Value.ToString("N");
		}
		// exactMatch is sent only when true, as ParameterNames.TrueValue; false leaves the
		// parameter out.
		if (exactMatch)
		{
			query[ParameterNames.ExactMatch] = ParameterNames.TrueValue;
		}
		return restClient.GetAsync<CatalogSearchResultsDto>(url, query, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	public Task<ApiResult<NoContentResult>> DeleteCatalogEntity(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid itemId, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// Deletes through the singular Item route; CatalogDeleteItem wraps this method.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Catalog,
			Routes.Item,
			itemId.ToString());
		return restClient.DeleteAsync<NoContentResult>(url, query: null, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	public Task<ApiResult<NoContentResult>> DeleteCatalogItem(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid itemId, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// Deletes through the plural Items route, the one directories are created on;
		// CatalogDeleteDirectory wraps this method.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Catalog,
			Routes.Items,
			itemId.ToString());
		return restClient.DeleteAsync<NoContentResult>(url, query: null, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	private static HeadersCollection AddCurrentOsUserHeaderValue(HeadersCollection headersCollection)
	{
		// The value is the process's OS domain and user name joined by a backslash: domain D with
		// user U gives D\U. The collection passed in is changed and then returned, so callers keep
		// using the same instance.
		headersCollection.Add(ParameterNames.DomainUsername, Environment.UserDomainName + "\\" + Environment.UserName);
		return headersCollection;
	}

	public Task<ApiResult<FetchFileStreamData>> DownloadFileByName(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string fileName, Action<FileTransferProgressEventArgs> progressCallback, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// The file name is a single path segment under the space's Files route, and no query or
		// extra headers are sent.
		return restClient.RetrieveFileGetAsync(
			UrlHelper.JoinUrl(Routes.Space, spaceName, Routes.Files, fileName),
			null,
			ApiSessionExtensions.BuildHeaders(session, protectionOtpToken),
			progressCallback,
			ct);
	}

	public Task<ApiResult<FetchFileStreamData>> DownloadFileByGuidWithHeaders(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid fileId, string fileName, Action<FileTransferProgressEventArgs> progressCallback, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// The id and name are escaped with Uri.EscapeDataString before going into the headers. A
		// name such as a b.csv becomes a%20b.csv, while a GUID string stays unchanged because it
		// holds only hex digits and hyphens. A null fileName makes the escape call throw
		// ArgumentNullException.
		headers.Add(ParameterNames.FileIdHeader, Uri.EscapeDataString(fileId.ToString()));
		headers.Add(ParameterNames.FileNameHeader, Uri.EscapeDataString(fileName));
		// The path uses the Download segment and the id, the same route that
		// CatalogOpenStaticFileDownloadStreamingAsync opens.
		return restClient.RetrieveFileGetAsync(
			UrlHelper.JoinUrl(Routes.Space, spaceName, Routes.Catalog, Routes.Download, fileId.ToString()),
			null,
			headers,
			progressCallback,
			ct);
	}

	public Task<ApiResult<FetchFileStreamData>> DownloadFileByNameWithHeaders(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string filePath, string fileId, string fileName, Action<FileTransferProgressEventArgs> progressCallback, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// Here the file id is a string and is escaped as well, so a null id or a null name makes
		// EscapeDataString throw.
		headers.Add(ParameterNames.FileIdHeader, Uri.EscapeDataString(fileId));
		headers.Add(ParameterNames.FileNameHeader, Uri.EscapeDataString(fileName));
		// The file path is joined under CatalogFiles, the same route that
		// GetCatalogFileLastModified probes with HEAD.
		return restClient.RetrieveFileGetAsync(
			UrlHelper.JoinUrl(Routes.Space, spaceName, Routes.CatalogFiles, filePath),
			null,
			headers,
			progressCallback,
			ct);
	}

	/// <summary>
	/// Retrieves timestamp of last modification of the file that holds the item's data
	/// </summary>
	public async Task<DateTime?> GetCatalogFileLastModified(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, CatalogItem catalogItem, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		// A null item, a null result and a result of another type all give null here, so each of
		// them ends in the same ArgumentException.
		var dataset = catalogItem?.Result as DatasetResult;
		if (dataset == null)
		{
			throw new ArgumentException($"CatalogItem result must be of type {nameof(DatasetResult)}.",
				nameof(catalogItem));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// A HEAD request returns headers without a body, so the file's timestamp is read without
		// downloading the file.
		var headResult = await restClient.HeadAsync<NoContentResult>(
			UrlHelper.JoinUrl(
				Routes.Space,
				spaceName,
				Routes.CatalogFiles,
				dataset.FilePath),
			null,
			headers,
			ct);
		if (headResult.IsSucceed)
		{
			// A missing Last-Modified header, or missing headers altogether, give null rather than
			// an error. A present header is returned as a UTC DateTime.
			var lastModified = headResult.ResponseHeaders?.LastModified;
			return lastModified?.UtcDateTime;
		}
		// Not Found becomes a plain Exception that names the file path; any other failure is
		// thrown as the stored error.
		if (headResult.Error is MorphApiNotFoundException)
		{
			throw new Exception($"File does not exist: {dataset.FilePath}");
		}
		throw headResult.Error;
	}

	public Task<ApiResult<CatalogItemParametersInfoDto>> GetCatalogItemParametersInfo(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid itemId, CancellationToken ct, bool includeValues)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// includeValues travels as True or False. In the signature it comes after the cancellation
		// token.
		var query = new NameValueCollection()
		{
			[ParameterNames.IncludeValues] = includeValues.ToString()
		};
		return restClient.GetAsync<CatalogItemParametersInfoDto>(
			UrlHelper.JoinUrl(Routes.Space, spaceName, Routes.Catalog, Routes.Item, itemId.ToString(), Routes.Parameters),
			query,
			ApiSessionExtensions.BuildHeaders(session, protectionOtpToken),
			ct);
	}

	public Task<ApiResult<CatalogItemParametersInfoDto>> GetCatalogProjectInfo(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string projectRelativePath, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// Project info is fetched by posting the relative path in a body to the Projects and Info
		// segments. The answer uses the same DTO as GetCatalogItemParametersInfo.
		return restClient.PostAsync<GetCatalogProjectInfoRequestDto, CatalogItemParametersInfoDto>(
			UrlHelper.JoinUrl(Routes.Space, spaceName, Routes.Catalog, Routes.Projects, Routes.Info),
			new GetCatalogProjectInfoRequestDto()
			{
				ProjectRelativePath = projectRelativePath
			},
			null,
			ApiSessionExtensions.BuildHeaders(session, protectionOtpToken),
			ct);
	}

	public async Task<ApiResult<CatalogEvaluatedItemDto>> EvaluateCatalogItem(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid itemId, CatalogEvaluateItemRequestDto request, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Catalog,
			Routes.Item,
			itemId.ToString(),
			Routes.Evaluate);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// Evaluation is a POST under the item's Evaluate segment, and the awaited result is
		// returned unchanged.
		return await restClient.PostAsync<CatalogEvaluateItemRequestDto, CatalogEvaluatedItemDto>(url, request, null, headers, ct);
	}

	public Task<ApiResult<CatalogEntityDto>> SetCatalogItemCommands(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid itemId, SetCatalogItemCommandsRequestDto request, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}
		if (request == null)
		{
			throw new ArgumentNullException(nameof(request));
		}

		// ParameterNames.Metadata is used here as a path segment, so the commands are written to
		// that segment of the item. The OS user header is added, as in the other catalog writes.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Catalog,
			Routes.Item,
			itemId.ToString(),
			ParameterNames.Metadata);
		var headers = AddCurrentOsUserHeaderValue(ApiSessionExtensions.BuildHeaders(session, protectionOtpToken));
		return restClient.PutAsync<SetCatalogItemCommandsRequestDto, CatalogEntityDto>(url, request, null, headers, ct);
	}

	public Task<ApiResult<AppendDatasetResponseDto>> AppendDataset(ApiSession session, string spaceName, string datasetId, string fileName, AppendDatasetDto appendDataset, PushStreamCallback pushCallback, ProtectionOtpToken protectionOtpToken, CancellationToken ct)
	{
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// The dataset id is the last segment under the Datasets and Append segments. The space
		// name is the only argument checked.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Datasets,
			Routes.Append,
			datasetId);
		// IfMatch is null, so no precondition is sent. The data comes from pushCallback, with
		// fileName as the file name.
		var pushData = new PushFileStreamData()
		{
			PushCallback = pushCallback,
			IfMatch = null,
			FileName = fileName
		};
		// The data is pushed with POST, and the append definition DTO goes along as a form value
		// under the AppendDefinition name.
		return restClient.PushStreamAsync<AppendDatasetResponseDto>(
			HttpMethod.Post,
			url,
			pushData,
			null,
			ApiSessionExtensions.BuildHeaders(session, protectionOtpToken),
			FormValueData.OfDto(ParameterNames.AppendDefinition, appendDataset),
			ct);
	}

	public Task<ApiResult<FileUploadContextDto>> CreateUploadContext(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, UploadConsumerDefinitionDto definition, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// Upload calls nest under the Uploads and Contexts segments. GetFileUploadContext,
		// UploadFile and DeleteUploadedFile all take a context id as the segment that follows.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Uploads,
			Routes.Contexts);
		// The upload consumer definition is posted as the body, and a context DTO comes back.
		return restClient.PostAsync<UploadConsumerDefinitionDto, FileUploadContextDto>(url, definition, null, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	public Task<ApiResult<FileUploadContextDto>> GetFileUploadContext(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string contextId, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Uploads,
			Routes.Contexts,
			contextId);
		// Reads one context through its id segment.
		return restClient.GetAsync<FileUploadContextDto>(url, null, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	public Task<ApiResult<UploadedFileDto>> UploadFile(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string contextId, string fileId, Stream stream, string filename,
		Action<FileTransferProgressEventArgs> progressCallback, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Uploads,
			Routes.Contexts,
			contextId,
			Routes.Upload,
			fileId);
		// As in UploadInputDataset, the stream's Length is read before sending, so the stream must
		// be one that reports its length.
		var sendFileStreamData = new SendFileStreamData(
			stream: stream,
			fileName: filename,
			length: stream.Length);
		return restClient.PostFileStreamAsync<UploadedFileDto>(url,
			sendFileStreamData,
			null,
			ApiSessionExtensions.BuildHeaders(session, protectionOtpToken),
			progressCallback,
			ct);
	}

	public Task<ApiResult<NoContentResult>> DeleteUploadedFile(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string contextId, string fileId, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// Deleting one uploaded file uses the UploadedFiles segment, while UploadFile uses the
		// Upload segment with the same file id.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Uploads,
			Routes.Contexts,
			contextId,
			Routes.UploadedFiles,
			fileId);
		return restClient.DeleteAsync<NoContentResult>(url, null, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	public async Task<ApiResult<NoContentResult>> DeleteUpload(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string fileId, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}
		if (string.IsNullOrEmpty(fileId))
		{
			throw new ArgumentException($"{nameof(fileId)} cannot be empty", nameof(fileId));
		}

		// fileId goes where the context id sits in the URL of GetFileUploadContext, so this DELETE
		// addresses the Contexts segment followed by fileId.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Uploads,
			Routes.Contexts,
			fileId);
		// Awaited and returned unchanged. Because the method is async, its argument errors surface
		// when the task is awaited.
		return await restClient.DeleteAsync<NoContentResult>(url, null, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary> List issues of a board</summary>
	public Task<ApiResult<IssueListCursorDto>> ListIssues(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid boardId, bool includeClosed, bool includeArchived, bool includeDeleted, string cursor, int limit, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Issues,
			Routes.Lists,
			Routes.ByBoard,
			boardId.ToString());
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// The closed, archived and deleted flags are always sent as True or False, together with
		// the page limit.
		var query = new NameValueCollection
		{
			[ParameterNames.IncludeClosed] = includeClosed.ToString(),
			[ParameterNames.IncludeArchived] = includeArchived.ToString(),
			[ParameterNames.IncludeDeleted] = includeDeleted.ToString(),
			[ParameterNames.Limit] = limit.ToString()
		};
		// The cursor is sent only when non-empty, so a first page is requested with no Cursor
		// value. IssuesList relies on this by starting from null.
		if (!string.IsNullOrEmpty(cursor))
		{
			query[ParameterNames.Cursor] = cursor;
		}

		return restClient.GetAsync<IssueListCursorDto>(url, query, headers, ct);
	}

	/// <summary>
	/// Retrieves the issue by its identifier.
	/// </summary>
	public async Task<ApiResult<IssueDto>> GetIssue(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken,
		string issueId, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Issues,
			Routes.Item,
			issueId);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// GetIssue, CreateIssue, UpdateIssue and SetIssueSystemState are async, so their argument
		// exceptions arrive through the returned task.
		return await restClient.GetAsync<IssueDto>(
			url,
			query: new NameValueCollection(),
			headers: headers,
			ct);
	}

	/// <summary> Create a new issue </summary>
	public async Task<ApiResult<IssueDto>> CreateIssue(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken,
		CreateIssueRequestDto issue, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Issues,
			Routes.Item);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		var query = new NameValueCollection();

		return await restClient.PostAsync<CreateIssueRequestDto, IssueDto>(url, issue, query, headers, ct);
	}

	/// <summary> Update an existing issue </summary>
	public async Task<ApiResult<IssueDto>> UpdateIssue(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken,
		string issueId, UpdateIssueRequestDto issue, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		// An empty issue id is rejected, because the id forms the last path segment.
		if (string.IsNullOrEmpty(issueId))
		{
			throw new ArgumentException($"{nameof(issueId)} cannot be empty", nameof(issueId));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Issues,
			Routes.Item, issueId);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		var query = new NameValueCollection();

		var result = await restClient.PutAsync<UpdateIssueRequestDto, IssueDto>(url,
			issue,
			query, headers, ct);
		return result;
	}

	/// <summary> Set the system state of an issue </summary>
	public async Task<ApiResult<IssueDto>> SetIssueSystemState(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken,
		string issueId, IssueSystemStateDto state, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(issueId))
		{
			throw new ArgumentException($"{nameof(issueId)} cannot be empty", nameof(issueId));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// The system state is set by posting the state DTO to the issue's SystemState segment, not
		// with the PUT that UpdateIssue uses.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Issues,
			Routes.Item,
			issueId,
			Routes.SystemState);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		var result = await restClient.PostAsync<IssueSystemStateDto, IssueDto>(url,
			state,
			new NameValueCollection(), headers, ct);
		return result;
	}

	public async Task<ApiResult<IssueSpaceSettingsDto>> GetIssueSpaceSettings(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// Settings are read and written on the same Issues and Settings URL: GET here and PUT in
		// UpdateIssueSpaceSettings.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Issues,
			Routes.Settings);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		return await restClient.GetAsync<IssueSpaceSettingsDto>(
			url,
			query: new NameValueCollection(),
			headers: headers,
			ct);
	}

	public async Task<ApiResult<IssueSpaceSettingsDto>> UpdateIssueSpaceSettings(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, IssueSpaceSettingsDto issueSpaceSettingsDto, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Issues,
			Routes.Settings);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// The whole settings DTO is sent with PUT, and the settings DTO from the response is
		// returned.
		return await restClient.PutAsync<IssueSpaceSettingsDto, IssueSpaceSettingsDto>(
			url,
			issueSpaceSettingsDto,
			new NameValueCollection(),
			headers,
			ct);
	}

	/// <summary>
	/// Deletes the given issue
	/// </summary>
	/// <returns>true if the issue was deleted, false if it was not found</returns>
	public async Task<ApiResult<bool>> TryDeleteIssue(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid issueId, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// The same issue URL as GetIssue, with the id written in the default hyphenated GUID form.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Issues,
			Routes.Item,
			issueId.ToString());

		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);

		// Not Found counts as an outcome, not an error: success gives Ok(true), Not Found gives
		// Ok(false), and any other error stays a failure. Response headers are kept in all three
		// cases.
		var result = await restClient.DeleteAsync<NoContentResult>(url, query: new NameValueCollection(), headers, ct);
		if (result.IsSucceed)
		{
			return ApiResult<bool>.Ok(true, result.ResponseHeaders);
		}
		if (result.Error is MorphApiNotFoundException)
		{
			return ApiResult<bool>.Ok(false, result.ResponseHeaders);
		}
		return ApiResult<bool>.Fail(result.Error, result.ResponseHeaders);
	}

	/// <summary>
	/// Forwards an existing issue into the specified board.
	/// </summary>
	public async Task<ApiResult<IssueListDto>> ForwardIssue(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken,
		Guid issueId, Guid targetBoardId, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		// Both ids must differ from Guid.Empty.
		if (issueId == Guid.Empty)
		{
			throw new ArgumentException("Value must be non-empty", nameof(issueId));
		}
		if (targetBoardId == Guid.Empty)
		{
			throw new ArgumentException("Value must be non-empty", nameof(targetBoardId));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// No issue id appears in the URL; the ForwardIssue segment follows Item directly.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Issues,
			Routes.Item,
			Routes.ForwardIssue);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);

		// Both ids travel in the body, and the answer is read as a list of issues rather than a
		// single one.
		return await restClient.PostAsync<ForwardIssueRequestDto, IssueListDto>(url, new ForwardIssueRequestDto() { IssueId = issueId, TargetBoardId = targetBoardId }, new NameValueCollection(), headers, ct);
	}

	public Task<ApiResult<UsersDirectorySearchResponseDto>> SearchUsersDirectory(ApiSession session, ProtectionOtpToken protectionOtpToken, string searchText, int offset, int limit, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}

		// Users-directory calls are not under a space; only the session and token headers scope
		// them.
		var url = UrlHelper.JoinUrl(
			Routes.UsersDirectory,
			Routes.UsersSearch);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// A null search text becomes empty. SearchUsers calls this with offset 0 and its fixed
		// limit.
		var query = new NameValueCollection
		{
			[ParameterNames.Search] = searchText ?? string.Empty,
			[ParameterNames.Offset] = offset.ToString(),
			[ParameterNames.Limit] = limit.ToString()
		};
		return restClient.GetAsync<UsersDirectorySearchResponseDto>(url, query, headers, ct);
	}

	public Task<ApiResult<UsersDirectorySearchResultItemDto>> GetUserDirectoryItem(ApiSession session, ProtectionOtpToken protectionOtpToken, string itemId, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}

		var url = UrlHelper.JoinUrl(
			Routes.UsersDirectory,
			Routes.UsersItem);
		var headers = ApiSessionExtensions.BuildHeaders(session, protectionOtpToken);
		// The directory item id is a query value, not a path segment.
		var query = new NameValueCollection
		{
			[ParameterNames.ItemId] = itemId
		};
		return restClient.GetAsync<UsersDirectorySearchResultItemDto>(url, query, headers, ct);
	}

	/// <summary>
	/// Opens the file at the URL as a stream. A failed request is thrown, since the caller
	/// gets the stream itself and not an ApiResult.
	/// </summary>
	private async Task<FetchFileStreamData> OpenFileStreamAsync(string url, NameValueCollection query, HeadersCollection headers, CancellationToken ct)
	{
		// The progress callback is null, since the caller receives an open stream rather than a
		// finished file. ConfigureAwait(false) keeps the continuation off the caller's
		// synchronization context.
		var result = await restClient.RetrieveFileGetAsync(url, query, headers, null, ct).ConfigureAwait(false);
		if (!result.IsSucceed)
		{
			// A failure is thrown as the stored error, so callers of the streaming methods see
			// exceptions instead of an ApiResult.
			throw result.Error;
		}
		return result.Data;
	}

	private async Task<ServerStreamingData> OpenServerStreamingAsync(string url, NameValueCollection query, HeadersCollection headers, CancellationToken ct)
	{
		var data = await OpenFileStreamAsync(url, query, headers, ct).ConfigureAwait(false);
		// Copies the stream, file name and size into ServerStreamingData. Nothing here disposes
		// the stream; it passes to the caller inside the result.
		return new ServerStreamingData(data.Stream, data.FileName, data.FileSize);
	}

	/// <summary>
	/// Opens the dataset behind a chart of a board section.
	/// </summary>
	public Task<ServerStreamingData> BoardsOpenChartStreamingAsync(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid boardId, Guid sectionId, string chartName, CancellationToken ct)
	{
		// The argument checks run before the async helper starts, so they throw at the call.
		// Request failures surface only when the returned task is awaited.
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// The section path nests boardId and then sectionId, both in the hyphenated GUID form.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Boards,
			Routes.Item,
			boardId.ToString(),
			Routes.Section,
			sectionId.ToString(),
			Routes.Charts);
		// The chart is chosen by name, as a query value under the section's Charts segment.
		var query = new NameValueCollection
		{
			[ParameterNames.ChartName] = chartName
		};
		return OpenServerStreamingAsync(url, query, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// Opens the dataset of a board section.
	/// </summary>
	public Task<ServerStreamingData> BoardsOpenSectionDatasetStreamingAsync(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid boardId, Guid sectionId, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Boards,
			Routes.Item,
			boardId.ToString(),
			Routes.Section,
			sectionId.ToString(),
			Routes.Dataset);
		// The same section path as the chart call, but ending in Dataset and with no query.
		return OpenServerStreamingAsync(url, query: null, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// The server answers with the analysis view's XML as plain text; it is handed back in an
	/// AnalysisViewInfoDto.
	/// </summary>
	private async Task<ApiResult<AnalysisViewInfoDto>> GetAnalysisViewAsync(string url, HeadersCollection headers, CancellationToken ct)
	{
		// The body is read as a string and wrapped. On failure, the error and headers are moved
		// into an ApiResult of the new type.
		var result = await restClient.GetAsync<string>(url, query: null, headers, ct).ConfigureAwait(false);
		return result.IsSucceed
			? ApiResult<AnalysisViewInfoDto>.Ok(new AnalysisViewInfoDto { AnalysisViewXml = result.Data }, result.ResponseHeaders)
			: ApiResult<AnalysisViewInfoDto>.Fail(result.Error, result.ResponseHeaders);
	}

	/// <summary>
	/// Returns the analysis view stored with a catalog item.
	/// </summary>
	public Task<ApiResult<AnalysisViewInfoDto>> BoardsGetAnalysisViewForCatalogItem(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid itemId, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// This lookup and BoardsGetAnalysisViewForDset share the helper: this one goes by catalog
		// item id under AnalysisView and Catalog, the other by dataset path under AnalysisView and
		// Dset.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Boards,
			Routes.AnalysisView,
			Routes.Catalog,
			itemId.ToString());
		return GetAnalysisViewAsync(url, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// Returns the analysis view stored with a dataset file of the space.
	/// </summary>
	public Task<ApiResult<AnalysisViewInfoDto>> BoardsGetAnalysisViewForDset(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string dsetPath, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (dsetPath == null)
		{
			throw new ArgumentNullException(nameof(dsetPath));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// The path is joined as a single segment, as given; a null path is rejected above.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Boards,
			Routes.AnalysisView,
			Routes.Dset,
			dsetPath);
		return GetAnalysisViewAsync(url, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// The server answers a delete with no content, or with Not Found when nothing was deleted;
	/// the latter is a success with Success = false.
	/// </summary>
	private static async Task<ApiResult<CatalogDeleteResultDto>> ToDeleteResult(Task<ApiResult<NoContentResult>> call)
	{
		// The wrapped call has already started by the time it arrives here. Its argument
		// exceptions were therefore thrown by the caller's call expression, before this method
		// runs.
		var result = await call.ConfigureAwait(false);
		if (result.IsSucceed)
		{
			return ApiResult<CatalogDeleteResultDto>.Ok(new CatalogDeleteResultDto { Success = true }, result.ResponseHeaders);
		}
		// Not Found maps to Ok with Success false, so deleting something already gone is not an
		// error. Other failures keep their error and headers.
		if (result.Error is MorphApiNotFoundException)
		{
			return ApiResult<CatalogDeleteResultDto>.Ok(new CatalogDeleteResultDto { Success = false }, result.ResponseHeaders);
		}
		return ApiResult<CatalogDeleteResultDto>.Fail(result.Error, result.ResponseHeaders);
	}

	public Task<ApiResult<CatalogDeleteResultDto>> CatalogDeleteItem(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid id, CancellationToken ct)
	{
		// DeleteCatalogEntity runs first, so its argument checks throw here synchronously rather
		// than through the returned task.
		return ToDeleteResult(DeleteCatalogEntity(session, spaceName, protectionOtpToken, id, ct));
	}

	public Task<ApiResult<CatalogDeleteResultDto>> CatalogDeleteDirectory(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid id, CancellationToken ct)
	{
		// Routes.Items is the directory segment, see DeleteCatalogItem.
		return ToDeleteResult(DeleteCatalogItem(session, spaceName, protectionOtpToken, id, ct));
	}

	/// <summary>
	/// Opens a result of the space by its id.
	/// </summary>
	public Task<ServerStreamingData> CatalogOpenResultStreamingAsync(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, string resultId, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		// Null and empty result ids both throw ArgumentNullException. The id is the last segment
		// under Result.
		if (string.IsNullOrEmpty(resultId))
		{
			throw new ArgumentNullException(nameof(resultId));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Result,
			resultId);
		// Opened through OpenServerStreamingAsync, so a failed request throws when the task is
		// awaited.
		return OpenServerStreamingAsync(url, query: null, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// GetCatalogFileLastModified inside an ApiResult: a failure it throws comes back as Fail.
	/// </summary>
	public async Task<ApiResult<CatalogTsvDto>> CatalogGetStaticDatasetModifiedTimeAsync(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, CatalogItem catalogItem, CancellationToken ct)
	{
		// Only failures of the lookup itself become Fail. ArgumentException, including
		// ArgumentNullException, and OperationCanceledException are excluded by the filter and
		// rethrown, so bad arguments and cancellation still reach the caller as exceptions. Both
		// Fail and Ok carry null headers, because the lookup returns only a timestamp.
		DateTime? modified;
		try
		{
			modified = await GetCatalogFileLastModified(session, spaceName, protectionOtpToken, catalogItem, ct).ConfigureAwait(false);
		}
		catch (Exception ex) when (!(ex is ArgumentException) && !(ex is OperationCanceledException))
		{
			return ApiResult<CatalogTsvDto>.Fail(ex, null);
		}
		// When the server sent no Last-Modified, the result is Ok with ModifiedUtc set to null.
		return ApiResult<CatalogTsvDto>.Ok(new CatalogTsvDto { ModifiedUtc = modified }, null);
	}

	/// <summary>
	/// Opens the file of a static dataset from the catalog's file store, the same path whose
	/// timestamp GetCatalogFileLastModified reads.
	/// </summary>
	public async Task<StaticDatasetStreamingData> CatalogOpenStaticDatasetStreamingAsync(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, CatalogItem catalogItem, DatasetResult datasetResult, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (datasetResult == null)
		{
			throw new ArgumentNullException(nameof(datasetResult));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.CatalogFiles,
			datasetResult.FilePath);
		// Read directly rather than through OpenFileStreamAsync, so that the response headers stay
		// available for the timestamp.
		var result = await restClient.RetrieveFileGetAsync(url, null, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), null, ct).ConfigureAwait(false);
		if (!result.IsSucceed)
		{
			throw result.Error;
		}
		// Last-Modified, when present, is attached as a UTC DateTime; without it the timestamp is
		// null, as in GetCatalogFileLastModified.
		return new StaticDatasetStreamingData(result.Data.Stream, result.Data.FileName, result.Data.FileSize, result.ResponseHeaders?.LastModified?.UtcDateTime);
	}

	/// <summary>
	/// Downloads the static file of a catalog item.
	/// </summary>
	public Task<ServerStreamingData> CatalogOpenStaticFileDownloadStreamingAsync(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, CatalogItem catalogItem, CancellationToken ct)
	{
		if (session == null)
		{
			throw new ArgumentNullException(nameof(session));
		}
		if (catalogItem == null)
		{
			throw new ArgumentNullException(nameof(catalogItem));
		}
		if (string.IsNullOrEmpty(spaceName))
		{
			throw new ArgumentException($"{nameof(spaceName)} cannot be empty", nameof(spaceName));
		}

		// The item's Id is the last segment of the Download route; a null catalogItem is rejected
		// above.
		var url = UrlHelper.JoinUrl(
			Routes.Space,
			spaceName,
			Routes.Catalog,
			Routes.Download,
			catalogItem.Id.ToString());
		// Failures throw on await through OpenServerStreamingAsync, and the stream goes to the
		// caller.
		return OpenServerStreamingAsync(url, query: null, ApiSessionExtensions.BuildHeaders(session, protectionOtpToken), ct);
	}

	/// <summary>
	/// A computed file is a result of the space; the scalar success value names it.
	/// </summary>
	public Task<ServerStreamingData> CatalogOpenComputedFileDownloadStreamingAsync(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, ScalarSuccessComputationState state, CancellationToken ct)
	{
		if (state == null)
		{
			throw new ArgumentNullException(nameof(state));
		}
		// The state's Value is passed as the result id. A null or empty value therefore throws
		// ArgumentNullException from CatalogOpenResultStreamingAsync at the call.
		return CatalogOpenResultStreamingAsync(session, spaceName, protectionOtpToken, state.Value, ct);
	}

	/// <summary>
	/// The caller's active computations, as a plain array.
	/// </summary>
	public async Task<ApiResult<ComputationItemDto[]>> GetMyComputationsAsync(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, bool getExtendedInfo, CancellationToken ct)
	{
		// getExtendedInfo is forwarded as the needed argument of GetActiveComputations. A missing
		// body or missing Values gives an empty array, not null.
		var result = await GetActiveComputations(session, spaceName, protectionOtpToken, getExtendedInfo, ct).ConfigureAwait(false);
		return result.IsSucceed
			? ApiResult<ComputationItemDto[]>.Ok(result.Data?.Values ?? new ComputationItemDto[0], result.ResponseHeaders)
			: ApiResult<ComputationItemDto[]>.Fail(result.Error, result.ResponseHeaders);
	}

	/// <summary>
	/// The enabled authentication providers, as a plain array.
	/// </summary>
	public async Task<ApiResult<AuthProviderDto[]>> GetAuthProvidersAsync(CancellationToken ct)
	{
		// A null body or null Values becomes an empty array, so a success never carries null.
		var result = await GetAuthProviders(ct).ConfigureAwait(false);
		return result.IsSucceed
			? ApiResult<AuthProviderDto[]>.Ok(result.Data?.Values ?? new AuthProviderDto[0], result.ResponseHeaders)
			: ApiResult<AuthProviderDto[]>.Fail(result.Error, result.ResponseHeaders);
	}

	/// <summary>
	/// Redeems a device authorization ticket and returns the session token of the login.
	/// </summary>
	public async Task<ApiResult<string>> SessionFromDeviceToken(string ticketId, CancellationToken ct)
	{
		// This method is async, so the argument checks of RedeemDeviceAuthTicket surface on await.
		// A success with no body yields an Ok that holds a null token.
		var result = await RedeemDeviceAuthTicket(ticketId, ct).ConfigureAwait(false);
		return result.IsSucceed
			? ApiResult<string>.Ok(result.Data?.Token, result.ResponseHeaders)
			: ApiResult<string>.Fail(result.Error, result.ResponseHeaders);
	}

	/// <summary>
	/// Every issue of a board: the cursor pages are read until the server gives no next cursor.
	/// </summary>
	public async Task<ApiResult<List<IssueDto>>> IssuesList(ApiSession session, string spaceName, ProtectionOtpToken protectionOtpToken, Guid boardId, bool includeActive, bool includeArchived, bool includeSnoozed, CancellationToken ct)
	{
		// Collects the issues of every page, in the order the pages arrive.
		var items = new List<IssueDto>();
		// The first request goes out with a null cursor, which ListIssues leaves out of the query.
		string cursor = null;
		ResponseHeaders headers;
		do
		{
			// Each page asks for IssuesPageSize issues. For 120 issues this takes three requests,
			// returning 50, 50 and 20, provided the server gives no cursor after the last page.
			var page = await ListIssues(session, spaceName, protectionOtpToken, boardId, includeActive, includeArchived, includeSnoozed, cursor, IssuesPageSize, ct).ConfigureAwait(false);
			if (!page.IsSucceed)
			{
				// A failing page abandons the whole listing: the issues gathered so far are
				// dropped and that page's failure is returned.
				return ApiResult<List<IssueDto>>.Fail(page.Error, page.ResponseHeaders);
			}
			// The headers of the latest page are the ones returned with the result.
			headers = page.ResponseHeaders;
			if (page.Data?.Items != null)
			{
				items.AddRange(page.Data.Items);
			}
			// A null body ends the loop just as a null cursor does, and an empty-string cursor
			// also stops it.
			cursor = page.Data?.NextCursor;
		}
		while (!string.IsNullOrEmpty(cursor));
		// On success the list can be empty if no page held any items.
		return ApiResult<List<IssueDto>>.Ok(items, headers);
	}

	/// <summary>
	/// Page size for IssuesList, sent as the Limit of every page.
	/// </summary>
	private const int IssuesPageSize = 50;

	/// <summary>
	/// Searches the users directory; only the first page of matches is returned.
	/// </summary>
	public async Task<ApiResult<UsersDirectorySearchResultItemDto[]>> SearchUsers(ApiSession session, ProtectionOtpToken protectionOtpToken, string query, CancellationToken ct)
	{
		// A single request is made from offset 0 with UsersSearchLimit. A null body or null Values
		// gives an empty array.
		var result = await SearchUsersDirectory(session, protectionOtpToken, query, 0, UsersSearchLimit, ct).ConfigureAwait(false);
		return result.IsSucceed
			? ApiResult<UsersDirectorySearchResultItemDto[]>.Ok(result.Data?.Values ?? new UsersDirectorySearchResultItemDto[0], result.ResponseHeaders)
			: ApiResult<UsersDirectorySearchResultItemDto[]>.Fail(result.Error, result.ResponseHeaders);
	}

	/// <summary>
	/// The limit of the single request that SearchUsers makes.
	/// </summary>
	private const int UsersSearchLimit = 50;
}

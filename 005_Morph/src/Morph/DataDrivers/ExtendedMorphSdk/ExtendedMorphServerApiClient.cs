/*
 * Extends the base server API client with board, catalog, computation, issue, user search, webhook
 * acknowledgement and device sign-in calls, turning each into a request on the
 * ExtendedApiEndpoints adapter. Many public methods validate their arguments synchronously and
 * then pass a lambda to WrappedWithSession, which supplies the session and token the adapter call
 * uses; the others await the adapter directly. Adapter replies arrive as ApiResult values and are
 * converted into FSharpResult values, nullable values or thrown exceptions, depending on the
 * method. Both constructors build the adapter over the base RestClient, and ConstructRestApiClient
 * overrides the base hook to create an ExtendedMorphServerRestClient. Webhook acknowledgements
 * share a one-slot semaphore, so they run one at a time per client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using static Morph.CSContracts.Actions.ServerUserDefinition;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Errors;
using Morph.CSContracts.MutableStateProvider;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Exceptions;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.FSContracts;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.InternalModels;
using Newtonsoft.Json;

namespace Morph.DataDrivers.ExtendedMorphSdk
{
	public sealed partial class ExtendedMorphServerApiClient : MorphServerApiClient, IExtendedMorphServerApiClient
	{
		/// <summary>
		/// Adapter that issues every server request in this class; it is created in each
		/// constructor from the base RestClient, after the base constructor has run.
		/// </summary>
		private ExtendedApiEndpoints restAdapter;

		private TimeSpan? clientTimeOffset;

		/// <summary>
		/// One token instance per client, passed to the session-bound, issue, user search and
		/// webhook calls, but not to the sign-in, auth-provider or server-time calls.
		/// </summary>
		private readonly ProtectionOtpToken protectionOtpToken = new ProtectionOtpToken("Morph.DataDrivers.ExtendedMorphSdk", "ExtendedMorphServerApiClient.cs");

		/// <summary>
		/// Initial and maximum count of 1, so only one acknowledgement request per client is in
		/// flight; it is used only by GatewayAcknowledgeMessagesAsync.
		/// </summary>
		private readonly SemaphoreSlim requestGate = new SemaphoreSlim(1, 1);

		public ExtendedMorphServerApiClient(Uri apiHost)
			: base(apiHost)
		{
			restAdapter = new ExtendedApiEndpoints(RestClient);
		}

		public ExtendedMorphServerApiClient(ClientConfiguration clientConfiguration)
			: base(clientConfiguration)
		{
			restAdapter = new ExtendedApiEndpoints(RestClient);
		}

		public Task<ServerStreamingData> BoardsOpenChartStreamingAsync(ApiSession session, string spaceName, Guid boardId, Guid sectionId, string chartName, CancellationToken cancellationToken)
		{
			if (session == null)
			{
				throw new ArgumentNullException(nameof(session));
			}
			if (chartName == null)
			{
				throw new ArgumentNullException(nameof(chartName));
			}
			// The lambda receives the session and token from WrappedWithSession and captures the
			// remaining arguments; spaceName is forwarded unchecked.
			return WrappedWithSession((ApiSession s, CancellationToken t) => restAdapter.BoardsOpenChartStreamingAsync(s, spaceName, protectionOtpToken, boardId, sectionId, chartName, t), cancellationToken, OperationType.File, session);
		}

		public Task<ServerStreamingData> BoardsOpenSectionDatasetStreamingAsync(ApiSession session, string spaceName, Guid boardId, Guid sectionId, CancellationToken cancellationToken)
		{
			if (session == null)
			{
				throw new ArgumentNullException(nameof(session));
			}
			return WrappedWithSession((ApiSession s, CancellationToken t) => restAdapter.BoardsOpenSectionDatasetStreamingAsync(s, spaceName, protectionOtpToken, boardId, sectionId, t), cancellationToken, OperationType.File, session);
		}

		public Task<FSharpResult<AnalysisView, Exception>> BoardsGetAnalysisViewForCatalogItem(ApiSession session, string spaceName, Guid itemId, CancellationToken cancellationToken)
		{
			if (session == null)
			{
				throw new ArgumentNullException(nameof(session));
			}
			// Reading antecedent.Result rethrows a faulted or cancelled adapter task as
			// AggregateException, which is unwrapped to its inner exception and returned as Error
			// rather than thrown. If t is cancelled before the continuation runs, ContinueWith
			// yields a cancelled task instead.
			return WrappedWithSession((ApiSession s, CancellationToken t) => restAdapter.BoardsGetAnalysisViewForCatalogItem(s, spaceName, protectionOtpToken, itemId, t).ContinueWith(delegate(Task<ApiResult<AnalysisViewInfoDto>> antecedent)
			{
				try
				{
					ApiResult<AnalysisViewInfoDto> result = antecedent.Result;
					if (result.IsSucceed)
					{
						return FSharpResult<AnalysisView, Exception>.NewOk(result.Data.ToClient());
					}
					Exception error = result.Error;
					return FSharpResult<AnalysisView, Exception>.NewError(error);
				}
				catch (AggregateException ex)
				{
					if (ex.InnerException != null)
					{
						return FSharpResult<AnalysisView, Exception>.NewError(ex.InnerException);
					}
					return FSharpResult<AnalysisView, Exception>.NewError(ex);
				}
			}, t), cancellationToken, OperationType.File, session);
		}

		public Task<FSharpResult<AnalysisView, Exception>> BoardsGetAnalysisViewForDset(ApiSession session, string spaceName, string dsetPath, CancellationToken cancellationToken)
		{
			if (session == null)
			{
				throw new ArgumentNullException(nameof(session));
			}
			// Both null and empty paths are rejected before any request is made, with the
			// exception thrown synchronously rather than as a faulted task.
			if (string.IsNullOrEmpty(dsetPath))
			{
				throw new ArgumentException("message", nameof(dsetPath));
			}
			// Same Ok/Error mapping as the catalog-item variant: a failed ApiResult and a faulted
			// adapter task both end as Error.
			return WrappedWithSession((ApiSession s, CancellationToken t) => restAdapter.BoardsGetAnalysisViewForDset(s, spaceName, protectionOtpToken, dsetPath, t).ContinueWith(delegate(Task<ApiResult<AnalysisViewInfoDto>> antecedent)
			{
				try
				{
					ApiResult<AnalysisViewInfoDto> result = antecedent.Result;
					if (result.IsSucceed)
					{
						return FSharpResult<AnalysisView, Exception>.NewOk(result.Data.ToClient());
					}
					Exception error = result.Error;
					return FSharpResult<AnalysisView, Exception>.NewError(error);
				}
				catch (AggregateException ex)
				{
					if (ex.InnerException != null)
					{
						return FSharpResult<AnalysisView, Exception>.NewError(ex.InnerException);
					}
					return FSharpResult<AnalysisView, Exception>.NewError(ex);
				}
			}, t), cancellationToken, OperationType.File, session);
		}

		public Task<FSharpResult<bool, Exception>> CatalogDeleteItem(ApiSession apiSession, string spaceName, Guid id, CancellationToken cancellationToken)
		{
			// Item and directory deletion share CatalogDeleteDirectoryOrItem; only the directory
			// flag differs.
			return CatalogDeleteDirectoryOrItem(apiSession, spaceName, id, directory: false, cancellationToken);
		}

		public Task<FSharpResult<bool, Exception>> CatalogDeleteDirectory(ApiSession apiSession, string spaceName, Guid id, CancellationToken cancellationToken)
		{
			return CatalogDeleteDirectoryOrItem(apiSession, spaceName, id, directory: true, cancellationToken);
		}

		public Task<ServerStreamingData> CatalogOpenResultStreamingAsync(ApiSession session, string spaceName, string resultId, CancellationToken cancellationToken)
		{
			if (session == null)
			{
				throw new ArgumentNullException(nameof(session));
			}
			if (string.IsNullOrEmpty(resultId))
			{
				throw new ArgumentException("message", nameof(resultId));
			}
			return WrappedWithSession((ApiSession s, CancellationToken t) => restAdapter.CatalogOpenResultStreamingAsync(s, spaceName, protectionOtpToken, resultId, t), cancellationToken, OperationType.File, session);
		}

		public Task<DateTime?> CatalogGetStaticDatasetModifiedTimeAsync(ApiSession session, string spaceName, CatalogItem catalogItem, CancellationToken cancellationToken)
		{
			if (session == null)
			{
				throw new ArgumentNullException(nameof(session));
			}
			if (catalogItem == null)
			{
				throw new ArgumentException("message", "catalogItem");
			}
			// Only dataset results are accepted. Because the method is not async, this
			// ArgumentException reaches the caller directly instead of through the returned task.
			if (!(catalogItem.Result is DatasetResult))
			{
				throw new ArgumentException("catalogItem.Result is expected to be DatasetMorphServerResource", "catalogItem");
			}
			return WrappedWithSession((ApiSession s, CancellationToken t) => restAdapter.CatalogGetStaticDatasetModifiedTimeAsync(s, spaceName, protectionOtpToken, catalogItem, t).ContinueWith(delegate(Task<ApiResult<CatalogTsvDto>> antecedent)
			{
				// There is no try/catch here, so a faulted adapter task faults the continuation,
				// while a failed ApiResult becomes null. A null return therefore means either a
				// failed request or a missing ModifiedUtc.
				ApiResult<CatalogTsvDto> result = antecedent.Result;
				return (!result.IsSucceed) ? null : result.Data.ModifiedUtc;
			}, t), cancellationToken, OperationType.ShortOperation, session);
		}

		public Task<StaticDatasetStreamingData> CatalogOpenStaticDatasetStreamingAsync(ApiSession session, string spaceName, CatalogItem catalogItem, CancellationToken cancellationToken)
		{
			CatalogResultBase result;
			DatasetResult datasetResult;
			if (session == null)
			{
				throw new ArgumentNullException(nameof(session));
			}
			if (catalogItem == null)
			{
				throw new ArgumentException("message", "catalogItem");
			}
			result = catalogItem.Result;
			// The cast result is kept in datasetResult and handed to the adapter alongside the
			// item, so the adapter receives the typed dataset result.
			if ((datasetResult = (result as DatasetResult)) == null)
			{
				throw new ArgumentException("catalogItem.Result is expected to be DatasetMorphServerResource", "catalogItem");
			}
			return WrappedWithSession((ApiSession s, CancellationToken t) => restAdapter.CatalogOpenStaticDatasetStreamingAsync(s, spaceName, protectionOtpToken, catalogItem, datasetResult, cancellationToken), cancellationToken, OperationType.File, session);
		}

		public Task<ServerStreamingData> CatalogOpenStaticFileDownloadStreamingAsync(ApiSession session, string spaceName, CatalogItem catalogItem, CancellationToken cancellationToken)
		{
			if (session == null)
			{
				throw new ArgumentNullException(nameof(session));
			}
			if (catalogItem == null)
			{
				throw new ArgumentException("message", "catalogItem");
			}
			if (!(catalogItem.Result is FileResult))
			{
				throw new ArgumentException("catalogItem.Result is expected to be FileResult", "catalogItem");
			}
			return WrappedWithSession((ApiSession s, CancellationToken t) => restAdapter.CatalogOpenStaticFileDownloadStreamingAsync(s, spaceName, protectionOtpToken, catalogItem, t), cancellationToken, OperationType.File, session);
		}

		public Task<ServerStreamingData> CatalogOpenComputedFileDownloadStreamingAsync(ApiSession session, string spaceName, ComputationItem computation, CancellationToken cancellationToken)
		{
			if (session == null)
			{
				throw new ArgumentNullException(nameof(session));
			}
			if (computation == null)
			{
				throw new ArgumentException("message", "computation");
			}
			ComputationStateBase state;
			ScalarSuccessComputationState val;
			// Only a scalar success state is accepted; that instance, not the whole computation,
			// is what the adapter receives.
			if ((val = (state = computation.State) as ScalarSuccessComputationState) == null)
			{
				throw new ArgumentException("catalogItem.Result is expected to be FileResult", "computation");
			}
			return WrappedWithSession((ApiSession s, CancellationToken t) => restAdapter.CatalogOpenComputedFileDownloadStreamingAsync(s, spaceName, protectionOtpToken, val, t), cancellationToken, OperationType.File, session);
		}

		public Task<string> CatalogGetStaticUrlAsync(CatalogItem catalogItem, CancellationToken cancellationToken)
		{
			if (catalogItem == null)
			{
				throw new ArgumentException("message", "catalogItem");
			}
			// No server call is made: the URL stored on the UrlResult is returned as an already
			// completed task.
			if (!(catalogItem.Result is UrlResult url))
			{
				throw new ArgumentException("catalogItem.Result is expected to be UrlResult", "catalogItem");
			}
			return Task.FromResult(url.Url);
		}

		public Task<string> CatalogGetComputedUrlAsync(ComputationItem computation, CancellationToken cancellationToken)
		{
			if (computation == null)
			{
				throw new ArgumentException("message", "computation");
			}
			if (!(computation.State is ScalarSuccessComputationState scalarSuccessComputationState))
			{
				throw new ArgumentException("computation.State is expected to be SuccessComputationState", "computation");
			}
			// The scalar success value is returned as is, in a completed task, without contacting
			// the server.
			return Task.FromResult(scalarSuccessComputationState.Value);
		}

		public async Task<FSharpResult<ComputationItem[], Exception>> GetMyComputationsAsync(ApiSession session, string spaceName, bool getExtendedInfo, CancellationToken cancellationToken)
		{
			// Captured before the request so that each item's ToClient receives a time window
			// spanning the whole round trip. Unlike most calls in this class, this one skips the
			// session null check and WrappedWithSession.
			DateTimeOffset requestStarted = DateTimeOffset.Now;
			ApiResult<ComputationItemDto[]> apiResult = await restAdapter.GetMyComputationsAsync(session, spaceName, protectionOtpToken, getExtendedInfo, cancellationToken);
			if (apiResult.IsSucceed)
			{
				DateTimeOffset requestFinished = DateTimeOffset.Now;
				// 5,000,000 ticks is half a second, so the window is widened by 0.5 s on each
				// side. Example: a request started at 10:00:00.000 and finished at 10:00:01.200
				// gives 09:59:59.500 to 10:00:01.700.
				return FSharpResult<ComputationItem[], Exception>.NewOk(apiResult.Data.Select((ComputationItemDto x) => x.ToClient(requestStarted - TimeSpan.FromTicks(5000000), requestFinished + TimeSpan.FromTicks(5000000))).ToArray());
			}
			return FSharpResult<ComputationItem[], Exception>.NewError(apiResult.Error);
		}

		protected override HttpClient BuildHttpClient(ClientConfiguration config, HttpClientHandler httpClientHandler)
		{
			return base.BuildHttpClient(config, httpClientHandler);
		}

		public async Task<FSharpResult<AcknowledgeMessagesResult, Exception>> GatewayAcknowledgeMessagesAsync(WebHookAcknowledgeMessagesRequest acknowledgeMessagesRequest, GatewayEndpointLink gatewayEndpointLink, CancellationToken cancellationToken)
		{
			// If cancellation occurs while waiting, the exception is raised before the try block
			// is entered, so no Release runs for a slot that was never taken.
			await requestGate.WaitAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
			try
			{
				// The mapper combines the request and the gateway endpoint link into a single
				// request DTO.
				ApiResult<WebHookAcknowledgeMessagesResponseDto> apiResult = await restAdapter.AcknowledgeWebHookMessages(protectionOtpToken, WebHookDtoMapper.ToAcknowledgeMessagesRequestDto(acknowledgeMessagesRequest, gatewayEndpointLink), cancellationToken);
				if (!apiResult.IsSucceed)
				{
					// A failed acknowledgement that still carries a body is reported as Ok with
					// the body's results; only a failure with no body becomes an Error result.
					if (apiResult.Data != null)
					{
						return FSharpResult<AcknowledgeMessagesResult, Exception>.NewOk(WebHookDtoMapper.ToAcknowledgeMessagesResult(apiResult.Data));
					}
					return FSharpResult<AcknowledgeMessagesResult, Exception>.NewError(apiResult.Error);
				}
				return FSharpResult<AcknowledgeMessagesResult, Exception>.NewOk(WebHookDtoMapper.ToAcknowledgeMessagesResult(apiResult.Data));
			}
			finally
			{
				// Releasing in finally frees the gate even when the adapter or a mapper throws;
				// otherwise every later acknowledgement would wait forever.
				requestGate.Release();
			}
		}

		private FSharpResult<TDataModel, Exception> MapApiResult<TDto, TDataModel>(ApiResult<TDto> dto, Func<TDto, TDataModel> map)
		{
			// Generic form of the Ok/Error conversion repeated throughout this class: on success
			// the data goes through map, otherwise the ApiResult error is passed through
			// unchanged.
			if (dto.IsSucceed)
			{
				return FSharpResult<TDataModel, Exception>.NewOk(map(dto.Data));
			}
			return FSharpResult<TDataModel, Exception>.NewError(dto.Error);
		}

		private async Task<FSharpResult<bool, Exception>> CatalogDeleteDirectoryOrItem(ApiSession apiSession, string spaceName, Guid id, bool directory, CancellationToken cancellationToken)
		{
			// The directory flag picks the endpoint, and both endpoints reply with a
			// CatalogDeleteResultDto.
			ApiResult<CatalogDeleteResultDto> apiResult = ((!directory) ? (await restAdapter.CatalogDeleteItem(apiSession, spaceName, protectionOtpToken, id, cancellationToken)) : (await restAdapter.CatalogDeleteDirectory(apiSession, spaceName, protectionOtpToken, id, cancellationToken)));
			if (apiResult.IsSucceed)
			{
				// A successful request still returns the server's own Success flag, so Ok(false)
				// is possible and is distinct from Error.
				return FSharpResult<bool, Exception>.NewOk(apiResult.Data.Success);
			}
			Exception error = apiResult.Error;
			return FSharpResult<bool, Exception>.NewError(error);
		}

		protected override IRestClient ConstructRestApiClient(HttpClient httpClient, Uri baseAddress, ClientConfiguration clientConfiguration)
		{
			if (httpClient == null)
			{
				throw new ArgumentNullException(nameof(httpClient));
			}
			// The legacy session refresher and HTTP security state are taken from the
			// configuration, so a null clientConfiguration fails here with a
			// NullReferenceException rather than an ArgumentNullException.
			return new ExtendedMorphServerRestClient(httpClient, baseAddress, clientConfiguration.LegacySessionRefresher, clientConfiguration.HttpSecurityState);
		}

		public async Task<ApiSession> SignInInteractive(string idPId, bool keepSignedOn, Func<string, CancellationToken, Task> initiateInteractiveAuthHandler, CancellationToken cancellationToken)
		{
			// The order matters. The ticket is requested first, then the handler is invoked with
			// the ticket's AuthUrl, and only then does polling start, so polling runs while the
			// handler's work proceeds.
			DeviceAuthTicketDto dat = await RequestDeviceAuthTicketAsync(idPId, keepSignedOn, cancellationToken);
			string authToken = await ExchangeDeviceAuthTicketAsync(dat, initiateInteractiveAuthHandler(dat.AuthUrl, cancellationToken), cancellationToken);
			// The polled token and this client together form the session that later calls pass to
			// WrappedWithSession.
			return ApiSession.Create(authToken, this);
		}

		private async Task<DeviceAuthTicketDto> RequestDeviceAuthTicketAsync(string idPId, bool keepSignedOn, CancellationToken cancellationToken)
		{
			// Returns the ticket DTO straight from the reply data, without checking IsSucceed.
			return (await restAdapter.InitiateDeviceAuth(idPId, keepSignedOn, cancellationToken)).Data;
		}

		private async Task<string> ExchangeDeviceAuthTicketAsync(DeviceAuthTicketDto ticket, Task parentTask, CancellationToken cancellationToken)
		{
			// The ticket is polled at its interval while the user signs in in the browser. A failed
			// exchange is thrown rather than returned, so the sign-in fails with the server's error.
			ApiResult<string> apiResult;
			// Each pass makes a new exchange request. Only DeviceAuthPendingException keeps the
			// loop going; success or any other error ends it. Example: with PollingIntervalSec of
			// 5 and two pending replies, the token arrives after about 10 s plus request time.
			// Cancelling the token ends the wait by throwing from Task.Delay or the request.
			while ((apiResult = await restAdapter.SessionFromDeviceToken(ticket.TicketId, cancellationToken)).Error is DeviceAuthPendingException)
			{
				await Task.Delay(TimeSpan.FromSeconds(ticket.PollingIntervalSec), cancellationToken);
			}
			if (apiResult.IsSucceed)
			{
				return apiResult.Data;
			}
			throw apiResult.Error;
		}

		public async Task<AuthProviderDto[]> GetAuthProvidersAsync(CancellationToken cancellationToken)
		{
			// Unlike GetAuthProvidersDtoAsync, a failure here is thrown as a SignInException of
			// kind UnableToGetAuthProviders, with the server error as its inner exception.
			ApiResult<AuthProviderDto[]> apiResult = await restAdapter.GetAuthProvidersAsync(cancellationToken);
			if (apiResult.IsSucceed)
			{
				return apiResult.Data;
			}
			throw new SignInException(SignInException.Kind.UnableToGetAuthProviders, apiResult.Error);
		}

		public async Task<FSharpResult<List<Issue>, Exception>> ListAllIssues(ApiSession session, string spaceName, Guid boardId, bool includeActive, bool includeArchived, bool includeSnoozed, CancellationToken cancellationToken = default(CancellationToken))
		{
			// The three include flags are forwarded to the adapter to select which issue states
			// are listed; the cancellation token defaults to none.
			ApiResult<List<IssueDto>> apiResult = await restAdapter.IssuesList(session, spaceName, protectionOtpToken, boardId, includeActive, includeArchived, includeSnoozed, cancellationToken);
			if (apiResult.IsSucceed)
			{
				// ConvertAll builds a new list of client-side issues in the same order as the
				// DTOs.
				return FSharpResult<List<Issue>, Exception>.NewOk(apiResult.Data.ConvertAll((IssueDto x) => x.ToClient()));
			}
			Exception error = apiResult.Error;
			return FSharpResult<List<Issue>, Exception>.NewError(error);
		}

		/// <summary>
		/// Explicit users map to an Id and AsUsername users map to a UserName. Nobody and null both
		/// map to a null DTO, and any other subtype throws ArgumentOutOfRangeException.
		/// </summary>
		private static IssueSetAssigneeDto ToAssigneeDto(MaterializedServerUser arg)
		{
			if (!(arg is MaterializedServerUser.Explicit asExplicit))
			{
				if (!(arg is MaterializedServerUser.AsUsername asUserName))
				{
					if (!(arg is MaterializedServerUser.Nobody) && arg != null)
					{
						throw new ArgumentOutOfRangeException(nameof(arg));
					}
					return null;
				}
				return new IssueSetAssigneeDto
				{
					UserName = asUserName.UserName
				};
			}
			return new IssueSetAssigneeDto
			{
				Id = asExplicit.UserId
			};
		}

		/// <summary>
		/// Estimates the server clock's offset by comparing the server time with the midpoint of
		/// the local readings taken before and after the request; a failed request is thrown.
		/// </summary>
		public async Task<TimeSpan> GetClientTimeOffsetAsync(CancellationToken token)
		{
			DateTimeOffset localTimeStamp = DateTimeOffset.Now;
			ApiResult<ServerTimeDto> apiResult = await restAdapter.GetServerTime(token);
			DateTimeOffset localTimeStamp2 = DateTimeOffset.Now;
			if (!apiResult.IsSucceed)
			{
				throw apiResult.Error;
			}
			// Averaging the tick counts puts the local estimate at the middle of the round trip.
			// Example: readings at T and T+2 s give T+1 s, so a server time of T+4 s yields an
			// offset of +3 s. The sum of two current tick counts stays far below long.MaxValue.
			TimeSpan arg = new TimeSpan((localTimeStamp.Ticks + localTimeStamp2.Ticks) / 2);
			// A positive result means the server's clock reads ahead of the local midpoint.
			return apiResult.Data._serverTime - arg;
		}

		public async Task<FSharpResult<DiscoveredServerUser[], Exception>> SearchUsers(ApiSession session, string query, CancellationToken cancellationToken)
		{
			// The search is not scoped to a space: only the session, the token and the raw query
			// string are sent.
			ApiResult<UsersDirectorySearchResultItemDto[]> apiResult = await restAdapter.SearchUsers(session, protectionOtpToken, query, cancellationToken);
			if (apiResult.IsSucceed)
			{
				return FSharpResult<DiscoveredServerUser[], Exception>.NewOk(apiResult.Data.Select((UsersDirectorySearchResultItemDto x) => x.ToClient()).ToArray());
			}
			Exception error = apiResult.Error;
			return FSharpResult<DiscoveredServerUser[], Exception>.NewError(error);
		}

		private async Task<FSharpResult<AuthProvidersDto, Exception>> GetAuthProvidersDtoAsync(CancellationToken cancellationToken)
		{
			// Private counterpart of GetAuthProvidersAsync that wraps the provider array in an
			// AuthProvidersDto and reports failure as Error instead of throwing.
			ApiResult<AuthProviderDto[]> apiResult = await restAdapter.GetAuthProvidersAsync(cancellationToken);
			if (apiResult.IsSucceed)
			{
				return FSharpResult<AuthProvidersDto, Exception>.NewOk(new AuthProvidersDto
				{
					Values = apiResult.Data
				});
			}
			Exception error = apiResult.Error;
			return FSharpResult<AuthProvidersDto, Exception>.NewError(error);
		}
	}
}

/*
 * Looks up Power BI workspaces, reports, dashboards and report columns, and builds web, embed and
 * dashboard-embed details for a configured asset. Most public methods follow the same steps: check
 * the connector's scopes, get an Azure access token, open a PowerBiClient for the length of the
 * call, resolve the workspace, then fetch the named item through base-class helpers. Report URLs
 * can gain a "run=" query string built from TordaNix filters against the report's semantic model,
 * while dashboards reject filters. GetDashboardEmbedContextAsync adds a retry loop that refreshes
 * the access token once, using the client factory and clock supplied at construction.
 */
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common.Azure;
using Morph.DataDrivers.PowerBi.Client;
using Morph.DataDrivers.PowerBi.Client.Dto;
using Morph.DataDrivers.PowerBi.Model;
using Morph.DataDrivers.RestApi;
using Microsoft.FSharp.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Text.Json;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.PowerBi
{
	public class PowerBiAssetDriver : PowerBiDriverBase
	{
		/// <summary>
		/// Used only by GetDashboardEmbedContextAsync; the other methods construct PowerBiClient
		/// directly.
		/// </summary>
		private readonly Func<string, PowerBiClient> clientFactory;
		/// <summary>
		/// Clock read when deciding whether an embed token has enough lifetime left.
		/// </summary>
		private readonly Func<DateTimeOffset> nowUtc;

		public PowerBiAssetDriver(PowerBiDataConnector dataConnector)
			: base(dataConnector)
		{
			// Default wiring: a real client per access token and the system UTC clock.
			clientFactory = accessToken => new PowerBiClient(accessToken);
			nowUtc = () => DateTimeOffset.UtcNow;
		}

		/// <summary>
		/// Lets the client factory, clock and authenticator be replaced; a null factory or clock is
		/// rejected at once.
		/// </summary>
		internal PowerBiAssetDriver(
			PowerBiDataConnector dataConnector,
			IAzureAuthenticator azureAuthenticator,
			Func<string, PowerBiClient> clientFactory,
			Func<DateTimeOffset> nowUtc)
			: base(dataConnector, azureAuthenticator)
		{
			this.clientFactory = clientFactory ?? throw new ArgumentNullException("clientFactory");
			this.nowUtc = nowUtc ?? throw new ArgumentNullException("nowUtc");
		}

		/// <summary>
		/// An embed token with 120 seconds or less left is not handed out; for example, an
		/// expiration 90 seconds after now triggers a refresh.
		/// </summary>
		internal static readonly TimeSpan TokenRefreshThreshold = TimeSpan.FromSeconds(120);

		/// <summary>
		///     Fetches the list of workspaces and returns their metadata: name and id
		/// </summary>
		public async Task<PowerBiWorkspaceMetadata[]> GetWorkspacesAsync(CancellationToken cancellationToken)
		{
			// The helper is disposed only after the awaited list has been produced.
			using (var uiHelper = new PowerBiUIHelper(PowerBiDataConnector))
			{
				return await uiHelper.GetWorkspacesListAsync(cancellationToken);
			}
		}


		/// <summary>
		///     Fetches the lists of reports for the given workspace and returns their metadata: name and id
		/// </summary>
		public async Task<PowerBiAssetReportMetadata[]> GetReportsAsync(WorkspaceId workspaceId, CancellationToken cancellationToken)
		{
			// Listing needs only the published-connector scope, unlike the URL and column methods,
			// which also need the user scope.
			EnsureScope(MorphScopes.PublishedDataConnectorAccess);
			var accessToken = await AzureAuthenticator.GetAccessTokenAsync(cancellationToken);

			using (var powerBiClient = new PowerBiClient(accessToken))
			{
				// The workspace is resolved first, and its WorkspaceGuid, not the caller's id, is
				// passed to the list call.
				var resolvedWorkspaceId = await ResolveWorkspaceOrFailAsync(powerBiClient, workspaceId, cancellationToken);
				var result = await GetResultOrFail(powerBiClient, PowerBiClient => PowerBiClient.ReportClient.GetReportsListAsync(resolvedWorkspaceId.WorkspaceGuid, cancellationToken), cancellationToken);
				return Array.ConvertAll(result.Value, a => new PowerBiAssetReportMetadata(a));
			}
		}

		public async Task<(string, string)[]> GetDashboardsAsync(WorkspaceId workspaceId, CancellationToken cancellationToken)
		{
			EnsureScope(MorphScopes.PublishedDataConnectorAccess);
			var accessToken = await AzureAuthenticator.GetAccessTokenAsync(cancellationToken);

			using (var powerBiClient = new PowerBiClient(accessToken))
			{
				var resolvedWorkspaceId = await ResolveWorkspaceOrFailAsync(powerBiClient, workspaceId, cancellationToken);
				var result = await GetResultOrFail(powerBiClient, PowerBiClient => PowerBiClient.DashboardClient.GetDashboardsListAsync(resolvedWorkspaceId.WorkspaceGuid, cancellationToken), cancellationToken);
				// Each tuple is ordered (Id, DisplayName), id first.
				return Array.ConvertAll(result.Value, a => (a.Id, a.DisplayName));
			}
		}

		public async Task<PowerBiAssetColumnMetadata[]> GetReportColumns(WorkspaceId workspaceId, string reportName, CancellationToken cancellationToken)
		{
			// A default WorkspaceId counts as missing and raises ArgumentNullException.
			if (workspaceId == default) throw new ArgumentNullException("workspaceId");
			StringUtil.EnsureNonEmptyStringArgument(reportName, "reportName");
			EnsureScope(MorphScopes.PublishedDataConnectorAccess);
			EnsureScope(MorphScopes.UserDataConnectorAccess);

			using (var uiHelper = new PowerBiUIHelper(PowerBiDataConnector))
			{
				var descriptor = await uiHelper.GetSemanticModelDescriptorForReportAsync(workspaceId, reportName, cancellationToken);
				// Flattens all tables into one array of visible columns, each kept with its owning
				// table; hidden columns are dropped.
				return descriptor.Tables
					.SelectMany(table => table.Columns
						.Where(column => !column.IsHidden)
						.Select(column => new PowerBiAssetColumnMetadata(table, column)))
					.ToArray();
			}
		}

		public async Task<(string ReportWebUrl, string ReportEmbedUrl)> GetReportUrlsAsync(
			WorkspaceId workspaceId,
			string reportName,
			IEnumerable<PowerBiAssetFilter> filters,
			IEnumerable<PowerBiAssetFilterOverride> overrideFilters,
			CancellationToken cancellationToken)
		{
			if (workspaceId == default) throw new ArgumentNullException("workspaceId");
			StringUtil.EnsureNonEmptyStringArgument(reportName, "reportName");
			// Cancellation is checked before the scope checks and the token request.
			cancellationToken.ThrowIfCancellationRequested();
			EnsureScope(MorphScopes.PublishedDataConnectorAccess);
			EnsureScope(MorphScopes.UserDataConnectorAccess);

			var accessToken = await AzureAuthenticator.GetAccessTokenAsync(cancellationToken);

			using (var powerBiClient = new PowerBiClient(accessToken))
			{
				var resolvedWorkspaceId = await ResolveWorkspaceOrFailAsync(powerBiClient, workspaceId, cancellationToken);
				var reportResult = await GetReportByNameOrFailAsync(powerBiClient, resolvedWorkspaceId, reportName, cancellationToken);

				// Stays null for RDL reports, so their URLs are returned exactly as Power BI
				// reports them.
				string reportQueryString = null;
				if (reportResult.ReportType == ReportType.RDLReport) {
					// Only the main filters are checked here; override filters are not consulted
					// for RDL reports.
					if (filters.Any()) throw new Exception("TordaNix filters are not yet supported for RDL reports.");
				} else if (reportResult.ReportType == ReportType.PowerBIReport) {
					// This helper is disposed at the end of this block, like the using blocks elsewhere.
					using var uiHelper = new PowerBiUIHelper(PowerBiDataConnector);
					// The semantic model is looked up through the helper using the caller's
					// workspaceId, not the resolved one.
					var semanticModelDescriptor = await uiHelper.GetSemanticModelDescriptorForReportAsync(workspaceId, reportName, cancellationToken);
					reportQueryString = PowerBiVisFilters.GetFiltersAsQueryString(semanticModelDescriptor, filters, overrideFilters);
				} else {
					throw new UnsupportedEnumValueException(reportResult.ReportType);
				}

				var reportWebUrl = reportResult.WebUrl;
				var reportEmbedUrl = reportResult.EmbedUrl;

				// Adds "run=" with "?" or "&" depending on whether the URL already has a query;
				// e.g. "x/r" becomes "x/r?run=Q" and "x/r?a=1" becomes "x/r?a=1&run=Q". The query
				// string is appended unchanged.
				if (!string.IsNullOrEmpty(reportQueryString)) {
					reportWebUrl += (!reportWebUrl.Contains("?")) ? "?" : "&";
					reportWebUrl += "run=" + reportQueryString;

					reportEmbedUrl += (!reportEmbedUrl.Contains("?")) ? "?" : "&";
					reportEmbedUrl += "run=" + reportQueryString;
				}

				return (reportWebUrl, reportEmbedUrl);
			}
		}

		public async Task<(string DashboardWebUrl, string DashboardEmbedUrl)> GetDashboardUrls(
			WorkspaceId workspaceId,
			string dashboardName,
			CancellationToken cancellationToken)
		{
			if (workspaceId == default) throw new ArgumentNullException("workspaceId");
			StringUtil.EnsureNonEmptyStringArgument(dashboardName, "dashboardName");
			cancellationToken.ThrowIfCancellationRequested();
			EnsureScope(MorphScopes.PublishedDataConnectorAccess);
			EnsureScope(MorphScopes.UserDataConnectorAccess);

			var accessToken = await AzureAuthenticator.GetAccessTokenAsync(cancellationToken);

			using (var powerBiClient = new PowerBiClient(accessToken))
			{
				var resolvedWorkspaceId = await ResolveWorkspaceOrFailAsync(powerBiClient, workspaceId, cancellationToken);

				// Dashboards take no filters, so both URLs come straight from the dashboard
				// metadata.
				var dashboardResult = await GetDashboardByNameOrFailAsync(powerBiClient, resolvedWorkspaceId, dashboardName, cancellationToken);

				var dashboardWebUrl = dashboardResult.WebUrl;
				var dashboardEmbedUrl = dashboardResult.EmbedUrl;

				return (dashboardWebUrl, dashboardEmbedUrl);
			}
		}

		/// <summary>
		///     Returns an URL suitable for embedding into a Power BI Visualization
		/// </summary>
		public async Task<string> GetWebUrlAsync(
			PowerBiAssetResult assetResult,
			IEnumerable<PowerBiAssetFilterOverride> overrideFilters,
			CancellationToken cancellationToken)
		{
			// Builds both URLs through GetUrlsAsync and returns only the web one.
			var urls = await GetUrlsAsync(assetResult, overrideFilters, cancellationToken);
			return urls.WebUrl;
		}

		/// <summary>
		///     Returns an URL suitable for embedding into a Power BI Visualization
		/// </summary>
		public async Task<string> GetEmbedUrlAsync(
			PowerBiAssetResult assetResult,
			IEnumerable<PowerBiAssetFilterOverride> overrideFilters,
			CancellationToken cancellationToken)
		{
			// Same lookup as GetWebUrlAsync, returning the embed half.
			var urls = await GetUrlsAsync(assetResult, overrideFilters, cancellationToken);
			return urls.EmbedUrl;
		}

		public async Task<PowerBiDashboardEmbedContext> GetDashboardEmbedContextAsync(PowerBiAssetResult assetResult, CancellationToken cancellationToken)
		{
			// Validation runs before any scope check, token request or network call.
			ValidateDashboardEmbedAssetResult(assetResult);

			EnsureScope(MorphScopes.PublishedDataConnectorAccess);
			cancellationToken.ThrowIfCancellationRequested();

			var workspaceId = WorkspaceId.Create(assetResult.UseWorkspace, assetResult.WorkspaceName);
			var accessToken = await AzureAuthenticator.GetAccessTokenAsync(cancellationToken);
			// Created through the factory so the finally block can dispose it on every exit path.
			var powerBiClient = clientFactory(accessToken);

			try
			{
				// Guards the single refresh: the loop runs at most twice.
				var tokenRefreshed = false;
				// First pass uses the initial access token; if Power BI reports an expired token,
				// or the embed token is too close to expiry, the access token is refreshed and the
				// whole lookup is repeated once.
				while (true)
				{
					try
					{
						var resolvedWorkspaceId = await ResolveWorkspaceOrFailAsync(powerBiClient, workspaceId, cancellationToken);
						// A resolved workspace without a GUID cannot be used for the view-token
						// call, so it counts as a configuration error.
						var workspaceGuid = (resolvedWorkspaceId.WorkspaceGuid ?? throw new PowerBiEmbeddingException(
							PowerBiEmbeddingFailure.ConfigurationInvalid,
							"Selected dashboard workspace does not have a resolved GUID.")).Value;

						var dashboard = await GetDashboardByNameOrFailAsync(
							powerBiClient,
							resolvedWorkspaceId,
							assetResult.DashboardName,
							cancellationToken);
						var dashboardGuid = ExtractDashboardGuid(dashboard);

						var tokenResponse = await GetResultOrFail(
							powerBiClient,
							client => client.DashboardClient.GenerateViewTokenAsync(workspaceGuid, dashboardGuid, cancellationToken),
							cancellationToken);

						ValidateDashboardEmbedTokenResponse(tokenResponse, dashboard);

						// Success path: the token must have more than TokenRefreshThreshold left
						// according to the injected clock.
						if (tokenResponse.Expiration - nowUtc() > TokenRefreshThreshold)
						{
							return new PowerBiDashboardEmbedContext
							{
								DashboardId = dashboardGuid,
								EmbedUrl = dashboard.EmbedUrl,
								EmbedToken = tokenResponse.Token,
								ExpiresAtUtc = tokenResponse.Expiration.ToUniversalTime(),
								TokenId = tokenResponse.TokenId
							};
						}

						// On the second pass a still-short-lived token is not retried again but
						// reported as Unavailable.
						if (tokenRefreshed)
						{
							throw new PowerBiEmbeddingException(
								PowerBiEmbeddingFailure.Unavailable,
								"Power BI dashboard embed token is too close to expiry to be used safely.");
						}
					}
					catch (PowerBiTokenExpiredException) when (!tokenRefreshed)
					{
					}

					// Reached after the first pass either swallowed an expired-token exception or
					// got a near-expiry token; on the second pass the catch filter no longer
					// matches, so expired-token exceptions propagate.
					tokenRefreshed = true;
					var refreshedAccessToken = await AzureAuthenticator.RefreshAccessTokenAsync(cancellationToken);
					// The same client is reused with the refreshed token rather than being
					// recreated.
					powerBiClient.SetAccessToken(refreshedAccessToken);
				}
			}
			finally
			{
				// Disposes the client whether the loop returned or threw.
				powerBiClient?.Dispose();
			}
		}

		private static void ValidateDashboardEmbedAssetResult(PowerBiAssetResult assetResult)
		{
			// Throws ArgumentNullException for a null asset result before any other check.
			ArgumentNullException.ThrowIfNull(assetResult, "assetResult");

			if (assetResult.TargetType != PowerBiAssetTargetType.Dashboard)
			{
				throw new PowerBiEmbeddingException(
					PowerBiEmbeddingFailure.ConfigurationInvalid,
					"Dashboard embedding asset result must target a dashboard.");
			}

			// Workspace selection must be switched on and named; dashboard embedding cannot run
			// without a workspace.
			if (!assetResult.UseWorkspace || string.IsNullOrWhiteSpace(assetResult.WorkspaceName))
			{
				throw new PowerBiEmbeddingException(
					PowerBiEmbeddingFailure.ConfigurationInvalid,
					"Dashboard embedding requires a non-empty workspace name.");
			}

			if (string.IsNullOrWhiteSpace(assetResult.DashboardName))
			{
				throw new PowerBiEmbeddingException(
					PowerBiEmbeddingFailure.ConfigurationInvalid,
					"Dashboard embedding requires a non-empty dashboard name.");
			}

			// A null Filters collection is treated as no filters here.
			if (assetResult.Filters != null && assetResult.Filters.Any())
			{
				throw new PowerBiEmbeddingException(
					PowerBiEmbeddingFailure.ConfigurationInvalid,
					"TordaNix filters cannot be used for Power BI dashboard embedding.");
			}
		}

		private static Guid ExtractDashboardGuid(DashboardMetadataDto dashboard)
		{
			// The dashboard id arrives as a string and must parse as a GUID for the view-token
			// request.
			if (!Guid.TryParse(dashboard.Id, out var dashboardGuid))
			{
				throw new PowerBiEmbeddingException(
					PowerBiEmbeddingFailure.Error,
					"Power BI dashboard ID is not a valid GUID.");
			}

			return dashboardGuid;
		}

		private static void ValidateDashboardEmbedTokenResponse(
			DashboardEmbedTokenResponseDto tokenResponse,
			DashboardMetadataDto dashboard)
		{
			if (tokenResponse == null || string.IsNullOrEmpty(tokenResponse.Token))
			{
				throw new PowerBiEmbeddingException(
					PowerBiEmbeddingFailure.Error,
					"Power BI dashboard embed response did not include a token.");
			}

			// A default DateTimeOffset is taken to mean the expiration was absent from the
			// response.
			if (tokenResponse.Expiration == default)
			{
				throw new PowerBiEmbeddingException(
					PowerBiEmbeddingFailure.Error,
					"Power BI dashboard embed response did not include a valid expiration time.");
			}

			// Checks the dashboard metadata rather than the token response, because the embed
			// context needs both.
			if (string.IsNullOrEmpty(dashboard.EmbedUrl))
			{
				throw new PowerBiEmbeddingException(
					PowerBiEmbeddingFailure.Error,
					"Power BI dashboard metadata did not include an embed URL.");
			}
		}

		/// <summary>
		/// Dispatches on TargetType to the report or dashboard URL builder and returns both URLs
		/// together.
		/// </summary>
		public async Task<(string WebUrl, string EmbedUrl)> GetUrlsAsync(
			PowerBiAssetResult assetResult,
			IEnumerable<PowerBiAssetFilterOverride> overrideFilters,
			CancellationToken cancellationToken)
		{
			if (assetResult == null) throw new ArgumentNullException("assetResult");
			var workspaceId = WorkspaceId.Create(assetResult.UseWorkspace, assetResult.WorkspaceName);
			switch (assetResult.TargetType) {
				case PowerBiAssetTargetType.Report:
					return await GetReportUrlsAsync(
						workspaceId,
						assetResult.ReportName,
						assetResult.Filters,
						overrideFilters,
						cancellationToken);
				// Both Filters and overrideFilters are enumerated, so dashboards accept neither
				// kind of filter.
				case PowerBiAssetTargetType.Dashboard:
					if (assetResult.Filters.Any() || overrideFilters.Any()) throw new Exception("TordaNix filters cannot be used for Power BI dashboards.");
					return await GetDashboardUrls(
						workspaceId,
						assetResult.DashboardName,
						cancellationToken);
				default:
					// Any other target type raises UnsupportedEnumValueException.
					throw new UnsupportedEnumValueException(assetResult.TargetType);
			}
		}
	}
}

/*
 * Keeps a live view of the user's computations on a remote server and merges it with computations
 * from local projects. Server items sit in a concurrent dictionary that is filled by full reloads,
 * single fetches and start calls, and is kept current by SignalR hub notifications for appearance,
 * state change, status text and disappearance. A background supervisor wakes once a minute, runs
 * any requested reconnect and, once the poll deadline has passed and the monitor is Ready, reloads
 * the list. Server work needs a successful Reconnect first, which opens a connection and creates
 * and authenticates the hub. Public API methods trigger that through EnsureReadyForApiAsync.
 * Connection changes and API calls are serialized by syncLock, notification handlers by
 * per-computation semaphores, and item events go through the dispatcher.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;

namespace Morph.DataDrivers.Computations;

/// <summary>
/// Exposes Morph Server computations (tasks) as reactive items.
/// The monitor is reactive: it automatically adjusts to various events such as connection state, participation in
/// a space when an item is added/updated, etc. It takes care of collecting the appropriate computations items from
/// the server and the local project(s) in a transparent manner.
/// </summary>
public partial class ComputationMonitor : INotifyPropertyChanged, IDisposable, IAsyncDisposable {

	public enum MonitorState {
		Disconnected,
		Connecting,
		Error,
		Ready
	}

	/// <summary>
	/// Serves as both the supervisor tick and the poll deferral. The supervisor checks only once
	/// per tick, so a poll can come up to about two minutes after the last API call. For example, a
	/// call at 0s pushes the deadline to 60s; if a tick lands at 59.9s it skips, and the next tick
	/// near 120s polls.
	/// </summary>
	private static readonly TimeSpan MonitoringSpan = TimeSpan.FromMinutes(1);

	/// <summary>
	/// Holds server-side items only, keyed by ComputationId. Local-project items stay in the shim
	/// and are merged only when a snapshot is taken.
	/// </summary>
	private readonly ConcurrentDictionary<string, Morph.CSContracts.Computations.ComputationItem> computations = new();
	private MorphServer.IServerConnection? serverConnection;
	private readonly MorphServer.IServerConnectionProvider connectionProvider;
	private Morph.CSContracts.ServerLink.ServerSpaceIdentifier currentSpace = Morph.CSContracts.ServerLink.ServerSpaceIdentifier.None;
	/// <summary>
	/// Has a single permit and is not reentrant. Code that holds it must not call Reconnect,
	/// FetchComputationAsync, CancelOrDismissComputation or ReloadCoreAsync, because each of these
	/// waits on it again. For the same reason EnsureReadyForApiAsync is always awaited before the
	/// lock is taken.
	/// </summary>
	private readonly SemaphoreSlim syncLock = new(1, 1);
	private Microsoft.AspNetCore.SignalR.Client.HubConnection? hubConnection;
	/// <summary>
	/// Replaced only after a hub has been created and authenticated. StopHubConnectionIfNeededAsync
	/// disposes these registrations and resets the list.
	/// </summary>
	private List<IDisposable> hubHandlerRegistrations = new();
	/// <summary>
	/// Set when the hub closes with an error, when hub authentication or space joining fails, or
	/// when a poll returns unauthorized while the connection is alive. Only the supervisor consumes
	/// it.
	/// </summary>
	private bool reconnectRequested;
	private int reconnectAttempts;
	/// <summary>
	/// Together with reconnectAttempts this forms the backoff gate that ReconnectIfRequestedAsync
	/// checks.
	/// </summary>
	private DateTime nextReconnectAtUtc = DateTime.MinValue;
	private DateTime nextPollAtUtc = DateTime.UtcNow + MonitoringSpan;
	private readonly ConnectionStatusMonitor statusMonitor;
	private readonly CancellationTokenSource disposeCts = new();
	/// <summary>
	/// Kept as an int so Interlocked.Exchange can flip it from 0 to 1 exactly once.
	/// </summary>
	private int disposed;
	private readonly IDispatcher dispatcher;
	private readonly ILocalComputationShim localComputationShim;
	/// <summary>
	/// Holds completion handlers per computation id. The state-changed handler runs them when a
	/// computation reaches a terminal state.
	/// </summary>
	private readonly ConcurrentDictionary<string, CallbackBag> callbackBags = new();
	/// <summary>
	/// Created lazily by the notification handlers so that state and status-text updates for the
	/// same computation cannot interleave. The entry is removed when the computation disappears.
	/// </summary>
	private readonly ConcurrentDictionary<string, SemaphoreSlim> computationLocks = new();


	/// <summary>
	/// Opens no connection. currentSpace stays None until Reconnect is called, so the supervisor's
	/// reconnect and poll steps do nothing until then.
	/// </summary>
	public ComputationMonitor(
			MorphServer.IServerConnectionProvider connectionProvider,
			ILocalComputationShim localComputationShim, // to append local projects
			IDispatcher dispatcher) {

		// The status monitor reads the current connection through the getter. Its change callback
		// raises State and ErrorStateDetail so bindings refresh together.
		statusMonitor = new(
			() => serverConnection,
			() => {
				OnPropertyChanged(nameof(State));
				OnPropertyChanged(nameof(ErrorStateDetail));
			});

		// A null dispatcher is replaced with NoDispatcher.Instance. The shim attachment below
		// needs the assigned field, so this step must come first.
		this.dispatcher = dispatcher ?? NoDispatcher.Instance;
		this.connectionProvider = connectionProvider;
		this.localComputationShim = localComputationShim;
		// Routes local-project events through the same On* methods, so subscribers see server and
		// local items through one set of events.
		this.localComputationShim.AttachToMonitor(OnComputationAppeared, OnComputationUpdated, OnComputationDisappeared,
			this.dispatcher, disposeCts.Token);

		// Starts a fire-and-forget loop. The constructor returns before the loop's first
		// one-minute delay has finished.
		StartConnectionSupervisor(disposeCts.Token);
	}

	public MonitorState State => statusMonitor.GetMonitorState();

	/// <summary>
	/// False whenever no server connection is held, for example after a hub stop, which clears
	/// serverConnection.
	/// </summary>
	public bool HasAccessToCatalog => serverConnection?.HasPermission(Server.Sdk.Model.UserSpacePermission.ReadCatalogItems) ?? false;

	public string? ErrorStateDetail => statusMonitor.GetErrorSummary();


	/// <summary>
	/// Builds a new array with server items first and local items after. Later additions or
	/// removals in either source do not change this array's membership.
	/// </summary>
	public Morph.CSContracts.Computations.ComputationItem[] GetComputationsSnapshot() =>
		computations.Values.Concat(localComputationShim.GetComputationsSnapshot()).ToArray();


	/// <summary>
	/// Starts a catalog project or item.
	/// </summary>
	/// <param name="catalogEntryId">Id of a catalog item or project.</param>
	/// <param name="options">Start options.</param>
	/// <param name="token">Cancellation token.</param>
	public Task<Morph.CSContracts.Computations.ComputationItem?> StartItem(Guid catalogEntryId,
			Morph.DataDrivers.ExtendedMorphSdk.ComputationStartOptions options, CancellationToken token) =>
		StartCatalogEntryCoreAsync(catalogEntryId, null, options, token);


	/// <summary>
	/// Starts a command in a catalog project.
	/// </summary>
	/// <param name="catalogEntryId">Id of a catalog project.</param>
	/// <param name="catalogCommandId">Id of a command in the catalog project.</param>
	/// <param name="options">Start options.</param>
	/// <param name="token">Cancellation token.</param>
	public Task<Morph.CSContracts.Computations.ComputationItem?> StartCommand(Guid catalogEntryId, Guid catalogCommandId,
			Morph.DataDrivers.ExtendedMorphSdk.ComputationStartOptions options, CancellationToken token) =>
		StartCatalogEntryCoreAsync(catalogEntryId, catalogCommandId, options, token);


	/// <summary>
	/// Starts a local project.
	/// </summary>
	/// <param name="projectPath">Full file path of the project.</param>
	/// <param name="options">Start options.</param>
	/// <param name="token">Cancellation token.</param>
	public Task<Morph.CSContracts.Computations.ComputationItem?> StartProject(string projectPath,
			Morph.DataDrivers.ExtendedMorphSdk.ComputationStartOptions options, CancellationToken token) {

		ThrowIfDisposed();
		return localComputationShim.StartProject(projectPath, options, token);
	}
	/// <summary>
	/// Shared path for item and command starts. It ensures readiness outside the lock, does the
	/// upload and the start inside it, then merges the result into the dictionary. It returns the
	/// dictionary's instance, which later notifications update, or null when the server returned no
	/// id.
	/// </summary>
	private async Task<Morph.CSContracts.Computations.ComputationItem?> StartCatalogEntryCoreAsync(
			Guid catalogEntryId, Guid? catalogCommandId,
			Morph.DataDrivers.ExtendedMorphSdk.ComputationStartOptions options, CancellationToken token) {

		Microsoft.FSharp.Core.FSharpResult<Morph.CSContracts.Computations.ComputationItem, Exception> midResult;
		ThrowIfDisposed();
		await EnsureReadyForApiAsync(token);
		await syncLock.WaitAsync(token);
		try {
			if (serverConnection is null)
				throw new Morph.CSContracts.DisconnectedException();
			// Some result types take an input dataset. When none was supplied, an empty one with
			// no fields is exported to HIBC, uploaded, and its ticket is attached to the options
			// before the start call.
			if (options.AssetResultType.HasValue && Morph.CSContracts.Catalog.Results.CatalogResultBase.AcceptsInputDataset(options.AssetResultType.Value)
					&& string.IsNullOrEmpty(options.InputDatasetTicket)) {

				using var emptyHibcStream = new MemoryStream();
				new Morph.DataDrivers.Hibc.DatasetExportDriver(new Morph.FSContracts.Dataset(Array.Empty<Morph.FSContracts.Field>()))
					.ExportToStream(emptyHibcStream, token);

				// Rewinds the stream because the export left the position at its end, and the
				// upload reads from the current position.
				emptyHibcStream.Position = 0;
				var uploadResult = await serverConnection.ApiClient.UploadCatalogInputDatasetAsync(
						serverConnection.ApiSession, currentSpace.Space, emptyHibcStream, "data.hibc", token);
				if (uploadResult.IsError)
					throw uploadResult.ErrorValue;
				options.WithInputDatasetTicket(uploadResult.ResultValue?.Ticket);
			}

			if (catalogCommandId.HasValue) {
				//command start
				midResult = await serverConnection.ApiClient.StartCatalogCommandAsync(serverConnection.ApiSession, currentSpace.Space, catalogEntryId,
					catalogCommandId.Value, options, token);
			} else {
				//project start
				midResult = await serverConnection.ApiClient.StartCatalogItemAsync(serverConnection.ApiSession, currentSpace.Space, catalogEntryId,
					options, token);
			}

			// Deferred even when the call failed, so a start attempt always resets the one-minute
			// poll deadline.
			PostponePolling();
			if (midResult.IsError)
				throw new Exception(midResult.ErrorValue?.Message ?? "unspecified error");

			// Runs while the lock is held, so completion handlers are registered before this
			// method merges the item and returns.
			MemoizeStartupOptions(options, midResult.ResultValue?.ComputationId);
		} finally {
			syncLock.Release();
		}

		// Runs after the lock is released. If a hub notification already added this id,
		// HydrateFrom merges into the existing instance instead of replacing it.
		if (!string.IsNullOrEmpty(midResult.ResultValue?.ComputationId))
			computations.AddOrUpdate(midResult.ResultValue.ComputationId, _ => midResult.ResultValue!,
				(_, p) => p.HydrateFrom(midResult.ResultValue!));
		return string.IsNullOrEmpty(midResult.ResultValue?.ComputationId)
			? null
			: GetComputationById(midResult.ResultValue.ComputationId);
	}


	/// <summary>
	/// Local computations are handled entirely by the shim and never touch the server. Server ones
	/// need a ready connection and throw DisconnectedException when there is none.
	/// </summary>
	public async Task CancelOrDismissComputation(string computationId, CancellationToken token) {
		ThrowIfDisposed();
		//if it's a computation of a local project
		if (localComputationShim.TryDismissCancel(computationId))
			return;

		await EnsureReadyForApiAsync(token);
		await syncLock.WaitAsync(token);
		try {
			if (serverConnection is null)
				throw new Morph.CSContracts.DisconnectedException();
			var result = await serverConnection.ApiClient.DismissComputationAsync(
					serverConnection.ApiSession, currentSpace.Space, computationId, token);
			PostponePolling();

			if (result.IsError)
				throw new Exception(result.ErrorValue?.Message ?? "unspecified error");
		} finally {
			syncLock.Release();
		}
	}

	/// <summary>
	/// Local ids are answered from the shim. For server ids there is no EnsureReadyForApiAsync, so
	/// a disconnected monitor gets null back from FetchComputationAsync instead of triggering a
	/// reconnect.
	/// </summary>
	public async Task<Morph.CSContracts.Computations.ComputationItem?> UpdateComputation(string computationId,
			bool includeExtendedInfo, CancellationToken token) {

		ThrowIfDisposed();
		if (localComputationShim.TryGet(computationId, out var localItem))
			return localItem;

		var result = await FetchComputationAsync(currentSpace.Space, computationId, includeExtendedInfo, token);

		// Existing instances are updated in place through CopyFrom, so references held by
		// subscribers stay current.
		if (!string.IsNullOrEmpty(result.ResultValue?.ComputationId))
			computations.AddOrUpdate(result.ResultValue.ComputationId, _ => result.ResultValue!,
				(_, p) => {
					p.CopyFrom(result.ResultValue!, includeExtendedInfo);
					return p;
				});
		return string.IsNullOrEmpty(result.ResultValue?.ComputationId)
			? null
			: GetComputationById(result.ResultValue.ComputationId);
	}

	/// <summary>
	/// Returns Ok with a null value when disconnected, and turns API errors into exceptions. It
	/// takes syncLock, so callers must not already hold it.
	/// </summary>
	private async Task<Microsoft.FSharp.Core.FSharpResult<Morph.CSContracts.Computations.ComputationItem, Exception>> FetchComputationAsync(
			string space, string computationId, bool includeExtendedInfo, CancellationToken token) {

		await syncLock.WaitAsync(token);
		try {
			if (serverConnection is null)
				return Microsoft.FSharp.Core.FSharpResult<
					Morph.CSContracts.Computations.ComputationItem,
					Exception>.NewOk(null!);

			var result = await serverConnection.ApiClient.GetComputationAsync(
				serverConnection.ApiSession, space, computationId, includeExtendedInfo, token);

			PostponePolling();

			if (result.IsError)
				throw new Exception(result.ErrorValue?.Message ?? "unspecified error");

			return result;
		} finally {
			syncLock.Release();
		}
	}

	/// <summary>
	/// Connects to Morph Server and adjusts the monitor to the selected server and space.
	/// </summary>
	/// <param name="space">The new server and space to monitor.</param>
	/// <param name="token">Cancellation token.</param>
	/// <returns>True if sucessfully connected to the space.</returns>
	/// <exception cref="Exception">Throws if started while the monitor is disposed.</exception>
	public async Task<bool> Reconnect(
			Morph.CSContracts.ServerLink.ServerSpaceIdentifier space, CancellationToken token) {

		// Handlers from this attempt are gathered here and published only after authentication
		// succeeds, so a failure disposes only this attempt's registrations.
		var tempHandlerRegistrations = new List<IDisposable>();

		ThrowIfDisposed();
		await syncLock.WaitAsync(token);
		try {
			try {
				// Makes no change when the same space is Ready and the provider returns a session
				// with the same LocalIdentifier. It returns false, which is the same result a
				// failure gives.
				if (space == currentSpace && serverConnection != null && State == MonitorState.Ready) {
					var conn = await connectionProvider.GetOrOpenConnectionAsync(space, token);
					if (conn.ApiSession?.LocalIdentifier == serverConnection.ApiSession?.LocalIdentifier)
						// The desired state has been satisfied, don't want to reload anything from
						// the server or to change the internal state in any way.
						return false;
				}
				// Marks the monitor as pending until EndPending in the finally block. Stopping the
				// hub here also clears serverConnection.
				statusMonitor.BeginPending();
				await StopHubConnectionIfNeededAsync();
				statusMonitor.ClearErrors();
				currentSpace = space;

				// Assigned before the space-access check, so HasAccessToCatalog reflects the new
				// connection even when access is then denied.
				serverConnection = await connectionProvider.GetOrOpenConnectionAsync(space, token);

				OnPropertyChanged(nameof(HasAccessToCatalog));

				// Can't do anything with the server while not participating in the space
				if (!serverConnection.HasAccessToSpace(space.Space))
					throw new Exception("Access to this Morph Server space has been denied.");

				// Reset before the hub is built, so the supervisor backoff for this space starts
				// from scratch.
				reconnectAttempts = 0;
				await RecreateHubConnectionAsync(serverConnection.ApiClient.HttpSecurityState, space, tempHandlerRegistrations);
				await AuthenticateHubAsync(serverConnection.ApiSession.AuthToken, space.Space);
				hubHandlerRegistrations = tempHandlerRegistrations;
				return true;
			} catch (Exception ex) {
				// Errors are recorded instead of thrown. Clearing the request cancels the flag
				// that AuthenticateHubAsync may have set, so a failed explicit reconnect leaves no
				// automatic retry pending.
				reconnectRequested = false;
				statusMonitor.AddError(ex);
				foreach (var registration in tempHandlerRegistrations)
					registration.Dispose();
				await StopHubConnectionIfNeededAsync();
			}
		} finally {
			// Ends the pending state before releasing the lock, so State is final by the time any
			// waiting caller resumes.
			statusMonitor.EndPending();
			syncLock.Release();
		}

		return false;
	}

	#region Events

	/// <summary>
	/// Handlers receive the item and a causality id. The On* raisers turn a null id into an empty
	/// string, so subscribers never see null there.
	/// </summary>
	public event Action<Morph.CSContracts.Computations.ComputationItem, string?>? ComputationAppeared;
	public event Action<Morph.CSContracts.Computations.ComputationItem, string?>? ComputationUpdated;
	public event Action<Morph.CSContracts.Computations.ComputationItem, string?>? ComputationDisappeared;
	public event Action? ComputationsReloaded;

	protected virtual void OnComputationAppeared(
			Morph.CSContracts.Computations.ComputationItem item, string? causalityId) {

		Morph.CSContracts.Logging.Loggers.Computations.Verbose("Computation appeared: Id '{ComputationId}', state '{State}', cid '{CausalityId}'",
			item?.ComputationId, item?.State?.ToString(), causalityId);
		ComputationAppeared?.Invoke(item!, causalityId ?? string.Empty);
	}
	protected virtual void OnComputationDisappeared(
			Morph.CSContracts.Computations.ComputationItem item, string? causalityId) {

		Morph.CSContracts.Logging.Loggers.Computations.Verbose("Computation disappeared: Id '{ComputationId}', state '{State}', cid '{CausalityId}'",
			item?.ComputationId, item?.State?.ToString(), causalityId);
		ComputationDisappeared?.Invoke(item!, causalityId ?? string.Empty);
	}
	protected virtual void OnComputationUpdated(
			Morph.CSContracts.Computations.ComputationItem item, string? causalityId) {

		Morph.CSContracts.Logging.Loggers.Computations.Verbose("Computation updated: Id '{ComputationId}', state '{State}', cid '{CausalityId}'",
			item?.ComputationId, item?.State?.ToString(), causalityId);
		ComputationUpdated?.Invoke(item!, causalityId ?? string.Empty);
	}
	protected virtual void OnComputationsReloaded() => ComputationsReloaded?.Invoke();
	#endregion Events

	/// <summary>
	/// Does nothing when no space is selected, or when the state is Connecting or Ready. It tries a
	/// reconnect only from Disconnected or Error. With no space selected, callers then meet a null
	/// connection and throw DisconnectedException.
	/// </summary>
	private async Task EnsureReadyForApiAsync(CancellationToken token) {
		if (currentSpace.IsNone)
			return;
		if (State != MonitorState.Disconnected && State != MonitorState.Error)
			return;
		if (await Reconnect(currentSpace, token))
			return;
		// Reports the recorded error summary when the state is Error and the summary is not blank;
		// otherwise it uses the generic message. For example, Error with summary "Access denied"
		// throws "Access denied".
		throw new Exception(State == MonitorState.Disconnected || string.IsNullOrWhiteSpace(ErrorStateDetail)
			? "Remote access failed."
			: ErrorStateDetail);
	}

	/// <summary>
	/// Calls the hub's Upgrade method and returns its UseCausalityId flag. Any exception gives
	/// false, so a hub without this method still connects.
	/// </summary>
	private static async Task<bool> UpgradeHubAsync(Microsoft.AspNetCore.SignalR.Client.HubConnection hub) {
		try {
			var computationsUpgrade = await hub
				.InvokeAsync<Morph.DataDrivers.ExtendedMorphSdk.Dto.SignalRUpgradedResultDto?>("Upgrade",
					StringResolver.Lookup(-1523328382));
			return computationsUpgrade?.Computations?.UseCausalityId ?? false;
		} catch (Exception) {
			return false;
		}
	}

	private async Task RecreateHubConnectionAsync(
			Server.Sdk.Model.HttpSecurityState httpSecurityState,
			Morph.CSContracts.ServerLink.ServerSpaceIdentifier space,
			List<IDisposable> handlerRegistrations) {

		var baseUrl = httpSecurityState == Server.Sdk.Model.HttpSecurityState.ForceHttps
			? new UriBuilder(space.ServerUrl) { Scheme = Uri.UriSchemeHttps }.Uri.ToString().TrimEnd('/')
			: space.ServerUrl.TrimEnd('/');
		// Captured once when the hub is built. The token provider and header keep this value
		// through the hub's own automatic reconnects.
		var token = this.serverConnection?.ApiSession?.AuthToken;
		this.hubConnection = new Microsoft.AspNetCore.SignalR.Client.HubConnectionBuilder()
			.WithUrl(baseUrl + "/computations-hub", opts => {
				opts.AccessTokenProvider = () => Task.FromResult(token)!;
				if (!string.IsNullOrEmpty(token))
					opts.Headers["X-AccessToken"] = token;
				// Each HTTP handler validates the server certificate against the space's allowed
				// incorrect fingerprint.
				opts.HttpMessageHandlerFactory = _ => new HttpClientHandler {
					ServerCertificateCustomValidationCallback = Morph.CSContracts.Network.SslManager.CreateCertificateValidationCallbackForSdk(space.AllowedIncorrectCertificateFingerprint)
				};
				opts.Transports = Microsoft.AspNetCore.Http.Connections.HttpTransportType.WebSockets
					| Microsoft.AspNetCore.Http.Connections.HttpTransportType.LongPolling;
			})
			.AddNewtonsoftJsonProtocol()
			.WithAutomaticReconnect([TimeSpan.Zero, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(30)])
			.Build();

		this.hubConnection.Reconnecting += e => {
			Morph.CSContracts.Logging.Loggers.Computations.Warning(e, "Hub connection reconnecting");
			statusMonitor.SetHubState(Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Reconnecting);
			return Task.CompletedTask;
		};
		this.hubConnection.Reconnected += _ => {
			Morph.CSContracts.Logging.Loggers.Computations.Information("Hub connection reconnected");
			statusMonitor.SetHubState(Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Connected);
			return Task.CompletedTask;
		};
		// A clean close passes a null exception and requests nothing. An error close while the API
		// connection is alive asks the supervisor to rebuild the hub.
		this.hubConnection.Closed += e => {
			Morph.CSContracts.Logging.Loggers.Computations.Warning(e, "Hub connection closed");
			statusMonitor.SetHubState(Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Disconnected);
			if (e is not null && (serverConnection?.IsAlive ?? false))
				reconnectRequested = true;
			return Task.CompletedTask;
		};

		// Only HttpRequestException is wrapped with a friendlier message. Other failures propagate
		// unchanged to Reconnect or ReconnectIfRequestedAsync, which record them.
		try {
			await this.hubConnection
				.StartAsync();
			Morph.CSContracts.Logging.Loggers.Computations.Information("Hub connection started");
			statusMonitor.SetHubState(Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Connected);

			// Called after the hub connection is started and before the notification handlers are
			// registered.
			await UpgradeHubAsync(this.hubConnection);

			// Each registration is returned to the caller's temporary list, so the caller decides
			// whether to keep or dispose it.
			handlerRegistrations.Add(
				this.hubConnection.On<Morph.DataDrivers.ExtendedMorphSdk.Dto.ComputationAppearedNotification>(
					"ComputationAppeared", OnSignalrComputationAppeared));

			handlerRegistrations.Add(
				this.hubConnection.On<Morph.DataDrivers.ExtendedMorphSdk.Dto.ComputationStateChangedNotification>(
					"ComputationStateChanged", OnSignalrComputationStateChanged));

			handlerRegistrations.Add(
				this.hubConnection.On<Morph.DataDrivers.ExtendedMorphSdk.Dto.ComputationStatusTextChangedNotification>(
					"ComputationStatusTextChanged", OnSignalrComputationStatusTextChanged));

			handlerRegistrations.Add(
				this.hubConnection.On<Morph.DataDrivers.ExtendedMorphSdk.Dto.ComputationDisappearedNotification>(
					"ComputationDisappeared", OnSignalrComputationDisappeared));
		} catch (System.Net.Http.HttpRequestException ex) {
			throw new Exception($"Cannot connect to notifications hub service. {ex.Message}", ex);
		}
	}

	/// <summary>
	/// Every API call pushes the next poll one interval into the future, so an active client is not
	/// polled on top of its own traffic.
	/// </summary>
	private void PostponePolling() {
		nextPollAtUtc = DateTime.UtcNow + MonitoringSpan;
	}

	/// <summary>
	/// Reloads the computations when the polling interval has elapsed.
	/// </summary>
	private async Task PollAsync(CancellationToken token) {
		// Skips the poll before the deadline and whenever the state is not Ready, so polling never
		// reconnects on its own.
		if (DateTime.UtcNow < nextPollAtUtc || State != MonitorState.Ready)
			return;

		try {
			await ReloadCoreAsync(currentSpace.Space, false, token).ConfigureAwait(false);
		} catch (Exception ex) {
			// If connection lost, it will be reopened at the next iteration
			if (IsUnauthorizedWhileAlive(ex)) {
				reconnectRequested = true;
			} else {
				statusMonitor.AddError(ex);
			}
		}

		// Postponed even after a failure, so a failing server is polled at most once per interval.
		PostponePolling();
	}

	private async Task ReconnectIfRequestedAsync(CancellationToken token) {
		if (!reconnectRequested || currentSpace.IsNone)
			return;
		if (nextReconnectAtUtc > DateTime.UtcNow)
			return;

		// The wait after increment n is 1000 + 500·2^n ms. That gives 2s, 3s, 5s and 9s for
		// attempts 1 to 4. The fifth increment gives up instead of retrying.
		Interlocked.Increment(ref reconnectAttempts);
		nextReconnectAtUtc = DateTime.UtcNow + TimeSpan.FromMilliseconds(1000d + 500d * Math.Pow(2d, reconnectAttempts));
		// Giving up clears the request and records an error. The check is repeated under the lock
		// because a concurrent Reconnect may have reset the count to zero in the meantime.
		if (reconnectAttempts > 4) {
			reconnectRequested = false;
			statusMonitor.AddError(StringResolver.Lookup(-1523327675));
			await syncLock.WaitAsync(token);
			try {
				if (reconnectAttempts > 4)
					await StopHubConnectionIfNeededAsync();
			} finally {
				syncLock.Release();
			}
			return;
		}

		var tempHandlerRegistrations = new List<IDisposable>();
		await syncLock.WaitAsync(token);
		try {
			// Checked again because Reconnect may have served or cleared the request while this
			// call waited for the lock.
			if (!reconnectRequested || currentSpace.IsNone)
				return;

			try {
				await StopHubConnectionIfNeededAsync();
				serverConnection = await connectionProvider.GetOrOpenConnectionAsync(currentSpace, token);
				statusMonitor.ClearErrors();
				await RecreateHubConnectionAsync(serverConnection.ApiClient.HttpSecurityState, currentSpace, tempHandlerRegistrations);
				await AuthenticateHubAsync(serverConnection.ApiSession.AuthToken, currentSpace.Space);
				hubHandlerRegistrations = tempHandlerRegistrations;
				// The counters reset only on full success. On failure the request stays set, so
				// the next tick retries until the attempt limit is reached.
				reconnectAttempts = 0;
				reconnectRequested = false;
				PostponePolling();
			} catch (Exception ex) {
				statusMonitor.AddError(ex);
				foreach (var registration in tempHandlerRegistrations)
					registration.Dispose();
				await StopHubConnectionIfNeededAsync();
			}
		} finally {
			syncLock.Release();
		}
	}

	/// <summary>
	/// With a token, the auth response is compared against two expected strings, and any mismatch
	/// requests a reconnect and throws. The space is then joined through another hub method. Called
	/// from Reconnect, the flag set here is cleared again by its catch; from the supervisor it
	/// stays set and drives a retry.
	/// </summary>
	private async Task AuthenticateHubAsync(string? authToken, string space) {
		if (!string.IsNullOrEmpty(authToken)) {
			// hubConnection is non-null here because both callers invoke this right after
			// RecreateHubConnectionAsync succeeds.
			var response = await hubConnection!.InvokeAsync<string>(StringResolver.Lookup(-1523328032), authToken);
			Morph.CSContracts.Logging.Loggers.Network.Debug(StringResolver.Lookup(-1523328048), response);
			if (string.Equals(response, StringResolver.Lookup(-1523328100), StringComparison.OrdinalIgnoreCase)) {
				reconnectRequested = true;
				throw new Exception(StringResolver.Lookup(-1523328112));
			}
			if (!string.Equals(response, StringResolver.Lookup(-1523328206), StringComparison.OrdinalIgnoreCase)) {
				reconnectRequested = true;
				throw new Exception(StringResolver.Lookup(-1523328213) + response + StringResolver.Lookup(-1523328251));
			}
		}

		try {
			await hubConnection!.InvokeAsync<string>(StringResolver.Lookup(-1523328259), space);
		} catch (Exception ex) {
			reconnectRequested = true;
			throw new Exception(string.IsNullOrWhiteSpace(ex.Message) ? StringResolver.Lookup(-1523328307) : ex.Message);
		}
	}

	/// <summary>
	/// True only for an unauthorized API exception while the current connection reports itself
	/// alive. Without a connection the result is false.
	/// </summary>
	private bool IsUnauthorizedWhileAlive(Exception ex) {
		if (ex is Morph.Server.Sdk.Exceptions.MorphApiUnauthorizedException)
			return serverConnection?.IsAlive ?? false;
		return false;
	}

	/// <summary>
	/// Besides tearing down the hub, this clears serverConnection. Afterwards every API path sees a
	/// null connection until a reconnect assigns a new one. Callers hold syncLock, except during
	/// disposal.
	/// </summary>
	private async Task StopHubConnectionIfNeededAsync() {
		foreach (var handlerRegistration in this.hubHandlerRegistrations)
			handlerRegistration.Dispose();
		hubHandlerRegistrations = new List<IDisposable>();

		if (this.hubConnection is not null) {
			await this.hubConnection
				.StopAsync()
				.ConfigureAwait(false);
			await this.hubConnection
				.DisposeAsync()
				.ConfigureAwait(false);
			this.hubConnection = null;
		}
		statusMonitor.SetHubState(Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Disconnected);

		this.serverConnection = null;
	}

	/// <summary>
	/// The outer loop survives unexpected exceptions with a delay of 1000·2^failures ms plus up to
	/// 99 ms of jitter. For example, about 2s after the first failure and 512s after the ninth.
	/// Failures are never reset, so after the tenth over the instance's lifetime the loop ends and
	/// the error is shown.
	/// </summary>
	private async void StartConnectionSupervisor(CancellationToken token) {
		const int MaxFailures = 10;
		var random = new Random();
		await Task.Run(async () => {
			var failures = 0;
			while (!token.IsCancellationRequested && failures < MaxFailures) {
				try {
					if (failures != 0)
						await Task.Delay((int)(1000d * Math.Pow(2d, failures) + random.Next(100)), token);

					while (!token.IsCancellationRequested) {
						await Task.Delay(MonitoringSpan, token);
						// After disposal each tick does nothing. The loop still ends once the
						// token is cancelled, which disposal does first.
						if (disposed != 0) // disposed
							continue;
						await ReconnectIfRequestedAsync(token);
						await PollAsync(token);
					}
				} catch (OperationCanceledException) {
					// we're done
				} catch (Exception ex) {
					failures++;
					Morph.CSContracts.Logging.Loggers.Computations.Error(ex, "Unexpected error in connection supervisor. Attempt {Attempt}", failures);
					if (failures >= MaxFailures && !token.IsCancellationRequested) {
						// Transition to error so that UI can show a proper message.
						statusMonitor.AddError(ex);
					}
				}
			}
		}, token);
	}

	public event PropertyChangedEventHandler? PropertyChanged;
	/// <summary>
	/// Raised synchronously on whichever thread caused the change; it does not go through the
	/// dispatcher.
	/// </summary>
	protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
		=> this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

	/// <summary>
	/// Checks both the flag and the token, because disposal sets the flag first and cancels the
	/// token afterwards.
	/// </summary>
	private void ThrowIfDisposed() {
		if (disposed != 0 || disposeCts.IsCancellationRequested)
			throw new Exception("Computation monitor instance is disposed.");
	}

	/// <summary>
	/// Reloads the list of computations at whatever server is selected.
	/// </summary>
	/// <param name="token">Cancellation token</param>
	public async Task Reload(bool loadExtendedInfo, CancellationToken token) {
		// Nothing here triggers a reconnect. When disconnected, the core returns quietly and no
		// reload event is raised.
		await ReloadCoreAsync(currentSpace.Space, loadExtendedInfo, token);
	}
	/// <summary>
	/// Makes the dictionary match the server list while keeping existing instances. For example,
	/// known {a,b} and server {b,c}: a is removed, b is updated in place through CopyFrom, and c is
	/// added. No per-item events are raised, only ComputationsReloaded once the lock is released.
	/// </summary>
	private async Task ReloadCoreAsync(string space,
			bool loadExtendedInfo, CancellationToken token) {

		ThrowIfDisposed();
		// Protect against overlapping reloads, which could cause inconsistent state
		// when multiple threads try to modify the computations collection simultaneously.
		await syncLock.WaitAsync(token);
		try {
			if (serverConnection is null)
				return;

			var result = await serverConnection.ApiClient.GetMyComputationsAsync(
					serverConnection.ApiSession,
					space,
					loadExtendedInfo,
					token);

			PostponePolling();

			if (result.IsError)
				throw new Exception(result.ErrorValue?.Message ?? "unspecified error");

			// A null result counts as an empty list, which removes every known server item.
			var apiResult =
			result.ResultValue
			?? [];
			// Remove computations that no longer exist on the server
			foreach (var removedComputationId in computations.Keys.Except(apiResult.Select(c => c.ComputationId)).ToArray())
				computations.TryRemove(removedComputationId, out _);

			foreach (var computation in apiResult)
				computations.AddOrUpdate(computation.ComputationId, _ => computation,
					(_, p) => {
						p.CopyFrom(computation, loadExtendedInfo);
						return p;
					});
		} finally {
			syncLock.Release();
		}

		// Not reached when there is no connection, because the early return inside the try block
		// skips it.
		dispatcher.BeginInvoke(OnComputationsReloaded);
	}

	/// <summary>
	/// Adds the dismiss handler to any existing bag for this id, so repeated calls add further
	/// copies. Running stops at the first handler that returns true.
	/// </summary>
	public void DismissComputationAfterSuccess(string computationId) {
		var value = new CallbackBag {
			DismissCancelAfterSuccessHandlers = new()
				{ new ComputationCallback(DismissCancelCompletedFinalized) }
		};

		_ = callbackBags
			.AddOrUpdate(computationId, value, (_, existing) => {
				existing.DismissCancelAfterSuccessHandlers.Add(new ComputationCallback(DismissCancelCompletedFinalized));
				return existing;
			});
	}

	/// <summary>
	/// Returning true means the completion was handled and later handlers in the bag are skipped.
	/// </summary>
	private delegate Task<bool> ComputationCallback(
		Morph.CSContracts.Computations.ComputationItem item, CancellationToken token);

	private Task<bool> RunCompletionCallbacksAsync(Morph.CSContracts.Computations.ComputationItem? item,
			CancellationToken token) =>
		RunCallbacksAsync(item, p => p.DismissCancelAfterSuccessHandlers, token);

	/// <summary>
	/// Returns false for a null item or an id with no bag. Handlers stay in the bag after running,
	/// so a later terminal transition can run them again.
	/// </summary>
	private async Task<bool> RunCallbacksAsync(Morph.CSContracts.Computations.ComputationItem? item,
			Func<CallbackBag, IEnumerable<ComputationCallback>> handlers, CancellationToken token) {

		var computationId = item?.ComputationId;
		if (computationId is null || !this.callbackBags.TryGetValue(computationId, out var handlerInfo))
			return false;
		var enumerate = handlers(handlerInfo);

		foreach (var h in enumerate)
			if (await h(item!, token))
				return true;

		return false;
	}

	/// <summary>
	/// Dismisses a computation that has completed successfully.
	/// </summary>
	/// <returns>True if the computation succeeded and its dismissal was attempted.</returns>
	private async Task<bool> DismissCancelCompletedFinalized(Morph.CSContracts.Computations.ComputationItem item,
			CancellationToken token) {
		if (item.State?.IsCompletedOrFailed != true)
			return false;

		if (item?.State is not Morph.CSContracts.Computations.ISuccessComputationState)
			return false;

		try {
			// Safe to await from the state-changed handler, which holds only the per-computation
			// semaphore and not syncLock, which this call takes.
			await CancelOrDismissComputation(item.ComputationId, token);
		} catch (Exception dismissEx) {
			Morph.CSContracts.Logging.Loggers.Computations.Error("Failed to dismiss computation {ComputationId} after success", item.ComputationId, dismissEx.Message);
		}

		return true;
	}

	/// <summary>
	/// Looks up server-side items only, so ids of local-project computations return null.
	/// </summary>
	public Morph.CSContracts.Computations.ComputationItem? GetComputationById(string computationItemId) {
		return this.computations.GetValueOrDefault(computationItemId);
	}

	/// <summary>
	/// Raises the event only when the id was known, and drops its per-computation semaphore
	/// together with the item.
	/// </summary>
	private void OnSignalrComputationDisappeared(Morph.DataDrivers.ExtendedMorphSdk.Dto.ComputationDisappearedNotification notif) {
		if (computations.TryRemove(notif.ComputationId, out var item)) {
			computationLocks.TryRemove(notif.ComputationId, out _);
			dispatcher.BeginInvoke(() => OnComputationDisappeared(item, notif.Causality?.CausalityId));
		}
	}
	/// <summary>
	/// If the id is already present, the stored instance is kept unchanged and the notification's
	/// data is ignored, but the event still fires with the stored item.
	/// </summary>
	private void OnSignalrComputationAppeared(Morph.DataDrivers.ExtendedMorphSdk.Dto.ComputationAppearedNotification notif) {
		if (string.IsNullOrWhiteSpace(notif.Computation?.ComputationId))
			return;

		var item = this.computations.AddOrUpdate(notif.Computation.ComputationId,
			_ => ComputationMapper.MapComputationItem(notif.Computation),
			(_, itemOldView)
				=> itemOldView);

		dispatcher.BeginInvoke(() => OnComputationAppeared(item, notif.Causality?.CausalityId));
	}
	/// <summary>
	/// Unknown ids are ignored. Once an item is terminal, later state notifications are dropped. A
	/// terminal transition runs the completion handlers before the event, for example fetching
	/// extended info, so subscribers see the final data. Any exception is logged, because this
	/// async void handler must not throw.
	/// </summary>
	private async void OnSignalrComputationStateChanged(
			Morph.DataDrivers.ExtendedMorphSdk.Dto.ComputationStateChangedNotification notif) {

		try {
			if (!computations.TryGetValue(notif.ComputationId, out var item))
				return;

			var semaphore = computationLocks.GetOrAdd(notif.ComputationId, _ => new SemaphoreSlim(1, 1));
			// Waits with the dispose token, so disposal aborts pending waits. The resulting
			// cancellation is caught and logged below.
			await semaphore.WaitAsync(disposeCts.Token);
			try {
				var oldState = item.State;
				var newState = ComputationMapper.MapComputationState(notif.State);
				var wasCompleted = oldState?.IsCompletedOrFailed == true;
				var isTraversingToComplete = newState?.IsCompletedOrFailed == true;

				// [Edge Case] State change finalized calls for a job that apparently was finished
				if (wasCompleted)
					return;

				item.State = newState;
				if (!isTraversingToComplete) {
					// The event receives the result of Snapshot taken while the semaphore is held,
					// not the live item that later notifications keep mutating.
					var snapshot = item.Snapshot();
					dispatcher.BeginInvoke(() => OnComputationUpdated(snapshot, notif.Causality?.CausalityId));
					return;
				}

				// For failed/success (terminal) changes, load the extra stuff before invoking the event
				await RunCompletionCallbacksAsync(item, disposeCts.Token);
				var finalSnapshot = item.Snapshot();
				dispatcher.BeginInvoke(() => OnComputationUpdated(finalSnapshot, notif.Causality?.CausalityId));
			} finally {
				semaphore.Release();
			}
		} catch (Exception statusNotifyExc) {
			Morph.CSContracts.Logging.Loggers.Computations.Error(statusNotifyExc, "ComputationStateChanged callback error (CID: '{CausalityId}')",
				notif.ComputationId);
		}
	}
	/// <summary>
	/// Ignored for unknown or terminal items. Each new text is appended to the status history with
	/// a local timestamp, and StatusText is updated.
	/// </summary>
	private async void OnSignalrComputationStatusTextChanged(Morph.DataDrivers.ExtendedMorphSdk.Dto.ComputationStatusTextChangedNotification notif) {
		try {
			if (!computations.TryGetValue(notif.ComputationId, out var item))
				return;

			var semaphore = computationLocks.GetOrAdd(notif.ComputationId, _ => new SemaphoreSlim(1, 1));
			await semaphore.WaitAsync(disposeCts.Token);
			try {
				// [Edge Case] Updating status text for a job that apparently was finished
				if (item.State is Morph.CSContracts.Computations.ComputationStateBase completedState
						&& completedState.IsCompletedOrFailed == true)
					return;

				// Update statuses
				var statuses = item.Statuses?.ToList() ?? [];
				// For example, a last message of "Loading" and a notification of "Loading" produce
				// no event, while "Saving" is appended and raises one.
				if (string.Equals(statuses.LastOrDefault()?.Message, notif.StatusText, StringComparison.Ordinal)) {
					// No change in status message, skip deep update
					return;
				}

				statuses.Add(new Morph.CSContracts.Computations.ComputationStatus {
					Message = notif.StatusText,
					Timestamp = DateTime.Now
				});
				item.Statuses = statuses.ToArray();
				item.StatusText = notif.StatusText;

				var snapshot = item.Snapshot();
				dispatcher.BeginInvoke(
					() => OnComputationUpdated(snapshot, notif.Causality?.CausalityId));
			} finally {
				semaphore.Release();
			}
		} catch (Exception statusTextNotifyExc) {
			Morph.CSContracts.Logging.Loggers.Computations.Error(statusTextNotifyExc, "ComputationStatusTextChanged callback error (CID: '{CausalityId}')",
				notif.ComputationId);
		}
	}

	#region Cleanup

	/// <summary>
	/// Cancels first so the supervisor and any semaphore waits stop, then tears down the hub
	/// without taking syncLock.
	/// </summary>
	private async Task CancelAndStopAsync() {
		// Signal the supervisor task to stop polling
		await disposeCts.CancelAsync().ConfigureAwait(false);

		// Clean up resources
		await StopHubConnectionIfNeededAsync().ConfigureAwait(false);
	}

	/// <summary>
	/// The first caller of either Dispose method does the work; later calls return at once.
	/// </summary>
	public async ValueTask DisposeAsync() {
		// Interlocked.Exchange is used to atomically set the disposed flag to 1 and
		// obtain the previous value. If the previous value is 0, it means we won the
		// race to dispose this instance, so we proceed with the disposal logic.
		// If another thread already set it to 1, we skip the disposal to prevent
		// double-disposal and potential resource conflicts.
		if (Interlocked.Exchange(ref disposed, 1) == 1)
			return;

		await CancelAndStopAsync().ConfigureAwait(false);
	}

	/// <summary>
	/// Blocks on the async teardown, and logs failures instead of letting them escape.
	/// </summary>
	public void Dispose() {
		if (Interlocked.Exchange(ref disposed, 1) == 1)
			return;
		try {
			disposeCts.Cancel();
			CancelAndStopAsync().GetAwaiter().GetResult();
		} catch (Exception ex) {
			Morph.CSContracts.Logging.Loggers.Computations.Error(ex, "Async disposal exception");
		}
	}
	#endregion

	/// <summary>
	/// Without extended-info retrieval, an empty bag replaces any bag already stored for this id.
	/// Otherwise a bag holding one fetch handler replaces it. In both cases, handlers registered
	/// earlier through DismissComputationAfterSuccess for this id are dropped.
	/// </summary>
	private void MemoizeStartupOptions(Morph.DataDrivers.ExtendedMorphSdk.ComputationStartOptions startOptions, string? cid) {
		if (!startOptions.RetrieveExtendedInfoOnFinish) {
			callbackBags.AddOrUpdate(cid!, CallbackBag.Empty, static (_, _) => CallbackBag.Empty);
			return;
		}

		var reasonClause = new CallbackBag {
			DismissCancelAfterSuccessHandlers = new() {
				new ComputationCallback(async (item, token) => {
					if (item.State?.IsCompletedOrFailed != true)
						return false;

					try {
						// FetchComputationAsync takes syncLock. When this handler runs through the
						// Task.Run below, it therefore waits until the start method that is
						// holding the lock releases it.
						var result = await FetchComputationAsync(currentSpace.Space, item.ComputationId, true, token);
						item.CopyFrom(result.ResultValue, true);
					} catch (Exception ex) {
						Morph.CSContracts.Logging.Loggers.Computations.Error("Background retrieval of extended info failed for computation {ComputationId}", item.ComputationId, ex.Message);
						// Returning false on a failed fetch marks the completion as not handled.
						return false;
					}

					return true;
				})
			}
		};

		callbackBags.AddOrUpdate(cid!, reasonClause, (_, _) => reasonClause);

		// If the computation is already known, run its completion callbacks right away.
		if (computations.TryGetValue(cid!, out var knownItem))
			_ = Task.Run(async () => {
				try {
					await RunCompletionCallbacksAsync(knownItem, CancellationToken.None).ConfigureAwait(false);
				} catch (Exception ex) {
					Morph.CSContracts.Logging.Loggers.Computations.Error(StringResolver.Lookup(-1523327139), cid, ex.Message);
				}
			});
	}

	/// <summary>
	/// Groups the completion handlers stored per computation id. Empty returns a new instance on
	/// each access, so no two ids share one bag.
	/// </summary>
	class CallbackBag {
		private ConcurrentBag<ComputationCallback> ptrDismissCancelAfterSuccessHandlers = new();
		private ConcurrentBag<ComputationCallback> dismissCancelAfterSuccessHandlers = new();
		private ConcurrentBag<ComputationCallback> ptrClientDismissCancelAfterSuccessHandlers = new();

		public ConcurrentBag<ComputationCallback> PtrDismissCancelAfterSuccessHandlers { get => ptrDismissCancelAfterSuccessHandlers; set => ptrDismissCancelAfterSuccessHandlers = value; }
		public ConcurrentBag<ComputationCallback> DismissCancelAfterSuccessHandlers { get => dismissCancelAfterSuccessHandlers; set => dismissCancelAfterSuccessHandlers = value; }
		public ConcurrentBag<ComputationCallback> PtrClientDismissCancelAfterSuccessHandlers { get => ptrClientDismissCancelAfterSuccessHandlers; set => ptrClientDismissCancelAfterSuccessHandlers = value; }

		public static CallbackBag Empty => new CallbackBag();
	}
}

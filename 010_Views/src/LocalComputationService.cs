/*
 * Runs project files as local computations on background tasks and tracks each one in a concurrent
 * dictionary keyed by a generated id. AttachToMonitor must be called first, because it installs
 * the begin, update and end callbacks and the dispatcher, and StartProject throws until it has
 * run. StartProject creates an entry and returns its item at once. A continuation then maps the
 * outcome of OperateComputation to a failed, cancelled or success state and raises the update
 * callback. OperateComputation opens the project, builds a run session from the ServiceProviders
 * factories and runs it, and each progress report updates the entry's status history.
 * TryDismissCancel either cancels a running entry or removes a finished one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Computations;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.Network;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Computations;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.Engine;
using Morph.Engine.RunSession;
using Morph.FSContracts;
using S = Morph.CSContracts.Computations.ComputationStatus;

/// <summary>
/// Implements the local computation shim. Each entry stays in the dictionary after it finishes,
/// until TryDismissCancel removes it.
/// </summary>
public sealed class LocalComputationService : ILocalComputationShim
{
    /// <summary>
    /// The provider set is kept by reference, so a factory replaced later on it is used by every
    /// computation started after that.
    /// </summary>
    public LocalComputationService(LocalComputationService.ServiceProviders providers)
    {
        _operateDependencies = providers;
    }

    /// <summary>
    /// Returns a completed task holding the item in its starting state. The same item object is
    /// then changed in place by the background work and the continuation.
    /// </summary>
    public Task<ComputationItem> StartProject(
      string         projectPath,
      ComputationStartOptions options,
      CancellationToken cancellationToken)
    {
        ThrowIfNotAttached();
        
        // Options that carry a catalog command id are rejected before any entry is created, so
        // nothing is tracked for them.
        if (options.CatalogCommandId.HasValue)
        {
            throw new NotSupportedException("Starting this type of computation outside the GUI is not supported");
        }
        
        // The linked source is cancelled either by the caller's token or by the token given to
        // AttachToMonitor. The entry owns it, and TryDismissCancel disposes it on removal.
        var computation = new ComputationEntry(projectPath, options, CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _monitoredOperationCancellationToken));
        computation.GetItem().StartTimestamp = DateTime.Now;
        // The id contains a new GUID, so this add is not expected to meet an existing key.
        _monitoredComputations.TryAdd(computation.Id, computation);
        // If the token is cancelled before the task starts, the task ends as canceled and the
        // second branch below handles it. The continuation uses default options, so it runs after
        // every outcome.
        Task.Run(() => this.OperateComputation(computation, options.CausalityId, _operateDependencies.GetSharedMemory()), computation.GetCancellationSource().Token).ContinueWith(op =>
        {
            if (op.IsFaulted)
            {
                ComputationItem computationItem = computation.GetItem();
                var failedComputationState = new FailedComputationState();
                failedComputationState.Errors = new ComputationErrorInfo[1]
                {
                    new ComputationErrorInfo()
                    {
                        // The flattened exception's message becomes the only error. If the
                        // flattening yields null, the text is "Unknown error".
                        Description = (HelperUtil.FlattenException(op.Exception)?.Message ?? "Unknown error")
                    }
                };
                failedComputationState.FinishTimestamp = DateTime.Now;
                computationItem.State = failedComputationState;
            }
            else if (op.IsCanceled)
                computation.GetItem().State = new CancelledComputationState()
                {
                    FinishTimestamp = DateTime.Now
                };
            else if (op.Result.Item1.IsCanceled || op.Result.Item1.IsCancelling)
                computation.GetItem().State = new CancelledComputationState()
                {
                    FinishTimestamp = DateTime.Now
                };
            else
            {
                // This point is reached only when the task succeeded and the session was neither
                // cancelled nor cancelling.
                switch (op.Result.Item1)
                {
                    case RunSessionState.Failure failure:
                        ComputationItem computationItem = computation.GetItem();
                        FailedComputationState failedComputationState = new FailedComputationState();
                        failedComputationState.Errors = new ComputationErrorInfo[1]
                        {
                            new ComputationErrorInfo()
                            {
                                // Each failure message becomes one line of a single error
                                // description.
                                Description = string.Join(Environment.NewLine, failure.Item.Select(x => x.Message))
                            }
                        };
                        failedComputationState.FinishTimestamp = DateTime.Now;
                        computationItem.State = failedComputationState;
                        break;
                    case RunSessionState.Success success:
                        LocalSuccessComputationState successComputationState = new LocalSuccessComputationState()
                        {
                            Id = computation.Id,
                            FinishTimestamp = DateTime.Now
                        };
                        // Only a table result fills in the dataset, view and table name. Any other
                        // success result leaves them unset.
                        if (success.Item is RunSessionSuccessResult.TableResult tableResult)
                        {
                            var table = tableResult.Item.Table;
                            // The dataset is taken from the table's output.
                            successComputationState.Dataset = table.Output.Dataset;
                            successComputationState.AnalysisView = table.AnalysisView;
                            successComputationState.TableName = table.Name;
                        }
                        // The replaced id is recorded only on success, so a failed run leaves the
                        // earlier computation untouched.
                        computation.GetItem().ReplacedComputationId = options.ComputationToReplaceId;
                        computation.GetItem().State = successComputationState;
                        // Item2 is the warnings array collected from the model at the end of
                        // OperateComputation.
                        computation.GetItem().TotalWarnings = op.Result.Item2.Length;
                        computation.GetItem().Warnings = op.Result.Item2.Select(warning => new ComputationWarning()
                        {
                            Message = warning.Message,
                            Location = warning.Location.Description,
                            Timestamp = DateTime.Now
                        }).ToArray();
                        // The replaced computation is removed if it has completed, or is cancelled
                        // if it is still running.
                        if (!string.IsNullOrWhiteSpace(options.ComputationToReplaceId))
                            this.TryDismissCancel(options.ComputationToReplaceId);
                        break;
                    default:
                        // Reached for a session state that is neither Failure nor Success. It is
                        // logged and reported as a generic failure.
                        Loggers.Computations.Error("Unknown result for computation operation", op.Result.Item1);
                        ComputationItem computationItem1 = computation.GetItem();
                        FailedComputationState failedComputationState1 = new FailedComputationState();
                        failedComputationState1.Errors = new ComputationErrorInfo[1]
                        {
                            new ComputationErrorInfo()
                            {
                                Description = "Unknown error"
                            }
                        };
                        failedComputationState1.FinishTimestamp = DateTime.Now;
                        computationItem1.State = failedComputationState1;
                        break;
                }
            }
            // Every outcome, including faults and cancellation, ends with one update callback
            // carrying the final state.
            this._updatedHandler?.Invoke(computation.GetItem(), options.CausalityId);
        });
        return Task.FromResult<ComputationItem>(computation.GetItem());
    }

    /// <summary>
    /// Returns the final session state together with the warnings gathered from the model.
    /// Exceptions thrown here surface as a faulted task in StartProject's continuation.
    /// </summary>
    private async Task<(RunSessionState, Warning[])> OperateComputation(
      ComputationEntry computation,
      string         causalityId,
      ISharedMemoryShim sharedMemory)
    {
        // The start callback fires before the project is opened, so a missing file still produces
        // a start followed by a failed update.
        this._startedHandler?.Invoke(computation.GetItem(), causalityId);
        Project project = await OpenProject(computation.GetProjectPath());
        // Each factory receives the entry's linked token, so a cancellation reaches both the
        // connector load and the providers.
        DataConnectorCollection connectorCollection = await _operateDependencies.GetConnectorsProvider()
            .Invoke(computation.GetCancellationSource().Token);
        // Attaches the project to the item's event source before the session is built.
        computation.AttachProject(project);
        var model = new Model(project.StartModule);
        var createRunSessionCommand = CreateRunSessionCommandModule.createDefault(
            model,
            connectorCollection,
            _operateDependencies.GetTypesMapProvider().Invoke(computation.GetCancellationSource().Token),
            EngineClient.NewDesktop(new RunEnv(sharedMemory)),
            _operateDependencies.GetServerLinkProvider().Invoke(computation.GetCancellationSource().Token),
            _operateDependencies.GetMutableStateProvider().Invoke(computation.GetCancellationSource().Token),
            _operateDependencies.GetSslProvider().Invoke(computation.GetCancellationSource().Token),
            FSharpOption<IRunSessionInputContainerBuilder>.None);
        createRunSessionCommand.UploadedFiles = UploadRunSessionContext.Empty;
        var progressProviders = ProgressProviders.CreateDefault();
        // The Progress instance is created on a pool thread that has no synchronization context,
        // so each report is posted to the thread pool. Each report appends a status and raises the
        // update callback.
        progressProviders.OnStatusUpdated = FSharpOption<IProgress<RunSessionProgress<RunProjectStatusEventArgs>>>.Some(new Progress<RunSessionProgress<RunProjectStatusEventArgs>>(progress =>
        {
            computation.AppendStatus(progress);
            this._updatedHandler?.Invoke(computation.GetItem(), causalityId);
        }));
        var createRunSessionCommand1 = createRunSessionCommand;
        KeyValuePair<string, string>[] parameters = computation.GetStartOptions().Parameters;
        AssignedParameter[] assignedParameters;
        // Null parameters end up as an empty array. Otherwise each key/value pair becomes one
        // assigned parameter, in order.
        if (parameters == null)
            assignedParameters = null;
        else
            assignedParameters = parameters.Select(kvp => new AssignedParameter(kvp.Key, kvp.Value)).ToArray();
        createRunSessionCommand1.AssignedParameters = assignedParameters ?? Array.Empty<AssignedParameter>();
        createRunSessionCommand.ProgressProviders = progressProviders;
        // Requests a table-name result with no table named, which is the case StartProject's
        // continuation unpacks into dataset and view.
        createRunSessionCommand.ExpectedResult = RunSessionExpectedResult.NewTableName(FSharpOption<string>.None);
        var (runSession, _) = await RunSessionFactory.create(createRunSessionCommand);
        // Errors from creating the session are joined into one exception, and the continuation
        // turns it into a failed state.
        if (runSession.IsError)
            throw new Exception(string.Join(Environment.NewLine, runSession.ErrorValue.Select(x => x.Message)));
        RunSessionState runSessionState = await new RunSessionManager().RunAsync(runSession.ResultValue);
        return (runSessionState, ModelServices.CollectWarnings(model));
    }

    /// <summary>
    /// The work is synchronous, and the project is wrapped in an already completed task.
    /// </summary>
    private Task<Project> OpenProject(string path)
    {
        if (path == null)
        {
            throw new ArgumentNullException(nameof(path));
        }
        if (!File.Exists(path))
        {
            throw new FileNotFoundException("File not found: " + path);
        }

        var project = new Project();
        // The messages returned by ReadFile are only logged at verbose level and never fail the
        // open.
        var list = project.ReadFile(path, true);
        if (list?.Count > 0)
        {
            foreach (string newValue in list)
            {
                Loggers.Computations.Verbose("ERRORS/WARNINGS when deserializing project content: {Message}", newValue);
            }
        }
        return Task.FromResult(project);
    }

    /// <summary>
    /// Returns false only for an unknown id. It returns true both when it removes a finished entry
    /// and when it requests cancellation.
    /// </summary>
    public bool TryDismissCancel(string id)
    {
        if (!this._monitoredComputations.TryGetValue(id, out var computation))
            return false;
        ComputationStateBase computationStateBase = computation.GetItem().State;
        bool completed;
        if (computationStateBase == null)
        {
            completed = false;
        }
        else
        {
            // A null flag counts as not completed, so such an entry is cancelled rather than
            // removed.
            completed = computationStateBase.IsCompletedOrFailed.GetValueOrDefault();
        }
        if (completed)
        {
            // Only the caller whose remove succeeds disposes the token source and raises the end
            // callback, so two concurrent dismissals raise it once.
            if (this._monitoredComputations.TryRemove(id, out _))
            {
                computation.GetCancellationSource().Dispose();
                this._finishedHandler?.Invoke(computation.GetItem(), computation.GetStartOptions()?.CausalityId);
            }
        }
        else
            computation.Cancel();
        return true;
    }

    /// <summary>
    /// Yields the live item objects, which may still change while running tasks update them.
    /// </summary>
    public IEnumerable<ComputationItem> GetComputationsSnapshot() => this._monitoredComputations.Values.Select(x => x.GetItem());

    public bool TryGet(string id, out ComputationItem computation)
    {
        ComputationEntry computation1;
        if (this._monitoredComputations.TryGetValue(id, out computation1))
        {
            computation = computation1.GetItem();
            return true;
        }
        computation = null;
        return false;
    }

    public void AttachToMonitor(
      Action<ComputationItem, string> beginAction,
      Action<ComputationItem, string> updateAction,
      Action<ComputationItem, string> endAction,
       IDispatcher dispatcher,
      CancellationToken cancellationToken)
    {
        // Each handler reads the dispatcher field when it is invoked, not when it is created, so
        // assigning the field on the next lines is still in time.
        this._startedHandler = (c, cId) => this._userInterfaceDispatcher.BeginInvoke(new Action(() => beginAction(c, cId)));
        this._updatedHandler = (c, cId) => this._userInterfaceDispatcher.BeginInvoke(new Action(() => updateAction(c, cId)));
        this._finishedHandler = (c, cId) => this._userInterfaceDispatcher.BeginInvoke(new Action(() => endAction(c, cId)));
        // A null dispatcher is replaced by NoDispatcher.Instance.
        this._userInterfaceDispatcher = dispatcher ?? NoDispatcher.Instance;
        // This token is linked into the cancellation source of every computation started
        // afterwards.
        this._monitoredOperationCancellationToken = cancellationToken;
        this._monitoredOperation = true;
    }

    private void ThrowIfNotAttached()
    {
        if (!_monitoredOperation)
            throw new Exception("The instance is not attached as a monitor");
    }

    /// <summary>
    /// Set only by AttachToMonitor and checked by ThrowIfNotAttached.
    /// </summary>
    private bool _monitoredOperation;
    private IDispatcher _userInterfaceDispatcher;
    private readonly LocalComputationService.ServiceProviders _operateDependencies;
    /// <summary>
    /// The no-op defaults let the handlers be invoked before AttachToMonitor without effect.
    /// </summary>
    private ComputationEventHandler _startedHandler = (item, causalityId) => { };
    private ComputationEventHandler _updatedHandler = (item, causalityId) => { };
    private ComputationEventHandler _finishedHandler = (item, causalityId) => { };
    private CancellationToken _monitoredOperationCancellationToken = CancellationToken.None;
    private readonly ConcurrentDictionary<string, ComputationEntry> _monitoredComputations = new ConcurrentDictionary<string, ComputationEntry>();

    private delegate void ComputationEventHandler(ComputationItem item, string causalityId);

    /// <summary>
    /// Holds one computation's project path, options, cancellation source, the item shared with
    /// callers, and a short history of status messages.
    /// </summary>
    private sealed class ComputationEntry
    {
        private readonly string _projectPath;
        private readonly ComputationStartOptions _options;
        private readonly CancellationTokenSource _cancellationSource;
        private readonly ComputationItem _item;
        private readonly ConcurrentQueue<S> _statuses = new ConcurrentQueue<S>();

        public ComputationEntry(string projectPath, ComputationStartOptions options, CancellationTokenSource cancellationSource)
        {
            _projectPath = projectPath;
            _options = options;
            _cancellationSource = cancellationSource;
            var item = new ComputationItem()
            {
                EventSource = new ProjectFileEventSource() { ProjectPath = projectPath },
                State = new StartingComputationState()
            };
            // The "local-" prefix marks ids created here. The GUID keeps them distinct.
            item.ComputationId = $"local-{Guid.NewGuid()}";
            // The display name is the project file name without its directory or extension.
            item.DisplayName = Path.GetFileNameWithoutExtension(projectPath);
            _item = item;
        }

        public string GetProjectPath() => _projectPath;

        public ComputationStartOptions GetStartOptions() => _options;

        public CancellationTokenSource GetCancellationSource() => _cancellationSource;

        public string Id => GetItem().ComputationId;

        public ComputationItem GetItem() => _item;

        public void Cancel()
        {
            if (GetCancellationSource().IsCancellationRequested)
                return;
            GetCancellationSource().Cancel();
            // The state set here has no finish timestamp. The continuation later replaces it with
            // a timestamped cancelled state.
            GetItem().State = new CancelledComputationState();
        }

        public void AppendStatus(RunSessionProgress<RunProjectStatusEventArgs> progress)
        {
            // The status text has its newlines removed and is passed through StringUtil.Left with
            // 1000 before it is stored.
            string status = StringUtil.Left(StringUtil.RemoveNewLines(progress.ProgressValue.Status), 1000);
            // One entry is dropped only once the queue already holds more than 10. For example, at
            // 10 nothing is dropped and the queue grows to 11, and at 11 one is dropped and one is
            // added, which keeps it at 11.
            if (_statuses.Count > 10)
            {
                _statuses.TryDequeue(out _);
            }
            _statuses.Enqueue(new S() { Message = status, Timestamp = DateTime.Now });
            GetItem().StatusText = status;
            // Statuses receives a new array copy each time, so earlier snapshots held by callers
            // are not changed.
            GetItem().Statuses = _statuses.ToArray();
        }

        public void AttachProject(Project project)
        {
            // The constructor always sets a ProjectFileEventSource, so the project is attached
            // unless the event source has been replaced on the item.
            if (GetItem().EventSource is ProjectFileEventSource eventSource)
            {
                eventSource.Project = project;
            }
        }
    }

    /// <summary>
    /// Holds replaceable factories for the dependencies of a run session. Each factory is called
    /// with the computation's token when OperateComputation builds the session.
    /// </summary>
    public sealed class ServiceProviders
    {
        /// <summary>
        /// By default the connector factory returns a faulted collection whose message says
        /// connectors are unavailable.
        /// </summary>
        private DataConnectorsFactory _connectorsProvider = token => Task.FromResult<DataConnectorCollection>(new FaultedDataConnectorCollection("Data connectors are not available"));
        private DataTypesMapFactory _typesMapProvider = token => new DataTypesMap();
        private ServerLinkTypeFactory _serverLinkProvider = token => ServerLinkType.None;
        private MutableStateFactory _mutableStateProvider = token => DetachedMutableStateProvider.New();
        private SslValidatorFactory _sslProvider = token => SslManager.Instance;

        public DataConnectorsFactory GetConnectorsProvider() => _connectorsProvider;

        public void SetConnectorsProvider(DataConnectorsFactory provider) => _connectorsProvider = provider;

        public DataTypesMapFactory GetTypesMapProvider() => _typesMapProvider;

        public void SetTypesMapProvider(DataTypesMapFactory provider) => _typesMapProvider = provider;

        public ServerLinkTypeFactory GetServerLinkProvider() => _serverLinkProvider;

        public void SetServerLinkProvider(ServerLinkTypeFactory provider) => _serverLinkProvider = provider;

        public MutableStateFactory GetMutableStateProvider() => _mutableStateProvider;

        public void SetMutableStateProvider(MutableStateFactory provider) => _mutableStateProvider = provider;

        public SslValidatorFactory GetSslProvider() => _sslProvider;

        public void SetSslProvider(SslValidatorFactory provider) => _sslProvider = provider;

        /// <summary>
        /// Called once per StartProject, and the result is passed into the session's run
        /// environment.
        /// </summary>
        public ISharedMemoryShim GetSharedMemory() => SharedMemoryProvider.GetSharedMemory();

        public delegate ServerLinkType ServerLinkTypeFactory(CancellationToken token);

        public delegate Task<DataConnectorCollection> DataConnectorsFactory(CancellationToken token);

        public delegate DataTypesMap DataTypesMapFactory(CancellationToken token);

        public delegate ISslCertificateValidator SslValidatorFactory(CancellationToken token);

        public delegate MutableStateProviderBase MutableStateFactory(CancellationToken token);
    }
}

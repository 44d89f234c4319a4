/*
 * Supports views built on the engine. It cancels or refreshes server computations and formats
 * their timestamps and durations. It runs a module once through a run session and gathers the
 * dataset, errors and warnings into ValidationResults. It shows a progress or error window while
 * the data connector repository loads, and it provides an undoable module rename.
 * RunSessionCoordinator keeps its last command and session in fields. RepositoryProgressController
 * keeps everything in static fields shared by all callers, so the owner window and the block and
 * unblock actions should be set before LoadRepository runs.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.Network;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.Engine;
using Morph.Engine.RunSession;
using Morph.FSContracts;
using Views;

/// Functions around computations
internal static class ComputationFormatter
{
    /// <summary>
    /// Failures are not rethrown but shown in a dialog over owner. Because the busy cursor scope
    /// sits inside the try, it is disposed before the dialog appears.
    /// </summary>
    public static async Task CancelComputationAsync(string computationId, Window owner)
    {
        try
        {
            using (BusyCursorScope.Begin())
            {
                await ServerLinkHub.GetComputationMonitor().CancelOrDismissComputation(computationId, CancellationToken.None);
            }
        }
        catch (Exception ex)
        {
            ExceptionDialog.ShowException(ex, owner);
        }
    }

    /// <summary>
    /// Returns null after any failure, once the exception dialog has been shown, so callers must
    /// check for null before using the item.
    /// </summary>
    public static async Task<ComputationItem> UpdateComputationAsync(string computationId, Window owner)
    {
        try
        {
            using (BusyCursorScope.Begin())
            {
                return await ServerLinkHub.GetComputationMonitor().UpdateComputation(computationId, true, CancellationToken.None);
            }
        }
        catch (Exception ex)
        {
            ExceptionDialog.ShowException(ex, owner);
            return null;
        }
    }

    /// <summary>
    /// The text is built as prefix, resource text, short date, a space, short time, then suffix,
    /// using the current culture's short date and time formats.
    /// </summary>
    public static string FormatStartedLabel(ComputationItem computation, string prefix, string suffix)
    {
        return prefix + ResourceStrings.ResolveString(548497957) + computation.StartTimestamp.ToShortDateString() + " " + computation.StartTimestamp.ToShortTimeString() + suffix;
    }

    public static string FormatFinishedLabel(ComputationItem computation, string prefix, string suffix)
    {
        // A timestamp is added only when the state type carries a finish time and that value is
        // set; otherwise the result is just prefix plus suffix.
        if (computation.State is IComputationStateWithFinishTime state && state.FinishTimestamp.HasValue)
        {
            return prefix + ResourceStrings.ResolveString(548497957) + state.FinishTimestamp.Value.ToShortDateString() + " " + state.FinishTimestamp.Value.ToShortTimeString() + suffix;
        }
        return prefix + suffix;
    }

    public static string FormatDuration(double seconds)
    {
        // Example: 0.4 gives "< 1s", 42.6 gives "43s", 125 gives "2m 5s", 120 and 119.6 give "2m".
        // The seconds are rounded first, so 59.6 gives "1m", not "60s".
        if (seconds < 1d)
            return "< 1s";
        seconds = Math.Round(seconds);
        if (seconds < 60d)
            return $"{Math.Round(seconds)}s";
        // No unit is larger than minutes, so 3725 seconds gives 62 minutes and 5 seconds, shown as
        // "62m 5s". Since seconds is already whole here, the remainder needs no further rounding.
        double minutes = Math.Floor(seconds / 60d);
        double remSecs = Math.Round(seconds % 60d);
        if (remSecs != 0d)
            return $"{minutes}m {remSecs}s";
        return $"{minutes}m";
    }
}

/// Functions around processing Model to create CreateRunSessionCommand and then new RunSession
internal sealed class RunSessionCoordinator
{
    /// <summary>
    /// Created once per coordinator, so CancelAllRuns reaches every run started through this
    /// instance.
    /// </summary>
    private readonly RunSessionManager runSessionManager;
    /// <summary>
    /// Overwritten by each ExecuteRunAsync call, so these hold only the most recent session and
    /// command.
    /// </summary>
    private RunSession runSession;
    private CreateRunSessionCommand createRunSessionCommand;

    public RunSessionCoordinator()
    {
        runSessionManager = new RunSessionManager();
    }

    /// <summary>
    /// Returns null only when module is null. Otherwise it always returns a ValidationResults,
    /// because exceptions are caught and recorded as errors.
    /// </summary>
    public async Task<ValidationResults> ExecuteRunAsync(Module module, Table table, AssignedParameter[] parameters)
    {
        if (module == null)
            return null;

        var returnResult = new ValidationResults();
        try
        {
            // If the repository cannot supply connectors, a DataConnectorRepositoryError is
            // already recorded and no session is created.
            var dataConnectors = GetDataConnectors(returnResult);
            if (dataConnectors == null)
                return returnResult;

            // With no table, no result is expected. A table with a null or empty name gives
            // TableName None, and a named table gives Some(name).
            RunSessionExpectedResult expectedResult = table != null
                ? (string.IsNullOrEmpty(table.Name)
                    ? RunSessionExpectedResult.NewTableName(FSharpOption<string>.None)
                    : RunSessionExpectedResult.NewTableName(new FSharpOption<string>(table.Name)))
                : RunSessionExpectedResult.NoResult;

            // GetDataConnectors already returned a clone; cloning again gives the command its own
            // copy.
            createRunSessionCommand = GetCreateRunSessionCommand(new Model(module), dataConnectors.Clone(), parameters, expectedResult,
                DataConnectorRepositoryManager.GetMutableStateProvider(), SslManager.Instance);

            // Session creation runs on the thread pool. Its warnings are kept even when creation
            // fails.
            var (result, warnings) = await Task.Run(() => RunSessionFactory.create(createRunSessionCommand));
            if (ArrayHelpers.HasElements(warnings))
                returnResult.GetWarnings().AddRange(warnings);

            if (result.IsOk)
            {
                runSession = result.ResultValue;
                var state = await RunAsync(runSession);
                if (state is RunSessionState.Success success)
                {
                    // A success that is not a TableResult leaves the dataset unset, so only
                    // warnings come back.
                    if (success.Item is RunSessionSuccessResult.TableResult tableResult)
                    {
                        var resultTable = tableResult.Item.Table;
                        returnResult.SetDataset(resultTable.Output.Dataset);
                    }
                }
                else if (state is RunSessionState.Failure failure)
                {
                    // The failure errors are copied and reversed, so they are added in the
                    // opposite order to the failure's sequence.
                    var errorsRev = failure.Item.ToList();
                    errorsRev.Reverse();
                    returnResult.GetErrors().AddRange(errorsRev);
                }
            }
            else
            {
                returnResult.GetErrors().AddRange(result.ErrorValue);
            }

            // Model warnings are gathered from a new Model of the module whatever the run outcome,
            // but this is skipped if an exception is thrown earlier.
            var modelWarnings = ModelServices.CollectWarnings(new Model(module));
            if (!CollectionUtil.IsListNullOrEmpty(modelWarnings))
                returnResult.GetWarnings().AddRange(modelWarnings);
        }
        catch (Exception ex)
        {
            // Any exception becomes one Error, and the errors and warnings already added stay in
            // place.
            returnResult.GetErrors().Add(new Error(ex, null));
        }
        return returnResult;
    }

    private static DataConnectorCollection GetDataConnectors(ValidationResults results)
    {
        try
        {
            return DataConnectorRepositoryManager.GetDataConnectorCollection().Clone();
        }
        catch (Exception ex)
        {
            results.GetErrors().Add(new DataConnectorRepositoryError(ex.Message));
            return null;
        }
    }

    private async Task<RunSessionState> RunAsync(RunSession session)
    {
        return await runSessionManager.RunAsync(session);
    }

    public void CancelAllRuns()
    {
        // The manager is assigned in the constructor, so the null check never skips the call.
        runSessionManager?.CancelAll();
    }

    private CreateRunSessionCommand GetCreateRunSessionCommand(Model model, DataConnectorCollection dataConnectors, AssignedParameter[] parameters, RunSessionExpectedResult expectedResult,
        MutableStateProviderBase mutableStateProvider, ISslCertificateValidator sslValidator)
    {
        var createCommand = CreateRunSessionCommandModule.createDefault(model, dataConnectors, DataTypesMapStorage.GetDataTypesMap(),
            EngineClient.NewLauncher(new RunEnv(SharedMemoryProvider.GetSharedMemory())), ServerLinkManager.GetServerLinkType(),
            mutableStateProvider, sslValidator, FSharpOption<IRunSessionInputContainerBuilder>.None);
        // Every run uses no dataset cache and an empty upload context, and takes the caller's
        // parameters and expected result.
        createCommand.DatasetCacheMode = DatasetCacheMode.NoCache;
        createCommand.AssignedParameters = parameters;
        createCommand.ExpectedResult = expectedResult;
        createCommand.UploadedFiles = UploadRunSessionContext.Empty;
        return createCommand;
    }
}

// Waiting Window
internal static class RepositoryProgressController
{
    /// <summary>
    /// These statics are shared by all callers, and at most one progress window is tracked at a
    /// time in repositoryProgressWindow.
    /// </summary>
    private static Window host;
    private static Action blockInput;
    private static Action unblockInput;
    private static RepositoryProgressWindow repositoryProgressWindow;
    private static Action afterConnectAction;
    private static bool isErrorFatal;
    private static Window loadOwner;

    public static Window GetOwnerWindow()
    {
        return host;
    }

    public static void SetOwnerWindow(Window value)
    {
        host = value;
    }

    public static Action GetBlockInputAction()
    {
        return blockInput;
    }

    public static void SetBlockInputAction(Action value)
    {
        blockInput = value;
    }

    public static Action GetUnblockInputAction()
    {
        return unblockInput;
    }

    public static void SetUnblockInputAction(Action value)
    {
        unblockInput = value;
    }

    private static RepositoryProgressWindow GetRepositoryProgressWindow(Window owner)
    {
        if (owner == null)
            owner = GetOwnerWindow();
        // Input is blocked before the window exists and is unblocked only by its Closed handler,
        // so every window created here must be closed to restore input.
        BlockUI();
        repositoryProgressWindow = new RepositoryProgressWindow(owner);
        repositoryProgressWindow.ReconnectRequest += OnReconnectRequest;
        repositoryProgressWindow.Closed += OnProgressWindowClosed;
        return repositoryProgressWindow;
    }

    private static void ShowProgressWindow(Window owner)
    {
        // An open window is reused and switched to progress mode instead of opening a second
        // dialog.
        if (repositoryProgressWindow != null)
        {
            repositoryProgressWindow.ShowProgress();
            return;
        }
        repositoryProgressWindow = GetRepositoryProgressWindow(owner);
        repositoryProgressWindow.ShowProgressDialog();
    }

    private static void ShowErrorWindow(Exception ex, Window owner)
    {
        if (repositoryProgressWindow != null)
        {
            repositoryProgressWindow.ShowError(ex);
            return;
        }
        repositoryProgressWindow = GetRepositoryProgressWindow(owner);
        repositoryProgressWindow.ShowErrorDialog(ex);
    }

    /// <summary>
    /// Closing raises Closed, whose handler unblocks input and clears the field as well; clearing
    /// it here also covers the case where no window was open.
    /// </summary>
    private static void CloseErrorWindow()
    {
        repositoryProgressWindow?.Close();
        repositoryProgressWindow = null;
    }

    private static void BlockUI()
    {
        if (GetOwnerWindow() is BlockableWindow window)
            window.BlockInput();
        GetBlockInputAction()?.Invoke();
    }

    private static void UnblockUI()
    {
        if (GetOwnerWindow() is BlockableWindow window)
            window.UnblockInput();
        GetUnblockInputAction()?.Invoke();
    }

    /// <summary>
    /// The arguments are saved in statics so the load events and a reconnect can repeat the same
    /// load; each new call overwrites them.
    /// </summary>
    public static void LoadRepository(Action afterConnect, bool errorIsFatal, Window owner)
    {
        isErrorFatal = errorIsFatal;
        loadOwner = owner;
        afterConnectAction = afterConnect;
        if (DataConnectorRepositoryManager.IsLoading)
        {
            // hook up reload events
            DataConnectorRepositoryManager.Loaded += OnRepositoryLoaded;
            // Both events go to one handler because CompleteLoading tells the cases apart with
            // IsError and IsLoaded.
            DataConnectorRepositoryManager.Error += OnRepositoryLoaded;
            ShowProgressWindow(loadOwner);
            return;
        }
        // When loading is not in progress, this finishes at once. If the repository is neither in
        // error nor loaded, nothing happens and afterConnect is not run.
        CompleteLoading();
    }

    private static void OnRepositoryLoaded(object sender, EventArgs e)
    {
        DataConnectorRepositoryManager.Loaded -= OnRepositoryLoaded;
        DataConnectorRepositoryManager.Error -= OnRepositoryLoaded;
        CompleteLoading();
    }

    private static void CompleteLoading()
    {
        if (DataConnectorRepositoryManager.IsError)
        {
            // On a fatal error the window stays open showing the error so the user can ask to
            // reconnect. On a non-fatal error the window closes and the after-connect action still
            // runs.
            if (isErrorFatal)
            {
                ShowErrorWindow(new Exception(DataConnectorComboBox.MsgRetrievalError, DataConnectorRepositoryManager.Exception), loadOwner);
                return;
            }
            CloseErrorWindow();
            afterConnectAction?.Invoke();
            return;
        }
        if (DataConnectorRepositoryManager.IsLoaded)
        {
            CloseErrorWindow();
            afterConnectAction?.Invoke();
        }
    }

    private static async void OnReconnectRequest(object sender, EventArgs e)
    {
        // The server link is reconnected only when the server repository is used and the link has
        // failed. The repository then reconnects and the load repeats with the saved arguments.
        if (DataConnectorRepositoryManager.UseServerRepository && ServerLinkManager.GetConnectionState() == ConnectionState.Failed)
            await ServerLinkManager.ReconnectAsync(CancellationToken.None);
        DataConnectorRepositoryManager.Connect();
        LoadRepository(afterConnectAction, isErrorFatal, loadOwner);
    }

    /// <summary>
    /// Raised for every close, including CloseErrorWindow and a user close, so input is always
    /// unblocked when the window goes away.
    /// </summary>
    private static void OnProgressWindowClosed(object sender, EventArgs e)
    {
        UnblockUI();
        repositoryProgressWindow = null;
    }
}

/// <summary>
/// An undo entry for a module rename: Undo renames the module to appliedName and Restore renames it
/// to restoredName, both through the shared module bar.
/// </summary>
internal sealed class RenameModuleCommand : WorkAreaAction
{
    private readonly Module module;
    private readonly string appliedName = string.Empty;
    private readonly string restoredName = string.Empty;

    public RenameModuleCommand(Module module, string appliedName, string restoredName)
    {
        this.module = module;
        this.appliedName = appliedName;
        this.restoredName = restoredName;
    }

    public override void Undo()
    {
        WorkAreaAction.GetModuleBar().RenameModule(module, appliedName);
    }

    public override void Restore()
    {
        WorkAreaAction.GetModuleBar().RenameModule(module, restoredName);
    }

    public override string Description
    {
        get
        {
            // Joins two resource texts with both names to form the label shown for this action.
            return ResourceStrings.ResolveString(548434534) + appliedName + ResourceStrings.ResolveString(548434501) + restoredName;
        }
    }
}

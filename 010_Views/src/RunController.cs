using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.Network;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.Engine;
using Morph.Engine.RunSession;
using Morph.Errors;
using Morph.FSContracts;
using Morph.Run;
using Morph.Workflow;
using Morph.Workflow.WorkArea;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Error = Morph.CSContracts.Errors.Error;
using Warning = Morph.CSContracts.Errors.Warning;
using DiagnosticLog = Morph.Server.FSLogic.Models.DiagnosticLog;

/// <summary>
/// runs modules and actions and reports their progress to the workflow app control
/// </summary>
internal static class RunController
{
    /// <summary>
    /// initialize running flag - a module should be able to run only once at any time
    /// </summary>
    private static bool is_running = false;
    /// <summary>
    /// run session manager
    /// </summary>
    private static readonly RunSessionManager run_session_manager;
    /// <summary>
    /// run session
    /// </summary>
    private static RunSession run_session;
    /// <summary>
    /// command for creating the run session
    /// </summary>
    private static CreateRunSessionCommand create_run_session_command;
    /// <summary>
    /// current run status
    /// </summary>
    private static string current_status = string.Empty;
    /// <summary>
    /// current workflow app control instance
    /// </summary>
    private static WorkflowAppControl r_app_control;
    /// <summary>
    /// current work area control instance
    /// </summary>
    private static WorkAreaControl r_work_area;
    /// <summary>
    /// current diagnostic logger
    /// </summary>
    private static Morph.Server.FSLogic.Services.DiagnosticLogger r_logger;
    /// <summary>
    /// current run progress window instance
    /// </summary>
    private static RunProgressWindow progress_window;
    /// <summary>
    /// Replaced at the start of each module or up-to-action run and cancelled at the end of it. It
    /// is used only to stop the delayed progress window.
    /// </summary>
    private static CancellationTokenSource cts;
    /// <summary>
    /// raised when a run has finished
    /// </summary>
    private static event EventHandler state_changed;
    /// <summary>
    /// The Progress instances capture the synchronization context that is current when this static
    /// constructor runs, so the first use of the class should happen on the UI thread.
    /// </summary>
    static RunController()
    {
        // init singleton pattern
        run_session_manager = new RunSessionManager(
            RunSessionManagerMode.StandardThreadPool,
            FSharpOption<IProgress<WarningOccuredEventArgs>>.Some(
                new Progress<WarningOccuredEventArgs>(Handle_WarningOccured)
            ),
            FSharpOption<IProgress<SessionCountChangedEventArgs>>.Some(
                new Progress<SessionCountChangedEventArgs>(Handle_RunSessionCountChanged)
            )
        );
    }
    /// <summary>
    /// returns true if a run is in progress
    /// </summary>
    /// <returns>Returns true if a run is in progress</returns>
    public static bool IsRunning()
    {
        return is_running;
    }
    /// <summary>
    /// set running flag to true or false
    /// </summary>
    /// <param name="b">True or false as new running status</param>
    private static void SetRunning(bool b)
    {
        is_running = b;
    }
    /// <summary>
    /// internal handler for Warning events
    /// </summary>
    /// <param name="b">EventArgs instance as a value</param>
    private static void Handle_WarningOccured(WarningOccuredEventArgs b)
    {
    }
    /// <summary>
    /// internal handler for run session count changed events
    /// </summary>
    /// <param name="b">EventArgs instance as a value</param>
    private static void Handle_RunSessionCountChanged(SessionCountChangedEventArgs b)
    {
        // keep run progress bar visible if any session is running
        if (r_app_control != null)
        {
            // A count above zero shows the bar with that count. Zero hides it. Nothing changes
            // until an app control has been set.
            if (b.RunSessionCount > 0)
                r_app_control.ShowRunProgressBar(b.RunSessionCount);
            else
                r_app_control.HideRunProgressBar();
        }
    }
    public static WorkflowAppControl GetAppControl() { return r_app_control; }
    public static void SetAppControl(WorkflowAppControl b)
    {
        r_app_control = b;
        // The work area is taken from the app control only here, so replacing the control's work
        // area later needs another SetAppControl call.
        r_work_area = r_app_control?.WorkArea;
    }
    /// <summary>
    /// run only the given action of the current module
    /// </summary>
    /// <param name="arg">action to run</param>
    public static async void StartRunActionAsync(ActionBase arg)
    {
        try
        {
            // The action-only run never sets the running flag, the cursor or the progress window.
            // It awaits the run, so progress callbacks posted to this thread are handled while it
            // runs.
            Morph.CSContracts.Parameters.ParameterCollection cln_parameters = r_work_area.Module.Parameters.Clone();

            DataConnectorCollection data_connectors = GetDefaultDataConnectors();
            if (data_connectors == null)
                return;
            MutableStateProviderBase state_provider = GetMutableStateProvider();
            if (state_provider == null)
                return;

            // execute module in shared scope
            var result = await RunSessionFactory
                .create(
                    CreateOnlyActionRunSessionCommand(
                        new Model(r_work_area.Module, cln_parameters),
                        data_connectors,
                        state_provider, arg));

            // destructure tuple result
            (FSharpResult<RunSession, Error[]> v, Warning[] w) = result;

            // notify warnings (optional)
            Handle_WarningOccured2(null, w);

            // run session only if ok
            if (v.IsOk)
                await run_session_manager.RunAsync(v.ResultValue);
        }
        catch (OperationCanceledException)
        {
            // this is fine
        }
    }
    /// <summary>
    /// returns a copy of the data connectors, or null if the repository could not be read
    /// </summary>
    private static DataConnectorCollection GetDefaultDataConnectors()
    {
        try
        {
            return DataConnectorRepositoryManager.GetDataConnectorCollection().Clone();
        }
        catch (Exception ex)
        {
            // Runs inside the repository read, so a failure is reported through the project error
            // list and the errors dialog rather than thrown. The counters reset by the caller make
            // this the only error shown.
            r_work_area.Project.RunErrors = new Error[] { new DataConnectorRepositoryError(ResourceStrings.ResolveString(548418924) + ex.Message) };
            r_work_area.Project.ErrorCount++;
            r_app_control.ShowErrorsAndWarningsStatus(false);
            ErrorsDialog.ShowErrorsDialog(r_work_area.Project.RunErrors, null, false, false, r_work_area.Project, Morph.Global.TempPath, null, r_app_control.MainWindow);
            return null;
        }
    }
    /// <summary>
    /// returns the mutable state provider, or null if the repository could not be read
    /// </summary>
    private static MutableStateProviderBase GetMutableStateProvider()
    {
        try
        {
            return DataConnectorRepositoryManager.GetMutableStateProvider();
        }
        catch (Exception ex)
        {
            r_work_area.Project.RunErrors = new Error[] { new DataConnectorRepositoryError(ResourceStrings.ResolveString(548418924) + ex.Message) };
            r_work_area.Project.ErrorCount++;
            r_app_control.ShowErrorsAndWarningsStatus(false);
            ErrorsDialog.ShowErrorsDialog(r_work_area.Project.RunErrors, null, false, false, r_work_area.Project, Morph.Global.TempPath, null, r_app_control.MainWindow);
            return null;
        }
    }
    /// <summary>
    /// refresh the work area after a run
    /// </summary>
    private static void RefreshAfterRun()
    {
        r_work_area.UpdateActionOverlays();
        r_work_area.RefreshExtensions();
        if (!r_work_area.SideBar.IsActionPanelOpen() && !r_work_area.SideBar.IsDataPanelOpen() && !r_work_area.SideBar.IsHelpPanelOpen())
            r_work_area.SideBar.OpenActionPanel();
        r_work_area.AppControl.ToolWindowManager.RefreshToolWindows();
        r_work_area.AppControl.UpdateCommands();
    }
    /// <summary>
    /// restore the idle state after a run that was cancelled or failed
    /// </summary>
    private static void ResetAfterAbortedRun()
    {
        if (progress_window is not null && progress_window.IsVisible)
            progress_window.Close();
        progress_window = null;
        cts?.Cancel(false);
        System.Windows.Input.Mouse.OverrideCursor = null;
        r_app_control.Cursor = null;
        r_app_control.MainWindow.UnblockInput();
        SetRunning(false);
        OnStateChanged();
    }
    /// <summary>
    /// count warnings and notify about them
    /// </summary>
    /// <param name="b">action the warnings belong to, or null</param>
    /// <param name="d">warnings</param>
    private static void Handle_WarningOccured2(ActionBase b, Warning[] d)
    {
        if (!CollectionUtil.IsListNullOrEmpty(d))
        {
            r_work_area.Project.WarningCount += d.Length;
            r_app_control.ShowErrorsAndWarningsStatus(false);
            if (b != null)
                progress_window?.NotifyWarning(b, r_work_area.Project.WarningCount);
        }
    }
    /// <summary>
    /// open the progress window for a module run after a slight delay
    /// </summary>
    /// <param name="b">module</param>
    /// <param name="d">token</param>
    private static async void OpenProgressWindow(Morph.CSContracts.Module b, CancellationToken d)
    {
        // instantiate progress window
        progress_window = new RunProgressWindow(b, run_session, current_status);

        // reach for it...
        try
        {
            // await a slight delay
            await Task.Delay(3000, d);

            // valid?
            if (!b.AllActionsCalculated)
            {
                // show dialog
                _ = System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    progress_window?.ShowDialog()
                );
            }
            else
            {
                // set as null
                progress_window = null;
            }
        }
        catch (OperationCanceledException)
        {
            // set as null
            progress_window = null;
        }
    }
    /// <summary>
    /// open the progress window for an action run after a slight delay
    /// </summary>
    /// <param name="d">action</param>
    /// <param name="t">token</param>
    private static async void OpenProgressWindow(ActionBase d, CancellationToken t)
    {
        // instantiate progress window
        progress_window = new RunProgressWindow(d, run_session, current_status);

        // reach for it...
        try
        {
            // await a slight delay
            await Task.Delay(3000, t);

            // valid?
            if (!d.IsOutputValid && progress_window != null)
            {
                // show dialog
                _ = System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    progress_window?.ShowDialog()
                );
            }
            else
            {
                // set as null
                progress_window = null;
            }
        }
        catch (OperationCanceledException)
        {
            // set as null
            progress_window = null;
        }
    }
    private static void Handle_ActionStarted(RunSessionProgress<RunActionEventArgs> b)
    {
        ActionBase action = b.ProgressValue.Action;
        // Events for actions of other modules are ignored, so counters and the window track only
        // the module in the work area.
        if (action.Module == r_work_area.Module)
        {
            r_logger?.BeginAction(DateTime.Now, action);
            progress_window?.NotifyActionStatusChanged(action, ActionStatus.Running);
        }
    }
    private static void Handle_ActionCompleted(RunSessionProgress<RunActionCompletedEventArgs> b)
    {
        ActionBase action = b.ProgressValue.Action;
        if (action.Module == r_work_area.Module)
        {
            r_logger?.EndAction(DateTime.Now, action);
            Handle_WarningOccured2(action, action.RunWarnings);
            // This pairs with UpdateUncalculatedActionCounter at the start of the run; each
            // completed action lowers the count by one.
            r_work_area.Project.UncalculatedActionCount--;
            progress_window?.NotifyActionStatusChanged(action, ActionStatus.Completed);
            r_app_control.ShowUncalculatedActionStatus(false);
            r_work_area.UpdateActionAfterCalculation(action, true, true);
            r_work_area.AppControl.UpdateCommands();
            if (action == r_work_area.ActiveAction)
                r_work_area.UpdateSuggestions();
        }
    }
    private static void Handle_ActionFailed(RunSessionProgress<RunActionEventArgs> b)
    {
        ActionBase action = b.ProgressValue.Action;
        if (action.Module == r_work_area.Module)
        {
            r_logger?.FailedAction(DateTime.Now, action);
            r_work_area.Project.ErrorCount++;
            progress_window?.NotifyActionStatusChanged(action, ActionStatus.Failed);
            r_app_control.ShowErrorsAndWarningsStatus(false);
            r_work_area.UpdateActionAfterCalculation(action, true, true);
        }
    }
    private static void Handle_BreakpointReached(RunSessionProgress<BreakpointEventArgs> b)
    {
        ActionBase action = b.ProgressValue.Action;
        if (action.Module == r_work_area.Module)
        {
            // Navigation happens only during runs that set the running flag; auto-run and
            // action-only runs just refresh the action.
            if (IsRunning())
                r_work_area.NavigateToAction(action);
            r_work_area.UpdateActionAfterCalculation(action, true, true);
        }
    }
    private static void Handle_StatusUpdated(RunSessionProgress<RunProjectStatusEventArgs> b)
    {
        // The status is stored as well as forwarded, so a progress window created later starts
        // with the latest text.
        current_status = b.ProgressValue.Status;
        progress_window?.NotifyStatusChanged(current_status);
    }
    /// <summary>
    /// run the module asynchronously
    /// </summary>
    /// <param name="d">module</param>
    /// <param name="octm">true to invalidate all actions before the run</param>
    public static async void RunModuleAsync(
        Morph.CSContracts.Module d,
        bool octm)
    {
        try
        {
            // Any pending session creation and every running session are cancelled before the
            // running flag is checked, so a new module run always stops earlier sessions, even
            // when it then returns early.
            CancelRuns();

            // nothing to run...
            if (CollectionUtil.IsListNullOrEmpty(d.Tables))
                return;

            // in case we're running
            if (IsRunning())
            {
                Loggers.App.Warning("run flag toggled, ending.You know...just in case...");
                return;
            }

            // Counters are reset before the repository reads. A read failure then leaves
            // ErrorCount at exactly 1 for the error dialog shown by GetDefaultDataConnectors or
            // GetMutableStateProvider.
            r_work_area.Project.ClearRuntimeEventCounters();
            r_work_area.Project.UpdateUncalculatedActionCounter(d);
            r_work_area.ClearSuggestions();

            // A null return means the failure has already been reported to the user, so the run
            // only stops here. Sleep prevention and the wait cursor have not been set up yet, so
            // there is nothing to undo.
            DataConnectorCollection data_connectors = GetDefaultDataConnectors();
            if (data_connectors == null)
                return;
            MutableStateProviderBase state_provider = GetMutableStateProvider();
            if (state_provider == null)
                return;

            // prevent sleep for the duration of a move operation
            OperatingSystemUtil.PreventSleep();

            // unhandled exceptions? we'll catch it and notify about them
            Error[] unhandled_exceptions = Array.Empty<Error>();
            // set running flag to prohibit dangerous multiple editing operations
            SetRunning(true);

            // show workarea in wait-flavour
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            // set wait-flavour for window
            r_app_control.Cursor = System.Windows.Input.Cursors.Wait;
            r_app_control.MainWindow.BlockInput();

            // The parameters come from the work area's module, not from d, so they match d only
            // when d is the module shown in the work area. The clone keeps edits made during the
            // run out of the session.
            Morph.CSContracts.Parameters.ParameterCollection cln_parameters = r_work_area.Module.Parameters.Clone();
            Model model1 = new Model(d, cln_parameters);
            // When octm is true, all actions are invalidated before warnings are collected and the
            // session is created, so the engine sees every action as needing calculation.
            if (octm)
            {
                // invalidate all action since they might have been left behind in a weird state
                // from previous runs that were terminated abnormally
                Morph.Engine.ModelServices.InvalidateAllActions(d);

                // refresh without loosing status
                if (r_work_area.ExtensionsMode)
                    r_work_area.RefreshExtensions();
                else
                    r_work_area.RefreshTableControlsWithInvalidData();

                // path overlays need to be hidden as well
                r_work_area.UpdateActionOverlays();
            }
            // Model warnings are collected before the session exists. The session's own warnings
            // are appended later and both are counted in one call.
            Warning[] warnings = Morph.Engine.ModelServices.CollectWarnings(model1);
            create_run_session_command = CreateRunSessionCommand(model1, data_connectors, state_provider);
            // A fresh source is created for each run. Only the progress window delay observes it,
            // and it is cancelled after the run.
            cts = new CancellationTokenSource();
            current_status = ResourceStrings.ResolveString(548419035);

            // execute module in shared scope
            var result1 = await RunSessionFactory.create(create_run_session_command);

            // destructure tuple result
            (FSharpResult<RunSession, Error[]> v,
                Warning[] w) = result1;

            // append the warnings of the session
            warnings = [.. warnings, .. w];

            // notify warnings (optional)
            Handle_WarningOccured2(null, warnings);

            // run session only if ok
            if (v.IsOk)
            {
                // get running copy
                run_session = v.ResultValue;
                // Started without await so the 3000 ms delay runs alongside the session; runs that
                // finish within the delay never show the window, because the token is cancelled
                // after the run and the delay then throws.
                OpenProgressWindow(d, cts.Token);

                // in any of the success scenarios we have a trace log file to display
                if (Morph.Global.Configuration.Preferences.WriteInfoLogEntries())
                {
                    // An empty path leaves r_logger unset, since the logger of an earlier run is
                    // cleared when that run ends.
                    var trace_log_path = r_work_area.Project.GetTraceLogFilePath();
                    if (!string.IsNullOrEmpty(trace_log_path))
                        r_logger = new Morph.Server.FSLogic.Services.DiagnosticLogger(DiagnosticLog.NewFlushInfoFileInReplaceMode(trace_log_path));
                }

                // The engine callbacks and the delayed progress window both fire while this await
                // is pending, so progress_window, run_session and current_status must already be
                // set here.
                RunSessionState state;
                try
                {
                    state = await run_session_manager.RunAsync(run_session);
                }
                finally
                {
                    // dispose diagnostic logger (stops file writer thread and flushes)
                    r_logger?.Dispose();
                    r_logger = null;
                }

                // Session failures are only logged after the UI is restored. The errors dialog
                // that follows relies on ErrorCount, which the action-failed handler raises.
                if (state is RunSessionState.Failure failure)
                    unhandled_exceptions = failure.Item;
            }
            else
            {
                // get the errors
                if (v.IsError)
                    unhandled_exceptions = v.ErrorValue;
            }

            // The UI is restored here on the normal path; the catch blocks restore it when the
            // run is cancelled or fails.
            RefreshAfterRun();

            // The window may still be null if the delay has not elapsed. Closing it here ends the
            // ShowDialog loop that OpenProgressWindow started through the dispatcher.
            if (progress_window is not null)
                if (progress_window.IsVisible)
                    progress_window.Close();
            // Cleared before the token is cancelled, so a pending OpenProgressWindow that still
            // checks progress_window finds nothing to show.
            progress_window = null;

            // cts? kill it...
            cts?.Cancel(false);

            // show workarea in idle-flavour
            r_app_control.Cursor = null;
            r_app_control.MainWindow.UnblockInput();
            System.Windows.Input.Mouse.OverrideCursor = null;

            // unset running flag
            SetRunning(false);

            // show app status panel
            r_app_control.ShowStatus(false);
            // OnStateChanged fires after SetRunning(false), so subscribers see IsRunning() as
            // false.
            r_app_control.ShowErrorsAndWarningsStatus(true);
            OnStateChanged();

            // unhandled exceptions
            if (!CollectionUtil.IsListNullOrEmpty(unhandled_exceptions))
                LogHelpers.LogErrors(unhandled_exceptions);

            // This uses the project counters, which include warnings from CollectWarnings and from
            // every completed action.
            if (r_work_area.Project.ErrorCount > 0 || r_work_area.Project.WarningCount > 0)
                ErrorsDialog.ShowErrorsDialog(d, false, true, r_work_area.Project, Morph.Global.TempPath, null, r_app_control.MainWindow);
        }
        catch (OperationCanceledException)
        {
            // this is fine
            ResetAfterAbortedRun();
        }
        catch (Exception ex)
        {
            // This is reached for failures that happen after SetRunning(true) but before the
            // cleanup above runs.
            Loggers.App.Error(ex, ResourceStrings.ResolveString(548419018));
            System.Windows.Input.Mouse.OverrideCursor = null;
            r_app_control.Cursor = null;
            ResetAfterAbortedRun();
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548419065) + ex.Message, r_app_control.MainWindow);
        }
        finally
        {
            // cleanup
            OperatingSystemUtil.AllowSleep();
        }
    }
    /// <summary>
    /// run the selected action asynchronously, including the actions it depends on
    /// </summary>
    /// <param name="d">selected action</param>
    public static async void RunSingleActionAsync(ActionBase d)
    {
        try
        {
            // Unlike RunModuleAsync, there is no check for tables here.
            CancelRuns();

            // not at the same time...
            if (IsRunning())
            {
                Loggers.App.Warning("We might already be running. End...runner!");
                return;
            }

            // The session runs the action's own module, but the parameters are cloned from the
            // work area's module.
            Morph.CSContracts.Module module = d.Module;
            r_work_area.Project.ClearRuntimeEventCounters();
            r_work_area.Project.UpdateUncalculatedActionCounter(module);
            r_work_area.ClearSuggestions();

            DataConnectorCollection data_connectors = GetDefaultDataConnectors();
            if (data_connectors == null)
                return;
            MutableStateProviderBase state_provider = GetMutableStateProvider();
            if (state_provider == null)
                return;

            // prevent sleep for the duration of a move operation
            OperatingSystemUtil.PreventSleep();

            // unhandled exceptions? we'll catch it and notify about them
            Error[] unhandled_exceptions = Array.Empty<Error>();
            // set running flag to prohibit dangerous multiple editing operations
            SetRunning(true);

            // show workarea in wait-flavour
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            // set wait-flavour for window
            r_app_control.Cursor = System.Windows.Input.Cursors.Wait;
            r_app_control.MainWindow.BlockInput();

            cts = new CancellationTokenSource();
            current_status = ResourceStrings.ResolveString(548419035);

            Morph.CSContracts.Parameters.ParameterCollection cln_parameters = r_work_area.Module.Parameters.Clone();
            Model model1 = new Model(module, cln_parameters);
            Warning[] warnings = Morph.Engine.ModelServices.CollectWarnings(model1);
            create_run_session_command = CreateUpToActionRunSessionCommand(model1, data_connectors, state_provider, d);

            // execute module in shared scope
            var result1 = await RunSessionFactory.create(create_run_session_command);

            // destructure tuple result
            (FSharpResult<RunSession, Error[]> v,
                Warning[] w) = result1;

            // append the warnings of the session
            warnings = [.. warnings, .. w];

            // notify warnings (optional)
            Handle_WarningOccured2(null, warnings);

            // run session only if ok
            if (v.IsOk)
            {
                // get running copy
                run_session = v.ResultValue;
                // Uses the action overload, so the delayed window is skipped when the selected
                // action already has valid output after the delay.
                OpenProgressWindow(d, cts.Token);

                RunSessionState state = await run_session_manager.RunAsync(run_session);

                if (state is RunSessionState.Failure failure)
                    unhandled_exceptions = failure.Item;
            }
            else
            {
                // get the errors
                if (v.IsError)
                    unhandled_exceptions = v.ErrorValue;
            }

            RefreshAfterRun();

            if (progress_window is not null)
                if (progress_window.IsVisible)
                    progress_window.Close();
            progress_window = null;

            // cts? kill it...
            cts?.Cancel(false);

            // show workarea in idle-flavour
            r_app_control.Cursor = null;
            r_app_control.MainWindow.UnblockInput();
            System.Windows.Input.Mouse.OverrideCursor = null;

            // unset running flag
            SetRunning(false);

            // show app status panel
            r_app_control.ShowStatus(false);
            r_app_control.ShowErrorsAndWarningsStatus(true);

            // Only the warnings tagged with this session's ID go to the dialog. Model-wide
            // warnings counted earlier in WarningCount do not open the dialog by themselves in
            // this path.
            Warning[] session_warnings = Morph.Engine.ModelServices.CollectWarningsBySession(model1, run_session?.ID.ToString());
            bool has_warnings = session_warnings != null && session_warnings.Length != 0;
            OnStateChanged();

            // unhandled exceptions
            if (!CollectionUtil.IsListNullOrEmpty(unhandled_exceptions))
                LogHelpers.LogErrors(unhandled_exceptions);

            // The non-short-circuit | evaluates both operands. Since both are plain bools, the
            // result is the same as with ||.
            if (r_work_area.Project.ErrorCount > 0 | has_warnings)
                ErrorsDialog.ShowErrorsDialog(Morph.Engine.ModelServices.CollectErrors(model1), session_warnings, false, true, r_work_area.Project, Morph.Global.TempPath, null, r_app_control.MainWindow);
        }
        catch (OperationCanceledException)
        {
            ResetAfterAbortedRun();
        }
        catch (Exception ex)
        {
            Loggers.App.Error(ex, ResourceStrings.ResolveString(548419018));
            System.Windows.Input.Mouse.OverrideCursor = null;
            r_app_control.Cursor = null;
            ResetAfterAbortedRun();
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548419065) + ex.Message, r_app_control.MainWindow);
        }
        finally
        {
            // cleanup
            OperatingSystemUtil.AllowSleep();
        }
    }
    /// <summary>
    /// run all actions of the current module once the repository is loaded
    /// </summary>
    public static void RunOnMainWindowThread()
    {
        // RunAllActions is passed as the callback, so it runs only once the repository load has
        // completed.
        RepositoryProgressController.LoadRepository(RunAllActions, false, r_app_control.MainWindow);
    }
    /// <summary>
    /// run all actions of the current module in auto-run mode
    /// </summary>
    private static async void RunAllActions()
    {
        // Unlike the other run paths, this one sets no running flag, no wait cursor and no input
        // block, and does not prevent sleep. Edits stay possible while the auto-run is going on.
        CancelRuns();
        try
        {
            Morph.CSContracts.Module module = r_app_control.Module;

            // nothing to run...
            if (CollectionUtil.IsListNullOrEmpty(module.Tables))
                return;

            r_work_area.Project.ClearRuntimeEventCounters();
            r_work_area.Project.UpdateUncalculatedActionCounter(module);
            r_work_area.ClearSuggestions();

            DataConnectorCollection data_connectors = GetDefaultDataConnectors();
            if (data_connectors == null)
                return;
            MutableStateProviderBase state_provider = GetMutableStateProvider();
            if (state_provider == null)
                return;

            r_app_control.ShowErrorsAndWarningsStatus(false);
            r_app_control.ShowUncalculatedActionStatus(false);

            Morph.CSContracts.Parameters.ParameterCollection cln_parameters = r_work_area.Module.Parameters.Clone();
            Model model1 = new Model(module, cln_parameters);
            Warning[] warnings = Morph.Engine.ModelServices.CollectWarnings(model1);
            create_run_session_command = CreateAutoRunSessionCommand(model1, data_connectors, state_provider);

            // execute module in shared scope
            var result1 = await RunSessionFactory.create(create_run_session_command);

            // destructure tuple result
            (FSharpResult<RunSession, Error[]> v,
                Warning[] w) = result1;

            // append the warnings of the session
            warnings = [.. warnings, .. w];

            // notify warnings (optional)
            Handle_WarningOccured2(null, warnings);

            // run session only if ok
            if (v.IsOk)
            {
                run_session = v.ResultValue;
                // Failure states are ignored here; errors reach the user only through the
                // action-failed handler's counters.
                await run_session_manager.RunAsync(run_session);
            }

            RefreshAfterRun();
            r_app_control.ShowStatus(false);
            r_app_control.ShowErrorsAndWarningsStatus(true);
            OnStateChanged();
        }
        catch (OperationCanceledException)
        {
            // this is fine
        }
    }
    /// <summary>
    /// cancel the pending session creation and all running sessions
    /// </summary>
    public static void CancelRuns()
    {
        // The command field holds the most recent command, which may be from a run that has
        // already finished. Cancelling it is expected to have no effect once the session exists.
        create_run_session_command?.Cancel();
        run_session_manager.CancelAll();
    }
    /// <summary>
    /// returns true if any run session is active
    /// </summary>
    public static bool HasActiveSessions()
    {
        // The count includes sessions started by every run path here, including action-only runs.
        return run_session_manager.ActiveSessionsCount > 0;
    }
    private static CreateRunSessionCommand CreateDefaultCommand(Model model, DataConnectorCollection data_connectors, MutableStateProviderBase state_provider)
    {
        return CreateRunSessionCommandModule.createDefault(
            model,
            data_connectors,
            Morph.Global.DataTypesMap,
            EngineClient.NewDesktop(new RunEnv(SharedMemoryProvider.GetSharedMemory())),
            ServerLinkManager.GetServerLinkType(),
            state_provider,
            SslManager.Instance,
            FSharpOption<IRunSessionInputContainerBuilder>.None);
    }
    private static CreateRunSessionCommand CreateRunSessionCommand(Model model, DataConnectorCollection data_connectors, MutableStateProviderBase state_provider)
    {
        CreateRunSessionCommand command = CreateDefaultCommand(model, data_connectors, state_provider);
        ProgressProviders providers = ProgressProviders.CreateDefault();
        providers.OnStatusUpdated = FSharpOption<IProgress<RunSessionProgress<RunProjectStatusEventArgs>>>.Some(new Progress<RunSessionProgress<RunProjectStatusEventArgs>>(Handle_StatusUpdated));
        providers.OnActionCompleted = FSharpOption<IProgress<RunSessionProgress<RunActionCompletedEventArgs>>>.Some(new Progress<RunSessionProgress<RunActionCompletedEventArgs>>(Handle_ActionCompleted));
        providers.OnActionStarted = FSharpOption<IProgress<RunSessionProgress<RunActionEventArgs>>>.Some(new Progress<RunSessionProgress<RunActionEventArgs>>(Handle_ActionStarted));
        providers.OnActionFailed = FSharpOption<IProgress<RunSessionProgress<RunActionEventArgs>>>.Some(new Progress<RunSessionProgress<RunActionEventArgs>>(Handle_ActionFailed));
        providers.OnBreakpointReached = FSharpOption<IProgress<RunSessionProgress<BreakpointEventArgs>>>.Some(new Progress<RunSessionProgress<BreakpointEventArgs>>(Handle_BreakpointReached));
        // Uploaded files are attached before the providers are assigned. The order does not
        // matter, since both only set properties on the command.
        AttachUploadedFiles(command, model);
        command.ProgressProviders = providers;
        return command;
    }
    private static CreateRunSessionCommand CreateAutoRunSessionCommand(Model model, DataConnectorCollection data_connectors, MutableStateProviderBase state_provider)
    {
        CreateRunSessionCommand command = CreateDefaultCommand(model, data_connectors, state_provider);
        // Auto-run has no status or action-started handlers, so the progress window and diagnostic
        // logger are never updated from it.
        command.ExecutionMode = ExecutionMode.AutoRun;
        ProgressProviders providers = ProgressProviders.CreateDefault();
        providers.OnActionCompleted = FSharpOption<IProgress<RunSessionProgress<RunActionCompletedEventArgs>>>.Some(new Progress<RunSessionProgress<RunActionCompletedEventArgs>>(Handle_ActionCompleted));
        providers.OnActionFailed = FSharpOption<IProgress<RunSessionProgress<RunActionEventArgs>>>.Some(new Progress<RunSessionProgress<RunActionEventArgs>>(Handle_ActionFailed));
        providers.OnBreakpointReached = FSharpOption<IProgress<RunSessionProgress<BreakpointEventArgs>>>.Some(new Progress<RunSessionProgress<BreakpointEventArgs>>(Handle_BreakpointReached));
        command.ProgressProviders = providers;
        AttachUploadedFiles(command, model);
        return command;
    }
    private static CreateRunSessionCommand CreateOnlyActionRunSessionCommand(Model model, DataConnectorCollection data_connectors, MutableStateProviderBase state_provider, ActionBase action)
    {
        CreateRunSessionCommand command = CreateDefaultCommand(model, data_connectors, state_provider);
        command.Mode = RunSessionMode.NewOnlyAction(action);
        ProgressProviders providers = ProgressProviders.CreateDefault();
        providers.OnActionCompleted = FSharpOption<IProgress<RunSessionProgress<RunActionCompletedEventArgs>>>.Some(new Progress<RunSessionProgress<RunActionCompletedEventArgs>>(Handle_ActionCompleted));
        providers.OnActionFailed = FSharpOption<IProgress<RunSessionProgress<RunActionEventArgs>>>.Some(new Progress<RunSessionProgress<RunActionEventArgs>>(Handle_ActionFailed));
        providers.OnBreakpointReached = FSharpOption<IProgress<RunSessionProgress<BreakpointEventArgs>>>.Some(new Progress<RunSessionProgress<BreakpointEventArgs>>(Handle_BreakpointReached));
        command.ProgressProviders = providers;
        AttachUploadedFiles(command, model);
        return command;
    }
    private static CreateRunSessionCommand CreateUpToActionRunSessionCommand(Model model, DataConnectorCollection data_connectors, MutableStateProviderBase state_provider, ActionBase action)
    {
        CreateRunSessionCommand command = CreateDefaultCommand(model, data_connectors, state_provider);
        command.Mode = RunSessionMode.NewUpToAction(action);
        ProgressProviders providers = ProgressProviders.CreateDefault();
        providers.OnStatusUpdated = FSharpOption<IProgress<RunSessionProgress<RunProjectStatusEventArgs>>>.Some(new Progress<RunSessionProgress<RunProjectStatusEventArgs>>(Handle_StatusUpdated));
        providers.OnActionCompleted = FSharpOption<IProgress<RunSessionProgress<RunActionCompletedEventArgs>>>.Some(new Progress<RunSessionProgress<RunActionCompletedEventArgs>>(Handle_ActionCompleted));
        providers.OnActionStarted = FSharpOption<IProgress<RunSessionProgress<RunActionEventArgs>>>.Some(new Progress<RunSessionProgress<RunActionEventArgs>>(Handle_ActionStarted));
        providers.OnActionFailed = FSharpOption<IProgress<RunSessionProgress<RunActionEventArgs>>>.Some(new Progress<RunSessionProgress<RunActionEventArgs>>(Handle_ActionFailed));
        providers.OnBreakpointReached = FSharpOption<IProgress<RunSessionProgress<BreakpointEventArgs>>>.Some(new Progress<RunSessionProgress<BreakpointEventArgs>>(Handle_BreakpointReached));
        AttachUploadedFiles(command, model);
        command.ProgressProviders = providers;
        return command;
    }
    /// <summary>
    /// pass the files of all file upload parameters to the run session
    /// </summary>
    private static void AttachUploadedFiles(CreateRunSessionCommand command, Model model)
    {
        List<UploadFilesDescriptor> descriptors = new List<UploadFilesDescriptor>();
        IEnumerable<FileUploadsParameter> parameters = model.Parameters.OfType<FileUploadsParameter>();
        // With no file-upload parameters, the command gets the shared empty context instead of a
        // context holding an empty array.
        if (CollectionUtil.IsEnumerableNullOrEmpty(parameters))
        {
            command.UploadedFiles = UploadRunSessionContext.Empty;
            return;
        }
        foreach (FileUploadsParameter parameter in parameters)
            descriptors.Add(new UploadFilesDescriptor(parameter.Name, parameter.Files.ToArray()));
        command.UploadedFiles = new UploadRunSessionContext(descriptors.ToArray());
    }
    public static void AddStateChangedHandler(EventHandler b)
    {
        state_changed += b;
    }
    public static void RemoveStateChangedHandler(EventHandler b)
    {
        state_changed -= b;
    }
    private static void OnStateChanged()
    {
        // The sender is null because the class is static; handlers must not rely on the sender.
        state_changed?.Invoke(null, EventArgs.Empty);
    }
}

/*
 * Checks a web endpoint for release information and, depending on the update mode in the settings,
 * opens an update window. CheckForUpdates runs at most once per calendar day and does nothing in
 * manual mode; it fetches the version text on a BackgroundWorker, and ProcessVersionResponse
 * parses it when the worker completes. ShowCheckUpdates fetches the text synchronously and shows
 * the window, or focuses one that is already open. Both paths record today as the last check, call
 * OnCheckFinished and pass exceptions to OnError.
 */
using System;
using System.ComponentModel;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Update;
using Morph.Wpf.Common;
using Serilog;

/// <summary>
/// Checks the web for application updates
/// </summary>
internal abstract class UpdateCheckerBase
{
    private BackgroundWorker? bgWorker;
    protected abstract string GetVersionUrlPrefix();
    protected abstract UpdateSettings GetSettings();
    protected abstract void OnCheckFinished();
    protected abstract Window GetOwnerWindow();
    protected abstract Action GetAutoUpdate();

    protected virtual void OnError(Exception ex) { return; }
    protected virtual void OnBeforeCheck() { return; }

    public void CheckForUpdates()
    {
        try
        {
            // Only the date is compared. A check made earlier today returns at once, but the
            // finally block still runs, so today is stored again and OnCheckFinished is still
            // called.
            if (GetSettings().GetLastChecked() != null && GetSettings().GetLastChecked()!.Value.Date == DateTime.Now.Date)
                return;


            // Manual mode also returns through the finally block, which records today as checked.
            if (GetSettings().GetMode() == UpdateMode.Manual)
                return;


            OnBeforeCheck();
            // This only starts the worker, so the finally block, and with it OnCheckFinished, runs
            // before the response arrives.
            checkBgUpdates();
        }
        catch (Exception ex)
        {
            OnError(ex);
        }
        finally
        {
            GetSettings().SetLastChecked(DateTime.Now.Date);
            OnCheckFinished();
        }
    }


    private void checkBgUpdates()
    {
        bgWorker = new BackgroundWorker { WorkerReportsProgress = false, WorkerSupportsCancellation = false };
        bgWorker.DoWork += bgWorker_UpdateCheckDoWork;
        bgWorker.RunWorkerCompleted +=
            (s, e) =>
            {
                // Result stays null when the DoWork handler caught an exception, and then nothing
                // is processed.
                if (e.Result != null)
                    ProcessVersionResponse(e.Result.ToString());
            };

        bgWorker.RunWorkerAsync();
    }

    /// <summary>
    /// The background worker.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void bgWorker_UpdateCheckDoWork(object? sender, DoWorkEventArgs e)
    {
        try
        {
            e.Result = HelperUtil.GetWebString(GetVersionUrlPrefix() + AppUtil.GetApplicationVersionStringShort());
        }
        catch (Exception ex)
        {
            // This runs on the worker thread, not on the thread that called CheckForUpdates.
            OnError(ex);
        }
    }


    /// <summary>
    /// Display the update form depending on user preferences and version info
    /// </summary>
    /// <param name="infoString"></param>
    protected virtual void ProcessVersionResponse(string infoString)
    {
        ReleaseInfo? info = null;
        bool show = false;

        try
        {
            PlatformCatalog giteaInfoParser = new PlatformCatalog(infoString);
            info = giteaInfoParser.FindByArchitecture();

            // Each mode uses its own version comparison (the bug-fix mode down to the build). Any other mode leaves show false.
            if (GetSettings().GetMode() == UpdateMode.AutoBugFixes)
                show = info.IsOlderThanApp();
            else if (GetSettings().GetMode() == UpdateMode.AutoNewVersions)
                show = info.IsNewerThanApp();

            // A version whose string equals the value kept in the settings is not shown, even when
            // the mode comparison says it should be.
            if (show && info.ToVersionString() == GetSettings().GetValue())
                show = false;
        }
        catch (Exception ex)
        {
            OnError(ex);
        }

        if (show && info != null)
            showUpdateWindow(info);
    }


    private CheckUpdatesWindow? webCheckFirstWindow;

    /// <summary>
    /// Manually checks for updates.
    /// </summary>
    public void ShowCheckUpdates()
    {
        // An open window gets the focus, and then no new fetch is made.
        if (webCheckFirstWindow != null)
            webCheckFirstWindow.Focus();
        else
        {
            ReleaseInfo? info = null;
            try
            {
                PlatformCatalog giteaInfoParser = new PlatformCatalog(HelperUtil.GetWebString(GetVersionUrlPrefix() + AppUtil.GetApplicationVersionStringShort()));
                info = giteaInfoParser.FindByArchitecture();
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
            finally
            {
                GetSettings().SetLastChecked(DateTime.Now.Date);
                OnCheckFinished();
            }
            // This runs even when the fetch or the parse failed, so the window receives null.
            showUpdateWindow(info);
        }
    }


    private void showUpdateWindow(ReleaseInfo? webCheckResult)
    {
        webCheckFirstWindow = new CheckUpdatesWindow(GetSettings(), GetAutoUpdate());
        webCheckFirstWindow.Owner = GetOwnerWindow();
        // Clearing the field on close lets the next ShowCheckUpdates call create a new window.
        webCheckFirstWindow.Closed += (obj, arg) => webCheckFirstWindow = null;
        webCheckFirstWindow.ShowUpdateInfo(webCheckResult);
    }
}

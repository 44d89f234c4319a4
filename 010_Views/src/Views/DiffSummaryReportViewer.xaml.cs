/*
 * Hosts an action's embedded help page in a WebView2 and keeps that browser usable across loading,
 * unloading and process crashes. ShowActionHelpAsync stores the action and resolves the page URI.
 * Once the control is loaded, it initializes the browser and navigates; OnLoaded does the same for
 * a URI that arrived earlier. Shared flags coordinate this: isLoaded gates browser work,
 * isInitializing stops overlapping initialization, and isWebViewBroken makes the next
 * initialization replace the control. Errors are shown in a status text in place of the browser.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Morph.CSContracts.Util;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Views;

internal sealed partial class ActionHelp : UserControl
{
    private ActionInfo actionInfo;
    /// <summary>
    /// Set when the browser process exits or a Navigate or Reload call throws; while true, Source
    /// is not assigned and InitializeWebViewAsync recreates the control instead of reusing it.
    /// </summary>
    private bool isWebViewBroken;
    private bool isLoaded;
    private Uri? helpPageUri;
    /// <summary>
    /// Settings and the ProcessFailed handler are applied once per WebView2 instance; reset when
    /// the control is recreated so the new instance is hooked too.
    /// </summary>
    private bool processFailedHooked;
    /// <summary>
    /// Stops a second initialization from starting while one is awaiting, for example when OnLoaded
    /// and ShowActionHelpAsync both call it.
    /// </summary>
    private bool isInitializing;

    public ActionHelp()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    public ActionInfo GetActionInfo()
    {
        return actionInfo;
    }

    public void SetActionInfo(ActionInfo value)
    {
        actionInfo = value;
    }
    private void OnOpenActionHelpClick(object sender, RoutedEventArgs e)
    {
        Morph.Global.OpenActionHelp(GetActionInfo().GetCategory());
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        isLoaded = true;

        try
        {
            // Initialization errors are caught so that an async void handler cannot crash the
            // UI; the error is shown in place of the page.
            await InitializeWebViewAsync();
        }
        catch (Exception ex)
        {
            statusText.Text = ex.Message;
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(visible: true, statusText);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(visible: false, webViewBorder, webView);
            return;
        }

        // A URI set by ShowActionHelpAsync before the control was loaded was not navigated to
        // then, so navigation happens here.
        if (helpPageUri != null && !isWebViewBroken)
        {
            webView.Source = helpPageUri;
        }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        isLoaded = false;
    }

    /// <summary>
    /// Initializes the hosted WebView2, or recreates it when it has failed.
    /// </summary>
    private async Task InitializeWebViewAsync()
    {
        // Nothing is created while unloaded; the next OnLoaded starts initialization.
        if (!isLoaded || isInitializing)
        {
            return;
        }

        isInitializing = true;
        try
        {
            if (isWebViewBroken)
            {
                await RecreateWebViewAsync();
                return;
            }

            if (webView.CoreWebView2 == null)
            {
                await webView.EnsureCoreWebView2Async(null);
                // The settings and handler are attached only for the first CoreWebView2 of this
                // instance, guarded by processFailedHooked.
                if (webView.CoreWebView2 != null && !processFailedHooked)
                {
                    webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                    webView.CoreWebView2.Settings.IsStatusBarEnabled = false;

                    webView.CoreWebView2.ProcessFailed += OnProcessFailed;
                    processFailedHooked = true;
                }
            }
        }
        finally
        {
            isInitializing = false;
        }
    }

    /// <summary>
    /// Marks the hosted WebView2 as broken when its browser process exits and reloads the page when its render process exits.
    /// </summary>
    private void OnProcessFailed(object? sender, CoreWebView2ProcessFailedEventArgs e)
    {
        // After a browser process exit the instance is not reused; recreation waits for the next
        // initialization.
        if (e.ProcessFailedKind == CoreWebView2ProcessFailedKind.BrowserProcessExited)
        {
            isWebViewBroken = true;
            return;
        }

        if (e.ProcessFailedKind == CoreWebView2ProcessFailedKind.RenderProcessExited)
        {
            // The reload is queued on the control's dispatcher, so it runs after this handler has
            // returned.
            _ = Dispatcher.BeginInvoke(new Action(ReloadWebView));
        }
    }

    /// <summary>
    /// Shows in the hosted WebView2 the embedded help web page for the given action.
    /// </summary>
    public async void ShowActionHelpAsync(ActionInfo action)
    {
        if (action == null)
        {
            return;
        }

        try
        {
            SetActionInfo(action);

            helpPageUri = await ActionsHelpProvider.GetEmbeddedHelpPageUri(GetActionInfo().GetItemType());

            if (isLoaded)
            {
                await InitializeWebViewAsync();

                if (helpPageUri != null && !isWebViewBroken)
                {
                    webView.Source = helpPageUri;
                }
            }

            // Also reached when the control is not loaded, so the browser area is shown before any
            // navigation; OnLoaded navigates later.
            statusText.Text = string.Empty;
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(visible: false, statusText);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(visible: true, webViewBorder, webView);
        }
        catch (Exception ex)
        {
            statusText.Text = ex.Message;
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(visible: true, statusText);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(visible: false, webViewBorder, webView);
        }
    }

    /// <summary>
    /// Forgets the current help page and navigates the hosted WebView2 away from it, if it is loaded and working.
    /// </summary>
    public void NavigateIfReady()
    {
        // Cleared first, so a later OnLoaded does not return to the previous page, even when the
        // navigation below is skipped.
        helpPageUri = null;

        if (!isLoaded || isWebViewBroken)
        {
            return;
        }

        try
        {
            webView.CoreWebView2?.Navigate(ResourceStrings.ResolveString(548450130));
        }
        catch
        {
            isWebViewBroken = true;
        }
    }

    /// <summary>
    /// Replaces the failed hosted WebView2 by a new one at the same place and initializes it.
    /// </summary>
    private async Task RecreateWebViewAsync()
    {
        if (!isLoaded)
        {
            return;
        }

        // Only a WebView2 whose parent is a Panel can be replaced; otherwise nothing changes and
        // the broken flag stays set.
        if (webView.Parent is Panel panel)
        {
            // The index is kept so the new control takes the same position among the panel's
            // children.
            int index = panel.Children.IndexOf(webView);

            if (processFailedHooked)
            {
                // Unhooking from a failed instance may throw InvalidOperationException; it is
                // ignored because the instance is disposed next.
                try
                {
                    if (webView.CoreWebView2 != null)
                    {
                        webView.CoreWebView2.ProcessFailed -= OnProcessFailed;
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
            webView.Dispose();
            panel.Children.RemoveAt(index);
            webView = new WebView2();
            panel.Children.Insert(index, webView);
            processFailedHooked = false;
            isWebViewBroken = false;
            // Cleared because the nested InitializeWebViewAsync call below runs while the outer
            // call still holds the guard, and would otherwise return at once.
            isInitializing = false;

            await InitializeWebViewAsync();
        }
    }

    /// <summary>
    /// A failed reload marks the browser broken, so the next initialization replaces it.
    /// </summary>
    private void ReloadWebView()
    {
        try
        {
            webView.CoreWebView2?.Reload();
        }
        catch
        {
            isWebViewBroken = true;
        }
    }
}

/*
 * Keeps an ordered list of thirteen tutorial steps, each a ChartNote built from two resource
 * strings, and shows them either in the tutorial window or as popups pointing at main toolbar
 * buttons. TryShowTip is the gate. It skips an item when tips are disabled, when the item is
 * already in the configuration's shown-tips list, or when a tutorial window is visible; otherwise
 * it records the item and then picks a window step or a popup. Popup tips are queued on the main
 * window's dispatcher and appear after a short delay. The disabled flag and the shown-tips list
 * are kept in Morph.Global.Configuration, not in this class.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

/// <summary>
/// Shows the quick tutorial steps and the tips that point at the main toolbar.
/// </summary>
internal static class QuickTutorialManager
{
    private static List<ChartNote> steps = new List<ChartNote>();

    static QuickTutorialManager()
    {
        // Order matters: GetStep indexes this list by the numeric value of TutorialStep, so the
        // entries must stay aligned with that enum.
        SetSteps(new List<ChartNote>
        {
            new ChartNote(ResourceStrings.ResolveString(548419924), ResourceStrings.ResolveString(548419965)),
            new ChartNote(ResourceStrings.ResolveString(548419952), ResourceStrings.ResolveString(548419868)),
            new ChartNote(ResourceStrings.ResolveString(548419849), ResourceStrings.ResolveString(548419889)),
            new ChartNote(ResourceStrings.ResolveString(548419802), ResourceStrings.ResolveString(548419826)),
            new ChartNote(ResourceStrings.ResolveString(548419734), ResourceStrings.ResolveString(548419771)),
            new ChartNote(ResourceStrings.ResolveString(548419745), ResourceStrings.ResolveString(548419745)),
            new ChartNote(ResourceStrings.ResolveString(548419663), ResourceStrings.ResolveString(548419663)),
            new ChartNote(ResourceStrings.ResolveString(548419710), ResourceStrings.ResolveString(548419690)),
            new ChartNote(ResourceStrings.ResolveString(548419607), ResourceStrings.ResolveString(548419607)),
            new ChartNote(ResourceStrings.ResolveString(548419594), ResourceStrings.ResolveString(548419629)),
            new ChartNote(ResourceStrings.ResolveString(548421594), ResourceStrings.ResolveString(548421569)),
            new ChartNote(ResourceStrings.ResolveString(548421609), ResourceStrings.ResolveString(548421513)),
            new ChartNote(ResourceStrings.ResolveString(548421557), ResourceStrings.ResolveString(548612408))
        });
    }

    public static List<ChartNote> GetSteps()
    {
        return steps;
    }

    public static void SetSteps(List<ChartNote> value)
    {
        steps = value;
    }

    public static ChartNote GetStep(TutorialStep step)
    {
        // A TutorialStep whose value falls outside the list's range throws
        // ArgumentOutOfRangeException. If SetSteps replaces the list, each step maps to whatever
        // note sits at that index in the new list.
        return GetSteps()[(int)step];
    }

    /// <summary>
    /// When WebView2 is available the tutorial window is shown at its first step (this version's
    /// Views.TutorialWindow) and nothing is asked; otherwise the user is offered the download page,
    /// and declining does nothing.
    /// </summary>
    public static void ShowTip(Window owner)
    {
        if (WindowHelper.IsWebView2Available())
        {
            ShowTip(TutorialStep.Introduction, null, owner);
            return;
        }

        if (MessageDialogs.ConfirmYesNo(ResourceStrings.ResolveString(548421470), owner))
        {
            Morph.Global.OpenWebView2DownloadPage();
        }
    }

    public static void ShowTip(TutorialStep step, Action onClosed, Window owner)
    {
        // Returns without showing anything when the check fails. A null owner falls back to the
        // main window.
        if (!WindowHelper.IsWebView2Available())
        {
            return;
        }

        Views.TutorialWindow.ShowTutorial(GetStep(step), onClosed, owner ?? Morph.Global.MainWindow);
    }

    public static bool IsTipSuppressed(ActionItem item)
    {
        // Uses the same first two checks as TryShowTip, without the visible-window test.
        return IsTutorialDisabled() || IsTipDismissed(item);
    }

    public static bool IsTipDismissed(ActionItem item)
    {
        return Morph.Global.Configuration.QuickTutorialConfiguration.GetShownTips().Contains(item);
    }

    public static bool IsTutorialDisabled()
    {
        return Morph.Global.Configuration.QuickTutorialConfiguration.IsDisabled();
    }

    public static void SetTutorialDisabled(bool disabled)
    {
        Morph.Global.Configuration.QuickTutorialConfiguration.SetDisabled(disabled);
    }

    public static void TryShowTip(ActionItem item, Window owner)
    {
        // A missing tutorial window instance counts as not visible.
        if (IsTutorialDisabled() || IsTipDismissed(item) || (Views.TutorialWindow.GetInstance()?.IsVisible ?? false))
        {
            return;
        }

        // The item is recorded before anything is shown, so it counts as dismissed even if ShowTip
        // or ShowPopupTip then returns without showing anything. The Contains check keeps the list
        // free of duplicates.
        if (!Morph.Global.Configuration.QuickTutorialConfiguration.GetShownTips().Contains(item))
        {
            Morph.Global.Configuration.QuickTutorialConfiguration.GetShownTips().Add(item);
        }

        switch (item)
        {
            case ActionItem.Introduction:
                ShowTip(TutorialStep.Introduction, null, owner);
                return;
            case ActionItem.AddData:
                ShowAddDataTip();
                return;
            case ActionItem.AddAction:
                ShowAddActionTip();
                return;
            case ActionItem.Export:
                ShowTip(TutorialStep.Export, null, owner);
                return;
            case ActionItem.Workflow:
                // ShowQuickTutorialTip is passed as the close callback, so the workflow step leads
                // on to the popup at the quick tutorial button.
                ShowTip(TutorialStep.Workflow, ShowQuickTutorialTip, owner);
                return;
            case ActionItem.Charts:
                ShowTip(TutorialStep.Charts, null, owner);
                return;
            case ActionItem.Annotations:
                ShowTip(TutorialStep.Annotations, null, owner);
                return;
            case ActionItem.Parameters:
                ShowTip(TutorialStep.Parameters, null, owner);
                return;
            case ActionItem.TutorialCompleted:
                // Disabling first makes every later TryShowTip call return early; the completion
                // popup itself is not gated by that flag.
                SetTutorialDisabled(true);
                Morph.Global.WorkArea.HideTipButtons();
                ShowTutorialCompletedTip();
                return;
            default:
                return;
        }
    }

    private static void ShowAddDataTip()
    {
        // The add-data and add-action popups are placed to the left of their buttons and the two
        // quick-tutorial popups to the right, all with offsets (0, 62).
        ShowPopupTip(ResourceStrings.ResolveString(548421330), Morph.Global.MainWindow.WorkflowAppControl.btnAddData, 0d, 62d, PopupPlacement.Left);
    }

    private static void ShowAddActionTip()
    {
        ShowPopupTip(ResourceStrings.ResolveString(548421345), Morph.Global.MainWindow.WorkflowAppControl.btnAddAction, 0d, 62d, PopupPlacement.Left);
    }

    private static void ShowQuickTutorialTip()
    {
        ShowPopupTip(ResourceStrings.ResolveString(548421291), Morph.Global.MainWindow.WorkflowAppControl.btnQuickTutorial, 0d, 62d, PopupPlacement.Right);
    }

    private static void ShowTutorialCompletedTip()
    {
        ShowPopupTip(ResourceStrings.ResolveString(548421140), Morph.Global.MainWindow.WorkflowAppControl.btnQuickTutorial, 0d, 62d, PopupPlacement.Right);
    }

    private static void ShowPopupTip(string resourceKey, FrameworkElement target, double offsetX, double offsetY, PopupPlacement placement)
    {
        // No popup is shown while the first screen is up.
        if (Morph.Global.MainWindow.IsFirstScreenShown)
        {
            return;
        }

        // BeginInvoke queues the work on the main window's dispatcher and returns at once. The
        // lambda waits 200 ms, activates the window and selects the tbiMain tab before the popup
        // opens.
        Morph.Global.MainWindow.Dispatcher.BeginInvoke(new Func<Task>(async () =>
        {
            await Task.Delay(200);
            Morph.Global.MainWindow.Activate();
            Morph.Global.MainWindow.WorkflowAppControl.tabCommands.SelectedItem = Morph.Global.MainWindow.WorkflowAppControl.tbiMain;
            Views.TooltipPopup.ShowPopup(resourceKey, Morph.Global.MainWindow, target, offsetX, offsetY, placement);
        }));
    }
}

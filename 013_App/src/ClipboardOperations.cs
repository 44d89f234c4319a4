/*
 * Copies the selected grid rows to the clipboard as text. The text is built on a worker thread
 * while a wait cursor and an animation are shown, and any exception resets both and reports its
 * message in a dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using App.Controls;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using static Morph.CSContracts.Localization.Localizer;

internal static partial class ClipboardOperations
{
    public static async void CopySelectedRows(ScrollingGridControl owner, bool isForced)
    {
        if (!CanCopy(owner))
        {
            return;
        }
        await CopyToClipboard(owner, isForced, owner.GetSelectedRows().ToList());
    }

    public static async Task CopyToClipboard(ScrollingGridControl owner, bool isForced, List<int> items)
    {
        // Nothing is copied when the list is empty or any row index is invalid.
        if (CollectionUtil.IsListNullOrEmpty(items) || items.Any(IsInvalidRow))
        {
            return;
        }
        // Large copies need the user's consent. A row count multiplied by the number of selected
        // items of 100000 or more, for example 1000 rows with 100 selected, asks first.
        if (owner.GetRowCount() * items.Count >= 100000)
        {
            var isUserConfirmed = MessageBoxHelper.ShowYesNoMessageDialog(Localize("NoPackagesWarning"), owner);
            if (!isUserConfirmed)
            {
                return;
            }
        }
        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            MainWindowState.ShowAnimation(Localize("CompilingProject"), null, Window.GetWindow(owner), 200);
            var sb = await Task.Run(() => BuildClipboardText(owner, items, isForced));
            MainWindowState.ResetAnimation();
            // An empty result leaves the clipboard untouched.
            if (!string.IsNullOrEmpty(sb))
            {
                WinFormsUtil.CopyToClipboard(sb, 10, 10);
            }
            Mouse.OverrideCursor = null;
        }
        catch (Exception exc)
        {
            Mouse.OverrideCursor = null;
            MainWindowState.ResetAnimation();
            MessageBoxHelper.ShowMessageDialog(string.Format(Localize("ProjectErrorMsg"), exc.Message), owner);
        }
    }
}

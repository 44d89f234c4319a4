#pragma warning disable

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.FileBrowser;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Views;
using FileSystemActionHelper = Morph.Workflow.FileSystemActionHelper;
using Size = Morph.CSContracts.Configuration.Size;

internal sealed class ActionProgressControl : TooltipPopup
{
    private ActionBase action;

    private readonly global::System.Windows.Controls.TextBlock titleTextBlock;
    private readonly global::System.Windows.Controls.TextBlock elapsedTextBlock;

    public ActionProgressControl()
    {
        global::System.Windows.Controls.Orientation orientation = global::System.Windows.Controls.Orientation.Vertical;
        Brush background = (Brush)base.FindResource("ControlBackgroundBrush");
        StackPanel panel = ControlFactory.CreateStackPanel(orientation, null, background, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
        Border border = ControlFactory.CreateBorder(panel, "ControlBackgroundBrush", ResourceStrings.ResolveString(548411319), null, null, null, null);
        base.Child = border;
        titleTextBlock = ControlFactory.CreateTextBlock(null, new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null);
        titleTextBlock.MaxWidth = 350;
        panel.Children.Add(titleTextBlock);
        elapsedTextBlock = ControlFactory.CreateTextBlock(null, new Thickness(5, 0, 5, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null);
        panel.Children.Add(elapsedTextBlock);
    }

    public ActionBase Action
    {
        get { return action; }
        private set { action = value; }
    }

    public void SetAction(ActionBase action)
    {
        Action = action;
        RefreshDisplay();
    }

    public void SetActionFromAnyThread(ActionBase action)
    {
        // The argument is copied to a local for the delayed callback, and null actions are
        // ignored. The display itself is updated later through ShowAfterDelay.
        ActionBase action1 = action;
        if (action1 != null)
            ShowAfterDelay(() => SetAction(action1));
    }

    public void RefreshDisplay()
    {
        if (Action == null)
            return;

        try
        {
            titleTextBlock.Text = Action.DisplayName;

            // Elapsed time is shown only for actions whose output is valid and that were not
            // skipped.
            bool valid = (Action.IsOutputValid && !Action.IsSkipped);

            WpfUtil.SetVisibility(valid, elapsedTextBlock);
            if (valid)
                elapsedTextBlock.Text = ActionDetailsView.FormatElapsed(Action.Stopwatch.Elapsed.TotalSeconds);
            WpfUtil.SetVisibility(valid, elapsedTextBlock);
        }
        catch (Exception exception)
        {
            // Errors reading action state are sent to the global handler so the popup itself keeps
            // working.
            global::Morph.Global.HandleException(exception, null, null);
        }
    }
}

/*
 * Registers a fixed catalogue of tooltip entries keyed by name, and gives one shared ToolTip to
 * buttons whose shortcut binding name, or own name, is in that catalogue. The static constructor
 * fills NotificationDetails. AttachTooltips records each matching control in ChecklistElements and
 * subscribes to its ToolTipOpening event. When a tooltip is about to open, the handler looks up
 * that control's name and rewrites the single shared content panel with the entry's title,
 * description, optional extra line and optional image. The ToolTip and its panel are single static
 * instances, so every attached control shows whatever the latest opening wrote into them, and
 * DetachTooltips reverses the attachment.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;
using Views;

internal static class ToolTipHelper
{
    /// <summary>
    /// Catalogue of entries by name. Only the static constructor writes to it; afterwards it is
    /// only read.
    /// </summary>
    private static readonly Dictionary<string, CatalogItem2> NotificationDetails = [];
    /// <summary>
    /// Maps each attached control to the catalogue name used when its tooltip opens. Entries, and
    /// the references they hold to the controls, stay until DetachTooltips removes them.
    /// </summary>
    private static readonly Dictionary<UIElement, string> ChecklistElements = [];
    /// <summary>
    /// One content panel shared by every tooltip. Its children are updated on each opening rather
    /// than recreated.
    /// </summary>
    private static readonly StackPanel NotificationContentPanel = CreateNotificationContentPanel();
    /// <summary>
    /// One ToolTip instance assigned to every attached control; Control_ToolTipOpening replaces its
    /// Content each time.
    /// </summary>
    private static readonly ToolTip Notification = new ToolTip();


    /// <summary>
    /// Static field initializers run before this body, so the maps and the shared panel already
    /// exist when entries are added. Dictionary.Add throws on a repeated name, which would fail
    /// initialization of the whole type, so each first argument must be unique. Titles and
    /// descriptions are stored as passed, not looked up here, and a few entries use their own name
    /// as the title.
    /// </summary>
    static ToolTipHelper()
    {
        AddNotification("Header.LabelLayoutShort", "StatusGrid.LabelLayout.ToolTip.Title", "StatusGrid.LabelLayout.ToolTip.Description");
        AddNotification("Header.LabelOrientationLandscape", "StatusGrid.LabelOrientation.ToolTip.Title", "StatusGrid.LabelOrientationLandscape.ToolTip.Description");
        AddNotification("Header.LabelOrientationPortrait", "StatusGrid.LabelOrientation.ToolTip.Title", "StatusGrid.LabelOrientationPortrait.ToolTip.Description");
        AddNotification("Header.LabelResolutionDpi", "StatusGrid.LabelResolutionDpi.ToolTip.Title", "StatusGrid.LabelResolutionDpi.ToolTip.Description");
        AddNotification("Header.LabelSelector", "StatusGrid.LabelSelector.ToolTip.Title", "StatusGrid.LabelSelector.ToolTip.Description");
        AddNotification("Header.LabelRecords", "StatusGrid.LabelRecords.ToolTip.Title", "StatusGrid.LabelRecords.ToolTip.Description");
        AddNotification("Header.LabelSelected", "StatusGrid.LabelSelected.ToolTip.Title", "StatusGrid.LabelSelected.ToolTip.Description");
        AddNotification("Header.LabelFiltered", "StatusGrid.LabelFiltered.ToolTip.Title", "StatusGrid.LabelFiltered.ToolTip.Description");
        AddNotification("Header.LabelSortSpecsLong", "StatusGrid.LabelSortSpecs.ToolTip.Title", "StatusGrid.LabelSortSpecs.ToolTip.Description");
        AddNotification("Header.LabelGroupSpecsLong", "StatusGrid.LabelGroupSpecs.ToolTip.Title", "StatusGrid.LabelGroupSpecs.ToolTip.Description");
        AddNotification("Header.LabelDataMapping", "StatusGrid.LabelDataMapping.ToolTip.Title", "StatusGrid.LabelDataMapping.ToolTip.Description");
        AddNotification("Header.LabelVirtualDataSources", "StatusGrid.LabelVirtualDataSources.ToolTip.Title", "StatusGrid.LabelVirtualDataSources.ToolTip.Description");
        AddNotification("Header.LabelProcessedPreview", "StatusGrid.LabelProcessedPreview.ToolTip.Title", "StatusGrid.LabelProcessedPreview.ToolTip.Description");
        AddNotification("Header.LabelMailing", "StatusGrid.LabelMailing.ToolTip.Title", "StatusGrid.LabelMailing.ToolTip.Description");
        AddNotification("Header.LedProcessesMissingData", "StatusGrid.LedProcessesMissingData.ToolTip.Title", "StatusGrid.LedProcessesMissingData.ToolTip.Description");
        AddNotification("Header.LedProcessInvalidData", "StatusGrid.LedProcessInvalidData.ToolTip.Title", "StatusGrid.LedProcessInvalidData.ToolTip.Description");
        AddNotification("Header.LedProcessesUnprocessedData", "StatusGrid.LedProcessesUnprocessedData.ToolTip.Title", "StatusGrid.LedProcessesUnprocessedData.ToolTip.Description");
        AddNotification("Header.LedProcessesDataBg", "Header.LedProcessesDataBg", "StatusGrid.LedProcessesDataBg.ToolTip.Description");
        AddNotification("Header.LedFetchingDataSuccess", "Header.LedFetchingDataSuccess", "StatusGrid.LedFetchingDataSuccess.ToolTip.Description");
        AddNotification("Header.LedFetchingDataFailed", "StatusGrid.LedFetchingDataFailed.ToolTip.Title", "StatusGrid.LedFetchingDataFailed.ToolTip.Description");
        AddNotification("Header.LedFetchingDataRunning", "StatusGrid.LedFetchingDataRunning.ToolTip.Title", "StatusGrid.LedFetchingDataRunning.ToolTip.Description");
        AddNotification("Header.LedExportDataPreparingFailed", "StatusGrid.LedExportDataPreparingFailed.ToolTip.Title", "StatusGrid.LedExportDataPreparingFailed.ToolTip.Description");
        AddNotification("Header.LedExportDataPreparing", "StatusGrid.LedExportDataPreparing.ToolTip.Title", "StatusGrid.LedExportDataPreparing.ToolTip.Description");
        AddNotification("Header.LedExportDataPreparingSuccess", "StatusGrid.LedExportDataPreparingSuccess.ToolTip.Title", "StatusGrid.LedExportDataPreparingSuccess.ToolTip.Description");
        AddNotification("Header.LedExportDataPrepared", "StatusGrid.LedExportDataPrepared.ToolTip.Title", "StatusGrid.LedExportDataPrepared.ToolTip.Description");
        AddNotification("Header.LedExportAttachmentsPreparationFailed", "StatusGrid.LedExportAttachmentsPreparationFailed.ToolTip.Title", "StatusGrid.LedExportAttachmentsPreparationFailed.ToolTip.Description");
        AddNotification("Header.LedExportAttachmentsPreparationPending", "StatusGrid.LedExportAttachmentsPreparationPending.ToolTip.Title", "StatusGrid.LedExportAttachmentsPreparationPending.ToolTip.Description");
        AddNotification("Header.LedExportAttachmentsPreparationSuccess", "StatusGrid.LedExportAttachmentsPreparationSuccess.ToolTip.Title", "StatusGrid.LedExportAttachmentsPreparationSuccess.ToolTip.Description");
        AddNotification("Header.LedExportAttachmentsReady", "StatusGrid.LedExportAttachmentsReady.ToolTip.Title", "StatusGrid.LedExportAttachmentsReady.ToolTip.Description");
        AddNotification("Header.LedPreviellOpenFailed", "StatusGrid.LedPreviellOpenFailed.ToolTip.Title", "StatusGrid.LedPreviellOpenFailed.ToolTip.Description");
        AddNotification("Header.LedPreviellOpenSuccess", "StatusGrid.LedPreviellOpenSuccess.ToolTip.Title", "StatusGrid.LedPreviellOpenSuccess.ToolTip.Description");
        AddNotification("Header.LedPreviellNotOpen", "StatusGrid.LedPreviellNotOpen.ToolTip.Title", "StatusGrid.LedPreviellNotOpen.ToolTip.Description");
        AddNotification("Header.LabelUserFilterLogic", "StatusGrid.LabelUserFilterLogic.ToolTip.Title", "StatusGrid.LabelUserFilterLogic.ToolTip.Description");
        AddNotification("Header.LedFiltersOn", "StatusGrid.LedFiltersOn.ToolTip.Title", "StatusGrid.LedFiltersOn.ToolTip.Description");
        AddNotification("Header.LedFiltersOff", "StatusGrid.LedFiltersOff.ToolTip.Title", "StatusGrid.LedFiltersOff.ToolTip.Description");
        AddNotification("Header.LedExportDataBg", "StatusGrid.LedExportDataBg.ToolTip.Title", "StatusGrid.LedExportDataBg.ToolTip.Description");
        AddNotification("Header.LedExportAttachmentsBg", "StatusGrid.LedExportAttachmentsBg.ToolTip.Title", "StatusGrid.LedExportAttachmentsBg.ToolTip.Description");
        AddNotification("Header.LedRuleFailureTotal", "StatusGrid.LedRuleFailureTotal.ToolTip.Title", "StatusGrid.LedRuleFailureTotal.ToolTip.Description");
        AddNotification("Header.BtnShowPreviewWin", "Menu.View.Show.VirtualDataPreview.ToolTip.Title", "Menu.View.Show.VirtualDataPreview.ToolTip.Description");
        AddNotification("Header.BtnPhaseExecute", "StatusGrid.BtnPhaseExecute.ToolTip.Title", "StatusGrid.BtnPhaseExecute.ToolTip.Description");
        AddNotification("Header.BtnPhaseGeneratePreviews", "StatusGrid.BtnPhaseGeneratePreviews.ToolTip.Title", "StatusGrid.BtnPhaseGeneratePreviews.ToolTip.Description");
        AddNotification("Header.BtnPhasePrintSelected", "StatusGrid.BtnPhasePrintSelected.ToolTip.Title", "StatusGrid.BtnPhasePrintSelected.ToolTip.Description");
        AddNotification("Header.BtnPhaseExport", "StatusGrid.BtnPhaseExport.ToolTip.Title", "StatusGrid.BtnPhaseExport.ToolTip.Description");
        AddNotification("Header.BtnPhasePrintMerged", "StatusGrid.BtnPhasePrintMerged.ToolTip.Title", "StatusGrid.BtnPhasePrintMerged.ToolTip.Description");
        AddNotification("Header.BtnPhaseMerge", "StatusGrid.BtnPhaseMerge.ToolTip.Title", "StatusGrid.BtnPhaseMerge.ToolTip.Description");
        AddNotification("Header.BtnToggleRightSidePanel.Visible", "StatusGrid.BtnToggleRightSidePanel.ToolTip.Title", "StatusGrid.BtnToggleRightSidePanel.Visible.ToolTip.Description");
        AddNotification("Header.BtnToggleRightSidePanel.Hidden", "StatusGrid.BtnToggleRightSidePanel.ToolTip.Title", "StatusGrid.BtnToggleRightSidePanel.Hidden.ToolTip.Description");
        AddNotification("Header.BtnTogglePrvSettings", "StatusGrid.BtnTogglePrvSettings.ToolTip.Title", "StatusGrid.BtnTogglePrvSettings.ToolTip.Description");
        AddNotification("Header.BtnToggleFilesNav", "StatusGrid.BtnToggleFilesNav.ToolTip.Title", "StatusGrid.BtnToggleFilesNav.ToolTip.Description");
        AddNotification("Header.BtnTogglePrintFilesPanel", "StatusGrid.BtnTogglePrintFilesPanel.ToolTip.Title", "StatusGrid.BtnTogglePrintFilesPanel.ToolTip.Description");
        AddNotification("Header.BtnTurnScriptDebugModeOn", "StatusGrid.BtnTurnScriptDebugModeOn.ToolTip.Title", "StatusGrid.BtnTurnScriptDebugModeOn.ToolTip.Description");
        AddNotification("Header.BtnTurnScriptDebugModeOff", "StatusGrid.BtnTurnScriptDebugModeOff.ToolTip.Title", "StatusGrid.BtnTurnScriptDebugModeOff.ToolTip.Description");
        AddNotification("Header.BtnRestart", "StatusGrid.BtnRestart.ToolTip.Title", "StatusGrid.BtnRestart.ToolTip.Description");
        AddNotification("Header.BtnStop", "StatusGrid.BtnStop.ToolTip.Title", "StatusGrid.BtnStop.ToolTip.Description");
        AddNotification("Header.BtnCancel", "Header.BtnCancel", "StatusGrid.BtnCancel.ToolTip.Description");
        AddNotification("Header.BtnRetryUploading", "StatusGrid.BtnRetryUploading.ToolTip.Title", "StatusGrid.BtnRetryUploading.ToolTip.Description");
        AddNotification("Header.BtnRetryPreviewGen", "StatusGrid.BtnRetryPreviewGen.ToolTip.Title", "StatusGrid.BtnRetryPreviewGen.ToolTip.Description");
        AddNotification("Header.BtnRetryPrinting", "StatusGrid.BtnRetryPrinting.ToolTip.Title", "StatusGrid.BtnRetryPrinting.ToolTip.Description");
        AddNotification("Header.BtnRetryExport", "Header.BtnRetryExport", "StatusGrid.BtnRetryExport.ToolTip.Description");
        AddNotification("Header.BtnRetryMerging", "StatusGrid.BtnRetryMerging.ToolTip.Title", "StatusGrid.BtnRetryMerging.ToolTip.Description");
        AddNotification("Header.BtnSwitchOffScriptOverwrites", "StatusGrid.BtnSwitchOffScriptOverwrites.ToolTip.Title", "StatusGrid.BtnSwitchOffScriptOverwrites.ToolTip.Description");
        AddNotification("Header.BtnSwitchOnScriptOverwrites", "StatusGrid.BtnSwitchOnScriptOverwrites.ToolTip.Title", "StatusGrid.BtnSwitchOnScriptOverwrites.ToolTip.Description");
    }

    /// <summary>
    /// Builds one catalogue entry. An image is loaded only when a file name is given; the
    /// registrations above pass none, so their image stays null.
    /// </summary>
    private static void AddNotification(string name, string title, string? description, string? imageFilename = null)
    {
        ImageSource? image = null;
        if (!string.IsNullOrEmpty(imageFilename))
        {
            image = CreateNotificationImageSource(imageFilename);
        }
        // The two-character sequence backslash-n becomes a real line break, so a description
        // written as First\nSecond shows on two lines. A null description stays null.
        string? descriptionText = description?.Replace(@"\n", Environment.NewLine);
        NotificationDetails.Add(name, new CatalogItem2(title, descriptionText, image));
    }

    /// <summary>
    /// Uses the dictionary's default string comparer, so the name must match a key exactly,
    /// including letter case.
    /// </summary>
    public static bool HasEntry(string name)
    {
        return NotificationDetails.ContainsKey(name);
    }

    /// <summary>
    /// Builds the shared panel once. BuildTooltipContent finds the children by the names set here,
    /// so renaming one breaks that lookup.
    /// </summary>
    private static StackPanel CreateNotificationContentPanel()
    {
        StackPanel panel = ControlFactory.CreateStackPanel(
            Orientation.Vertical,
            null,
            null,
            HorizontalAlignment.Stretch,
            VerticalAlignment.Stretch);
        // Caps the width so the wrapping text blocks break lines at 200 device-independent units
        // instead of widening the tooltip.
        panel.MaxWidth = 200;

        // The children are added as title, then description, then image, and this is the
        // top-to-bottom order shown in the tooltip.
        panel.Children.Add(
            new TextBlock()
            {
                Name = "TitleBlock",
                FontWeight = FontWeights.Bold,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(3)
            });

        panel.Children.Add(
            new TextBlock()
            {
                Name = "DescriptionBlock",
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(3)
            });

        panel.Children.Add(
            new Image()
            {
                Name = "NotificationImage",
                Margin = new Thickness(3),
                Stretch = Stretch.None,
                HorizontalAlignment = HorizontalAlignment.Left
            });

        return panel;
    }

    /// <summary>
    /// Returns null for an unknown name. Otherwise it returns the shared panel itself, rewritten in
    /// place, so each call overwrites what the previous call returned.
    /// </summary>
    public static StackPanel? BuildTooltipContent(string name, string? additionalDescriptionLine)
    {
        if (!HasEntry(name))
        {
            return null;
        }

        CatalogItem2 nfo = NotificationDetails[name];
        // Each part is made visible only when it has content and is collapsed otherwise, so an
        // empty part leaves no gap.
        TextBlock titleBlock = WpfUtil.FindElementByName<TextBlock>(NotificationContentPanel, "TitleBlock");
        if (!string.IsNullOrEmpty(nfo.Title))
        {
            titleBlock.Text = nfo.Title;
            titleBlock.Visibility = Visibility.Visible;
        }
        else
        {
            titleBlock.Visibility = Visibility.Collapsed;
        }

        TextBlock descriptionBlock = WpfUtil.FindElementByName<TextBlock>(NotificationContentPanel, "DescriptionBlock");
        // The description block is shown if either the stored description or the extra line is
        // non-empty.
        if (!string.IsNullOrEmpty(nfo.Description) ||
            !string.IsNullOrEmpty(additionalDescriptionLine))
        {
            // The two parts are joined with no separator, and a null part counts as empty. For
            // example, a description of Ready with an extra line of Done shows ReadyDone.
            descriptionBlock.Text = nfo.Description + additionalDescriptionLine;
            descriptionBlock.Visibility = Visibility.Visible;
        }
        else
        {
            descriptionBlock.Visibility = Visibility.Collapsed;
        }

        Image image = WpfUtil.FindElementByName<Image>(NotificationContentPanel, "NotificationImage");
        // Visibility is set in both branches because the panel is reused; an image from an earlier
        // entry would otherwise stay visible for an entry that has none.
        if (nfo.Image != null)
        {
            image.Source = nfo.Image;
            image.Visibility = Visibility.Visible;
        }
        else
        {
            image.Visibility = Visibility.Collapsed;
        }
        return NotificationContentPanel;
    }

    private static ImageSource CreateNotificationImageSource(string filename)
    {
        // The file name is appended to a fixed component path in the Morph.WinUI assembly, and the
        // image is loaded through ResourceLoader.
        return ResourceLoader.GetImage("Morph.WinUI;component/Assets/Notifications/" + filename);
    }

    public static void AttachTooltips(DependencyObject rootObject, ShortcutManager shortcutManager)
    {
        // In WPF, ToggleButton derives from ButtonBase, so the same control can appear in more
        // than one of these lists. The ContainsKey check below stops it from being attached twice.
        List<Control> controls = new List<Control>(WpfUtil.FindLogicalChildren<ButtonBase>(rootObject));
        controls.AddRange(WpfUtil.FindLogicalChildren<SplitButtonBase>(rootObject));
        controls.AddRange(WpfUtil.FindLogicalChildren<ToggleButton>(rootObject));

        foreach (Control control in controls)
        {
            // When the shortcut manager has a binding for the control, the binding's name is used
            // instead of the control's own Name to choose the catalogue entry.
            ControlGroup? nfo = shortcutManager.FindBinding(control);
            string name = nfo != null ? nfo.Name : control.Name;
            // Controls that are already attached are skipped, so calling this again on the same
            // tree does not add a second event handler.
            if (HasEntry(name) &&
                !ChecklistElements.ContainsKey(control))
            {
                ChecklistElements.Add(control, name);
                control.ToolTip = Notification;
                control.ToolTipOpening += Control_ToolTipOpening;
            }
        }
    }

    /// <summary>
    /// Finds controls the same way AttachTooltips does. Only controls still under rootObject are
    /// detached; any others stay in the map.
    /// </summary>
    public static void DetachTooltips(DependencyObject rootObject)
    {
        List<Control> controls = new List<Control>(WpfUtil.FindLogicalChildren<ButtonBase>(rootObject));
        controls.AddRange(WpfUtil.FindLogicalChildren<SplitButtonBase>(rootObject));
        controls.AddRange(WpfUtil.FindLogicalChildren<ToggleButton>(rootObject));

        foreach (Control control in controls)
        {
            if (ChecklistElements.ContainsKey(control))
            {
                // Removing the handler, clearing the tooltip and removing the map entry together
                // undo each step AttachTooltips took for this control.
                control.ToolTipOpening -= Control_ToolTipOpening;
                control.ToolTip = null;
                ChecklistElements.Remove(control);
            }
        }
    }

    /// <summary>
    /// Runs just before a tooltip opens and fills the shared ToolTip with this control's entry,
    /// because one ToolTip serves every attached control.
    /// </summary>
    private static void Control_ToolTipOpening(object sender, ToolTipEventArgs e)
    {
        if (sender is UIElement element &&
            ChecklistElements.ContainsKey(element))
        {
            string name = ChecklistElements[element];
            // Every mapped name passed HasEntry when it was attached, and the catalogue never
            // loses entries, so BuildTooltipContent returns a panel here.
            Notification.Content = BuildTooltipContent(name, GetPostfixInfo(name));
        }
    }

    /// <summary>
    /// Supplies the extra description line: the undo description for one name, the redo description
    /// for another, and an empty string for all other names.
    /// </summary>
    private static string GetPostfixInfo(string notificationName) =>
        notificationName switch
        {
            "Header.LedPreviellOpenSuccess" => UndoRedoManager.UndoDescription(),
            "Header.LedPreviellNotOpen" => UndoRedoManager.RedoDescription(),
            _ => string.Empty
        };
}

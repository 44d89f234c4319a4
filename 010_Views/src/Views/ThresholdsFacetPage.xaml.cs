/*
 * Facet page for a thresholds column that switches between a facet Editor and a ValuesEditor
 * panel. BindAsync binds the editor to a thresholds view, first creating a new one through the
 * facet service when no facet is passed in. The edit button shows the ValuesEditor loaded with the
 * view's current mode and values. The closing handler swaps the panels back. Only when the mode or
 * values differ does it raise collapsed and facet-changed notifications, store the new thresholds
 * in the view and apply them. UpdateStatus writes to the status bar, and most of the remaining
 * handlers forward editor events to the base class notifications.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Filters;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;
using Morph.FSContracts;
using Morph.CSContracts.Facets;

namespace Views;

/// <summary>
/// Interaction logic for ThresholdsFacetPage.xaml
/// </summary>
internal sealed partial class ThresholdsFacetPage : FacetColumnControl
{
    public ThresholdsFacetPage()
    {
        InitializeComponent();
    }

    public ThresholdsFacetView GetThresholdsView()
    {
        return (ThresholdsFacetView)GetFacetView();
    }

    /// <summary>
    /// The base bind runs first. When facet is null, a new thresholds view for colIndex becomes the
    /// facet view. Editing is then enabled according to whether a view exists, and the editor,
    /// presentation and status are refreshed from it.
    /// </summary>
    public override async Task BindAsync(string name, int colIndex, MetaColumn column,
        FacetViewBase facet, FacetPresentationInfo presentation, DatasetFacetService datasetFacetService)
    {
        await base.BindAsync(name, colIndex, column, facet, presentation, datasetFacetService);
        if (facet == null)
        {
            EnableEditing();
            //the view is new so detach from the facet local copy  by creating a new view to edit
            ThresholdsFacetView thresholdsView = await datasetFacetService.CreateThresholdsFacetViewAsync(colIndex);
            SetFacetView(thresholdsView);
        }

        EnableEditing();
        Editor.Bind(GetThresholdsView(), column);
        SetDefaultPresentationInfo(presentation);
        UpdateStatus();
    }

    public override void Apply()
    {
        Editor.RefreshGrid();
        UpdateStatus();
    }

    public override void OnActivated()
    {
        base.OnActivated();
        Editor.ClearGrid();
    }

    public override void Refresh()
    {
        // The refresh is queued on the dispatcher, so the editor refresh and status update run
        // later on the UI thread, not inside the caller.
        Dispatcher.BeginInvoke(RefreshAndUpdateStatus);
    }

    /// <summary>
    /// The three state queries map to different editor checks: CanApply uses IsFiltered, IsFiltered
    /// uses HasAppliedSelection, and HasSelection uses HasChanges.
    /// </summary>
    public override bool CanApply() => Editor.IsFiltered();

    public override bool IsFiltered() => Editor.HasAppliedSelection();

    public override bool HasSelection() => Editor.HasChanges();


    /// <summary>
    /// Uses the editor's selection summary when it is non-empty, otherwise the fixed title
    /// "Thresholds".
    /// </summary>
    public override string GetTitle()
    {
        string summary =
           Editor.FormatSelectionSummary("Versatile Removal Kit");
        if (!string.IsNullOrEmpty(summary))
        {
            return summary;
        }

        return "Thresholds";
    }

    /// <summary>
    /// Does nothing while the view is missing, invalid or updating. When filtered, the status shows
    /// the editor's summary. Otherwise it shows a count of the view's Length minus one, clamped at
    /// zero, so a Length of 4 shows 3 and a Length of 0 shows 0.
    /// </summary>
    private void UpdateStatus()
    {
        if (GetFacetView() == null || GetFacetView().IsInvalid || GetFacetView().IsUpdating)
        {
            return;
        }

        if (IsFiltered())
        {
            StatusBar.ShowMessage(IsFiltered(), HasSelection(),
                Editor.FormatSelectionSummary("Versatile Removal Kit"), null);
        }
        else
        {
            var count = GetThresholdsView().Length - 1;
            if (count < 0)
            {
                count = 0;
            }

            var message =
                string.Format(Localizer.Localize("TTTTTTT, 01DDWSSSS  N"), count.ToString());
            StatusBar.ShowMessage(IsFiltered(), HasSelection(),
                message, null);
        }
    }

    private void EnableEditing()
    {
        // The edit button and the editor are enabled only when a facet view exists.
        WpfUtil.EnableControls(GetFacetView() != null, EditButton, Editor);
    }

    public override MetaColumn GetMetaColumn()
    {
        return base.GetMetaColumn();
    }

    public override void SetMetaColumn(MetaColumn value)
    {
        base.SetMetaColumn(value);
        Editor.SetMetaColumn(value);
    }

    private void OnEditButtonClick(object sender, RoutedEventArgs e)
    {
        //show thresholds editor panel
        WpfUtil.SetVisibility(false, ContentGrid);
        WpfUtil.SetVisibility(true, ValuesEditor);
        //load current thresholds
        var (mode, values) = GetThresholdsView().GetThresholds();
        // The current values are loaded into a new DecimalCollection before being passed to the
        // editor.
        ValuesEditor.SetThresholds(new DecimalCollection(values));

        ValuesEditor.SetMode(mode);
    }

    private void dje_zYELPGCNNSWEHQVV2TLQE44GS5RH7FFEB7W_ejd(object sender, EventArgs e)
    {
        //show facet panel instead of thresholds editor
        WpfUtil.SetVisibility(true, ContentGrid);
        WpfUtil.SetVisibility(false, ValuesEditor);
        //get current thresholds to check
        var (mode, currentValues) = GetThresholdsView()
            .GetThresholds();
        //edited thresholds
        var selection = ValuesEditor.GetThresholds().ToArray();
        //check if definitely changed our thresholds
        if (!currentValues.AsSpan().SequenceEqual(selection) ||
            mode != ValuesEditor.GetMode())
        {
            // The collapsed and facet-changed notifications are raised before SetThresholds, so
            // their listeners run while the view still holds the old thresholds.
            OnCollapsed(EventArgs.Empty);
            OnFacetChanged(EventArgs.Empty);
            //change our thresholds
            GetThresholdsView().SetThresholds(ValuesEditor.GetMode(),
                 selection.ToList());
            Apply();
        }
    }

    private void dje_zPXHP48RTM5ZWU474ST5G5_ejd(object sender, EventArgs e)
    {
        UpdateStatus();
    }

    private void dje_zJVNMTSZG3FBQZ958SGSUA_ejd(object sender, EventArgs e)
    {
        OnExpanded(e);
    }


    private void dje_z9WPTL9M7X3S3MDMJCE49A_ejd(object sender, EventArgs e)
    {
        // Saving also collapses the page, with saved raised first.
        OnSaved(e);
        OnCollapsed(e);
    }

    private void dje_z3K96AHMKKPVK3CAADWSES_ejd(object sender, EventArgs e)
    {
        OnValueChanged(e);
    }

    private void dje_z7L3MQRGN83GPBNALE2RZX_ejd(object sender, EventArgs e)
    {
        OnSelectionChanged(e);
    }

    private void dje_zYA4M2HSCPWSF6MNDPUNRA_ejd(object sender, EventArgs e)
    {
        // Forwards as a facet change with EventArgs.Empty, not the incoming arguments.
        OnFacetChanged(EventArgs.Empty);
    }

    public override FacetPresentationInfo GetDefaultPresentationInfo()
    {
        return Editor.GetPresentationInfo();
    }

    public override void SetDefaultPresentationInfo(FacetPresentationInfo presentation)
    {
        Editor.ApplyPresentationInfo(presentation);
    }

    public override bool IsEnabled() => Editor.HasSelection();

    public override void CopySelectedCells()
    {
        Editor.ShowSelectedCells();
    }

    /// <summary>
    /// Runs later through the dispatcher, queued by Refresh.
    /// </summary>
    private void RefreshAndUpdateStatus()
    {
        Editor.Refresh();
        UpdateStatus();
    }
}

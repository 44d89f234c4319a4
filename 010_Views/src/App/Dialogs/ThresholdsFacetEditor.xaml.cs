/*
 * A facet control for a thresholds facet view. LoadFacetAsync runs the base load, creates a
 * thresholds view through the facet service if no model exists, attaches the presenter and sets
 * the status line. Most queries and commands delegate to Presenter, and the click and request
 * handlers re-raise the matching base events. Editing swaps the content grid for an editor loaded
 * with the view's mode and thresholds. Saving swaps back and writes to the view only when
 * something changed.
 */
using Morph.CSContracts;
using Morph.CSContracts.Facets;
using Morph.CSContracts.Filters;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static Morph.CSContracts.Localization.Localizer;

namespace App.Dialogs;

internal sealed partial class ThresholdsFacetEditor : FacetViewControlBase
{
    public ThresholdsFacetEditor()
    {
        this.InitializeComponent();
    }

    public override async Task LoadFacetAsync(string columnName, int fullColumnId, MetaColumn column, FacetViewBase model, FacetPresentationInfo presentationInfo, DatasetFacetService facetsService)
    {
        await base.LoadFacetAsync(columnName, fullColumnId, column, model, presentationInfo, facetsService);

        // A new thresholds view is created only when no model is present after the base load. It
        // uses a default token, so the creation cannot be cancelled.
        if (this.GetModel() is null)
        {
            this.SetModel(
                    await this.GetFacetsService().CreateThresholdsFacetViewAsync(
                            fullColumnId,
                            default(System.Threading.CancellationToken)));
        }

        this.Presenter.Attach(this.GetFacetView(), column);
        this.Presenter.ApplyPresentationInfo(presentationInfo);
        this.UpdateStatus();
    }

    public Morph.CSContracts.Facets.ThresholdsFacetView GetFacetView()
    {
        // An explicit cast, so it throws InvalidCastException if the model is some other kind of
        // view.
        return (Morph.CSContracts.Facets.ThresholdsFacetView)this.GetModel();
    }

    public override void OnFacetRefreshed()
    {
        this.Presenter.Refresh();
        this.UpdateStatus();
    }

    public override void OnFacetDetached()
    {
        base.OnFacetDetached();
        this.Presenter.Detach();
    }

    public override void QueueRefresh()
    {
        // BeginInvoke queues ApplyRefresh on the control's dispatcher and returns at once instead
        // of refreshing inline.
        this.Dispatcher.BeginInvoke(new Action(this.ApplyRefresh));
    }

    public override bool CanCommit
            => this.Presenter.CanCommit();

    public override bool HasSelection
            => this.Presenter.HasSelection();

    public override bool ShowsCount
            => this.Presenter.ShowsCount();

    private void UpdateStatus()
    {
        if (this.GetModel() is not null)
        {
            if (this.HasSelection)
            {
                // With a selection, the counts come from one state snapshot, and a zero count
                // prints as "No". For example, 0 selected of 12 gives "No of 12 values selected".
                var state = ((Morph.CSContracts.Facets.ListBasedFacetView)this.GetFacetView()).FetchState();
                var appliedSelectedCount = state.AppliedSelectedCount;
                var length = state.Length;
                var status = String.Format(
                                Morph.CSContracts.Localization.Localizer.Localize("{0} of {1} values selected"),
                                appliedSelectedCount == 0 ? "No" : appliedSelectedCount.ToString(),
                                length == 0 ? "No" : length.ToString());
                this.Status.SetStatus(
                        this.HasSelection,
                        this.ShowsCount,
                        status);
            }
            else
            {
                const int iy = 1;
                // Without a selection the count is Length minus one, floored at zero. A Length of
                // 5 shows "4 values", and a Length of 0 shows "0 values" rather than a negative
                // number.
                var count = Math.Max(0, ((Morph.CSContracts.Facets.ListBasedFacetView)this.GetFacetView()).Length - iy);
                var status = String.Format(
                                Morph.CSContracts.Localization.Localizer.Localize("{0} values"),
                                count.ToString());
                this.Status.SetStatus(
                        this.HasSelection,
                        this.ShowsCount,
                        status);
            }
        }
    }


    public override Morph.FSContracts.MetaColumn Column
    {
        get => base.Column;
        set
        {
            base.Column = value;
            // Keeps the presenter's column in step with the base value on every assignment.
            this.Presenter.SetColumn(value);
        }
    }

    private void OnEditClick(object b, System.Windows.RoutedEventArgs d)
    {
        WpfUtil.SetVisibility(false, this.ContentGrid);

        WpfUtil.SetVisibility(true, this.Editor);

        // The editor starts from the view's current mode and thresholds, which OnEditorSaved
        // compares against on save.
        var (thresholdsModeCurrent, currentThresholds) = this.GetFacetView().GetThresholds();

        this.Editor.SetThresholds(new DecimalCollection(currentThresholds));
        this.Editor.SetMode(thresholdsModeCurrent);
    }

    private void OnEditorSaved(object b, System.EventArgs d)
    {
        WpfUtil.SetVisibility(true, this.ContentGrid);

        WpfUtil.SetVisibility(false, this.Editor);

        var (thresholdsModeCurrent, currentThresholds) = this.GetFacetView().GetThresholds();

        var thresholdsNew = this.Editor.GetThresholds().ToArray();

        // SequenceEqual compares in order, so reordering the same values counts as a change. If
        // neither thresholds nor mode changed, no events are raised and the view is not written.
        if (    !currentThresholds.SequenceEqual(thresholdsNew) ||
                (thresholdsModeCurrent != this.Editor.GetMode()))
        {
            // Editing-ended and pin events are raised before the new thresholds are written to the
            // view.
            this.RaiseEditingEnded(System.EventArgs.Empty);
            this.RaisePinRequested(System.EventArgs.Empty);

            this.GetFacetView().SetThresholds(this.Editor.GetMode(), thresholdsNew.ToList());

            // Presenter and status are refreshed right away rather than through the queued
            // dispatcher refresh.
            this.OnFacetRefreshed();
        }
    }

    private void OnPresenterStateChanged(object b, System.EventArgs d)
    {
        this.UpdateStatus();
    }

    private void OnApplyRequested(object b, System.EventArgs d)
    {
        this.RaiseApplyRequested(d);
    }
    private void OnCloseRequested(object b, System.EventArgs d)
    {
        // Closing also ends editing, so listeners see both events in that order.
        this.RaiseCloseRequested(d);
        this.RaiseEditingEnded(d);
    }

    private void OnSortDirectionChanged(object b, System.EventArgs d)
    {
        this.RaiseSortDirectionChanged(d);
    }

    private void OnClearRequested(object b, System.EventArgs d)
    {
        this.RaiseClearRequested(d);
    }

    private void OnPinClicked(object b, System.EventArgs d)
    {
        this.RaisePinRequested(System.EventArgs.Empty);
    }

    public override FacetPresentationInfo PresentationInfo() => Presenter.GetPresentationInfo();

    public override bool IsSortable => Presenter.IsSortable();
    public override void Reset() => Presenter.Reset();

    /// <summary>
    /// The header is updated before the status line is rebuilt from the facet view.
    /// </summary>
    private void ApplyRefresh()
    {
        this.Presenter.UpdateHeader();
        this.UpdateStatus();
    }
}

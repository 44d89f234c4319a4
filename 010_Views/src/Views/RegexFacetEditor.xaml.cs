/*
 * Hosts the WPF editor for a regex facet: it loads or creates a RegexFacetView, copies its pattern
 * and case setting into the form, and maps the view's mode to four radio buttons. Each mode has a
 * progress bar that shows its row count as a percentage of the unfiltered column length. The bars
 * are filled by a callback queued on the dispatcher, and only while the view is valid and not
 * updating. A button switches the form into edit mode, and a commit sends the pattern to the view,
 * leaves edit mode and queues a redraw. CurrentMode is a snapshot taken by UpdateState from the
 * view's display data.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Morph.CSContracts.Facets;
using Morph.CSContracts.Filters;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

namespace Views
{
  internal sealed partial class RegexFacetEditor : FacetEditorBase
  {
    /// <summary>
    /// Set only by UpdateState, not by radio clicks, so GetModeDescription reports the last
    /// snapshot while RefreshActions uses the live radio selection.
    /// </summary>
    protected RegexSelection CurrentMode;

    /// <summary>
    /// True while the edit panel is shown instead of the view grid; it is cleared only when a
    /// commit succeeds.
    /// </summary>
    private bool _editMode;

    public RegexFacetEditor()
    {
      this.InitializeComponent();
    }

    public RegexFacetView GetFacetView()
    {
      return (RegexFacetView)(object)this.GetFacetViewBase();
    }

    public override async Task LoadFacetViewAsync(
        string filterName,
        int columnPosition,
        MetaColumn metacolumn,
        FacetViewBase facetView,
        FacetPresentationInfo facetAug,
        DatasetFacetService service)
    {
      await base.LoadFacetViewAsync(filterName, columnPosition, metacolumn, facetView, facetAug, service).ConfigureAwait(true);

      if (facetView == null)
      {
        // With no view passed in, a new one is created for the column with an empty pattern.
        RegexFacetView regexView = await this.GetFacetService().CreateRegexFacetViewAsync(columnPosition, string.Empty, false, CancellationToken.None).ConfigureAwait(true);
        this.SetFacetView(regexView);
      }

      // A fresh group name keeps these four radios apart from any other radios that share the same
      // name.
      this.ClearRadioGroups();
      this.RefreshLayout();
      this.UpdateLabels();
      this.RefreshActions();

      this.SetPattern2(this.GetFacetView().Pattern);
      // The view stores case-insensitivity and the checkbox shows sensitivity, so the value is
      // inverted here and inverted again in OnCommitted.
      this.SetCaseSensitive(!this.GetFacetView().CaseInsensitive);

      this.ApplyPresentationInfo(facetAug);

      // Save current state.
      this.UpdateState();
    }

    public override void RefreshLayout()
    {
      this.ScheduleRefresh();
      this.UpdateLabels();
    }

    public override void ScheduleRefresh()
    {
      // Queued rather than called directly, so the meters are read after the current work on the
      // UI thread has finished.
      this.Dispatcher.BeginInvoke(new Action(this.OnFacetViewUpdateIsCompleted));
    }

    public override void ResetView()
    {
      this.SetSelection(RegexSelection.All);
      base.ResetView();
    }

    public override bool IsActionConvertible
    {
      get { return ((FacetViewBase)this.GetFacetView()).SupportsToActionConversion; }
    }

    private void OnCheckedChanged(object sender, RoutedEventArgs e)
    {
      this.UpdateLabels();
      this.UpdateViewSelection();
      this.RefreshActions();

      // Notify of a change in filter or facet state.
      this.OnEditsChanged(EventArgs.Empty);
    }

    private void UpdateViewSelection()
    {
      this.GetFacetView().SetSelection(this.GetSelection());
    }

    private void ClearRadioGroups()
    {
      // Gives a name such as "All" followed by a new GUID, unique per call.
      string newGroupName = string.Format("All{0}", System.Guid.NewGuid());
      this.allRadio.GroupName = newGroupName;
      this.matchedRadio.GroupName = newGroupName;
      this.notMatchedRadio.GroupName = newGroupName;
      this.notTextRadio.GroupName = newGroupName;
    }

    private void UpdateLabels()
    {
      WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.Description), this.descriptionText);
      WpfUtil.SetVisibility(!this._editMode, this.viewGrid);
      WpfUtil.SetVisibility(this._editMode, this.editPanel);
    }

    /// <summary>
    /// The radios are checked in order, and NotText is returned when none of the first three is
    /// checked.
    /// </summary>
    private RegexSelection GetSelection()
    {
      if (this.allRadio.IsChecked.Value)
      {
        return RegexSelection.All;
      }

      if (this.matchedRadio.IsChecked.Value)
      {
        return RegexSelection.Matched;
      }

      if (this.notMatchedRadio.IsChecked.Value)
      {
        return RegexSelection.NotMatched;
      }

      return RegexSelection.NotText;
    }

    private void SetSelection(RegexSelection value)
    {
      switch (value)
      {
        case RegexSelection.All:
          this.allRadio.IsChecked = true;
          break;

        case RegexSelection.Matched:
          this.matchedRadio.IsChecked = true;
          break;

        case RegexSelection.NotMatched:
          this.notMatchedRadio.IsChecked = true;
          break;

        case RegexSelection.NotText:
          this.notTextRadio.IsChecked = true;
          break;

        // Unknown modes fall back to the All radio.
        default:
          this.allRadio.IsChecked = true;
          break;
      }
    }

    public override bool HasActiveSelection
    {
      get { return this.GetFacetView()?.HasSelection ?? false; }
    }

    public override bool HasPendingChanges
    {
      get { return this.GetFacetView()?.HasChanges ?? false; }
    }

    public override string GetModeDescription()
    {
      return EnumUtil.GetEnumDescription(this.CurrentMode);
    }

    private void RefreshActions()
    {
      // The action bar gets the live radio selection, not CurrentMode.
      this.actionBar.UpdateState(this.HasActiveSelection, this.HasPendingChanges, EnumUtil.GetEnumDescription(this.GetSelection()), null);
    }

    private void OnFacetViewUpdateIsCompleted()
    {
      // The meters and radios are updated only from a view that is present, valid and not
      // updating, but the action bar is refreshed in every case.
      if (this.GetFacetViewBase() != null && !this.GetFacetViewBase().IsInvalid && !this.GetFacetViewBase().IsUpdating)
      {
        RegexFacetState state = this.GetFacetView().GetDisplayData();
        this.SetSelection(state.Mode);
        this.SetMeters(state, RegexSelection.All);
        this.SetMeters(state, RegexSelection.Matched);
        this.SetMeters(state, RegexSelection.NotMatched);
        this.SetMeters(state, RegexSelection.NotText);
      }

      this.RefreshActions();
    }

    private ProgressIndicator GetWidget(RegexSelection selection)
    {
      switch (selection)
      {
        case RegexSelection.All:
          return this.allStatBar;

        case RegexSelection.Matched:
          return this.matchedStatBar;

        case RegexSelection.NotMatched:
          return this.notMatchedStatBar;

        case RegexSelection.NotText:
          return this.notTextStatBar;

        // Only the four modes have bars, and SetMeters is only called with those four.
        default:
          return null;
      }
    }

    private void SetMeters(RegexFacetState state, RegexSelection selection)
    {
      ProgressIndicator widget = this.GetWidget(selection);
      int count = 0;
      switch (selection)
      {
        case RegexSelection.All:
          count = state.AllCount;
          break;
        case RegexSelection.Matched:
          count = state.MatchedCount;
          break;
        case RegexSelection.NotMatched:
          count = state.NotMatchedCount;
          break;
        case RegexSelection.NotText:
          count = state.NotTextCount;
          break;
      }

      // With count 25 and UnfilteredColumnLength 200 this gives 12.5. A zero length gives 0
      // instead of dividing by zero.
      var percent = this.GetFacetViewBase().UnfilteredColumnLength > 0 ? ((double)count / this.GetFacetViewBase().UnfilteredColumnLength) * 100.0 : 0.0;
      widget.Value = percent;
      widget.Text = count.ToString();
    }

    /// <summary>
    /// The state is refreshed before the event is raised, so handlers that call GetModeDescription
    /// see the new mode.
    /// </summary>
    private void OnReportStateChanged(object sender, EventArgs e)
    {
      this.UpdateState();
      this.RaiseReportStateChanged(e);
    }

    private void OnStateChanged(object sender, EventArgs e)
    {
      this.RaiseStateChanged(e);
    }

    /// <summary>
    /// Here the event is raised before the snapshot is refreshed, so handlers still see the old
    /// mode.
    /// </summary>
    private void OnReportStateChanging(object sender, EventArgs e)
    {
      this.RaiseReportStateChanging(e);
      this.UpdateState();
    }

    private void OnShowEditFilterPanelButton_Click(object sender, RoutedEventArgs e)
    {
      this._editMode = true;
      this.UpdateLabels();
    }

    /// <summary>
    /// If the view rejects the pattern, focus goes back to the pattern box, the error is shown, and
    /// edit mode stays open. On success the label takes the description, edit mode closes and the
    /// meters are queued for a redraw.
    /// </summary>
    private void OnCommitted(object sender, RoutedEventArgs e)
    {
      try
      {
        this.GetFacetView().SetPattern(this.GetPattern(), !this.IsCaseSensitive(), CancellationToken.None);
      }
      catch (Exception ex)
      {
        this.patternBox.Focus();
        MessageDisplay.ShowError("Problem with that pattern!\r\n\r\n" + ex.Message, this);
        return;
      }

      this.descriptionText.Text = this.Description;
      this._editMode = false;
      this.ScheduleRefresh();
      this.UpdateLabels();
    }

    private void UpdateState()
    {
      RegexFacetState uiModel = this.GetFacetView().GetDisplayData();
      this.CurrentMode = uiModel.Mode;
    }

    public override FacetPresentationInfo GetPresentationInfo()
    {
      // Only the description is carried; pattern and mode stay in the facet view.
      return new RegexFacetPresentationInfo() { Description = this.Description };
    }

    public override void ApplyPresentationInfo(FacetPresentationInfo facetAug)
    {
      // Info of any other type is ignored, and the current description is kept.
      var castedFacetAug = facetAug as RegexFacetPresentationInfo;
      if (castedFacetAug != null)
      {
        this.Description = castedFacetAug.Description;
        this.descriptionText.Text = this.Description;
      }
    }

    public string GetPattern()
    {
      // Leading and trailing whitespace is dropped before the pattern reaches the view.
      return this.patternBox.Text.Trim();
    }

    public void SetPattern2(string pattern)
    {
      this.patternBox.Text = pattern;
    }

    public bool IsCaseSensitive()
    {
      // An indeterminate checkbox counts as case-insensitive.
      return this.caseSensitiveBox.IsChecked.GetValueOrDefault();
    }

    public void SetCaseSensitive(bool value)
    {
      this.caseSensitiveBox.IsChecked = value;
    }

    /// <summary>
    /// Backed by the edit text box and trimmed on read; descriptionText holds a copy that is
    /// updated only on commit or apply.
    /// </summary>
    public string Description
    {
      get { return this.descriptionBox.Text.Trim(); }
      set { this.descriptionBox.Text = value; }
    }
  }
}

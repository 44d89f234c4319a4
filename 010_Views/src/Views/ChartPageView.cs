/*
 * Hosts a chart category editor inside a panel page. It listens to the editor's changed and
 * modified events to refresh the project and to enable or disable the buttons. ShowChart swaps
 * editors: it detaches the old editor's handlers, fills the header from the new editor, loads
 * values, attaches handlers and sizes the host. IsValid validates and applies the edits, logs
 * them, records an undo entry, and then refreshes either the whole schema or only the chart
 * content. Closing goes through the panel context, so pending edits are validated before the panel
 * hides.
 */
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using System;
using System.Windows;

namespace Views
{
  /// <summary>
  /// Panel page that edits the settings of a chart.
  /// </summary>
  internal sealed partial class ChartPageView : ProjectPanelBase
  {
    private ChartWindow chartModel;

    public ChartPageView(ChartWindow chartWindow)
    {
      InitializeComponent();
      // The editor host's height depends on the page's actual height, so every resize recomputes
      // it.
      SizeChanged += OnSizeChanged;
      SetChartModel(chartWindow);
    }

    public ChartWindow GetChartModel()
    {
      return chartModel;
    }

    private void SetChartModel(ChartWindow value)
    {
      chartModel = value;
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      UpdateHeight();
    }

    public CategoryEditorBase GetContent()
    {
      return (CategoryEditorBase)ContentHost.Content;
    }

    public void ShowChart(CategoryEditorBase content)
    {
      if (GetContent() != null)
      {
        // Detaching from the outgoing editor keeps it from triggering refreshes on this page after
        // it has been replaced.
        GetContent().RemoveChanged(OnContentChanged);
        GetContent().RemoveModified(OnContentModified);
      }
      ContentHost.Content = content;
      PreviewImage.Source = content.GetIcon();
      TitleText.Text = content.GetSubtitle();
      DescriptionText.Text = content.GetFooterText();
      ValueEditor.LabelText = content.GetCaption();
      WpfUtil.SetVisibility(content.IsReadOnly(), NotePanel);
      WpfUtil.SetVisibility(content is ChartEditorPage, NoteBox);
      // Handlers are attached only after LoadValues, so events raised while the values load do not
      // reach this page.
      content.SetOwner(this);
      content.LoadValues();
      content.AddChanged(OnContentChanged);
      content.AddModified(OnContentModified);
      UpdateButtons();
      UpdateEditorVisibility();
      UpdateHeight();
    }

    public override void OnLoaded()
    {
      if (GetContent() != null)
      {
        GetContent().LoadValues();
      }
      NoteBox.Note = GetChart().Note;
    }

    public void RefreshPreview()
    {
      PreviewImage.Source = GetContent().GetIcon();
    }

    public void UpdateHeight()
    {
      if (ActualHeight > 0 && GetContent() != null)
      {
        GetContent().UpdateLayout();
        // Space left for the editor is the page height minus the content grid, value editor and
        // note box. When the editor is read-only, the note panel's height is subtracted too.
        double available = ActualHeight
          - WpfUtil.ActualHeightWithMargins(ContentGrid)
          - WpfUtil.ActualHeightWithMargins(ValueEditor)
          - WpfUtil.ActualHeightWithMargins(NoteBox)
          - (GetContent().IsReadOnly() ? WpfUtil.ActualHeightWithMargins(NotePanel) : 0);
        // Example: page 600, other parts 450, so 150 is available; a desired height of 200 becomes
        // 202 and is clamped to 150. A negative available space is first raised to 0, so the host
        // collapses rather than getting a negative height.
        double height = GetContent().DesiredSize.Height + 2;
        if (available < 0)
        {
          available = 0;
        }
        if (height > available)
        {
          height = available;
        }
        ContentHost.Height = height;
      }
    }

    private void OnContentChanged(object sender, EventArgs e)
    {
      // Re-running OnLoaded reloads the editor values and the note before the project host
      // refreshes.
      OnLoaded();
      GetProjectHost().RefreshSchema();
      GetProjectHost().RefreshViews();
      GetProjectHost().NotifyChanged();
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
      ClosePanel();
    }

    private void OnApplyClick(object sender, RoutedEventArgs e)
    {
      IsValid();
    }

    private void OnResetClick(object sender, RoutedEventArgs e)
    {
      GetContent().ResetChanges();
    }

    private void ClosePanel()
    {
      // An editor that keeps the panel open turns closing into a no-op, and so does compact chart
      // mode. Otherwise the panel hides unless ValidateActive returns exactly false, so both null
      // and true close it.
      if (GetContent().KeepsPanelOpen())
      {
        return;
      }
      if (!IsCompactChart())
      {
        bool? result = GetPanelContext().ValidateActive(false);
        if (result != false)
        {
          GetPanelContext().SetActive(null);
          GetPanelContext().HidePanel();
        }
      }
    }

    private void UpdateButtons()
    {
      // The up and down buttons are enabled only when comparing the editor against its chart data
      // records a change.
      ChangeRecorder changes = new ChangeRecorder();
      changes.AddData(GetContent().GetChartData());
      GetContent().CollectChanges(changes);
      SetButtonsEnabled(changes.HasChanges());
    }

    private void SetButtonsEnabled(bool enabled)
    {
      DownButton.IsEnabled = enabled;
      UpButton.IsEnabled = enabled;
    }

    public override bool IsValid()
    {
      ChangeRecorder changes = new ChangeRecorder();
      // Changes are collected before ApplyValues runs. If validation fails, nothing is applied,
      // logged or made undoable.
      changes.AddObject(GetChartModel().GetChart());
      GetContent().CollectChanges(changes);
      if (!GetContent().ValidateValues())
      {
        return false;
      }
      GetContent().ApplyValues();
      // Non-visual changes mark the owning action as edited, invalidate the chart, refresh the
      // schema and views, and start an auto-run when the project asks for one. Visual-only changes
      // refresh just the chart content.
      bool visualOnly = changes.HasOnlyVisualChanges();
      if (!visualOnly)
      {
        ((ActionBase)GetChartModel().GetChart().Action).IsEdited = true;
        GetChartModel().GetChart().Invalidate();
      }
      ActivityLog.Write(changes);
      GetProjectHost().AddUndo(new ChartUndoCommand(GetProjectHost(), changes, GetChartModel().GetChart()));
      if (!visualOnly)
      {
        GetProjectHost().RefreshSchema();
        GetProjectHost().RefreshViews();
      }
      else
      {
        GetChartModel().RefreshContent();
      }
      GetProjectHost().NotifyChanged();
      if (!visualOnly && GetProject().AutoRun)
      {
        AutoRunController.Run();
      }
      ClosePanel();
      return true;
    }

    public Chart GetChart()
    {
      if (GetChartModel() != null)
      {
        return (Chart)GetChartModel().ModelObject;
      }
      return null;
    }

    public override bool? ValidateOptions(bool showPrompt)
    {
      ChangeRecorder changes = new ChangeRecorder();
      changes.AddObject(GetChartModel().GetChart());
      GetContent().CollectChanges(changes);
      // Returns null when nothing changed; otherwise returns the confirmation helper's answer,
      // passing showPrompt through.
      if (changes.HasChanges())
      {
        return ChartDialogHelper.ConfirmApply(this, showPrompt);
      }
      return null;
    }

    public override void OnActiveChanged(bool reload = true)
    {
      if (GetContent() != null)
      {
        // Pending edits are discarded, and the values are reloaded unless reload is false. The
        // buttons are disabled because no edits remain.
        GetContent().ResetChanges();
        ((ActionBase)GetChartModel().GetChart().Action).IsEdited = true;
        if (reload)
        {
          GetContent().LoadValues();
        }
        SetButtonsEnabled(false);
        UpdateHeight();
      }
    }

    public override void OnUnloaded()
    {
      UpdateEditorVisibility();
    }

    public override void Refresh()
    {
      UpdateEditorVisibility();
    }

    private void UpdateEditorVisibility()
    {
      WpfUtil.SetVisibility(!IsCompactChart(), ValueEditor);
    }

    private bool IsCompactChart()
    {
      // Compact mode applies only to ChartEditorPage contents. In that mode the value editor is
      // hidden and ClosePanel leaves the panel shown.
      return GetProjectHost().IsCompactMode() && GetContent() is ChartEditorPage;
    }

    private void OnNoteChanged(object sender, ActionArgs e)
    {
      // The undo entry is built with the old note before the chart's note is overwritten.
      AppServices.GetProjectHost().AddUndo(new ChangeLogEntry(GetProjectHost(), GetChart(), GetChart().Note, NoteBox.Note));
      GetChart().Note = NoteBox.Note;
      AppServices.GetProjectHost().NotifyChanged();
    }

    private void OnContentModified(object sender, EventArgs e)
    {
      UpdateButtons();
    }
  }
}

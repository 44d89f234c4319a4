/*
 * Shows one chart editor at a time in contentHost and picks it from the context's selected action
 * object: the table editor when nothing is selected, otherwise a category or series editor.
 * ShowContent moves the five editor event subscriptions from the old editor to the new one, wires
 * in the error reporter and chart view, and refreshes the labels, height, thumbnail, title and
 * navigation buttons. The editor's events feed back into the page: an apply rebuilds the editor
 * from the selection and marks the document changed. A commit applies the editor's recorded
 * changes to the context and clears the selection, so the next refresh falls back to the table
 * editor.
 */
using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Charting;

namespace App.Views
{
  internal sealed partial class AnalysisPage : PageBase, IPageHost
  {
    /// <summary>
    /// Set once by the constructor. GetAnalysis and GetChart return null when it is null, but
    /// RefreshContent, ShowContent and TryCommit dereference it directly.
    /// </summary>
    private IAnalysisContext _context;

    public AnalysisPage(IAnalysisContext context)
    {
      InitializeComponent();
      // The editor area is sized to the space the other parts leave, so it is recomputed on every
      // resize of the page.
      SizeChanged += (sender, e) => UpdateContentHeight();

      SetContext(context);
    }
    public IAnalysisContext GetContext() => _context;

    private void SetContext(IAnalysisContext context)
    {
      _context = context;
    }

    public AnalysisChart GetAnalysis()
    {
      return GetContext()?.AnalysisChart();
    }
    public ChartCore GetChart()
    {
      return GetContext()?.ChartCore();
    }

    /// <summary>
    /// With no selected action object the whole table is edited; a selection that is neither a
    /// Category nor a Series leaves the editor null, and the shown editor stays.
    /// </summary>
    public void RefreshContent()
    {
      ChartEditor categoryOrSeries = null;

      // The selection is read from the view again for each test. Category is tested before Series,
      // so an object that is both gets the category editor.
      if (GetContext().AnalysisChartView().GetSelectedActionObject() == null)
      {
        categoryOrSeries = new TableEditor(GetChart());
      }
      else
      {
        Category cat = GetContext().AnalysisChartView().GetSelectedActionObject() as Category;
        if (cat != null)
        {
          categoryOrSeries = new CategoryEditor(cat);
        }
        else
        {
          Series series = GetContext().AnalysisChartView().GetSelectedActionObject() as Series;
          if (series != null)
          {
            categoryOrSeries = new SeriesEditor(series, GetChart());
          }
        }
      }

      if (categoryOrSeries != null)
      {
        ShowContent(categoryOrSeries);
      }
    }

    public ChartEditor GetCurrentContent()
    {
      return (ChartEditor)contentHost.Content;
    }

    public void ShowContent(ChartEditor c)
    {
      // Contents is null before the first editor is shown. Detaching first stops a replaced
      // editor's events from still driving this page.
      if (GetCurrentContent() != null)
      {
        GetCurrentContent().Applied -= Properties_NameChanged;
        GetCurrentContent().StateChanged -= PropertiesIsValidChanged;
        GetCurrentContent().Refreshed -= PropertiesRefresh;
        GetCurrentContent().IconChanged -= PropertiesIconChanged;
        GetCurrentContent().ContentRequested -= PropertiesContentRequested;
      }

      // The editor goes into the host before it is configured. Handlers are attached only after
      // UpdateControls, so events it raises during that first update do not reach this page.
      contentHost.Content = c;
      c.SetErrorReporter(GetContext().ErrorReporter());
      c.SetChartView(GetContext().AnalysisChartView());

      helpText.Text = c.MiniHelp;
      titleBox.Text = c.Caption();
      WpfUtil.SetVisibility(c.IsFooterVisible(), warningPanel);
      // The note box is shown only while the table editor is shown.
      WpfUtil.SetVisibility(c is TableEditor, noteBox);
      c.UpdateControls();

      c.Applied += Properties_NameChanged;
      c.StateChanged += PropertiesIsValidChanged;
      c.Refreshed += PropertiesRefresh;
      c.IconChanged += PropertiesIconChanged;
      c.ContentRequested += PropertiesContentRequested;

      UpdateContentHeight();
      RefreshThumbnail();
      RefreshTitle();
      UpdateButtons();
    }

    public override void OnActivated()
    {
      RefreshContent();
      LoadNote();
    }

    public void UpdateContentHeight()
    {
      // Nothing is measured before layout has given the page a height, or while no editor is
      // shown.
      if (ActualHeight > 0 && GetCurrentContent() != null)
      {
        // Forces a measure so that DesiredSize reflects the editor's current controls.
        GetCurrentContent().UpdateLayout();
        // Example: page 600, grid 100, title 30, note 70, footer hidden gives 400; a desired 250
        // becomes 252 and is used, while a desired 500 becomes 502 and is capped at 400. A
        // negative remainder is clamped to 0.
        double height1 = ActualHeight
                         - WpfUtil.ActualHeightWithMargins(contentGrid)
                         - WpfUtil.ActualHeightWithMargins(titleBox)
                         - WpfUtil.ActualHeightWithMargins(noteBox)
                         - (GetCurrentContent().IsFooterVisible() ? WpfUtil.ActualHeightWithMargins(warningPanel) : 0);
        double height2 = GetCurrentContent().DesiredSize.Height + 2;
        if (height1 < 0)
        {
          height1 = 0;
        }
        if (height2 > height1)
        {
          height2 = height1;
        }
        contentHost.Height = height2;
      }
    }

    private void Properties_NameChanged(object sender, ObjectEventArgs<ChangeRecorder> e)
    {
      // OnActivated builds a fresh editor from the current selection and reloads the note before
      // the script text and the document's changed flag are updated.
      OnActivated();
      UpdateContentHeight();
      GetContext().UpdateScriptViewerText();
      GetDocument().IsChanged = true;
    }

    private void PropertiesIsValidChanged(object sender, EventArgs e)
    {
      UpdateButtons();
    }

    private void PropertiesIconChanged(object sender, EventArgs e)
    {
      RefreshThumbnail();
    }

    private void PropertiesRefresh(object sender, EventArgs e)
    {
      UpdateContentHeight();
    }

    private void PropertiesContentRequested(object sender, ObjectEventArgs<ChartEditor> e)
    {
      // Clearing the selection keeps later RefreshContent calls on the table editor that was
      // requested.
      if (e.Object is TableEditor)
      {
        GetContext().SetSelectedActionObject(null);
      }
      ShowContent(e.Object);
    }

    private void CancelButtonClick(object sender, RoutedEventArgs e)
    {
      // Null (nothing to confirm) and true both go on. Only an explicit refusal stops the cancel.
      bool? result = TryNavigate(false);
      if (result == false)
      {
        return;
      }
      ToggleDisplayMetrics();
    }

    private void ApplyButtonClick(object sender, RoutedEventArgs e)
    {
      if (TryCommit())
      {
        ToggleDisplayMetrics();
      }
    }

    private void ResetButtonClick(object sender, RoutedEventArgs e)
    {
      GetCurrentContent().Reset();
    }

    private void ToggleDisplayMetrics()
    {
      // The output pane is selected only when the editor is not already showing its metrics pane.
      if (GetCurrentContent().IsMetricsPaneVisible())
      {
        return;
      }

      GetWorkspace().SetOutputSelected(true, true);
    }

    private void UpdateButtons()
    {
      SetButtonsEnabled(CanNavigate());
    }

    private void SetButtonsEnabled(bool enabled)
    {
      nextButton.IsEnabled = enabled;
      previousButton.IsEnabled = enabled;
    }

    /// <summary>
    /// An invalid editor blocks the commit. An editor that cannot navigate counts as committed
    /// without applying anything. Otherwise its recorded changes are applied and the selection is
    /// cleared.
    /// </summary>
    public override bool TryCommit()
    {
      if (!GetCurrentContent().IsValid())
      {
        return false;
      }
      if (!GetCurrentContent().CanNavigate())
      {
        return true;
      }
      ChangeRecorder changes = GetCurrentContent().TryCommit();
      GetContext().ApplyChanges(changes, false);
      GetContext().SetSelectedActionObject(null);
      return true;
    }

    public bool CanNavigate()
    {
      return GetCurrentContent() != null && GetCurrentContent().CanNavigate();
    }

    public override bool? TryNavigate(bool force)
    {
      if (CanNavigate())
      {
        // Returns null when no editor is shown or it cannot navigate; otherwise returns the
        // confirmation result.
        return EditorHelper.ConfirmNavigation(this, force);
      }
      return null;
    }

    public override void Reset(bool updateControls = true)
    {
      if (GetCurrentContent() != null)
      {
        GetCurrentContent().Reset();
        if (updateControls)
        {
          GetCurrentContent().UpdateControls();
        }
        // The buttons are disabled after a reset whatever CanNavigate would report.
        SetButtonsEnabled(false);
        UpdateContentHeight();
      }
    }

    /// <summary>
    /// Note edits are written straight into the analysis object rather than going through the
    /// editor commit path.
    /// </summary>
    private void AnalysisNotesEditORM(object sender, ChangeEventArgs e)
    {
      ((AnalysisObject)GetAnalysis()).Note = noteBox.Note;
      GetDocument().IsChanged = true;
    }

    public void RefreshThumbnail()
    {
      if (GetCurrentContent() != null)
      {
        thumbnailImage.Source = GetCurrentContent().GetIcon();
      }
    }

    public void RefreshTitle()
    {
      if (GetCurrentContent() != null)
      {
        // The parent name must be set before the pane string is read.
        GetCurrentContent().SetParentName(((AnalysisObject)GetAnalysis()).Name);
        nameText.Text = GetCurrentContent().GetPaneString();
      }
    }

    public void LoadNote()
    {
      if (GetAnalysis() != null)
      {
        noteBox.Note = ((AnalysisObject)GetAnalysis()).Note;
      }
    }

    public override bool IsReadOnly => false;
  }
}

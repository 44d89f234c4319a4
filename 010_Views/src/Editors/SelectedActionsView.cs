/*
 * Shows the table control's selected actions as a WPF detail panel: a summary line with the count
 * and table name, then one grid row per action, plus an extra row for each non-empty note. Refresh
 * rebuilds the grid from scratch, then sets whether the copy button is enabled and fits the list's
 * height between header, summary and footer. Size changes repeat the height fit. Escape and the
 * close button both close the view.
 */
using System.Windows;
using System.Windows.Input;
using Morph.Controls.Workspace;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
namespace Editors;

internal sealed partial class SelectedActionsView : DetailControl
{
    private WorkspaceTableControl tableControl;

    public SelectedActionsView() => this.InitializeComponent();

    /// <summary>
    /// Chains to the parameterless constructor so the XAML elements exist before the summary text
    /// is written.
    /// </summary>
    public SelectedActionsView(WorkspaceTableControl e0)
      : this()
    {
      this.SetTableControl(e0);
      // Needs the table control already set by the line above; Refresh sets this text again.
      this.SummaryText.Text = string.Format(StringTable.bgw(1647221402), (object) this.GetTableControl().SelectedActions.Count, (object) e0.Table.Name);
    }

    public WorkspaceTableControl GetTableControl() => this.tableControl;

    private void SetTableControl(WorkspaceTableControl e0) => this.tableControl = e0;

    private void Control_SizeChanged(object sender, SizeChangedEventArgs e) => this.UpdateListHeight();

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      // Escape closes the view, but the event still goes on to base handling and is not marked
      // handled.
      if (e.Key == Key.Escape)
        this.CloseView();
      base.OnPreviewKeyDown(e);
    }

    private void UpdateListHeight()
    {
      // Before the first layout pass ActualHeight is zero, so the list is not sized yet.
      if (this.ActualHeight <= 0.0)
        return;
      // Forces layout so DesiredSize counts rows Refresh just added.
      this.ActionGrid.UpdateLayout();
      // Example: height 500 minus header 40, summary 30 and footer 50 leaves 380; a grid wanting
      // 420 (+2) is capped at 380, one wanting 200 gets 202.
      double available = this.ActualHeight
        - WpfUtil.ActualHeightWithMargins(this.Header)
        - WpfUtil.ActualHeightWithMargins(this.SummaryText)
        - WpfUtil.ActualHeightWithMargins(this.FooterPanel);
      double height = this.ActionGrid.DesiredSize.Height + 2.0;
      // WPF rejects a negative Height, so the space is clamped to zero.
      if (available < 0.0)
        available = 0.0;
      if (height > available)
        height = available;
      this.ActionList.Height = height;
    }

    public override void Refresh()
    {
      this.SummaryText.Text = string.Format(StringTable.bgw(1647221402), (object) this.GetTableControl().SelectedActions.Count, (object) this.GetTableControl().Table.Name);
      // Clearing both rows and children keeps repeated refreshes from stacking old rows.
      this.ActionGrid.RowDefinitions.Clear();
      this.ActionGrid.Children.Clear();
      foreach (ActionBase action in this.GetTableControl().SelectedActions)
      {
        WpfUtil.AddGridRow(this.ActionGrid, default(GridLength?), default(double?));
        ActionItemControl item = new ActionItemControl();
        item.Text = action.LongDisplayName;
        item.ToolTip = StringUtil.AbbreviateWithEllipsis(action.LongDisplayName, 150);
        item.mex(24.0);
        item.mev(24.0);
        item.Image = ActionInfoProvider.fwz(action);
        item.mez(ColumnValues.kka(action));
        item.Margin = new Thickness(20.0, 10.0, 10.0, 10.0);
        // The active action is matched by reference, not by equality.
        item.mfd(ReferenceEquals(action, this.GetTableControl().ActiveAction));
        item.mfb(3);
        // Row Count - 1 is the row just added.
        WpfUtil.AddToGrid(item, this.ActionGrid, 0, this.ActionGrid.RowDefinitions.Count - 1, 1, 1);
        // Three actions with one note give four rows; the larger left margin indents the note
        // under its action.
        if (!string.IsNullOrEmpty(action.Note))
        {
          NoteLinkPanel notePanel = new NoteLinkPanel();
          notePanel.Note = action.Note;
          notePanel.Margin = new Thickness(42.0, 3.0, 5.0, 3.0);
          WpfUtil.AddGridRow(this.ActionGrid, default(GridLength?), default(double?));
          WpfUtil.AddToGrid(notePanel, this.ActionGrid, 0, this.ActionGrid.RowDefinitions.Count - 1, 1, 1);
        }
      }
      this.UpdateButtons();
      // Runs last, once all rows exist.
      this.UpdateListHeight();
    }

    private void UpdateButtons()
    {
      WpfUtil.EnableControls(AppIcons.hdy().CanCopySelectedActions, new UIElement[] { this.CopyButton });
    }

    private void CopyButton_Click(object sender, RoutedEventArgs e) => this.abet().CopySelectedActions();

    private void RemoveButton_Click(object sender, RoutedEventArgs e) => this.abet().RemoveSelectedActions();

    private void CloseButton_Click(object sender, RoutedEventArgs e) => this.CloseView();

    private void CloseView() => this.abev().oyl(true, true);
}

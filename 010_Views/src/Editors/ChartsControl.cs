/*
 * Section view for a ChartsSection that fills a chart selector with one ChartItem per chart name.
 * When the section is incomplete, the selector is swapped for an overlay that shows the
 * configuration error. Clicking that overlay asks for configuration.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Boards;
using Morph.CSContracts.Boards.Table;
using Morph.CSContracts.Util;

namespace Editors
{
  internal sealed partial class ChartsControl : SectionView
  {

    public ChartsControl()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Board is set before the section, and both must be set before the chart list is built from
    /// them.
    /// </summary>
    public ChartsControl(ChartsSection c, Board b)
    {
      this.InitializeComponent();
      this.SetBoard(b);
      this.SetSection((Section) c);
    }

    protected ChartsSection GetChartsSection()
    {
      return (ChartsSection) this.GetSection();
    }

    /// <summary>
    /// Rebuilds the selector from scratch and selects the first chart, or nothing when the section
    /// has no names. Visibility is updated afterwards so the overlay reflects the current state.
    /// </summary>
    public override void RefreshChartList()
    {
      this.chartSelector.Items.Clear();
      foreach (string chartName in this.GetChartsSection().ChartNames)
      {
        ChartItem comboBoxItem = new ChartItem(this.GetBoard(), this.GetChartsSection(), chartName);
        this.chartSelector.Items.Add((object) comboBoxItem);
      }
      this.chartSelector.SelectedItem = this.chartSelector.Items.Count > 0 ? this.chartSelector.Items[0] : (object) null;
      this.chartSelector.Refresh();
      this.UpdateVisibility();
    }

    public override void ResetChartList()
    {
      this.chartSelector.SelectionChanged();
    }

    /// <summary>
    /// The selector and the overlay are shown as opposites; the error text is filled only when the
    /// overlay is visible.
    /// </summary>
    protected override void UpdateVisibility()
    {
      WpfUtil.SetVisibility(!this.GetChartsSection().IsIncomplete, new UIElement[1]
      {
        (UIElement) this.chartSelector
      });
      WpfUtil.SetVisibility(this.GetChartsSection().IsIncomplete, new UIElement[1]
      {
        (UIElement) this.emptyOverlay
      });
      if (!this.GetChartsSection().IsIncomplete)
        return;
      this.errorText.Text = this.GetChartsSection().ConfigurationError;
    }

    /// <summary>
    /// Clicking the overlay requests configuration only when this view is configurable.
    /// </summary>
    private void OnEmptyOverlayMouseDown(object s, MouseButtonEventArgs t)
    {
      if (this.IsConfigurable())
        this.OnConfigureRequested(EventArgs.Empty);
    }
  }
}

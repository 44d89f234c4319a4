/*
 * Shows a TextBlock's full text as a tooltip only while the text is cut off horizontally, checking
 * again whenever the size or the text changes. It also swaps the foreground between two resource
 * brushes as the block is enabled or disabled.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;

#nullable disable
namespace App.Views
{
  internal sealed class TrimmedTextBlock : TextBlock
  {
    public TrimmedTextBlock()
    {
      this.SizeChanged += new SizeChangedEventHandler(this.OnSizeChanged);
      // FindResource throws if either brush key cannot be found.
      this.IsEnabledChanged += (DependencyPropertyChangedEventHandler) ((e, s) => this.Foreground = this.IsEnabled ? (System.Windows.Media.Brush) this.FindResource((object) StringResources.Get(1620345299)) : (System.Windows.Media.Brush) this.FindResource((object) StringResources.Get(1620344875)));
      // Text has no change event on TextBlock, so the dependency-property descriptor is used to
      // hear Text changes while the block is loaded.
      this.Loaded += (e, s) =>
      {
        DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof (TextBlock));
        // Removing before adding keeps a single handler when Loaded fires more than once.
        descriptor.RemoveValueChanged(this, new EventHandler(this.OnTextChanged));
        descriptor.AddValueChanged(this, new EventHandler(this.OnTextChanged));
        this.UpdateToolTip(this);
      };
      // Detaches on unload, because the descriptor holds its handlers and would otherwise keep the
      // block alive.
      this.Unloaded += (e, s) => DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof (TextBlock)).RemoveValueChanged(this, new EventHandler(this.OnTextChanged));
    }

    /// <summary>
    /// The tooltip object this class set last, so clearing it leaves a tooltip assigned elsewhere
    /// in place.
    /// </summary>
    private object autoToolTip;

    private void UpdateToolTip(TextBlock e)
    {
      // Skips empty text, unlaid-out blocks (width 0) and wrapping text, which never gets cut
      // horizontally, clearing a tooltip set here earlier.
      if (string.IsNullOrEmpty(e.Text) || e.ActualWidth == 0.0 || e.TextWrapping != TextWrapping.NoWrap)
      {
        this.ClearAutoToolTip(e);
        return;
      }
      // Measuring with unbounded space gives the width the one-line text wants. For example, text
      // that wants 120 but is shown in 80 gets a tooltip of at most 150 characters.
      e.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
      double width = e.DesiredSize.Width;
      if (e.ActualWidth < width)
      {
        this.autoToolTip = StringUtil.AbbreviateWithEllipsis(e.Text, 150);
        ToolTipService.SetToolTip(e, this.autoToolTip);
      }
      else
        ToolTipService.SetToolTip(e, null);
    }

    private void ClearAutoToolTip(TextBlock e)
    {
      if (this.autoToolTip != null && ReferenceEquals(ToolTipService.GetToolTip(e), this.autoToolTip))
        ToolTipService.SetToolTip(e, null);
      this.autoToolTip = null;
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      this.UpdateToolTip(this);
    }

    private void OnTextChanged(object sender, EventArgs e)
    {
      this.UpdateToolTip(this);
    }
  }
}

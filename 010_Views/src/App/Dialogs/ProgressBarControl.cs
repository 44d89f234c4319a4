/*
 * A hand-drawn progress bar: a bordered grid holds a fill rectangle with a text block layered over
 * it in the same cell. The fill width comes from Value as a percentage of the control's
 * ActualWidth. It is applied as a margin on the opposite side, so the rectangle stretches over the
 * rest. A null Value switches to an indeterminate look that covers the whole width with the
 * divider brush. The bar is recomputed whenever the value, the size or the visibility changes.
 */
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace App.Dialogs
{
  internal sealed class ProgressBarControl : UserControl
  {
    private readonly TextBlock textBlock;
    private readonly Rectangle fillRectangle;
    private readonly Border border;
    private double? progressValue;
    /// <summary>
    /// Tracks which brush is applied, so FindResource runs only when the bar switches between null
    /// and numeric values.
    /// </summary>
    private bool isIndeterminate;
    /// <summary>
    /// Read only inside UpdateBar, so a new setting shows on the next value, size or visibility
    /// change.
    /// </summary>
    private bool fillFromRight;

    public ProgressBarControl()
    {
      Grid grid = new Grid();
      this.border = ControlFactory.CreateBorder(grid, "PrimaryHueLightBrush", "PrimaryHueMidBrush", new Thickness?(), new Thickness?(), new CornerRadius?(), new Thickness?());
      this.Content = this.border;
      this.textBlock = ControlFactory.CreateTextBlock(string.Empty, new Thickness?(new Thickness(2.0)), HorizontalAlignment.Center, VerticalAlignment.Center, false, true, false);
      this.fillRectangle = new Rectangle()
      {
        Fill = (Brush) this.FindResource("PrimaryHueMidBrush"),
        Stretch = Stretch.Fill
      };
      // The rectangle is added before the text block in the same cell, so the text draws on top of
      // the fill.
      WpfUtil.AddToGrid(this.fillRectangle, grid, 0, 0);
      WpfUtil.AddToGrid(this.textBlock, grid, 0, 0);
      this.SizeChanged += new SizeChangedEventHandler(this.BasicProgressBar_SizeChanged);
      this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.ProgressBar_IsVisibleChanged);
    }

    public bool FillFromRight
    {
      get
      {
        return this.fillFromRight;
      }
      set
      {
        this.fillFromRight = value;
      }
    }

    public string Text
    {
      get
      {
        return this.textBlock.Text;
      }
      set
      {
        this.textBlock.Text = value;
        // The tooltip mirrors the text, so a label clipped by a narrow bar can still be read.
        this.ToolTip = value;
      }
    }

    public HorizontalAlignment TextHorizontalAlignment
    {
      get
      {
        return this.textBlock.HorizontalAlignment;
      }
      set
      {
        this.textBlock.HorizontalAlignment = value;
      }
    }

    public double? Value
    {
      get
      {
        return this.progressValue;
      }
      set
      {
        double? newValue = value;
        // Null is accepted; any other value must lie in the inclusive range 0 to 100, so 0 and 100
        // pass and 100.5 throws.
        if ((newValue.HasValue ? (NumberUtil.IsBetween(newValue.Value, 0.0, 100.0, true, true) ? 1 : 0) : 1) == 0)
          throw new ArgumentOutOfRangeException("Value must be between 0 and 100.");
        this.progressValue = value;
        this.UpdateBar();
      }
    }

    public Thickness GetBorderThickness()
    {
      return this.border.BorderThickness;
    }

    public void SetBorderThickness(Thickness value)
    {
      this.border.BorderThickness = value;
    }

    public Brush GetFillBrush()
    {
      return this.fillRectangle.Fill;
    }

    public void SetFillBrush(Brush value)
    {
      this.fillRectangle.Fill = value;
    }

    private void UpdateBar()
    {
      double? current = this.progressValue;
      if (!current.HasValue)
      {
        if (!this.isIndeterminate)
        {
          // A brush set through SetFillBrush is replaced here, and again when a number returns.
          this.fillRectangle.Fill = (Brush) this.FindResource("MaterialDesignDivider");
          this.fillRectangle.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
          this.isIndeterminate = true;
        }
      }
      else
      {
        if (this.isIndeterminate)
        {
          this.fillRectangle.Fill = (Brush) this.FindResource("PrimaryHueMidBrush");
          this.isIndeterminate = false;
        }
        // For example, 25 on a 200-wide bar gives 50, so the right margin becomes 150.
        double width = current.Value * this.ActualWidth / 100.0;
        // A positive value too small to draw, such as 0.3 on 200 wide (0.6), is raised to 1 so
        // that progress stays visible; exactly 0 stays 0.
        if (width < 1.0)
        {
          double? latest = this.progressValue;
          double valueOrDefault = latest.GetValueOrDefault();
          if (valueOrDefault > 0.0 & latest.HasValue)
            width = 1.0;
        }
        if (this.FillFromRight)
          this.fillRectangle.Margin = new Thickness(this.ActualWidth - width, 0.0, 0.0, 0.0);
        else
          this.fillRectangle.Margin = new Thickness(0.0, 0.0, this.ActualWidth - width, 0.0);
      }
    }

    /// <summary>
    /// ActualWidth changes with the size, so the pixel width has to be recomputed.
    /// </summary>
    private void BasicProgressBar_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      this.UpdateBar();
    }

    private void ProgressBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      this.UpdateBar();
    }
  }
}

/*
 * Lays out a row of color swatch buttons on a 30-unit-high canvas, one per palette color, followed
 * by a custom swatch that opens a color dialog. Hovering a swatch raises it by 4 units, and a 20
 * ms dispatcher timer, running between Loaded and Unloaded, drops all swatches back once the
 * pointer is outside the canvas. Clicking a palette swatch or the custom swatch stores the
 * selected color and raises ColorChanged. SetPalette replaces the palette and rebuilds every
 * swatch, detaching handlers from the old ones first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Morph.CSContracts.Util;

namespace App
{
  internal sealed class ColorPaletteControl : UserControl
  {
    /// <summary>
    /// Canvas children are created in palette order with the custom swatch added last, so a palette
    /// index is also the index of its swatch in GetSwatches.
    /// </summary>
    private List<Color> palette = new List<Color>();
    private DispatcherTimer hoverTimer;
    private Canvas canvas;
    private SwatchButton customSwatch;
    private bool showNone = true;
    private Color selectedColor;
    private EventHandler colorChanged;
    /// <summary>
    /// Passed by ref to the color dialog, so that call can replace the array, and GetCustomColors
    /// then returns the replacement.
    /// </summary>
    private int[] customColors;

    public ColorPaletteControl()
    {
      // The timer is started by the Loaded handler and stopped by OnUnloaded, so it only ticks
      // while the control is in a loaded tree.
      this.hoverTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 0, 0, 20) };
      this.hoverTimer.Tick += new EventHandler(this.OnTimerTick);
      this.Loaded += (RoutedEventHandler) ((sender, args) => this.hoverTimer.Start());
      this.Unloaded += new RoutedEventHandler(this.OnUnloaded);
      this.canvas = new Canvas() { Height = 30.0 };
      this.Content = (object) this.canvas;
      this.BuildSwatches();
    }

    private void BuildSwatches()
    {
      // Detaches handlers from the existing swatches before they are cleared, so a rebuild leaves
      // no old swatch still subscribed to this control.
      foreach (SwatchButton swatch in this.GetSwatches())
      {
        swatch.MouseEnter -= new MouseEventHandler(this.OnSwatchMouseEnter);
        swatch.MouseLeave -= new MouseEventHandler(this.OnSwatchMouseLeave);
        if (swatch != this.customSwatch)
          swatch.Click -= new RoutedEventHandler(this.OnSwatchClick);
      }
      if (this.customSwatch != null)
        this.customSwatch.Click -= new RoutedEventHandler(this.OnCustomSwatchClick);
      this.canvas.Children.Clear();
      double left = 0.0;
      for (int index = 0; index <= this.palette.Count - 1; ++index)
      {
        SwatchButton newSwatch = new SwatchButton();
        // Swatches alternate by 1-based position: even positions get SwatchStyle.CloseColor and
        // odd ones SwatchStyle.FarColor.
        newSwatch.fop(NumberUtil.IsEvenNumber(index + 1) ? SwatchStyle.CloseColor : SwatchStyle.FarColor);
        newSwatch.Margin = new Thickness(2.0, 4.0, 2.0, 0.0);
        newSwatch.VerticalAlignment = VerticalAlignment.Center;
        newSwatch.HorizontalAlignment = HorizontalAlignment.Left;
        newSwatch.Width = 12.0;
        newSwatch.Height = 24.0;
        newSwatch.fos(this.palette[index]);
        SwatchButton swatch = newSwatch;
        Canvas.SetLeft((UIElement) swatch, left);
        Canvas.SetTop((UIElement) swatch, 4.0);
        // The gap after a swatch is 4 when its 1-based position is even and 2 when odd, which
        // groups swatches in pairs: lefts run 0, 14, 30, 44 for four 12-wide swatches.
        left += swatch.Width + (double) (NumberUtil.IsEvenNumber(index + 1) ? 4 : 2);
        swatch.MouseEnter += new MouseEventHandler(this.OnSwatchMouseEnter);
        swatch.MouseLeave += new MouseEventHandler(this.OnSwatchMouseLeave);
        swatch.Click += new RoutedEventHandler(this.OnSwatchClick);
        this.canvas.Children.Add((UIElement) swatch);
      }
      ColorPaletteControl owner = this;
      SwatchButton custom = new SwatchButton() { ToolTip = (object) "Custom Color", Margin = new Thickness(2.0, 4.0, 2.0, 0.0), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left, Width = 12.0, Height = 24.0 };
      custom.fos(Colors.Transparent);
      owner.customSwatch = custom;
      this.canvas.Children.Add((UIElement) this.customSwatch);
      // The custom swatch sits 4 units past the last palette swatch's advance, or at 4 when the
      // palette is empty.
      Canvas.SetLeft((UIElement) this.customSwatch, left + 4.0);
      Canvas.SetTop((UIElement) this.customSwatch, 4.0);
      this.customSwatch.MouseEnter += new MouseEventHandler(this.OnSwatchMouseEnter);
      this.customSwatch.MouseLeave += new MouseEventHandler(this.OnSwatchMouseLeave);
      this.customSwatch.Click += new RoutedEventHandler(this.OnCustomSwatchClick);
      // The custom swatch is shown or hidden by ShowNone.
      WpfUtil.SetVisibility(this.showNone, this.customSwatch);
    }

    private void OnSwatchMouseEnter(object sender, MouseEventArgs args)
    {
      foreach (SwatchButton swatch in this.GetSwatches())
        Canvas.SetTop((UIElement) swatch, 4.0);
      // Resets every swatch to top 4 first, so only the hovered swatch is raised to 0.
      Canvas.SetTop((UIElement) (SwatchButton) sender, 0.0);
      args.Handled = true;
    }

    private void OnSwatchMouseLeave(object sender, MouseEventArgs args)
    {
      SwatchButton element = (SwatchButton) sender;
      Point position = args.GetPosition((IInputElement) element);
      // Leaving through the bottom edge within the swatch's width keeps it raised; any other exit
      // lowers it.
      if (NumberUtil.IsBetween<double>(position.X, 0.0, element.ActualWidth, true, true) && position.Y > element.ActualHeight)
        return;
      Canvas.SetTop((UIElement) (SwatchButton) sender, 4.0);
      args.Handled = true;
    }

    private void OnSwatchClick(object sender, RoutedEventArgs args)
    {
      this.SetSelectedColor(((SwatchButton) sender).foq());
      this.OnColorChanged(EventArgs.Empty);
    }

    private void OnCustomSwatchClick(object sender, RoutedEventArgs args)
    {
      this.SetSelectedColor(WinFormsUtil.ShowColorDialog(this.GetSelectedColor(), ref this.customColors));
      this.OnColorChanged(EventArgs.Empty);
    }

    private void OnTimerTick(object sender, EventArgs args)
    {
      Point position = Mouse.GetPosition((IInputElement) this.canvas);
      foreach (SwatchButton swatch in this.GetSwatches())
      {
        Rect rect = new Rect();
        rect.X = 0.0;
        rect.Y = 0.0;
        rect.Width = this.canvas.ActualWidth;
        rect.Height = this.canvas.ActualHeight;
        // The rectangle is the whole canvas, so the tick returns while the pointer is anywhere
        // over the canvas and otherwise lowers every swatch.
        if (rect.Contains(position))
          return;
      }
      foreach (SwatchButton swatch in this.GetSwatches())
        Canvas.SetTop((UIElement) swatch, 4.0);
    }

    private List<SwatchButton> GetSwatches() => this.canvas.Children.OfType<SwatchButton>().ToList<SwatchButton>();

    public Color GetSelectedColor() => this.selectedColor;

    public void SetSelectedColor(Color color)
    {
      this.selectedColor = color;
      this.GetSwatches().ForEach((Action<SwatchButton>) (swatch => swatch.fou(false)));
      // Colors found in the palette mark their own swatch; any other color, for example one picked
      // in the dialog, is shown on the custom swatch instead.
      int index = this.palette.IndexOf(this.selectedColor);
      if (index >= 0)
        this.GetSwatches()[index].fou(true);
      else if (this.customSwatch != null)
      {
        this.customSwatch.fos(this.selectedColor);
        this.customSwatch.fou(true);
      }
    }

    public List<Color> GetPalette() => this.palette;

    public void SetPalette(List<Color> colors)
    {
      // The list is stored as given, not copied, so the caller's list and GetPalette share one
      // instance.
      this.palette = colors;
      this.BuildSwatches();
    }

    public int[] GetCustomColors() => this.customColors;

    public void SetCustomColors(int[] colors) => this.customColors = colors;

    public event EventHandler ColorChanged
    {
      add
      {
        EventHandler eventHandler1 = this.colorChanged;
        EventHandler comparand;
        // Compare-and-swap loop: it retries if another thread changed the delegate between the
        // read and the exchange, so no concurrent subscription is lost.
        do
        {
          comparand = eventHandler1;
          EventHandler eventHandler2 = comparand + value;
          eventHandler1 = Interlocked.CompareExchange<EventHandler>(ref this.colorChanged, eventHandler2, comparand);
        }
        while (eventHandler1 != comparand);
      }
      remove
      {
        EventHandler eventHandler1 = this.colorChanged;
        EventHandler comparand;
        do
        {
          comparand = eventHandler1;
          EventHandler eventHandler2 = comparand - value;
          eventHandler1 = Interlocked.CompareExchange<EventHandler>(ref this.colorChanged, eventHandler2, comparand);
        }
        while (eventHandler1 != comparand);
      }
    }

    protected void OnColorChanged(EventArgs e)
    {
        // The local copy keeps a handler removed on another thread between the null check and the
        // call from making the delegate null at invocation.
        var eh = colorChanged;
      eh?.Invoke((object) this, e);
    }

    public bool ShowNone
    {
      get => this.showNone;
      set
      {
        this.showNone = value;
        // Guarded because the setter can run before a custom swatch exists.
        if (this.customSwatch != null)
          WpfUtil.SetVisibility(this.showNone, this.customSwatch);
      }
    }

    private void OnUnloaded(object sender, RoutedEventArgs args) => this.hoverTimer.Stop();
  }
}

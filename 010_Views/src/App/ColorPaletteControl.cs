/*
 * Shows a row of colour swatches plus a trailing custom-colour button on a fixed-height canvas,
 * and tracks one selected colour. SetPalette stores the list and calls RebuildSwatches, which
 * detaches handlers from the old buttons, lays out new ones left to right and appends the custom
 * button. Clicking a palette swatch, or picking a colour in the dialog opened by the custom
 * button, goes through SetSelectedColor and then raises SelectionChanged; setting the colour in
 * code raises nothing. Hovering lifts a swatch by 4 units, and a timer that runs only between
 * Loaded and Unloaded drops it back once the pointer leaves the canvas.
 */
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace App {
    internal sealed class ColorPaletteControl : UserControl
    {
        /// <summary>
        /// Polls the pointer in OnTimerTick; there is no MouseLeave handler, so this is what undoes
        /// the hover lift.
        /// </summary>
        private readonly DispatcherTimer timer;
        private readonly Canvas canvas;
        private ColorSwatchButton customColorButton;
        private List<Color> palette = new List<Color>();
        private Color selectedColor;
        /// <summary>
        /// Passed by ref to the colour dialog, so the dialog can replace it; GetCustomColors
        /// returns whatever it last left here.
        /// </summary>
        private int[] customColors = new int[0];

        public ColorPaletteControl()
        {
            this.timer = TimerFactory.Create(20, false, new EventHandler(this.OnTimerTick));
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
            this.Unloaded += new RoutedEventHandler(this.OnUnloaded);
            // Height 30 leaves room for 24-high swatches whether they sit at top 4 (ending at 28)
            // or are lifted to 0.
            this.canvas = new Canvas() {
                Height = 30
            };
            this.Content = this.canvas;
        }

        private void RebuildSwatches()
        {
            int num;
            // Handlers are detached before Clear so the discarded buttons no longer call into this
            // control. The custom button is also a ColorSwatchButton on the canvas, so it loses
            // MouseEnter here, but its Click goes to OnCustomColorClick rather than OnSwatchClick,
            // so that handler is removed separately below.
            foreach (ColorSwatchButton colorItem in this.GetSwatches())
            {
                colorItem.MouseEnter -= new MouseEventHandler(this.OnSwatchMouseEnter);
                if (colorItem != customColorButton)
                {
                    colorItem.Click -= new RoutedEventHandler(this.OnSwatchClick);
                }
            }
            if (customColorButton != null)
            {
                customColorButton.Click -= new RoutedEventHandler(this.OnCustomColorClick);
            }
            canvas.Children.Clear();
            double num1 = 0;
            for (num = 0; num <= palette.Count - 1; num++)
            {
                ColorSwatchButton colorItem = new ColorSwatchButton();
                // Style and trailing gap alternate with the 1-based position. When
                // IsEvenNumber(num + 1) holds, the swatch gets Grid style and a 4-unit gap,
                // otherwise Row style and a 2-unit gap. With width 12 the next left edge moves by
                // 16 or 14, so lefts run 0, 14, 30, 44 when the first position takes the 2-unit
                // gap.
                colorItem.SetStyle(Morph.CSContracts.Util.NumberUtil.IsEvenNumber(num + 1) ? SwatchStyle.Grid : SwatchStyle.Row);
                colorItem.Margin = new Thickness(2, 4, 2, 0);
                colorItem.VerticalAlignment = VerticalAlignment.Center;
                colorItem.HorizontalAlignment = HorizontalAlignment.Left;
                colorItem.Width = 12;
                colorItem.Height = 24;
                colorItem.SetColor(palette[num]);
                ColorSwatchButton colorItem1 = colorItem;
                Canvas.SetLeft(colorItem1, num1);
                Canvas.SetTop(colorItem1, 4);
                num1 = num1 + (colorItem1.Width + (Morph.CSContracts.Util.NumberUtil.IsEvenNumber(num + 1) ? 4 : 2));
                colorItem1.MouseEnter += new MouseEventHandler(this.OnSwatchMouseEnter);
                colorItem1.Click += new RoutedEventHandler(this.OnSwatchClick);
                canvas.Children.Add(colorItem1);
            }
            // Added after all palette swatches, so canvas child i still matches palette index i,
            // which SetSelectedColor relies on; it starts transparent and sits 4 units past the
            // last gap.
            ColorSwatchButton colorItem2 = new ColorSwatchButton();
            colorItem2.ToolTip = StringTable.Get(1471768290);
            colorItem2.Margin = new Thickness(2, 4, 2, 0);
            colorItem2.VerticalAlignment = VerticalAlignment.Center;
            colorItem2.HorizontalAlignment = HorizontalAlignment.Left;
            colorItem2.Width = 12;
            colorItem2.Height = 24;
            colorItem2.SetColor(Colors.Transparent);
            customColorButton = colorItem2;
            canvas.Children.Add(customColorButton);
            Canvas.SetLeft(customColorButton, num1 + 4);
            Canvas.SetTop(customColorButton, 4);
            customColorButton.MouseEnter += new MouseEventHandler(this.OnSwatchMouseEnter);
            customColorButton.Click += new RoutedEventHandler(this.OnCustomColorClick);
            // Reapplies SwatchesVisible to the new button, since the property setter only reaches
            // a button that already exists.
            WpfUtil.SetVisibility(swatchesVisible, new UIElement[] { customColorButton });
        }

        private void OnSwatchMouseEnter(object d, MouseEventArgs e)
        {
            // Only one swatch is raised at a time: all go back to top 4 before the hovered one
            // moves to 0.
            this.GetSwatches().ForEach(s => Canvas.SetTop(s, 4));
            Canvas.SetTop(d as ColorSwatchButton, 0);
            e.Handled = true;
        }

        private void OnSwatchClick(object d, RoutedEventArgs e)
        {
            SetSelectedColor((d as ColorSwatchButton).GetColor());
            RaiseSelectionChanged(EventArgs.Empty);
        }

        private void OnCustomColorClick(object d, RoutedEventArgs e)
        {
            // The current colour seeds the dialog, and whatever colour it returns becomes the
            // selection, followed by the change event.
            SetSelectedColor(WinFormsUtil.ShowColorDialog(GetSelectedColor(), ref customColors));
            RaiseSelectionChanged(EventArgs.Empty);
        }

        private void OnTimerTick(object d, EventArgs e)
        {
            System.Windows.Point position = Mouse.GetPosition(this);
            DependencyObject directlyOver = Mouse.DirectlyOver as DependencyObject;
            // Resets every swatch when nothing is under the pointer or when the Canvas ancestor
            // WpfUtil finds is not this control's canvas.
            if (directlyOver == null || WpfUtil.FindParentByType<Canvas>(directlyOver) != canvas)
            {
                this.GetSwatches().ForEach(s => Canvas.SetTop(s, 4));
            }
        }

        private List<ColorSwatchButton> GetSwatches()
        {
            return canvas.Children.OfType<ColorSwatchButton>().ToList();
        }

        /// <summary>
        /// Current selected color.
        /// </summary>
        public Color GetSelectedColor()
        {
            return selectedColor;
        }

        /// <summary>
        /// Current selected color.
        /// </summary>
        public void SetSelectedColor(Color color)
        {
            selectedColor = color;
            // Clears every check mark, the custom button's included, before one is set again.
            this.GetSwatches().ForEach(new Action<ColorSwatchButton>(s => s.IsChecked = false));
            // IndexOf compares colour values, so a duplicated palette colour checks its first
            // swatch. The index is valid for GetSwatches only while the palette matches the last
            // rebuild.
            int num = palette.IndexOf(selectedColor);
            if (num >= 0)
            {
                GetSwatches()[num].IsChecked = true;
                return;
            }
            // A colour not in the palette is shown on the custom button; before the first rebuild
            // there is no button, so the colour is only stored.
            if (customColorButton != null)
            {
                customColorButton.SetColor(selectedColor);
                customColorButton.IsChecked = true;
            }
        }

        /// <summary>
        /// List of colors available to select.
        /// </summary>
        public List<Color> GetPalette()
        {
            return palette;
        }

        /// <summary>
        /// List of colors available to select.
        /// </summary>
        public void SetPalette(List<Color> colors)
        {
            // Keeps the caller's list object, not a copy, and rebuilds at once.
            palette = colors;
            this.RebuildSwatches();
        }

        /// <summary>
        /// Custom colors list.
        /// </summary>
        public int[] GetCustomColors()
        {
            return customColors;
        }

        /// <summary>
        /// Custom colors list.
        /// </summary>
        public void SetCustomColors(int[] value)
        {
            customColors = value;
        }

        /// <summary>
        /// Show custom colors button.
        /// </summary>
        public bool SwatchesVisible
        {
            get
            {
                return swatchesVisible;
            }
            // Only the custom-colour button's visibility follows this value; the null check covers
            // calls made before RebuildSwatches has created the button.
            set
            {
                swatchesVisible = value;
                if (customColorButton != null)
                {
                    WpfUtil.SetVisibility(swatchesVisible, new UIElement[] { customColorButton });
                }
            }
        }

        private bool swatchesVisible = true;

        /// <summary>
        /// Occurs when the color selection changes. 
        /// </summary>
        public event EventHandler SelectionChanged;

        protected void RaiseSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        private void OnLoaded(object d, RoutedEventArgs e)
        {
            // Ties the polling timer to the control's time in the visual tree; Unloaded stops it.
            timer.Start();
        }

        private void OnUnloaded(object d, RoutedEventArgs e)
        {
            timer.Stop();
        }
    }
}

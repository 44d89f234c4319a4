/*
 * Shows a row of color swatches on a fixed-height canvas, one per palette color plus a trailing
 * custom swatch, and raises ColorChanged when the user picks one. SetPalette rebuilds the swatches
 * through BuildSwatches, and SetSelectedColor maps a color back to a swatch by its palette index,
 * which depends on the palette swatches being the first canvas children in palette order. Hovering
 * lifts a swatch 4 units, and the mouse handlers plus a 20 ms timer that runs only while the
 * control is loaded put it back. The custom swatch opens a color dialog that shares the
 * customColors array across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed class ColorPalette : UserControl
    {
        /// <summary>
        /// Polls the pointer every 20 ms, but only between OnLoaded and OnUnloaded.
        /// </summary>
        private DispatcherTimer timer;
        private Canvas canvas;
        /// <summary>
        /// Always the last canvas child after BuildSwatches; it shows and marks a selected color
        /// that is not in the palette.
        /// </summary>
        private ColorSwatch customSwatch;
        private Color selectedColor;
        /// <summary>
        /// Passed by ref to the color dialog, so the dialog may replace it, and its custom slots
        /// carry over from one opening to the next.
        /// </summary>
        private int[] customColors;
        private List<Color> palette = new List<Color>();

        public event EventHandler ColorChanged;

        public ColorPalette()
        {
            timer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, 20) };
            timer.Tick += OnTimerTick;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            canvas = new Canvas
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Height = 30
            };
            Content = canvas;
            BuildSwatches();
        }

        private void BuildSwatches()
        {
            // Handlers are detached from the old swatches before they are cleared from the canvas.
            // The custom swatch is skipped in the Click step because it is wired to
            // OnCustomSwatchClick instead.
            foreach (ColorSwatch swatch in GetSwatches())
            {
                swatch.MouseEnter -= OnSwatchMouseEnter;
                swatch.MouseLeave -= OnSwatchMouseLeave;
                if (swatch != customSwatch)
                {
                    swatch.Click -= OnSwatchClick;
                }
            }
            if (customSwatch != null)
            {
                customSwatch.Click -= OnCustomSwatchClick;
            }

            canvas.Children.Clear();
            double left = 0;
            // Swatches go left to right at top 4. A swatch marked Second is followed by a 4-unit
            // gap and any other by a 2-unit gap: a First swatch at left 0 moves left to 14, then a
            // Second swatch there moves it to 30.
            for (int i = 0; i <= palette.Count - 1; i++)
            {
                bool secondOfPair = NumberUtil.IsEvenNumber(i + 1);
                ColorSwatch swatch = new ColorSwatch();
                swatch.SetKind(secondOfPair ? SwatchKind.Second : SwatchKind.First);
                swatch.Margin = new Thickness(2, 4, 2, 0);
                swatch.VerticalAlignment = VerticalAlignment.Center;
                swatch.HorizontalAlignment = HorizontalAlignment.Left;
                swatch.Width = 12;
                swatch.Height = 24;
                swatch.SetColor(palette[i]);
                Canvas.SetLeft(swatch, left);
                Canvas.SetTop(swatch, 4);
                left += swatch.Width + (secondOfPair ? 4 : 2);
                swatch.MouseEnter += OnSwatchMouseEnter;
                swatch.MouseLeave += OnSwatchMouseLeave;
                swatch.Click += OnSwatchClick;
                canvas.Children.Add(swatch);
            }

            // Added after every palette swatch, so child index i still matches palette[i]. It
            // starts transparent and sits 4 units past the running left, for example at 64 when
            // left ends at 60.
            customSwatch = new ColorSwatch
            {
                ToolTip = StringTable.Get(-891088214),
                Margin = new Thickness(2, 4, 2, 0),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Width = 12,
                Height = 24
            };
            customSwatch.SetColor(Colors.Transparent);
            canvas.Children.Add(customSwatch);
            Canvas.SetLeft(customSwatch, left + 4);
            Canvas.SetTop(customSwatch, 4);
            customSwatch.MouseEnter += OnSwatchMouseEnter;
            customSwatch.MouseLeave += OnSwatchMouseLeave;
            customSwatch.Click += OnCustomSwatchClick;
        }

        // Event Handlers
        private void OnSwatchMouseEnter(object sender, MouseEventArgs e)
        {
            // Only one swatch is raised at a time: all of them drop back to top 4, then the
            // hovered one moves up to 0.
            GetSwatches().ForEach(swatch => Canvas.SetTop(swatch, 4));
            Canvas.SetTop((ColorSwatch)sender, 0);
            e.Handled = true;
        }

        private void OnSwatchMouseLeave(object sender, MouseEventArgs e)
        {
            ColorSwatch swatch = (ColorSwatch)sender;
            Point position = e.GetPosition(swatch);
            // Leaving downward within the swatch's width keeps it raised, because the pointer is
            // then in the strip below the lifted swatch. The timer lowers it once the pointer
            // leaves the canvas.
            if (NumberUtil.IsBetween<double>(position.X, 0, swatch.ActualWidth, true, true) && position.Y > swatch.ActualHeight)
            {
                return;
            }
            Canvas.SetTop(swatch, 4);
            e.Handled = true;
        }

        private void OnSwatchClick(object sender, RoutedEventArgs e)
        {
            SetSelectedColor(((ColorSwatch)sender).GetColor());
            OnColorChanged(EventArgs.Empty);
        }

        private void OnCustomSwatchClick(object sender, RoutedEventArgs e)
        {
            // The dialog opens on the current selection. The color it returns is selected, landing
            // on a palette swatch if it equals one, and ColorChanged fires.
            SetSelectedColor(WinFormsUtil.ShowColorDialog(GetSelectedColor(), ref customColors));
            OnColorChanged(EventArgs.Empty);
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            Point position = Mouse.GetPosition(canvas);
            foreach (ColorSwatch swatch in GetSwatches())
            {
                // The test uses the whole canvas area, so a raised swatch stays up while the
                // pointer is anywhere over the canvas. Once it is outside, every swatch is
                // lowered.
                Rect bounds = new Rect(0, 0, canvas.ActualWidth, canvas.ActualHeight);
                if (bounds.Contains(position))
                {
                    return;
                }
            }
            GetSwatches().ForEach(swatch => Canvas.SetTop(swatch, 4));
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            timer.Start();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            timer.Stop();
        }

        private List<ColorSwatch> GetSwatches()
        {
            // Lists the canvas's ColorSwatch children in child order: palette swatches first, the
            // custom swatch last.
            return canvas.Children.OfType<ColorSwatch>().ToList();
        }

        protected void OnColorChanged(EventArgs e)
        {
            ColorChanged?.Invoke(this, e);
        }

        // Properties
        public Color GetSelectedColor()
        {
            return selectedColor;
        }

        public void SetSelectedColor(Color value)
        {
            selectedColor = value;
            // Clears every mark, then marks the swatch at the color's palette index; with
            // duplicate colors IndexOf finds the first. A color outside the palette is painted
            // onto the custom swatch and marked there instead.
            GetSwatches().ForEach(swatch => swatch.SetSelected(false));
            int index = palette.IndexOf(selectedColor);
            if (index >= 0)
            {
                GetSwatches()[index].SetSelected(true);
                return;
            }
            customSwatch.SetColor(selectedColor);
            customSwatch.SetSelected(true);
        }

        public List<Color> GetPalette()
        {
            return palette;
        }

        public void SetPalette(List<Color> value)
        {
            // The list is kept by reference and the swatches are rebuilt. The stored selected
            // color is not reapplied to the new swatches; SetSelectedColor does that.
            palette = value;
            BuildSwatches();
        }

        public int[] GetCustomColors()
        {
            return customColors;
        }

        public void SetCustomColors(int[] value)
        {
            customColors = value;
        }
    }
}

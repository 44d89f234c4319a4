/*
 * Shows a clickable strip of color swatches, one per color in the swatch list, followed by a
 * custom swatch that opens a color dialog. SetSwatchColors stores the list and rebuilds the
 * swatches, so no palette swatches exist until it is called. SetSelectedColor checks the swatch
 * whose color matches, or paints and checks the custom swatch when none does. Hovering lifts one
 * swatch, and a dispatcher timer drops every swatch back once the mouse is no longer over this
 * canvas. Clicking a swatch raises ColorChanged, and the two static delegates share the dialog's
 * custom colors across every instance.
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
using Morph.Wpf.Common.Utils;

namespace ActionViews
{
   internal sealed class ColorPaletteControl : System.Windows.Controls.UserControl
   {
      /// <summary>
      /// Started on Loaded and stopped on Unloaded, so the hover polling runs only while the
      /// control is loaded.
      /// </summary>
      private readonly System.Windows.Threading.DispatcherTimer m_timer;
      private readonly System.Windows.Controls.Canvas m_canvas;
      private List<System.Windows.Media.Color> m_colors = new List<System.Windows.Media.Color>();
      private ColorSwatch m_btnCustomColor;
      private System.Windows.Media.Color m_color;

      /// <summary>
      /// Static, so every palette reads and writes the same custom-color store.
      /// </summary>
      private static Func<int[]> m_colorGetter;
      private static Action<int[]> m_colorSetter;

      public ColorPaletteControl()
      {
         m_timer = ControlFactory.NewDispatcherTimer(20, false, this.m_timer_Tick);
         this.Loaded += (s, e) => m_timer.Start();
         this.Unloaded += m_StopTimer;

         m_canvas = new Canvas()
         {
            Height = 30,
         };

         this.Content = m_canvas;
      }

      /// <summary>
      /// Detaches the handlers from the old swatches before the canvas is cleared. The custom
      /// swatch is skipped in the first loop because its Click goes to a different handler, which
      /// is removed separately below.
      /// </summary>
      private void InitElements()
      {
         // Remove handlers from all elements.
         foreach (var item in TheElements())
         {
            item.MouseEnter -= item_MouseEnter;
            if (item != m_btnCustomColor)
            {
               item.Click -= item_Click;
            }
         }

         if (m_btnCustomColor != null)
         {
            m_btnCustomColor.Click -= m_btnCustomColor_Click;
         }

         m_canvas.Children.Clear();

         // Running left edge. Swatches alternate rectangle and rounded and form pairs with a gap
         // of 2 inside a pair and 4 between pairs, so widths of 12 give x = 0, 14, 30, 44.
         double x = 0;
         for (int i = 0; i < m_colors.Count; i++)
         {
            var element = new ColorSwatch();
            element.SetVariant(NumberUtil.IsEvenNumber(i + 1) ? SwatchVariant.Rounded : SwatchVariant.Rectangle);
            element.Margin = new Thickness(2, 4, 2, 0);
            element.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            element.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            element.Width = 12;
            element.Height = 24;
            element.SetColor(m_colors[i]);

            var rect = element;
            Canvas.SetLeft(rect, x);
            // Top 4 is the resting position. A hovered swatch is raised to 0.
            Canvas.SetTop(rect, 4);

            x += rect.Width + (NumberUtil.IsEvenNumber(i + 1) ? 4 : 2);

            rect.MouseEnter += item_MouseEnter;
            rect.Click += item_Click;

            m_canvas.Children.Add(rect);
         }

         m_btnCustomColor = new ColorSwatch()
         {
            ToolTip = "Custom",
            Margin = new Thickness(2, 4, 2, 0),
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            Width = 12,
            Height = 24,
         };

         m_btnCustomColor.SetColor(Colors.Transparent);
         m_canvas.Children.Add(m_btnCustomColor);
         // The extra 4 separates the custom swatch from the last palette swatch.
         Canvas.SetLeft(m_btnCustomColor, x + 4);
         Canvas.SetTop(m_btnCustomColor, 4);

         m_btnCustomColor.MouseEnter += item_MouseEnter;
         m_btnCustomColor.Click += m_btnCustomColor_Click;
      }

      /// <summary>
      /// Resets every swatch before raising the sender, so at most one swatch is lifted at a time.
      /// </summary>
      private void item_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
      {
         this.TheElements().ForEach(item => Canvas.SetTop(item, 4));
         Canvas.SetTop(sender as System.Windows.UIElement, 0);
         e.Handled = true;
      }

      private void item_Click(object sender, RoutedEventArgs e)
      {
         this.SetSelectedColor((sender as ColorSwatch).GetColor());
         this.OnColorChanged(EventArgs.Empty);
      }

      private void m_btnCustomColor_Click(object sender, RoutedEventArgs e)
      {
         // The custom-colors array is passed by ref into the dialog, and the possibly updated
         // array is handed back to the consumer afterwards. The dialog's result becomes the
         // selection whether or not it matches a palette color.
         var color = m_colorGetter();
         this.SetSelectedColor(Morph.Wpf.Common.Utils.WinFormsUtil.ShowColorDialog(this.GetSelectedColor(), ref color));
         m_colorSetter?.Invoke(color);
         this.OnColorChanged(EventArgs.Empty);
      }

      private void m_timer_Tick(object sender, EventArgs e)
      {
         // If the nearest Canvas ancestor of the element under the mouse is this control's canvas,
         // the pointer is still on the strip and the lift is kept.
         var pos = Mouse.GetPosition(this);
         var hit = Mouse.DirectlyOver as DependencyObject;
         if (hit != null && WpfUtil.FindParentByType<Canvas>(hit) == m_canvas)
         {
            return;
         }

         this.TheElements().ForEach(item => Canvas.SetTop(item, 4));
      }

      /// <summary>
      /// Returns a fresh list in child order. The custom swatch is added last, so indexes 0 to
      /// Count-1 line up with m_colors.
      /// </summary>
      private List<ColorSwatch> TheElements()
      {
         List<ColorSwatch> result = new List<ColorSwatch>();
         result.AddRange(m_canvas.Children.OfType<ColorSwatch>());
         return result;
      }

      public System.Windows.Media.Color GetSelectedColor()
      {
         return this.m_color;
      }

      public void SetSelectedColor(System.Windows.Media.Color value)
      {
         this.m_color = value;
         this.TheElements().ForEach(item => item.IsChecked = false);
         // IndexOf uses Color equality and returns the first match when colors repeat. The index
         // is applied to TheElements, which has the same order as m_colors.
         var index = m_colors.IndexOf(this.m_color);

         if (index >= 0)
         {
            this.TheElements()[index].IsChecked = true;
         }
         else
         {
            // Before the first SetSwatchColors there is no custom swatch yet, so the color is only
            // stored.
            if (m_btnCustomColor != null)
            {
               m_btnCustomColor.SetColor(this.m_color);
               m_btnCustomColor.IsChecked = true;
            }
         }
      }

      public List<System.Windows.Media.Color> GetSwatchColors()
      {
         return this.m_colors;
      }

      /// <summary>
      /// Keeps the caller's list reference rather than a copy, then rebuilds all swatches.
      /// </summary>
      public void SetSwatchColors(List<System.Windows.Media.Color> value)
      {
         this.m_colors = value;
         InitElements();
      }

      public static Func<int[]> GetCustomColorsProvider()
      {
         return m_colorGetter;
      }

      public static void SetCustomColorsProvider(Func<int[]> value)
      {
         m_colorGetter = value;
      }

      public static Action<int[]> GetCustomColorsConsumer()
      {
         return m_colorSetter;
      }

      public static void SetCustomColorsConsumer(Action<int[]> value)
      {
         m_colorSetter = value;
      }

      /// <summary>
      /// Raised only by swatch clicks. SetSelectedColor does not raise it.
      /// </summary>
      public event EventHandler ColorChanged;

      protected void OnColorChanged(EventArgs e)
      {
         this.ColorChanged?.Invoke(this, e);
      }

      private void m_StopTimer(object sender, RoutedEventArgs e)
      {
         m_timer.Stop();
      }
   }
}

using System.Linq;

namespace Views
{
	internal sealed class InvertBoolConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
		{
			if (value == global::System.Windows.DependencyProperty.UnsetValue || value == null)
			{
				return global::System.Windows.Data.Binding.DoNothing;
			}
			if (value is bool)
			{
				var flag = (bool) value;
				return !flag;
			}
			return global::System.Windows.Data.Binding.DoNothing;
		}

		public object ConvertBack(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
		{
			if (value == global::System.Windows.DependencyProperty.UnsetValue || value == null)
			{
				return global::System.Windows.Data.Binding.DoNothing;
			}
			if (value is bool)
			{
				var flag = (bool) value;
				return !flag;
			}
			return global::System.Windows.Data.Binding.DoNothing;
		}
	}

	internal sealed class ColorPalettePicker : System.Windows.Controls.UserControl
	{
		private readonly global::System.Windows.Controls.Canvas swatchCanvas = new global::System.Windows.Controls.Canvas() {
			Height = 30,
		};
		private readonly global::System.Collections.Generic.List<ColorSwatchButton> swatchButtons = new global::System.Collections.Generic.List<ColorSwatchButton>();
		private ColorSwatchButton customColorButton;
		private global::System.Windows.Media.Color selectedColor;
		private global::System.Collections.Generic.List<global::System.Windows.Media.Color> palette = new global::System.Collections.Generic.List<global::System.Windows.Media.Color>();
		private static global::System.Func<int[]> customColorProvider;
		private static global::System.Action<int[]> customColorsSaved;
		public ColorPalettePicker()
		{
			base.Content = this.swatchCanvas;
		}
		private void BuildSwatches()
		{
			foreach (var button in this.swatchButtons)
			{
				if (button != this.customColorButton)
				{
					button.Click -= this.OnSwatchClick;
				}
			}
			if (this.customColorButton != null)
			{
				this.customColorButton.Click -= this.OnCustomColorClick;
			}
			this.swatchButtons.Clear();
			this.swatchCanvas.Children.Clear();
			var left = (double) 0;
			for (var index = 0; index <= this.palette.Count - 1; index++)
			{
				var swatch = new ColorSwatchButton();
				swatch.SetCornerStyle(Morph.CSContracts.Util.NumberUtil.IsEvenNumber(index + 1) ? CornerStyle.Right : CornerStyle.Left);
				swatch.Width = 12;
				swatch.Height = 24;
				swatch.SetColor(this.palette[index]);
				swatch.Click += this.OnSwatchClick;
				this.swatchButtons.Add(swatch);
				var host = WrapSwatch(swatch);
				global::System.Windows.Controls.Canvas.SetLeft(host, left);
				global::System.Windows.Controls.Canvas.SetTop(host, 0);
				this.swatchCanvas.Children.Add(host);
				left += 16;
			}
			this.customColorButton = new ColorSwatchButton();
			this.customColorButton.ToolTip = ResourceStrings.ResolveString(548572584);
			this.customColorButton.Width = 12;
			this.customColorButton.Height = 24;
			this.customColorButton.SetColor(global::System.Windows.Media.Colors.Transparent);
			this.customColorButton.Click += this.OnCustomColorClick;
			this.swatchButtons.Add(this.customColorButton);
			var customHost = WrapSwatch(this.customColorButton);
			global::System.Windows.Controls.Canvas.SetLeft(customHost, left + 4);
			global::System.Windows.Controls.Canvas.SetTop(customHost, 0);
			this.swatchCanvas.Children.Add(customHost);
		}
		private static global::System.Windows.FrameworkElement WrapSwatch(ColorSwatchButton button)
		{
			var hoverHandler = new SwatchHoverHandler();
			hoverHandler.hoveredButton = button;
			var host = new global::System.Windows.Controls.Grid();
			host.Width = 16;
			host.Height = 30;
			host.Background = global::System.Windows.Media.Brushes.Transparent;
			hoverHandler.hoveredButton.Margin = new global::System.Windows.Thickness (2, 4, 2, 0);
			hoverHandler.hoveredButton.VerticalAlignment = global::System.Windows.VerticalAlignment.Top;
			host.Children.Add(hoverHandler.hoveredButton);
			host.MouseEnter += hoverHandler.OnMouseEnter;
			host.MouseLeave += hoverHandler.OnMouseLeave;
			return host;
		}
		private void OnSwatchClick(object sender, global::System.Windows.RoutedEventArgs e)
		{
			this.SetSelectedColor(((ColorSwatchButton) sender).GetColor());
			this.OnSelectionChanged(global::System.EventArgs.Empty);
		}
		private void OnCustomColorClick(object sender, global::System.Windows.RoutedEventArgs e)
		{
			var customColors = GetCustomColorProvider().Invoke();
			this.SetSelectedColor(Morph.Wpf.Common.Utils.WinFormsUtil.ShowColorDialog(this.GetSelectedColor(), ref customColors));
			GetCustomColorsSaved()?.Invoke(customColors);
			this.OnSelectionChanged(global::System.EventArgs.Empty);
		}
		public event global::System.EventHandler SelectionChanged;
		public global::System.Windows.Media.Color GetSelectedColor()
		{
			return this.selectedColor;
		}
		public void SetSelectedColor(global::System.Windows.Media.Color color)
		{
			this.selectedColor = color;
			this.swatchButtons.ForEach(e => e.IsChecked = false);
			var index = this.palette.IndexOf(this.selectedColor);
			if (index >= 0)
			{
				this.swatchButtons[index].IsChecked = true;
			}
			else
			{
				if (this.customColorButton != null)
				{
					this.customColorButton.SetColor(this.selectedColor);
					this.customColorButton.IsChecked = true;
				}
			}
		}
		public global::System.Collections.Generic.List<global::System.Windows.Media.Color> GetPalette()
		{
			return this.palette;
		}
		public void SetPalette(global::System.Collections.Generic.List<global::System.Windows.Media.Color> colors)
		{
			this.palette = colors;
			this.BuildSwatches();
		}
		public static global::System.Func<int[]> GetCustomColorProvider()
		{
			return customColorProvider;
		}
		public static void SetCustomColorProvider(global::System.Func<int[]> provider)
		{
			customColorProvider = provider;
		}
		public static global::System.Action<int[]> GetCustomColorsSaved()
		{
			return customColorsSaved;
		}
		public static void SetCustomColorsSaved(global::System.Action<int[]> callback)
		{
			customColorsSaved = callback;
		}
		protected void OnSelectionChanged(global::System.EventArgs e)
		{
			var handler = SelectionChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private sealed class SwatchHoverHandler
		{
			public ColorSwatchButton hoveredButton;
			internal void OnMouseEnter(object sender, global::System.Windows.Input.MouseEventArgs e)
			{
				hoveredButton.RenderTransform = new global::System.Windows.Media.TranslateTransform(0, -4);
			}
			internal void OnMouseLeave(object sender, global::System.Windows.Input.MouseEventArgs e)
			{
				hoveredButton.RenderTransform = global::System.Windows.Media.Transform.Identity;
			}
		}
	}

}

/*
 * Shows a row of color swatch buttons, one per recent color, followed by a rainbow button that
 * opens a color dialog for any other color. The buttons are placed by absolute position on a
 * Canvas and rebuilt whenever the color list is replaced. Hovering a button lifts it. A timer,
 * running while the control is loaded, drops it back once the mouse has left the canvas.
 * SetSelectedColor checks the matching swatch, or else shows the color on the rainbow button, and
 * the two click handlers then raise SelectionChanged.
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

namespace Editors
{
	internal class ColorPalette : UserControl
	{
		/// <summary>
		/// Started on Loaded and stopped on Unloaded. Each tick resets raised buttons once the
		/// mouse is off the canvas.
		/// </summary>
		private DispatcherTimer _popupDebounceTimer;
		private Canvas _canvas;
		private ColorSwatchButton _rainbowButton;
		private Color _selectedColor;
		/// <summary>
		/// Stored and returned as passed, not copied. Swatches are created in list order, so a
		/// color's index is also its button's index.
		/// </summary>
		private List<Color> _recentColorList = new List<Color>();
		/// <summary>
		/// Passed by ref to the color dialog, so custom colors persist between openings.
		/// </summary>
		private int[] _customColors;
		private bool _canChangeRainbowButtonVisibility = true;
		public event EventHandler SelectionChanged;

		public ColorPalette()
		{
			_popupDebounceTimer = ControlFactory.CreateTimer(20, false, this.OnPopupDebounceTimerElapsed);
			Loaded += this.OnLoaded;
			Unloaded += OnUnloaded;
			_canvas = new Canvas()
			{
				Height = 30
			};
			Content = _canvas;
			this.GenerateButtons();
		}

		/// <summary>
		/// Discards all buttons and creates them again from _recentColorList. Handlers are detached
		/// first. The rainbow button uses a different Click handler, so it is skipped in the loop
		/// and detached on its own.
		/// </summary>
		private void GenerateButtons()
		{
			// Clean up old buttons
			foreach (var button in this.CopyOfColorButtons())
			{
				button.MouseEnter -= this.OnColorButtonMouseEnter;
				if (button != _rainbowButton)
				{
					button.Click -= this.OnColorButtonClick;
				}
			}

			if (_rainbowButton != null)
			{
				_rainbowButton.Click -= this.OnRainbowButtonClick;
			}

			// Create new buttons
			_canvas.Children.Clear();
			var x = 0.0;
			// Buttons form pairs, left corner then right corner, with a step of 2 inside a pair
			// and 4 between pairs. Each button is 12 wide, so x goes 0, 14, 30, 44 for the first
			// four.
			for (var i = 0; i <= _recentColorList.Count - 1; i++)
			{
				var btn = new ColorSwatchButton();
				btn.SetCornerStyle(NumberUtil.IsEvenNumber(i + 1) ? CornerStyle.Right : CornerStyle.Left);
				btn.Margin = new Thickness(2, 4, 2, 0);
				btn.VerticalAlignment = VerticalAlignment.Center;
				btn.HorizontalAlignment = HorizontalAlignment.Left;
				btn.Width = 12;
				btn.Height = 24;
				btn.SetColor(_recentColorList[i]);
				var button = btn;
				Canvas.SetLeft(button, x);
				Canvas.SetTop(button, 4);
				x += button.Width + (NumberUtil.IsEvenNumber(i + 1) ? 4 : 2);
				button.MouseEnter += this.OnColorButtonMouseEnter;
				button.Click += this.OnColorButtonClick;
				_canvas.Children.Add(button);
			}

			var rainbow = new ColorSwatchButton()
			{
				ToolTip = StringTable.Get(1647243199),
				Margin = new Thickness(2, 4, 2, 0),
				VerticalAlignment = VerticalAlignment.Center,
				HorizontalAlignment = HorizontalAlignment.Left,
				Width = 12,
				Height = 24
			};
			rainbow.SetColor(Colors.Transparent);
			_rainbowButton = rainbow;
			_canvas.Children.Add(_rainbowButton);
			// The extra 4 separates the rainbow button from the swatches; with an empty list it
			// sits at 4.
			Canvas.SetLeft(_rainbowButton, x + 4);
			Canvas.SetTop(_rainbowButton, 4);
			_rainbowButton.MouseEnter += this.OnColorButtonMouseEnter;
			_rainbowButton.Click += this.OnRainbowButtonClick;
			WpfUtil.SetVisibility(_canChangeRainbowButtonVisibility, _rainbowButton);
		}

		/// <summary>
		/// Every button goes back to top 4 and the hovered one moves to 0, so only one is ever
		/// raised.
		/// </summary>
		private void OnColorButtonMouseEnter(object sender, MouseEventArgs e)
		{
			this.CopyOfColorButtons().ForEach((ColorSwatchButton b) =>
			{
				Canvas.SetTop(b, 4);
			});
			Canvas.SetTop((ColorSwatchButton)sender, 0);
			e.Handled = true;
		}

		private void OnColorButtonClick(object sender, System.Windows.RoutedEventArgs e)
		{
			this.SetSelectedColor(((ColorSwatchButton)sender).GetColor());
			this.OnSelectionChanged(EventArgs.Empty);
		}

		private void OnRainbowButtonClick(object sender, System.Windows.RoutedEventArgs e)
		{
			this.SetSelectedColor(Morph.Wpf.Common.Utils.WinFormsUtil.ShowColorDialog(this.GetSelectedColor(), ref _customColors));
			// Also trigger the event
			this.OnSelectionChanged(EventArgs.Empty);
		}

		private void OnPopupDebounceTimerElapsed(object sender, EventArgs e)
		{
			var p = Mouse.GetPosition(this);
			// DirectlyOver can be null or not a DependencyObject, in which case the buttons are
			// simply reset.
			var src = Mouse.DirectlyOver as DependencyObject;
			if (src != null)
			{
				// Finding this control's own canvas as the nearest Canvas ancestor means the mouse
				// is still over the swatches.
				var ctrl = WpfUtil.FindParentByType<Canvas>(src);
				if (ctrl == _canvas)
				{
					return; // Don't do anything if the mouse is still Over this Control
				}
			}
			this.CopyOfColorButtons().ForEach(b => Canvas.SetTop(b, 4));
		}

		private List<ColorSwatchButton> CopyOfColorButtons()
		{
			return _canvas.Children.OfType<ColorSwatchButton>().ToList();
		}

		public Color GetSelectedColor()
		{
			return _selectedColor;
		}

		public void SetSelectedColor(Color e)
		{
			_selectedColor = e;
			// New buttons from GenerateButtons start unchecked, so after SetColors this must be
			// called again to mark the selection.
			this.CopyOfColorButtons().ForEach(b => b.IsChecked = false);
			// IndexOf finds the first match, so with duplicate colors only the first swatch is
			// checked. The index lines up with CopyOfColorButtons because the recent swatches are
			// added before the rainbow button.
			var i = _recentColorList.IndexOf(_selectedColor);
			if (i >= 0)
			{
				var ctrl = this.CopyOfColorButtons()[i];
				ctrl.IsChecked = true;
			}
			else if (_rainbowButton != null)
			{
				// When a color is not in the recent list, it is shown on the rainbow button
				// instead.
				_rainbowButton.SetColor(_selectedColor);
				_rainbowButton.IsChecked = true;
			}
		}

		public List<Color> GetColors()
		{
			return _recentColorList;
		}

		public void SetColors(List<Color> e)
		{
			_recentColorList = e;
			this.GenerateButtons();
		}

		public int[] GetCustomColors()
		{
			return _customColors;
		}

		public void SetCustomColors(int[] customColors)
		{
			_customColors = customColors;
		}

		public bool CanChangeRainbowButtonVisibility
		{
			get => _canChangeRainbowButtonVisibility;
			set
			{
				// GenerateButtons also applies this value whenever it recreates the rainbow
				// button.
				_canChangeRainbowButtonVisibility = value;
				// Also apply it now, in case the button is already there
				if (_rainbowButton != null)
				{
					WpfUtil.SetVisibility(_canChangeRainbowButtonVisibility, _rainbowButton);
				}
			}
		}

		// External Events

		protected void OnSelectionChanged(EventArgs e)
		{
			// Raised only by the two click handlers; SetSelectedColor alone does not raise it.
			SelectionChanged?.Invoke(this, e);
		}
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			_popupDebounceTimer.Start();
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			_popupDebounceTimer.Stop();
		}
	}
}

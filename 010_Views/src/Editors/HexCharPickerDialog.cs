/*
 * A modal dialog that builds a sequence of at most eight characters with codes 0 to 127, picked
 * from a grid of buttons, and returns it as a hex string. EditHexString creates the dialog, loads
 * the current string through SetHexString and, when OK is pressed, reads the result back through
 * GetHexString. Each selected character is shown as a Border whose Tag holds the char, and
 * GetHexString reads the chars back from these tags.
 */
namespace Editors {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using Morph.CSContracts;
	using Morph.CSContracts.Actions;
	using System.Windows;
	using System.Windows.Controls;
	using Morph.CSContracts.Util;
	using System.Windows.Shapes;
	using System.Windows.Media;
	internal sealed partial class HexCharPickerDialog : DialogWindowBase {
        public HexCharPickerDialog() {
            this.InitializeComponent();
		}
		/// <summary>
		/// The grid is built here, before the first layout, so the width taken from SizeToContent
		/// includes all eight columns.
		/// </summary>
		protected override void OnInitialized(EventArgs e) {
			base.OnInitialized(e);
			this.SizeToContent = SizeToContent.Width;
			this.ResizeMode = ResizeMode.CanResizeWithGrip;
			this.BuildCharGrid();
			this.UpdateButtons();
		}
		private void OnLoaded(object sender, RoutedEventArgs e) {
			WpfUtil.RemoveWindowMinimizeButton(this);
			WpfUtil.RemoveWindowMaximizeButton(this);
			// Pins the width to the width measured at load, leaving only the height resizable
			// through the grip.
			this.MinWidth = this.ActualWidth;
			this.MaxWidth = this.MinWidth;
		}
		private StackPanel CreateCharPanel(char character) {
			StackPanel panel = new StackPanel() {Orientation = Orientation.Vertical, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center};
			// Codes below 32 show a resource text instead of the control character; the hex code
			// appears beneath in either case.
			TextBlock charText = new TextBlock() {HorizontalAlignment = HorizontalAlignment.Center, Text = (character < 32 
								? ResourceLookup.GetString(167718423) 
								: character.ToString()), FontSize = 14, Margin = new Thickness(3)};
			panel.Children.Add(charText);
			Rectangle separator = new Rectangle() {HorizontalAlignment = HorizontalAlignment.Stretch, Fill = Brushes.LightGray, Height = 1, Margin = new Thickness(0)};
			panel.Children.Add(separator);
			TextBlock hexText = new TextBlock() {HorizontalAlignment = HorizontalAlignment.Center, Text = TextSeparator.CharToHexString(character), FontSize = 10, Margin = new Thickness(3)};
			panel.Children.Add(hexText);
			return panel;
		}
		private void BuildCharGrid() {
			int column = 0;
			int row = 0;
			// Lays out 128 buttons eight per row, so 16 rows; code 9 lands in column 1 of row 1,
			// and each button's Tag holds its code as a boxed int.
			for (int i = 0; (i <= 127); i = (i + 1)) {
				StackPanel content = this.CreateCharPanel(((char)(i)));
				Button button = new Button() {Content = content, Template = ((ControlTemplate)(this.FindResource(ResourceLookup.GetString(167744303)))), Margin = new Thickness(5), VerticalContentAlignment = VerticalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch, Width = 40, Height = 50, Tag = i};
				button.Click += new RoutedEventHandler(this.OnCharClick);
				WpfUtil.AddToGrid(button, this.charGrid, column, row, 1, 1);
				column = (column + 1);
				if ((column > 7)) {
					column = 0;
					row = (row + 1);
				}
			}
		}
		private void OnCharClick(object sender, RoutedEventArgs e) {
			Int32 code = ((Int32)(((Button)(sender)).Tag));
			this.AddSelectedChar(((char)(code)));
			this.UpdateButtons();
		}
		private void OnBackspaceClick(object sender, RoutedEventArgs e) {
			if ((this.selectedPanel.Children.Count > 0)) {
				this.selectedPanel.Children.RemoveAt((this.selectedPanel.Children.Count - 1));
				this.UpdateButtons();
			}
		}
		private void UpdateButtons() {
			this.backspaceButton.IsEnabled = (this.selectedPanel.Children.Count > 0);
			this.okButton.IsEnabled = this.backspaceButton.IsEnabled;
		}
		private void OnOkClick(object sender, RoutedEventArgs e) {
			this.DialogResult = true;
		}
		private void AddSelectedChar(char character) {
			StackPanel panel = this.CreateCharPanel(character);
			Border border = new Border() {CornerRadius = new CornerRadius(2), BorderThickness = new Thickness(1), BorderBrush = Brushes.LightGray, Margin = new Thickness(5), Width = 40, Height = 50};
			border.Child = panel;
			// With eight already selected, the last one is replaced, so a ninth click overwrites
			// the eighth rather than growing the list.
			if ((this.selectedPanel.Children.Count == 8)) {
				this.selectedPanel.Children.RemoveAt(7);
			}
			border.Tag = character;
			this.selectedPanel.Children.Add(border);
		}
		public string GetHexString() {
			List<Border> borders = this.selectedPanel.Children.OfType<Border>().ToList<Border>();
			char[] chars = new char[borders.Count];
			for (int i = 0; (i <= (borders.Count - 1)); i = (i + 1)) {
				chars[i] = ((char)(borders[i].Tag));
			}
			return TextSeparator.CharsToHexString(chars);
		}
		public void SetHexString(string hexString) {
			// Conversion errors are swallowed, leaving whatever was added before the failure, and
			// a null result leaves the selection empty. Longer input keeps the first seven
			// characters plus the last one.
			this.selectedPanel.Children.Clear();
			try {
				char[] chars = TextSeparator.HexStringToChars(hexString);
				if ((chars != null)) {
					foreach (char character in chars) {
						this.AddSelectedChar(character);
					}
				}
			}
			catch {
			}
			finally {
				this.UpdateButtons();
			}
		}
		public static bool EditHexString(ref string hexString) {
			HexCharPickerDialog dialog = new HexCharPickerDialog();
			dialog.SetHexString(hexString);
			Boolean? dialogResult = dialog.ShowDialog();
			// hexString is replaced only when the dialog was accepted with OK.
			Boolean accepted = dialogResult.Value;
			if (accepted) {
				hexString = dialog.GetHexString();
			}
			return accepted;
		}
    }
}

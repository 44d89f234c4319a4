using System;
using System.Windows;
using System.Windows.Controls;


namespace Morph.Server.Sdk.Actions {
    
    
    /// <summary>
    /// SeparatorCharsWindow
    /// </summary>
    internal sealed partial class SeparatorCharsWindow : dje_zGYKKT9FJ5E4E3JVSRKTXD_ejd {
        
        public SeparatorCharsWindow() {
            this.InitializeComponent();
        }
        
        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            this.SizeToContent = System.Windows.SizeToContent.Width;
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            this.FillCharsGrid();
            this.UpdateButtons();
        }
        
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs args) {
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);
            this.MinWidth = this.ActualWidth;
            this.MaxWidth = this.MinWidth;
        }
        
        private System.Windows.Controls.StackPanel CreateCharPanel(char ch) {
            System.Windows.Controls.StackPanel panel = new System.Windows.Controls.StackPanel() {
                Orientation = System.Windows.Controls.Orientation.Vertical,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };

            System.Windows.Controls.TextBlock charText = new System.Windows.Controls.TextBlock() {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Text = ((ch < ' ') ? h.ayd(1315311220) : ch.ToString()),
                FontSize = 14,
                Margin = new System.Windows.Thickness(3)
            };
            panel.Children.Add(charText);

            System.Windows.Shapes.Rectangle line = new System.Windows.Shapes.Rectangle() {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                Fill = System.Windows.Media.Brushes.LightGray,
                Height = 1,
                Margin = new System.Windows.Thickness(0)
            };
            panel.Children.Add(line);

            System.Windows.Controls.TextBlock hexText = new System.Windows.Controls.TextBlock() {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Text = Morph.CSContracts.Actions.TextSeparator.CharToHexString(ch),
                FontSize = 10,
                Margin = new System.Windows.Thickness(3)
            };
            panel.Children.Add(hexText);

            return panel;
        }
        
        private void FillCharsGrid() {
            int column = 0;
            int row = 0;
            for (int code = 0; (code <= 127); code = (code + 1)) {
                System.Windows.Controls.StackPanel panel = this.CreateCharPanel(((char)(code)));
                System.Windows.Controls.Button button = new System.Windows.Controls.Button() {
                    Content = panel,
                    Template = ((System.Windows.Controls.ControlTemplate)(this.FindResource("bgRound"))),
                    Margin = new System.Windows.Thickness(5),
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                    Width = 40,
                    Height = 50,
                    Tag = code
                };
                button.Click += new System.Windows.RoutedEventHandler(this.CharButton_Click);

                Morph.CSContracts.Util.WpfUtil.AddToGrid(button, this.charsGrid, column, row, 1, 1);
                if (((column = (column + 1)) > 7)) {
                    column = 0;
                    row = (row + 1);
                }
            }
        }
        
        private void CharButton_Click(object sender, System.Windows.RoutedEventArgs args) {
            int code = ((int)(((System.Windows.Controls.Button)(sender)).Tag));
            this.AddChar(((char)(code)));
            this.UpdateButtons();
        }
        
        private void RemoveLastButton_Click(object sender, System.Windows.RoutedEventArgs args) {
            if ((this.selectedCharsPanel.Children.Count > 0)) {
                this.selectedCharsPanel.Children.RemoveAt((this.selectedCharsPanel.Children.Count - 1));
                this.UpdateButtons();
            }
        }
        
        private void UpdateButtons() {
            this.okButton.IsEnabled = (this.selectedCharsPanel.Children.Count > 0);
            this.removeLastButton.IsEnabled = this.okButton.IsEnabled;
        }
        
        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs args) {
            this.DialogResult = true;
        }
        
        private void AddChar(char ch) {
            System.Windows.Controls.StackPanel panel = this.CreateCharPanel(ch);
            System.Windows.Controls.Border border = new System.Windows.Controls.Border() {
                CornerRadius = new System.Windows.CornerRadius(2),
                BorderThickness = new System.Windows.Thickness(1),
                BorderBrush = System.Windows.Media.Brushes.LightGray,
                Margin = new System.Windows.Thickness(5),
                Width = 40,
                Height = 50
            };
            border.Child = panel;
            if ((this.selectedCharsPanel.Children.Count == 8)) {
                this.selectedCharsPanel.Children.RemoveAt(7);
            }
            border.Tag = ch;
            this.selectedCharsPanel.Children.Add(border);
        }
        
        public string GetSeparatorHex() {
            System.Collections.Generic.List<System.Windows.Controls.Border> borders = System.Linq.Enumerable.ToList<System.Windows.Controls.Border>(System.Linq.Enumerable.OfType<System.Windows.Controls.Border>(this.selectedCharsPanel.Children));
            char[] chars = new char[borders.Count];
            for (int i = 0; (i <= (borders.Count - 1)); i = (i + 1)) {
                chars[i] = ((char)(borders[i].Tag));
            }
            return Morph.CSContracts.Actions.TextSeparator.CharsToHexString(chars);
        }
        
        public void SetSeparatorHex(string hex) {
            this.selectedCharsPanel.Children.Clear();
            try {
                char[] chars = Morph.CSContracts.Actions.TextSeparator.HexStringToChars(hex);
                if ((chars != null)) {
                    foreach (char ch in chars) {
                        this.AddChar(ch);
                    }
                }
            }
            catch {
            }
            finally {
                this.UpdateButtons();
            }
        }
        
        public static bool ShowEditor(ref string hex) {
            SeparatorCharsWindow window = new SeparatorCharsWindow();
            window.SetSeparatorHex(hex);
            bool result = ((bool)(window.ShowDialog()));
            if (result) {
                hex = window.GetSeparatorHex();
            }
            return result;
        }
    }
}

/*
 * A user control that places a small icon beside wrapping text inside a border. The constructor
 * builds the element tree once. Each public property reads or writes a value on one of the inner
 * elements instead of storing its own.
 */
namespace Views {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Morph.CSContracts.Util;

    internal class IconTextControl : UserControl {
        private System.Windows.Controls.Image image;
        private TextBlock text;
        private Grid grid;
        /// <summary>
        /// Protected, so derived controls can reach the outer border that wraps the icon and text.
        /// </summary>
        protected Border ContentBorder;

        public IconTextControl() {
            this.ContentBorder = new Border();

            this.grid = new Grid();
            // The first column sizes itself to the icon and the second takes the remaining width,
            // so long text wraps beside the icon instead of pushing it aside.
            this.grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            this.grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            this.text = new TextBlock {
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(5, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };

            // The icon defaults to 16 by 16; IconWidth and IconHeight can change it later.
            this.image = new System.Windows.Controls.Image {
                Width = 16,
                Height = 16
            };

            WpfUtil.AddToGrid(this.image, this.grid, 0, 0);
            WpfUtil.AddToGrid(this.text, this.grid, 1, 0);

            this.ContentBorder.Child = this.grid;
            this.Content = this.ContentBorder;
        }

        public string Text {
            get {
                return this.text.Text;
            }

            set {
                this.text.Text = value;
            }
        }

        public ImageSource Image {
            get {
                return this.image.Source;
            }

            set {
                this.image.Source = value;
            }
        }

        public double IconWidth {
            get {
                return this.image.Width;
            }

            set {
                this.image.Width = value;
            }
        }

        public double IconHeight {
            get {
                return this.image.Height;
            }

            set {
                this.image.Height = value;
            }
        }

        /// <summary>
        /// Aligns the icon-and-text grid inside the border; for example, Center keeps the pair
        /// centered when the control is wider than its content.
        /// </summary>
        public HorizontalAlignment LayoutAlignment {
            get {
                return this.grid.HorizontalAlignment;
            }

            set {
                this.grid.HorizontalAlignment = value;
            }
        }
    }
}

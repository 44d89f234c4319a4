using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace Morph.Controls
{
    /// <summary>
    /// Implement a control containing an image and a label border.
    /// </summary>
    internal class ImageLabel : UserControl
    {
        /// <summary>
        /// Column 0 holds the fixed image, column 1 the text taking remaining width; added buttons
        /// go in extra rows or columns.
        /// </summary>
        private Image _image;
        private TextBlock _tb;

        protected Grid Grid;
        protected Border Border;

        /// <summary>
        /// Initialises a new instance of the <see cref="ImageLabel"/> class.
        /// </summary> 
        public ImageLabel()
        {
            this.Border = new Border();
            this.Grid = new Grid();
            WpfUtil.AddGridColumns(this.Grid, GridLength.Auto, new GridLength(1.0, GridUnitType.Star));

            _tb = Util.ControlFactories.CreateTextBlock(
                string.Empty,
                new Thickness(5, 0, 0, 0),
                HorizontalAlignment.Stretch,
                VerticalAlignment.Center,
                true,
                true,
                false
            );
            // The text wraps, and is capped at 200 units high so a long message cannot grow the
            // label without limit.
            _tb.MaxHeight = 200;

            _image = new Image()
            {
                Width = 16,
                Height = 16,
            };

            // Image sits at column 0, row 0.
            _image.AddToGrid(Grid, 0, 0);
            _tb.AddToGrid(Grid, 1, 0);

            this.Border.Child = this.Grid;
            this.Content = this.Border;
        }

        /// <summary>
        /// Default content of the text block.
        /// </summary>
        public virtual string Text
        {
            get { return _tb.Text; }
            set { _tb.Text = value; }
        }

        /// <summary>
        /// The image itself.
        /// </summary>
        public ImageSource Image
        {
            get { return _image.Source; }
            set { _image.Source = value; }
        }

        /// <summary>
        /// The width of the image.
        /// </summary>
        public double ImageWidth
        {
            get { return _image.Width; }
            set { _image.Width = value; }
        }

        /// <summary>
        /// The height of the image.
        /// </summary>
        public double ImageHeight
        {
            get { return _image.Height; }
            set { _image.Height = value; }
        }

        /// <summary>
        /// The horizontal alignment of the label... for instance, if we should span all width
        /// or grab just enough space to fit content.
        /// </summary>
        public HorizontalAlignment HorizontalCustomContentAlignment
        {
            get
            {
                return this.Grid.HorizontalAlignment;
            }

            set
            {
                this.Grid.HorizontalAlignment = value;
            }
        }

        /// <summary>
        /// Add a button below the text
        /// </summary>
        /// <param name="text">Text of the button.</param>
        /// <param name="w">Width of the button.</param>
        /// <param name="click">Click event handler.</param>
        /// <returns><see cref="Button"/> control added to the hint panel.</returns>
        public Button AddButtonBelowText(string text, double w = 75, RoutedEventHandler click = null)
        {
            // Each call adds two more rows, so repeated calls grow the grid while the button
            // always lands in row 1.
            WpfUtil.AddGridRows(this.Grid, GridLength.Auto, GridLength.Auto);

            Button b = Util.ControlFactories.CreateButton(
                text,
                w,
                24,
                new Thickness(5),
                HorizontalAlignment.Center,
                VerticalAlignment.Center,
                click
            );

            // Spans both original columns so the button centres under the image and text together.
            b.AddToGrid(Grid, 0, 1, 2, 1);
            return b;
        }

        /// <summary>
        /// Add a button right next to the text.
        /// </summary>
        /// <param name="text">Text of the button.</param>
        /// <param name="w">Width of the button.</param>
        /// <param name="click">Click event handler.</param>
        /// <returns><see cref="Button"/> control added to the hint panel.</returns>
        public Button AddButtonNextToText(string text, double w = 75, RoutedEventHandler click = null)
        {
            // Each call adds another column, but the button is always placed in column 2, so
            // repeated calls stack buttons in the same cell.
            this.Grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            Button btn = Util.ControlFactories.CreateButton(
                text,
                w,
                24,
                new Thickness(5),
                HorizontalAlignment.Right,
                VerticalAlignment.Center,
                click
            );

            // Column 2 is the first column after image and text.
            btn.AddToGrid(this.Grid, 2, 0);
            return btn;
        }
    }

}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;
using StatusLabel = Views.EllipsisTextBlock;

namespace App.Dialogs
{
    /// <summary>
    /// Button with image and text.
    /// </summary>
    internal class ImageTextControl : IconLabelBase
    {
        /// <summary>
        /// Image control.
        /// </summary>
        private readonly Image _image;
        private Image _acceleratorImage;
        private readonly StatusLabel _textBlock;
        private readonly Grid _grid;
        private int _marginBesideImage;
        private int _marginBesideText;
        private bool _textUnderneath;
        private Orientation _orientation;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ImageTextControl()
        {
            this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            this.VerticalContentAlignment = VerticalAlignment.Stretch;
            this._grid = new Grid();
            this.Content = this._grid;
            // The image must exist before MarginBesideText and ContentOrientation are set, because
            // their setters use it and the text block.
            this._image = this.NewImage();
            this._image.Stretch = Stretch.Fill;
            this._textBlock = ControlFactory.CreateTextLabel(string.Empty, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null);
            this.MarginBesideText = 5;
            this.Template = (ControlTemplate)this.FindResource("ImageButtonStandardTemplate");
            this.FocusVisualStyle = (Style)this.FindResource("ImageButtonFocusVisual");
            this.IsEnabledChanged += this.ImageButton_EnabledChanged;
            // Setting the orientation builds the grid; until then the image and text are in no
            // layout.
            this.ContentOrientation = Orientation.Horizontal;
        }

        /// <summary>
        /// The image source property.
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(nameof(Image), typeof(ImageSource), typeof(ImageTextControl), new UIPropertyMetadata(null, OnImageChanged));

        /// <summary>
        /// The text property.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(ImageTextControl), new UIPropertyMetadata(null, OnTextChanged));

        /// <summary>
        /// Mode changes.
        /// </summary>
        private void ImageButton_EnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A disabled control dims the image and switches the text to the disabled brush;
            // enabling restores both.
            this._image.Opacity = this.IsEnabled ? 1 : 0.3;
            this._textBlock.Foreground = this.IsEnabled ? StatusLabel.GetEnabledForeground() : StatusLabel.GetDisabledForeground();
        }

        /// <summary>
        /// Creates the _image
        /// </summary>
        protected virtual Image NewImage()
        {
            // Virtual so subclasses can supply a differently sized or styled image; it is called
            // from the constructor before derived fields are set.
            return ControlFactory.NewImage(null, 16, 16, null, HorizontalAlignment.Left, VerticalAlignment.Center, null);
        }

        /// <summary>
        /// Gets or sets the image width.
        /// Returns a Double representing the image width, in device-independent units (1/96th inch per unit). The default value for this property is 
        /// System.Double.NaN.
        /// </summary>
        public double ImageWidth
        {
            get => this._image.Width;
            set => this._image.Width = value;
        }

        /// <summary>
        /// Gets or sets the image height.
        /// </summary>
        public double ImageHeight
        {
            get => this._image.Height;
            set => this._image.Height = value;
        }

        /// <summary>
        /// Gets the image margin.
        /// </summary>
        public int ImageSpacing
        {
            get => this._marginBesideImage;

            set
            {
                this._marginBesideImage = value;
                // The gap goes on the left in horizontal layout and on top in vertical layout. It
                // is applied with the orientation current at the time, so set ContentOrientation
                // first.
                this._image.Margin = this.ContentOrientation == Orientation.Horizontal ? new Thickness(this._marginBesideImage, 0, 0, 0) : new Thickness(0, this._marginBesideImage, 0, 0);
            }
        }

        /// <summary>
        /// Gets the margin.
        /// </summary>
        public int MarginBesideText
        {
            get => this._marginBesideText;

            set
            {
                this._marginBesideText = value;
                this._textBlock.Margin = new Thickness(this._marginBesideText, 0, this._marginBesideText, 0);
            }
        }

        /// <summary>
        /// Orientation.
        /// </summary>
        public Orientation ContentOrientation
        {
            get => this._orientation;

            set
            {
                this._orientation = value;
                InitGrid();
            }
        }

        /// <summary>
        /// Gets or sets whether the image follows the text.
        /// </summary>
        public bool ImageAfterText
        {
            get => this._textUnderneath;

            set
            {
                this._textUnderneath = value;
                this.InitGrid();
            }
        }

        /// <summary>
        /// Sets the text.
        /// </summary>
        /// <param name="text">the text</param>
        public void SetLabelText(string text)
        {
            this._textBlock.Text = text;
        }

        /// <summary>
        /// Sets the image.
        /// </summary>
        /// <param name="image">the image</param>
        public void SetImageSource(ImageSource image)
        {
            this._image.Source = image;
        }

        /// <summary>
        /// Gets or sets the font size.
        /// </summary>
        public double TextFontSize
        {
            get => this._textBlock.FontSize;

            set
            {
                this._textBlock.FontSize = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the text wraps.
        /// </summary>
        public bool IsTextWrapped()
        {
            return this._textBlock.TextWrapping == TextWrapping.Wrap;
        }

        /// <summary>
        /// Sets whether the text wraps.
        /// </summary>
        /// <param name="value">true if the text wraps</param>
        public void SetTextWrapped(bool value)
        {
            this._textBlock.TextWrapping = value ? TextWrapping.Wrap : TextWrapping.NoWrap;
        }

        /// <summary>
        /// Gets whether the text is trimmed with an ellipsis character.
        /// </summary>
        /// <returns>true if trimmed</returns>
        public bool IsTextTrimmed()
        {
            return this._textBlock.TextTrimming == TextTrimming.CharacterEllipsis;
        }

        /// <summary>
        /// Sets whether the text is trimmed with an ellipsis character.
        /// </summary>
        /// <param name="value">whether to trim</param>
        public void SetTextTrimmed(bool value)
        {
            this._textBlock.TextTrimming = value ? TextTrimming.CharacterEllipsis : TextTrimming.None;
        }

        /// <summary>
        /// Inits the grid.
        /// </summary>
        private void InitGrid()
        {
            // Both layouts reuse the same image and text controls, so the grid is emptied before
            // they are placed again. This also removes any overlay image.
            this._grid.ColumnDefinitions.Clear();
            this._grid.RowDefinitions.Clear();
            this._grid.Children.Clear();
            this._acceleratorImage = null;
            if (this.ContentOrientation == Orientation.Horizontal)
            {
                // Alignments.
                this._image.HorizontalAlignment = HorizontalAlignment.Left;
                this._image.VerticalAlignment = VerticalAlignment.Center;
                this._textBlock.TextAlignment = TextAlignment.Left;
                // Stack.
                if (this.ImageAfterText)
                {
                    WpfUtil.AddGridColumns(this._grid, new GridLength(1, GridUnitType.Star), GridLength.Auto);
                    WpfUtil.AddToGrid(this._image, this._grid, 1, 0, 1, 1);
                    WpfUtil.AddToGrid(this._textBlock, this._grid, 0, 0, 1, 1);
                }
                else
                {
                    WpfUtil.AddGridColumns(this._grid, GridLength.Auto, new GridLength(1, GridUnitType.Star));
                    WpfUtil.AddToGrid(this._image, this._grid, 0, 0, 1, 1);
                    WpfUtil.AddToGrid(this._textBlock, this._grid, 1, 0, 1, 1);
                }
            }
            else
            {
                // Alignments.
                this._image.HorizontalAlignment = HorizontalAlignment.Center;
                this._image.VerticalAlignment = VerticalAlignment.Top;
                // The vertical layout replaces any ImageSpacing margin with a fixed 2 on every
                // side.
                this._image.Margin = new Thickness(2);
                this._textBlock.TextAlignment = TextAlignment.Center;
                // Stack.
                if (this.ImageAfterText)
                {
                    // Row definitions.
                    WpfUtil.AddGridRows(this._grid, new GridLength(1, GridUnitType.Star), GridLength.Auto);
                    // Stack.
                    WpfUtil.AddToGrid(this._image, this._grid, 0, 1, 1, 1);
                    WpfUtil.AddToGrid(this._textBlock, this._grid, 0, 0, 1, 1);
                }
                else
                {
                    // Row definitions.
                    WpfUtil.AddGridRows(this._grid, GridLength.Auto, new GridLength(1, GridUnitType.Star));
                    // Stack.
                    WpfUtil.AddToGrid(this._image, this._grid, 0, 0, 1, 1);
                    WpfUtil.AddToGrid(this._textBlock, this._grid, 0, 1, 1, 1);
                }
            }
        }

        /// <summary>
        /// Shows an overlay image.
        /// </summary>
        /// <param name="accelerator">the image source</param>
        public void ShowOverlay(ImageSource accelerator)
        {
            // The position is computed only when there is no overlay yet or its source differs; a
            // repeated call with the same image does nothing.
            if (this._acceleratorImage == null || this._acceleratorImage.Source != accelerator)
            {
                // Adjustments.
                double verticalAdjustment = this.ImageHeight - accelerator.Height;
                // TranslatePoint depends on the current layout; before layout has run, the offset
                // may be 0.
                double horizontalDisplacement = this._image.TranslatePoint(new Point(0, 0), this._grid).X;
                Thickness margin = new Thickness(horizontalDisplacement - 5, verticalAdjustment + 5, 0, 0);
                if (this._acceleratorImage == null)
                {
                    this._acceleratorImage = ControlFactory.NewImage(accelerator, 16, 16, margin, HorizontalAlignment.Left, VerticalAlignment.Center, null);
                    // Placed in cell 0,0 over the image in the default horizontal layout. It is
                    // lost when InitGrid clears the grid, which also resets the field.
                    WpfUtil.AddToGrid(this._acceleratorImage, this._grid, 0, 0, 1, 1);
                }
                else
                {
                    // Update source if it has changed.
                    if (this._acceleratorImage.Source != accelerator)
                    {
                        this._acceleratorImage.Source = accelerator;
                        this._acceleratorImage.Margin = margin;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the overlay image.
        /// </summary>
        public void HideOverlay()
        {
            if (this._acceleratorImage != null)
            {
                this._grid.Children.Remove(this._acceleratorImage);
                this._acceleratorImage = null;
            }
        }

        /// <summary>
        /// Gets or sets the image source.
        /// </summary>
        public ImageSource Image
        {
            get => (ImageSource)this.GetValue(ImageProperty);
            set => this.SetValue(ImageProperty, value);
        }

        /// <summary>
        /// Lets XAML bindings on Image and Text reach the inner image and label.
        /// </summary>
        private static void OnImageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((ImageTextControl)sender).SetImageSource(e.NewValue as ImageSource);
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text
        {
            get => (string)this.GetValue(TextProperty);
            set => this.SetValue(TextProperty, value);
        }

        private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((ImageTextControl)sender).SetLabelText(e.NewValue as string);
        }
    }
}

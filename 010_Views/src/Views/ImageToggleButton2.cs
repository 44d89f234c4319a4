using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;

namespace Views 
{
    /// <summary>
    /// A toggle button that has an image and some text next to it.
    /// </summary>
    internal sealed class ImageToggleButton2 : DragToggleButton
    {
        /// <summary>
        /// The constructor builds these three children once; SetVisuals only re-arranges them, so
        /// they are never replaced.
        /// </summary>
        private readonly Image iconImage;
        private readonly TextBlock labelTextBlock;
        private readonly Grid grid;
    
        private int imageMargin;
        private int textMargin;

        private ImageSource checkedImageSource;
        private ImageSource uncheckedImageSource;
        private ImageSource hoverImageSource;

        private Orientation layoutOrientation;
        /// <summary>
        /// Applied by the Set*Foreground methods and, once set, on check changes; until then the
        /// text keeps the theme foreground.
        /// </summary>
        private Brush checkedForegroundBrush;
        private Brush uncheckedForegroundBrush;

        public ImageToggleButton2()
        {
            this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            this.VerticalContentAlignment = VerticalAlignment.Stretch;

            this.grid = new Grid();
            this.Content = grid;

            // The icon starts at 16 by 16 with no source; IsImageAvailable decides later whether
            // it is shown at all.
            iconImage = ControlFactory.CreateImage(null, 16, 16, new Thickness(2), HorizontalAlignment.Left, VerticalAlignment.Center, null);
            iconImage.Stretch = Stretch.Uniform;
            // Fant scaling keeps a large bitmap readable when it is shrunk to the small icon size.
            RenderOptions.SetBitmapScalingMode(iconImage, BitmapScalingMode.Fant);

            labelTextBlock = ControlFactory.CreateTextBlock(String.Empty, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, true, true, false, null, null);

            // Both resources must be reachable from this element, otherwise FindResource throws
            // and the button cannot be built.
            Template = ((ControlTemplate)(this.FindResource("RadioButtonControlTemplate")));
            FocusVisualStyle = ((Style)(this.FindResource("RadioButtonFocusVisualStyle")));
            // Setting Text through the property, not the field, also collapses the empty label.
            this.Text = string.Empty;

            IsEnabledChanged += ImageToggleButton_IsEnabledChanged;

            // This assignment runs SetVisuals, which fills the grid; until then the grid has no
            // children and the button shows nothing.
            this.LayoutOrientation = Orientation.Horizontal;
        }

        private void ImageToggleButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A disabled button dims its icon to 30 percent opacity instead of swapping the image.
            this.iconImage.Opacity = IsEnabled ? 1 : .3;
            // These theme brushes replace whatever checked or unchecked foreground was set
            // earlier, and re-enabling does not restore it.
            this.labelTextBlock.Foreground = IsEnabled ? (Brush)this.FindResource("RadioButtonFontColorTextBrush"): (Brush)this.FindResource("RadioButtonFontColorTextDisabledBrush");
        }
    
        /// <summary>
        /// A null checked image leaves the current icon in place rather than blanking it.
        /// </summary>
        protected override void OnChecked(RoutedEventArgs e)
        {
            if (this.checkedImageSource != null)
            {
                this.iconImage.Source = this.checkedImageSource;
            }
            if (this.checkedForegroundBrush != null)
            {
                this.labelTextBlock.Foreground = this.checkedForegroundBrush;
            }
            base.OnChecked(e);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            if (this.uncheckedImageSource != null)
            {
                this.iconImage.Source = this.uncheckedImageSource;
            }
            if (this.uncheckedForegroundBrush != null)
            {
                this.labelTextBlock.Foreground = this.uncheckedForegroundBrush;
            }
            base.OnUnchecked(e);
        }

        /// <summary>
        /// The hover image stays until OnMouseLeave puts back the image for the current checked
        /// state.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if (this.hoverImageSource != null)
            {
                this.iconImage.Source = this.hoverImageSource;
            }
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            //if the control is checked at the moment set the check image if no check image is present the uncheck image
            if (IsChecked!.Value)
            {
                // With only one of the two images set, that image is used for both states.
                this.iconImage.Source = this.checkedImageSource ?? this.uncheckedImageSource;
            }
            // if the control is not checked at the moment set the uncheck image if no uncheck image is present the check image
            else
            {
                this.iconImage.Source = this.uncheckedImageSource ?? this.checkedImageSource;
            }
            base.OnMouseLeave(e);
        }

        #region properties

        /// <summary>
        /// Gets/Sets the Width of the image.
        /// </summary>
        public double IconWidth
        {
            get => iconImage.Width;
            set => iconImage.Width = value;
        }

        /// <summary>
        /// Gets/Sets the Height of the image.
        /// </summary>
        public double IconHeight
        {
            get => iconImage.Height;
            set => iconImage.Height = value;
        }

        /// <summary>
        /// Gets the margin of the image.
        /// </summary>
        /// <returns>the margin of the image.</returns>
        public int GetIconOffset()
        {
            return imageMargin;
        }

        /// <summary>
        /// Sets the margin of the image.
        /// </summary>
        /// <param name="margin">the margin to set.</param>
        public void SetIconOffset(int margin)
        {
            imageMargin = margin;
            if (this.LayoutOrientation == Orientation.Horizontal)
            {
                iconImage.Margin = new Thickness(imageMargin, 0, 0, 0);
            }
            else
            {
                iconImage.Margin = new Thickness(0, imageMargin, 0, 0);
            }
        }

        /// <summary>
        /// Gets the Text margin.
        /// </summary>
        /// <returns></returns>
        public int GetLabelMargin()
        {
            return textMargin;
        }

        /// <summary>
        /// Sets the Text margin.
        /// </summary>
        /// <param name="margin"></param>
        public void SetLabelMargin(int margin)
        {
            textMargin = margin;
            // The label margin is applied on both left and right; for example, a margin of 4 gives
            // Thickness(4, 0, 4, 0).
            labelTextBlock.Margin = new Thickness(this.textMargin, 0, this.textMargin, 0);
        }

        /// <summary>
        /// Gets/Sets the text of the button.
        /// </summary>
        public string Text
        {
            get => labelTextBlock.Text;
            set
            {
                labelTextBlock.Text = value;
                // An empty or null text collapses the label, so an icon-only button takes no space
                // for text.
                WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.labelTextBlock.Text), this.labelTextBlock);
            }
        }

        /// <summary>
        /// Gets/Sets the Orientation of the image and the text.
        /// </summary>
        public Orientation LayoutOrientation
        {
            get => layoutOrientation;
            set
            {
                layoutOrientation = value;
                SetVisuals();
            }
        }

        /// <summary>
        /// Gets/Sets the FontSize of the button's text.
        /// </summary>
        public double LabelFontSize
        {
            get => labelTextBlock.FontSize;
            set => labelTextBlock.FontSize = value;
        }

        /// <summary>
        /// Gets the checked Image.
        /// </summary>
        /// <returns>the checked Image.</returns>
        public ImageSource GetCheckedImage()
        {
            return checkedImageSource;
        }

        /// <summary>
        /// Sets the checked Image.
        /// </summary>
        /// <param name="checkedImage"></param>
        public void SetCheckedImage(ImageSource checkedImage)
        {
            checkedImageSource = checkedImage;

            // The icon changes at once only if the button is already checked; otherwise the image
            // is kept for the next OnChecked.
            if (IsChecked!.Value)
            {
                iconImage.Source = checkedImageSource;
            }

            // The icon stays hidden until at least one of the three images is set.
            WpfUtil.SetVisibility(IsImageAvailable(), iconImage);
        }

        /// <summary>
        /// Gets/Sets the Image of the button when it is unchecked.
        /// </summary>
        public ImageSource UncheckedImage
        {
            get => uncheckedImageSource;
            set
            {
                this.uncheckedImageSource = value;

                if (!IsChecked!.Value)
                {
                    iconImage.Source = uncheckedImageSource;
                }

                WpfUtil.SetVisibility(IsImageAvailable(), iconImage);
            }
        }

        /// <summary>
        /// Gets the hover image.
        /// </summary>
        /// <returns>the hover image.</returns>
        public ImageSource GetHoverImage()
        {
            return hoverImageSource;
        }

        /// <summary>
        /// Sets the hover image.
        /// </summary>
        /// <param name="hoverImage">the image.</param>
        public void SetHoverImage(ImageSource hoverImage)
        {
            hoverImageSource = hoverImage;
            // A hover-only image makes the icon visible even though its source stays empty until
            // the mouse enters.
            WpfUtil.SetVisibility(IsImageAvailable(), iconImage);
        }

        /// <summary>
        /// Gets the checked foreground color of the text.
        /// </summary>
        /// <returns>the checked foreground color of the text.</returns>
        public Brush GetCheckedForeground()
        {
            return checkedForegroundBrush;
        }

        /// <summary>
        /// Sets the checked foreground color of the text.
        /// </summary>
        /// <param name="foreground">the foreground color to set.</param>
        public void SetCheckedForeground(Brush foreground)
        {
            checkedForegroundBrush = foreground;
            // Shown now only in the checked state; OnChecked applies it on later toggles.
            if (IsChecked!.Value && labelTextBlock != null)
            {
                labelTextBlock.Foreground = this.checkedForegroundBrush;
            }
        }

        /// <summary>
        /// Gets the unchecked foreground color of the text.
        /// </summary>
        /// <returns>the unchecked foreground color of the text.</returns>
        public Brush GetUncheckedForeground()
        {
            return uncheckedForegroundBrush;
        }

        /// <summary>
        /// Sets the unchecked foreground color of the text.
        /// </summary>
        /// <param name="foreground">the unchecked foreground color of the text.</param>
        public void SetUncheckedForeground(Brush foreground)
        {
            this.uncheckedForegroundBrush = foreground;

            if (!IsChecked!.Value && labelTextBlock != null)
            {
                labelTextBlock.Foreground = this.uncheckedForegroundBrush;
            }
        }

        /// <summary>
        /// Checks whether an image is available.
        /// </summary>
        /// <returns>true, if an image is available otherwise false.</returns>
        private bool IsImageAvailable()
        {
            // Any one of the three images is enough to count as available.
            return checkedImageSource != null || uncheckedImageSource != null || hoverImageSource != null;
        }

        /// <summary>
        /// Adjust the visuals according to the new orientation.
        /// </summary>
        private void SetVisuals()
        {
            // Clearing everything first lets the orientation be changed repeatedly without leaving
            // stale rows, columns or children.
            this.grid.ColumnDefinitions.Clear();
            this.grid.RowDefinitions.Clear();
            this.grid.Children.Clear();

            if (this.layoutOrientation == Orientation.Horizontal)
            {
                this.iconImage.HorizontalAlignment = HorizontalAlignment.Left;
                this.iconImage.VerticalAlignment = VerticalAlignment.Center;

                this.labelTextBlock.TextAlignment = TextAlignment.Left;

                WpfUtil.AddGridColumns(this.grid, GridLength.Auto, new GridLength(1, GridUnitType.Star));

                // Horizontal layout puts the icon in column 0 and the label in the star-sized
                // column 1, so the text takes the remaining width.
                WpfUtil.AddToGrid(iconImage, this.grid, 0, 0, 1, 1);
                WpfUtil.AddToGrid(this.labelTextBlock, this.grid, 1, 0, 1, 1);
            }
            else
            {
                this.iconImage.HorizontalAlignment = HorizontalAlignment.Center;
                this.iconImage.VerticalAlignment = VerticalAlignment.Top;
                // Vertical layout overrides any margin set earlier with SetIconOffset.
                this.iconImage.Margin = new Thickness(2);

                this.labelTextBlock.TextAlignment = TextAlignment.Center;

                WpfUtil.AddGridRows(this.grid, GridLength.Auto, new GridLength(1, GridUnitType.Star));

                WpfUtil.AddToGrid(iconImage, this.grid, 0, 0, 1, 1);
                // Vertical layout stacks the label in row 1 below the icon, centred.
                WpfUtil.AddToGrid(this.labelTextBlock, this.grid, 0, 1, 1, 1);
            }
        }

        #endregion
    }
}

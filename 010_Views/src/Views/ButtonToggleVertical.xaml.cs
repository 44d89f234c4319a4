/*
 * Builds a toggle button whose content is a grid holding a 16x16 image and a text caption, laid
 * out side by side or stacked. The check, uncheck and mouse enter and leave overrides swap the
 * image between the checked, unchecked and hover sources. Check and uncheck also swap the caption
 * brush, and each swap is skipped while its source is null. A setter applies its new image or
 * brush at once only when it matches the current check state, and the image is hidden while no
 * source is set. Enabling or disabling dims the image and resets the caption to theme brushes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed class ImageToggleButton : ToggleButtonBase
    {
        /// <summary>
        /// The image and caption are created once and re-parented into the grid each time the
        /// layout orientation changes.
        /// </summary>
        private readonly Image LabelImage;
        private readonly TextBlock LabelText;
        private readonly Grid grid;

        private int iconMargin = 0;
        private int textMargin = 0;

        /// <summary>
        /// Each image may stay null; the swaps below fall back to whichever image is set.
        /// </summary>
        private ImageSource checkedImage = null;
        private ImageSource unCheckedImage = null;
        private ImageSource overImage = null;

        private Orientation orientation;

        // Applied once set, also on check changes; until then the caption keeps the theme colour.
        private Brush checkedFontColor;
        private Brush unCheckedFontColor;

        /// <summary>
        /// The content is stretched both ways so the grid's star-sized cell can take all the space
        /// left over by the image.
        /// </summary>
        public ImageToggleButton()
        {
            this.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;

            this.grid = new Grid();
            this.Content = this.grid;

            LabelImage = ControlFactory.CreateImage(
                null,
                16.0,
                16.0,
                new Thickness(2.0),
                HorizontalAlignment.Left,
                VerticalAlignment.Center,
                null
            );
            LabelImage.Stretch = Stretch.Fill;
            LabelText = ControlFactory.CreateTextBlock(
                string.Empty,
                null,
                HorizontalAlignment.Stretch,
                VerticalAlignment.Center,
                true,
                true,
                false,
                null,
                null
            );
            // FindResource throws if either key is missing from the reachable resources, so the
            // button can only be built where those resources are loaded.
            Template = (ControlTemplate)FindResource(TemplateKeys.ButtonToggleVerticalTemplateKey);
            FocusVisualStyle = (Style)FindResource(StyleKeys.ButtonFocusVisual);
            // Going through the property hides the empty caption from the start.
            Text = string.Empty;
            IsEnabledChanged += visibilityButtonEnabled;
            // Setting the orientation last builds the grid, after both child elements exist.
            LayoutOrientation = Orientation.Horizontal;
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            if (checkedImage != null)
            {
                LabelImage.Source = checkedImage;
            }

            if (checkedFontColor != null)
            {
                LabelText.Foreground = checkedFontColor;
            }

            base.OnChecked(e);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            if (unCheckedImage != null)
            {
                LabelImage.Source = unCheckedImage;
            }

            if (unCheckedFontColor != null)
            {
                LabelText.Foreground = unCheckedFontColor;
            }

            base.OnUnchecked(e);
        }

        /// <summary>
        /// The hover image replaces the current one only when set, and OnMouseLeave restores the
        /// checked or unchecked image afterwards.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if (overImage != null)
            {
                LabelImage.Source = overImage;
            }

            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // The other image is the fallback. For example, with only a checked image set, leaving
            // an unchecked button still shows the checked image rather than clearing it.
            if (IsChecked.Value)
            {
                LabelImage.Source = checkedImage ?? unCheckedImage;
            }
            else
            {
                LabelImage.Source = unCheckedImage ?? checkedImage;
            }

            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Runs on every enable change and replaces any checked or unchecked caption brush with a
        /// theme brush until the next check change reapplies it.
        /// </summary>
        private void visibilityButtonEnabled(object sender, DependencyPropertyChangedEventArgs e)
        {
            LabelImage.Opacity = IsEnabled ? 1.0 : 0.3;
            LabelText.Foreground = IsEnabled ?
                (Brush)FindResource(ResourceStringKeys.ControlFontColor) :
                (Brush)FindResource(ResourceStringKeys.DisabledFontColor);
        }

        public double ImageWidth
        {
            get { return LabelImage.Width; }
            set { LabelImage.Width = value; }
        }

        public double ImageHeight
        {
            get { return LabelImage.Height; }
            set { LabelImage.Height = value; }
        }

        public int GetIconOffset()
        {
            return iconMargin;
        }

        /// <summary>
        /// A horizontal layout puts the offset on the image's left margin, and a vertical layout
        /// puts it on the top margin. Building a vertical layout later resets the margin to 2, so
        /// set the offset after choosing the orientation.
        /// </summary>
        public void SetIconOffset(int index)
        {
            iconMargin = index;
            if (LayoutOrientation == Orientation.Horizontal)
            {
                LabelImage.Margin = new Thickness(iconMargin, 0, 0, 0);
            }
            else
            {
                LabelImage.Margin = new Thickness(0, iconMargin, 0, 0);
            }
        }

        public int GetTextOffset()
        {
            return textMargin;
        }

        /// <summary>
        /// The offset is applied on both sides. For example, 4 gives Thickness(4, 0, 4, 0).
        /// </summary>
        public void SetTextOffset(int index)
        {
            textMargin = index;
            LabelText.Margin = new Thickness(textMargin, 0, textMargin, 0);
        }

        public string Text
        {
            get { return LabelText.Text; }
            set
            {
                LabelText.Text = value;
                // The caption is hidden whenever its text is null or empty, so an icon-only button
                // gives the image all the room.
                WpfUtil.SetVisibility(!string.IsNullOrEmpty(LabelText.Text), LabelText);
            }
        }

        public Orientation LayoutOrientation
        {
            get { return orientation; }
            set
            {
                orientation = value;
                // Every orientation change rebuilds the grid from scratch.
                CreateIconTextLayout();
            }
        }

        public double TextFontSize
        {
            get { return LabelText.FontSize; }
            set { LabelText.FontSize = value; }
        }

        public ImageSource GetCheckedImage()
        {
            return checkedImage;
        }

        /// <summary>
        /// When the button is unchecked, the image is only stored, and OnChecked shows it at the
        /// next check.
        /// </summary>
        public void SetCheckedImage(ImageSource imgSrc)
        {
            checkedImage = imgSrc;
            if (IsChecked.Value)
            {
                LabelImage.Source = checkedImage;
            }

            WpfUtil.SetVisibility(HasImages(), LabelImage);
        }

        public ImageSource UncheckedImage
        {
            get { return unCheckedImage; }
            set
            {
                unCheckedImage = value;
                // This is the mirror of SetCheckedImage: the new image shows at once only while
                // the button is unchecked.
                if (!IsChecked.Value)
                {
                    LabelImage.Source = unCheckedImage;
                }

                WpfUtil.SetVisibility(HasImages(), LabelImage);
            }
        }

        public ImageSource GetHoverImage()
        {
            return overImage;
        }

        /// <summary>
        /// The hover image only takes effect at the next mouse enter, but it alone is enough to
        /// keep the image element visible.
        /// </summary>
        public void SetHoverImage(ImageSource imgSrc)
        {
            overImage = imgSrc;
            WpfUtil.SetVisibility(HasImages(), LabelImage);
        }

        public Brush GetCheckedForeground()
        {
            return checkedFontColor;
        }

        /// <summary>
        /// While the button is unchecked, the brush is only stored until OnChecked applies it.
        /// </summary>
        public void SetCheckedForeground(Brush brush)
        {
            checkedFontColor = brush;
            if (IsChecked.Value)
            {
                if (LabelText != null)
                {
                    LabelText.Foreground = checkedFontColor;
                }
            }
        }

        public Brush GetUncheckedForeground()
        {
            return unCheckedFontColor;
        }

        public void SetUncheckedForeground(Brush brush)
        {
            unCheckedFontColor = brush;
            if (!IsChecked.Value)
            {
                if (LabelText != null)
                {
                    LabelText.Foreground = unCheckedFontColor;
                }
            }
        }

        /// <summary>
        /// The image element stays visible if any one of the three sources is set. For example, a
        /// button with only a hover image shows it while hovered and leaves the element empty
        /// otherwise.
        /// </summary>
        private bool HasImages()
        {
            return checkedImage != null ||
                   unCheckedImage != null ||
                   overImage != null;
        }

        /// <summary>
        /// Clearing the definitions and children first lets this method run repeatedly without
        /// stacking cells or adding the same element twice.
        /// </summary>
        private void CreateIconTextLayout()
        {
            grid.ColumnDefinitions.Clear();
            grid.RowDefinitions.Clear();
            grid.Children.Clear();

            if (LayoutOrientation == Orientation.Horizontal)
            {
                // The image takes an Auto column sized to its width, and the caption fills the
                // remaining star column.
                WpfUtil.AddGridColumns(grid, GridLength.Auto, new GridLength(1, GridUnitType.Star));
                LabelImage.HorizontalAlignment = HorizontalAlignment.Left;
                LabelImage.VerticalAlignment = VerticalAlignment.Center;
                LabelText.TextAlignment = TextAlignment.Left;

                WpfUtil.AddToGrid(LabelImage, grid, 0, 0, 1, 1);
                WpfUtil.AddToGrid(LabelText, grid, 1, 0, 1, 1);
            }
            else
            {
                LabelImage.HorizontalAlignment = HorizontalAlignment.Center;
                LabelImage.VerticalAlignment = VerticalAlignment.Top;
                // The vertical layout centres the image over the caption, so a previous horizontal
                // icon offset is dropped here.
                LabelImage.Margin = new Thickness(2.0);
                LabelText.TextAlignment = TextAlignment.Center;

                WpfUtil.AddGridRows(grid, GridLength.Auto, new GridLength(1, GridUnitType.Star));
                WpfUtil.AddToGrid(LabelImage, grid, 0, 0, 1, 1);
                WpfUtil.AddToGrid(LabelText, grid, 0, 1, 1, 1);
            }
        }
    }
}

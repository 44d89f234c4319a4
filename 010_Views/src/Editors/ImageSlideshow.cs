/*
 * Builds a slideshow control entirely in code: a row of buttons above an image, backed by a list
 * of image sources and a current position. AddImage appends sources and shows the first one at
 * once. The previous and next buttons, and clicks on the image itself, move the position and swap
 * the picture with a fade-out and a fade-in. DisplayButtons runs after every move or addition,
 * keeping each button enabled only while there is an image in its direction, and SetSize fixes the
 * displayed image's size.
 */
namespace Editors
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using Morph.CSContracts.Util;

    internal sealed class ImageSlideshow: UserControl
    {
        private SpaceSelectButton previousButton;

        private SpaceSelectButton nextButton;

        private Image image;

        /// <summary>
        /// AddImage sets this to 0 when the first image is added.
        /// </summary>
        private int currentIndex = 0;

        /// <summary>
        /// Display order of the slideshow; images are only ever appended.
        /// </summary>
        private List<ImageSource> imagesList = new List<ImageSource>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageSlideshow"/> class.
        /// </summary>
        public ImageSlideshow()
        {
            // The first row sizes to the buttons, and the second takes the remaining height for
            // the image.
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            this.Content = grid;

            StackPanel buttonsPanel = new StackPanel
            {
                        Orientation = Orientation.Horizontal,
                        Margin = new Thickness(0, 0, 0, 10)
            };

            // FindResource throws if FlatButtonTemplate cannot be found from this control, so that
            // resource must be reachable when the constructor runs, for both buttons.
            this.previousButton = new SpaceSelectButton
            {
                Identifier = "previousButton",
                        Image = AppActions.GetImageFromEmbeddedImage("other/back.png"),
                        ImageWidth = 16,
                        ImageHeight = 16,
                        Height = 25,
                        Margin = new Thickness(0),
                        IntervalWhilePressed = 3,
                        Padding = new Thickness(3),
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Template = (ControlTemplate)this.FindResource("FlatButtonTemplate")
            };
            this.previousButton.Click += new RoutedEventHandler(this.previousButton_Clicked);
            buttonsPanel.Children.Add(this.previousButton);

            this.nextButton = new SpaceSelectButton
            {
                RepeatWhilePressed = true,
                        Identifier = "nextButton",
                        Image = AppActions.GetImageFromEmbeddedImage("other/forward.png"),
                        ImageWidth = 16,
                        ImageHeight = 16,
                        Height = 25,
                        Margin = new Thickness(10, 0, 0, 0),
                        IntervalWhilePressed = 3,
                        Padding = new Thickness(3),
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Template = (ControlTemplate)this.FindResource("FlatButtonTemplate")
            };
            this.nextButton.Click += new RoutedEventHandler(this.nextButton_Clicked);
            buttonsPanel.Children.Add(this.nextButton);

            WpfUtil.AddToGrid(buttonsPanel, grid, 0, 0, 1, 1);

            this.image = new Image
            {
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left
            };
            // A click with any mouse button on the picture advances like the next button.
            this.image.MouseDown += new MouseButtonEventHandler(this.image_MouseDown);
            WpfUtil.AddToGrid(this.image, grid, 0, 1, 1, 1);
        }

        private void DisplayButtons()
        {
            // Example with three images: index 0 disables previous, index 2 disables next, and
            // index 1 enables both. With no images both are disabled, because 0 < -1 is false.
            this.previousButton.IsEnabled = this.currentIndex > 0;
            this.nextButton.IsEnabled = this.currentIndex < this.imagesList.Count - 1;
        }

        private void PreviousImage()
        {
            // Moves only when an earlier image exists; the buttons are refreshed either way.
            int index = this.currentIndex - 1;
            if (index >= 0)
            {
                this.currentIndex = index;
                this.FadeImage(this.image, this.imagesList[this.currentIndex], new TimeSpan(0, 0, 0, 0, 250), new TimeSpan(0, 0, 0, 0, 250));
            }
            this.DisplayButtons();
        }

        private void NextImage()
        {
            int index = this.currentIndex + 1;
            // Example: with three images at index 2, the next index 3 fails this check and nothing
            // changes. Each move fades out over 250 ms and back in over 250 ms.
            if (index <= this.imagesList.Count - 1)
            {
                this.currentIndex = index;
                this.FadeImage(this.image, this.imagesList[this.currentIndex], new TimeSpan(0, 0, 0, 0, 250), new TimeSpan(0, 0, 0, 0, 250));
            }
            this.DisplayButtons();
        }

        private void image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.NextImage();
        }

        private void previousButton_Clicked(object sender, RoutedEventArgs e)
        {
            this.PreviousImage();
        }

        private void nextButton_Clicked(object sender, RoutedEventArgs e)
        {
            this.NextImage();
        }

        private void FadeImage(Image image, ImageSource newSource, TimeSpan outDuration, TimeSpan inDuration)
        {
            // Groups the target image, the new source and the fade-in to full opacity for the
            // Completed handler below.
            var anim = new { Image = image, NewSource = newSource, AnimationIn = new DoubleAnimation(1, inDuration) };
            // With a picture already showing, it fades to 0 first, and the source is swapped and
            // faded back in only when that fade-out completes; with no source yet it swaps at
            // once.
            if (anim.Image.Source != null)
            {
                DoubleAnimation animation = new DoubleAnimation(0, outDuration);
                animation.Completed += (s, e) =>
                {
                    anim.Image.Opacity = 0;
                    anim.Image.Source = anim.NewSource;
                    anim.Image.BeginAnimation(Image.OpacityProperty, anim.AnimationIn);
                    return;
                };
                anim.Image.BeginAnimation(Image.OpacityProperty, animation);
            }
            else
            {
                // Starting from 0 makes the first picture fade in from transparent rather than
                // appear at full opacity.
                anim.Image.Opacity = 0;
                anim.Image.Source = anim.NewSource;
                anim.Image.BeginAnimation(Image.OpacityProperty, anim.AnimationIn);
            }
        }

        public void AddImage(ImageSource image)
        {
            // A null image is not added, but the button refresh below still runs.
            if (image != null)
            {
                this.imagesList.Add(image);
            }

            // Only the first image is shown here, directly and without a fade; later ones appear
            // only when the user navigates to them.
            if (this.imagesList.Count == 1)
            {
                this.image.Source = this.imagesList[0];
                // The position is set only with the first image, so later additions keep it.
                this.currentIndex = 0;
            }

            // Adding a second image while at index 0 enables the next button here.
            this.DisplayButtons();
        }

        public void SetSize(double imageWidth, double imageHeight)
        {
            // Sets a fixed Width and Height on the inner image element, not on the control itself.
            this.image.Width = imageWidth;
            this.image.Height = imageHeight;
        }
    }
}

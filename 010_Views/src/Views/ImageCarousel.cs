using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Morph.CSContracts.Util;

namespace Views
{
  /// <summary>
  /// WPF control to show an image viewer with navigation control
  /// </summary>
  internal sealed class ImageCarousel : UserControl
  {
    /// <summary>
    /// Back image button
    /// </summary>
    private ActionButton backImageButton;

    /// <summary>
    /// Forward image button
    /// </summary>
    private ActionButton forwardImageButton;

    /// <summary>
    /// Image showing control
    /// </summary>
    private Image viewerControl;

    /// <summary>
    /// StackPanel for image navigation controls
    /// </summary>
    private StackPanel navigationStackPanel;

    public ImageCarousel()
    {
      // Row 0 sizes to the navigation buttons. Row 1 takes the remaining height for the image.
      var grid = new Grid();
      grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
      grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
      Content = grid;

      navigationStackPanel = new StackPanel
      {
        Orientation = Orientation.Horizontal,
        Margin = new Thickness(0, 0, 0, 10),
      };

      // navigation buttons
      backImageButton = new ActionButton
      {
        ToolTipText = StringResources.OE_ImageNavigationBack_ToolTip_1,
        Image = AppContext.GetBitmapSource(StringResources.OS_ArrowImageBack_ImageSource_1),
        ImageWidth = 16,
        ImageHeight = 16,
        Height = 25,
        Margin = new Thickness(0),
        BorderWidth = 3,
        Padding = new Thickness(3),
        HorizontalAlignment = HorizontalAlignment.Left,
        Template = (ControlTemplate)FindResource(StringResources.TemplateNameImageButton),
      };
      backImageButton.Click += (e, v) => { ShowPrevious(); };
      navigationStackPanel.Children.Add(backImageButton);

      forwardImageButton = new ActionButton
      {
        IsInactiveStyle = true,
        ToolTipText = StringResources.OE_ImageNavigationForward_ToolTip_1,
        Image = AppContext.GetBitmapSource(StringResources.OS_ArrowImageForward_ImageSource_1),
        ImageWidth = 16,
        ImageHeight = 16,
        Height = 25,
        Margin = new Thickness(10, 0, 0, 0),
        BorderWidth = 3,
        Padding = new Thickness(3),
        HorizontalAlignment = HorizontalAlignment.Left,
        Template = (ControlTemplate)FindResource(StringResources.TemplateNameImageButton),
      };
      forwardImageButton.Click += (e, v) => { ShowNext(); };
      navigationStackPanel.Children.Add(forwardImageButton);
      
      WpfUtil.AddToGrid(navigationStackPanel, grid, 0, 0, 1, 1);

      // image
      viewerControl = new Image
      {
        HorizontalAlignment = HorizontalAlignment.Left,
      };
      viewerControl.MouseDown += (e, v) => { ShowNext(); };
      WpfUtil.AddToGrid(viewerControl, grid, 0, 1, 1, 1);
    }

    /// <summary>
    /// Collection of the image sources
    /// </summary>
    private List<ImageSource> imageSources = new List<ImageSource>();

    /// <summary>
    /// Currently active image index
    /// </summary>
    private int imageIndex = 0;

    /// <summary>
    /// Updates the buttons allowing images to be moved forwards and backwards, depending on their state
    /// </summary>
    private void UpdateImageNavigationButtons()
    {
      backImageButton.IsEnabled = CanShowPrevious();
      forwardImageButton.IsEnabled = CanShowNext();
    }

    /// <summary>
    /// Moves back one image
    /// </summary>
    public void ShowPrevious()
    {
      // Stays on the first image when already at index 0, but the buttons are still refreshed.
      var newIndex = imageIndex - 1;
      if (newIndex >= 0)
      {
        imageIndex = newIndex;
        // Both fades take 250 ms, so a step takes about half a second when an image is already
        // shown.
        SwapImageWithFade(viewerControl, imageSources[imageIndex], new TimeSpan(0, 0, 0, 0, 250), new TimeSpan(0, 0, 0, 0, 250));
      }
      UpdateImageNavigationButtons();
    }

    /// <summary>
    /// Moves forward one image
    /// </summary>
    public void ShowNext()
    {
      // Stays on the last image when already at the end. The image's MouseDown also calls this, so
      // clicking the last image only refreshes the buttons.
      var newIndex = imageIndex + 1;
      if (newIndex <= imageSources.Count - 1)
      {
        imageIndex = newIndex;
        SwapImageWithFade(viewerControl, imageSources[imageIndex], new TimeSpan(0, 0, 0, 0, 250), new TimeSpan(0, 0, 0, 0, 250));
      }
      UpdateImageNavigationButtons();
    }

    /// <summary>
    /// Changes the embedded image with a fade effect
    /// </summary>
    /// <param name="imageControl">Image control to modify</param>
    /// <param name="newImageSource">Object containing the image to replace with</param>
    /// <param name="fadeOutTime">How long the fade out to zero opacity takes</param>
    /// <param name="fadeInTime">How long the fade in to full opacity takes</param>
    private void SwapImageWithFade(Image imageControl, ImageSource newImageSource, TimeSpan fadeOutTime, TimeSpan fadeInTime)
    {
      // This animation runs to full opacity over fadeInTime. The next animation runs to zero over
      // fadeOutTime, despite the variable names.
      var fadeOutSeconds = new DoubleAnimation(1, fadeInTime);
      if (imageControl.Source != null)
      {
        // The source is replaced only in Completed, once the old image is fully transparent, so
        // the new image never shows at the old image's opacity.
        var fadeInSeconds = new DoubleAnimation(0, fadeOutTime);
        fadeInSeconds.Completed += (object sender, EventArgs e) =>
        {
          imageControl.Source = newImageSource;
          // BeginAnimation on the same property replaces the running animation. A second click
          // during a fade therefore takes over from the current opacity.
          imageControl.BeginAnimation(Image.OpacityProperty, fadeOutSeconds);
        };
        imageControl.BeginAnimation(Image.OpacityProperty, fadeInSeconds);
      }
      else
      {
        // With no image yet shown there is nothing to fade out, so opacity starts at 0 and the new
        // image only fades in.
        imageControl.Opacity = 0;
        imageControl.Source = newImageSource;
        imageControl.BeginAnimation(Image.OpacityProperty, fadeOutSeconds);
      }
      // This is raised as soon as the swap starts. When a fade-out runs, the control still shows
      // the old image at this point.
      OnImageChanged();
    }

    /// <summary>
    /// Adds an image to the image viewer
    /// </summary>
    /// <param name="image">Image source object containing the image data</param>
    public void AddImage(ImageSource image)
    {
      // A null image is not stored, but the buttons are still refreshed.
      if (image != null)
      {
        imageSources.Add(image);
      }
      // Only the first image added is shown directly, with no fade. Later additions leave the
      // shown source as it is.
      if (imageSources.Count == 1)
      {
        viewerControl.Source = imageSources[0];
        // The position is set only with the first image, so later additions keep it.
        imageIndex = 0;
      }
      UpdateImageNavigationButtons();
    }

    /// <summary>
    /// Updates the size of the image control
    /// </summary>
    /// <param name="width">Width of the image control</param>
    /// <param name="height">Height of the image control</param>
    public void SetImageSize(double width, double height)
    {
      viewerControl.Width = width;
      viewerControl.Height = height;
    }

    /// <summary>
    /// Hides the navigation buttons
    /// </summary>
    public void HideButtons()
    {
      WpfUtil.SetVisibility(false, navigationStackPanel);
    }

    /// <summary>
    /// Checks if there are previous images to navigate to
    /// </summary>
    /// <returns>True if there are previous images, false otherwise</returns>
    public bool CanShowPrevious()
    {
      // With an empty list and index 0 this is false, so both buttons are disabled until a second
      // image is added.
      return imageIndex > 0;
    }

    /// <summary>
    /// Checks if there are more images to navigate to in this direction
    /// </summary>
    /// <returns>True if there are more images, false otherwise</returns>
    public bool CanShowNext()
    {
      // With 3 images, this is true only for index 0 and 1.
      return imageIndex < imageSources.Count - 1;
    }

    /// <summary>
    /// Raised when the shown image changes
    /// </summary>
    public event EventHandler ImageChanged;

    /// <summary>
    /// Raises the ImageChanged event
    /// </summary>
    protected void OnImageChanged()
    {
      ImageChanged?.Invoke(this, EventArgs.Empty);
    }
  }
}

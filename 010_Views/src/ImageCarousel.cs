#nullable disable annotations
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;

using Views;

#region ImageCarousel
#region ImageCarousel Class
/// <summary>
/// Provides a way to keep a list of images and a Text
/// </summary>
internal sealed class ImageCarousel : UserControl
{
 #region Private Fields
 /// <summary>
 /// This is a plain delegate field, not an event, so handlers go through AddChangedHandler and
 /// RemoveChangedHandler.
 /// </summary>
 EventHandler ImageChanged;
 readonly IconLabel m_btnBack;
 readonly IconLabel m_btnForward;
 /// <summary>The current items index.</summary>
 int m_index = 0;
 readonly Image m_imMain;
 readonly LinkTextBlock m_tlMain;
 #endregion Private Fields

 #region Public Fields
 /// <summary>
 /// Each entry is an image, the link text, and the link target.
 /// </summary>
 public List<Tuple<ImageSource, string, string>> images = new List<Tuple<ImageSource, string, string>>();
 #endregion Public Fields

 #region Constructor
 public ImageCarousel()
 {
  Grid stackPanel = new Grid();
  WpfUtil.AddGridRows(stackPanel, GridLength.Auto, new GridLength(1, GridUnitType.Star));
  WpfUtil.AddGridColumns(stackPanel, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star));
  Content = stackPanel;

  string strBack = Localizer.Localize("BACKUP");
  m_btnBack = ControlFactory.CreateImageTextButton(strBack, ResourceLoader.GetImage(ResourceStrings.ResolveString(548612876)), null, 25,
   16, 16, null, null,
   HorizontalAlignment.Left, VerticalAlignment.Center, "MorphGlobalSizeLabel", Orientation.Horizontal,
   null, new RoutedEventHandler(Back_Handler));
  WpfUtil.AddToGrid(m_btnBack, stackPanel, 0, 0, 1, 1);

  string strForw = Localizer.Localize("FORWARD");
  m_btnForward = ControlFactory.CreateImageTextButton(strForw, ResourceLoader.GetImage(ResourceStrings.ResolveString(548573299)), null, 25,
    16, 16, new Thickness(10, 0, 0, 0), null,
    HorizontalAlignment.Left, VerticalAlignment.Center, "MorphGlobalSizeLabel", Orientation.Horizontal,
    null, new RoutedEventHandler(Forward_Handler));
  m_btnForward.IconAfterText = true;
  WpfUtil.AddToGrid(m_btnForward, stackPanel, 1, 0, 1, 1);

  m_tlMain = ControlFactory.CreateLinkTextBlock(string.Empty, new Thickness(10, 0, 10, 0), new RoutedEventHandler(Link_Handler), HorizontalAlignment.Right,
   VerticalAlignment.Center, null, null, false, false, null);
  WpfUtil.AddToGrid(m_tlMain, stackPanel, 2, 0, 1, 1);

  m_imMain = ControlFactory.CreateImage(null, 16, 16, new Thickness(0, 10, 0, 0), HorizontalAlignment.Left, VerticalAlignment.Center, null);
  m_imMain.MouseDown += new MouseButtonEventHandler(Image_MouseDown);
  WpfUtil.AddToGrid(m_imMain, stackPanel, 0, 1, 3, 1);
 }
 #endregion Constructor

 #region Private Members
 /// <summary>
 /// Enables the buttons from the current index and the image count.
 /// </summary>
 void SetState()
 {
  m_btnBack.IsEnabled = CanShowPrevious();
  m_btnForward.IsEnabled = CanShowNext();
 }

 /// <summary>
 /// At index 0 nothing moves, and only the button state is refreshed.
 /// </summary>
 public void ShowPrevious()
 {
  int index = m_index - 1;
  if(index >= 0)
  {
   m_index = index;
   FadeInImage(m_imMain, images[m_index].Item1, new TimeSpan(0, 0, 0, 0, 250), new TimeSpan(0, 0, 0, 0, 250));
  }

  SetState();
 }

 private void SetTextLink(string song, string song2)
 {
  // The link is hidden when its text is null or empty.
  WpfUtil.SetVisibility(!string.IsNullOrEmpty(song), m_tlMain);
  m_tlMain.LinkText = song;
  // The target goes in Tag so that Link_Handler can open it and the tooltip can show it.
  m_tlMain.Tag = song2;
  m_tlMain.ToolTip = song2;
 }

 void Image_MouseDown(object sender, MouseButtonEventArgs e)
 {
  ShowNext();
 }

 void Back_Handler(object sender, RoutedEventArgs e)
 {
  ShowPrevious();
 }

 void Forward_Handler(object sender, RoutedEventArgs e)
 {
  ShowNext();
 }

 void Link_Handler(object sender, RoutedEventArgs e)
 {
  if(m_tlMain.Tag != null)
  {
   ProcessLauncher.OpenTarget(m_tlMain.Tag.ToString(), this);
  }
 }
 #endregion Private Members

 #region Public Members
 /// <summary>An animation of a new Image Source on an Image, fading out the current image and fading in the new image.</summary>
 /// <param name="img">The Image being animated.</param>
 /// <param name="newSource">The new Image source for the image.</param>
 /// <param name="fadeOutDuration">The duration of the fade out of the current image. The new image is set after the fade out.</param>
 /// <param name="fadeinDuration">The duration of the fade in of the new image.</param>
 void FadeInImage(Image img, ImageSource newSource, TimeSpan fadeOutDuration, TimeSpan fadeinDuration)
 {
  // The link stays hidden during the fade; fadeIn.Completed shows the link for m_index as it
  // stands when the fade ends.
  WpfUtil.SetVisibility(false, m_tlMain);
  DoubleAnimation fadeIn = new DoubleAnimation(1, fadeinDuration);
  fadeIn.Completed += delegate(object senderFadeIn, EventArgs eFadeIn)
  {
   SetTextLink(images[m_index].Item2, images[m_index].Item3);
  };

  // With no current source the fade-out is skipped, and the new image fades in straight from
  // opacity 0.
  if(img.Source != null)
  {
   DoubleAnimation fadeOut = new DoubleAnimation(0, fadeOutDuration);
   fadeOut.Completed += delegate(object senderFadeOut, EventArgs eFadeOut)
   {
    img.Source = newSource;

    img.BeginAnimation(Image.OpacityProperty, fadeIn);
   };

   img.BeginAnimation(Image.OpacityProperty, fadeOut);
  }
  else
  {
   img.Opacity = 0.0;
   img.Source = newSource;
   img.BeginAnimation(Image.OpacityProperty, fadeIn);
  }
  // Subscribers are raised when the animation starts, not when it finishes.
  RaiseChanged();
 }

 /// <summary>Forwards to the next page.</summary>
 public void ShowNext()
 {
  // On the last image nothing moves; with 3 images at index 2, index 3 is greater than 2.
  int index = m_index + 1;
  if(index <= images.Count - 1)
  {
   m_index = index;
   FadeInImage(m_imMain, images[m_index].Item1, new TimeSpan(0, 0, 0, 0, 250), new TimeSpan(0, 0, 0, 0, 250));
  }

  SetState();
 }

 /// <summary>Adds an image.</summary>
 /// <param name="source">The image to add</param>
 /// <param name="song">Text for the image</param>
 /// <param name="song2">Link for the image</param>
 public void AddImage(ImageSource source, string song, string song2)
 {
  // A null source is not stored and is not shown.
  if(source != null)
  {
   images.Add(new Tuple<ImageSource, string, string>(source, song, song2));
  }

  // Only the first image added is shown right away; later images wait for navigation.
  if(source != null && images.Count == 1)
  {
   m_imMain.Source = source;
   SetTextLink(song, song2);
   m_index = 0;
  }

  // The index is set to the first image only when that image is shown.
  SetState();
 }

 /// <summary>Sets the image sizes.</summary>
 /// <param name="width">The new width for the image.</param>
 /// <param name="height">The new height for the image.</param>
 public void SetImageSize(double width, double height)
 {
  m_imMain.Width = width;
  m_imMain.Height = height;
 }

 /// <summary>Returns true if we can backup.</summary>
 /// <returns>True if we can backup.</returns>
 public bool CanShowPrevious()
 {
  return(m_index > 0);
 }

 /// <summary>Returns true if we can forward.</summary>
 /// <returns>True if we can forward.</returns>
 public bool CanShowNext()
 {
  // With no images this is 0 < -1, which is false.
  return(m_index < images.Count - 1);
 }

 /// <summary>
 /// The compare-exchange loop retries until the handler list is swapped without another thread
 /// changing it in between.
 /// </summary>
 public void AddChangedHandler(EventHandler value)
 {
  EventHandler ret;
  do
   ret = ImageChanged;
  while (ret != Interlocked.CompareExchange(ref ImageChanged, ret + value, ret));
 }

 public void RemoveChangedHandler(EventHandler value)
 {
  EventHandler ret;
  do
   ret = ImageChanged;
  while (ret != Interlocked.CompareExchange(ref ImageChanged, ret - value, ret));
 }

 protected void RaiseChanged()
 {
  ImageChanged?.Invoke(this, EventArgs.Empty);
 }
 #endregion Public Members
}
#endregion ImageCarousel Class
#endregion ImageCarousel

/*
 * Cycles an Image through a list of sources on a 100 ms DispatcherTimer and shows a separate
 * static image whenever the timer is stopped. StopAnimation resets the cycle, so the next start
 * begins at the first image.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Morph.CSContracts.Util;

namespace Morph.Controls
{
  internal class AnimatedImage : Image
  {
    public List<ImageSource> Images { get; set; } = new List<ImageSource>();
    private ImageSource _staticImage;

    private int _imageIndex;
    private DispatcherTimer _timer;
    private const int Interval = 100;

    public AnimatedImage()
    {
      _timer = new DispatcherTimer() {Interval = new TimeSpan(0, 0, 0, 0, Interval)};
      _timer.Tick += timer_Tick;
    }

    private void timer_Tick(object sender, EventArgs e)
    {
      if (!CollectionUtil.IsListNullOrEmpty(Images))
      {
        // Images may have been replaced by a shorter list while running.
        if (_imageIndex >= Images.Count)
        {
          _imageIndex = 0;
        }

        // Post-increment, then wrap: with 3 images the sources shown are 0, 1, 2, 0, and a null or
        // empty list leaves Source unchanged.
        Source = Images[_imageIndex++];

        if (_imageIndex >= Images.Count)
        {
          _imageIndex = 0;
        }
      }
    }

    public void StartAnimation()
    {
      _timer.Start();
    }

    public void StopAnimation()
    {
      _timer.Stop();

      _imageIndex = 0;

      Source = StaticImage;
    }
    
    public ImageSource StaticImage
    {
      get { return _staticImage; }

      set
      {
        _staticImage = value;

        // While the timer runs, the new static image waits until StopAnimation shows it.
        if (!_timer.IsEnabled)
        {
          Source = _staticImage;
        }
      }
    }

  }
}

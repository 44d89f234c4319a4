/*
 * Plays an animated GIF resource by decoding its frames and animating an integer FrameIndex with
 * an Int32Animation, and each index change swaps the Image Source to that frame. Setting
 * AnimatedSource or Fps rebuilds the decoder and the timeline, and visibility changes start or
 * stop playback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Morph.Controls
{
  internal class AnimatedGif : Image
  {
    public static readonly DependencyProperty FrameIndexProperty =
        DependencyProperty.Register("FrameIndex", typeof(int), typeof(AnimatedGif),
            new UIPropertyMetadata(0, new PropertyChangedCallback(OnFrameIndexChanged)));
     
    private GifBitmapDecoder _gifDecoder;
    private Int32Animation _animation;
    private string _animatedSource = string.Empty;
    private int _fps = 10;


    public AnimatedGif()
    {
      this.IsVisibleChanged += control_IsVisibleChanged;
    }

    private void control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      AnimatedGif ctrl = (AnimatedGif)sender;

      if ((bool)e.NewValue)
      {
        ctrl.StartAnimation();
      }
      else
      {
        ctrl.StopAnimation();
      }
    }

    private void Initialize()
    {
      // AnimatedSource is appended to the application pack URI, so it names a resource path inside
      // the application.
      _gifDecoder = new GifBitmapDecoder(new Uri("pack://application:,,," + AnimatedSource),
          BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);

      // Duration is whole seconds plus leftover milliseconds: 25 frames at 10 fps give 2 s and (25
      // - 20) * 1000 / 10 = 500 ms, so one pass lasts 2.5 s.
      int totalSeconds = _gifDecoder.Frames.Count / _fps;

      _animation = new Int32Animation(0, _gifDecoder.Frames.Count - 1,
          new Duration(new TimeSpan(0, 0, 0, totalSeconds, ((_gifDecoder.Frames.Count - totalSeconds * _fps) * 1000) / _fps)));
      _animation.RepeatBehavior = RepeatBehavior.Forever;
      this.Source = _gifDecoder.Frames[0];
    }

    public string AnimatedSource
    {
      get => _animatedSource;

      set
      {
        _animatedSource = value;
        // The old timeline is removed before Initialize replaces it, and playback resumes only if
        // the control is visible.
        StopAnimation();
        Initialize();
        if (IsVisible)
        {
          StartAnimation();
        }
      }
    }

    public int Fps
    {
      get => _fps;

      set
      {
        _fps = value;
        Initialize();
      }
    }

    public BitmapFrame GetFrame(int index)
    {
      return _gifDecoder.Frames[index];
    }

    public void StartAnimation()
    {
      BeginAnimation(FrameIndexProperty, _animation);
    }

    public void StopAnimation()
    {
      BeginAnimation(FrameIndexProperty, null);
    }

    public int FrameIndex
    {
      get => (int) GetValue(FrameIndexProperty);

      set => SetValue(FrameIndexProperty, value);
    }

    private static void OnFrameIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
    {
      var animGif = (AnimatedGif)obj;
      // The animation keeps the index within 0 to frame count minus one.
      animGif.Source = animGif.GetFrame((int)ev.NewValue);
    }
  }
}

/*
 * Plays a GIF by decoding its frames from an application resource path and animating the integer
 * dependency property FrameIndex from the first to the last frame, forever. Each FrameIndex change
 * swaps the image Source to that frame. Becoming visible starts the animation and becoming hidden
 * stops it. Setting AnimatedSource or Fps rebuilds the decoder and the animation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Morph.Controls
{
    /// <summary>
    /// An image control that plays an animated GIF.
    /// </summary>
    internal class AnimatedGif : Image
    {
        private GifBitmapDecoder? _gifDecoder;
        private Int32Animation? _animation;
        private string _animatedSource = string.Empty;
        private int _fps = 10;

        public AnimatedGif()
        {
            IsVisibleChanged += control_IsVisibleChanged;
        }

        private void control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var ctl = (AnimatedGif)sender;
            if ((bool)e.NewValue)
            {
                ctl.StartAnimation();
            }
            else
            {
                ctl.StopAnimation();
            }
        }

        private void Initialize()
        {
            if (!string.IsNullOrEmpty(AnimatedSource))
            {
                // AnimatedSource is appended to the pack application prefix, so it must be an
                // application-relative path beginning with a slash.
                _gifDecoder = new GifBitmapDecoder(new Uri("pack://application:,,," + AnimatedSource), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                // The duration is split into whole seconds plus a millisecond remainder; with 25
                // frames at Fps 10, totalSeconds is 2 and the remaining 5 frames give 500 ms, so
                // one loop lasts 2.5 s.
                int totalSeconds = _gifDecoder.Frames.Count / Fps;
                _animation = new Int32Animation(0, _gifDecoder.Frames.Count - 1, new Duration(new TimeSpan(0, 0, 0, totalSeconds, (_gifDecoder.Frames.Count - totalSeconds * Fps) * 1000 / Fps)))
                {
                    RepeatBehavior = RepeatBehavior.Forever
                };
                // Shows the first frame at once, so the image is not blank before the animation
                // ticks.
                Source = _gifDecoder.Frames[0];
            }
        }

        public string AnimatedSource
        {
            get => _animatedSource;
            set
            {
                _animatedSource = value;
                // Every set rebuilds the decoder and animation; the running animation is stopped
                // first, so it never indexes the new decoder with the old frame count, and is
                // started again while the control is visible.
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
                // The rebuilt animation takes effect only on the next StartAnimation call, such as
                // when the control becomes visible again.
                Initialize();
            }
        }

        public BitmapFrame? GetFrame(int index)
        {
            return _gifDecoder?.Frames[index];
        }

        public void StartAnimation()
        {
            // With no source set, _animation is null, and passing null removes any animation
            // instead of starting one.
            BeginAnimation(FrameIndexProperty, _animation);
        }

        public void StopAnimation()
        {
            BeginAnimation(FrameIndexProperty, null);
        }

        public int FrameIndex
        {
            get => (int)GetValue(FrameIndexProperty);
            set => SetValue(FrameIndexProperty, value);
        }

        public static readonly DependencyProperty FrameIndexProperty =
            DependencyProperty.Register("FrameIndex", typeof(int), typeof(AnimatedGif), new UIPropertyMetadata(0, OnFrameIndexChanged));

        private static void OnFrameIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
        {
            var ctl = (AnimatedGif)obj;
            // GetFrame returns null when no decoder exists, which clears the image.
            ctl.Source = ctl.GetFrame((int)ev.NewValue);
        }
    }
}

/*
 * Image that cycles through a list of frames on a timer and shows a still image when stopped. Each
 * tick shows the frame at a shared index, then advances and wraps that index. StopAnimation resets
 * the index and restores the static image. Nothing cycles until Start is called.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace ActionViews
{
    internal class ImageRotator : Image
    {
        private List<ImageSource> frames = new List<ImageSource>();
        private ImageSource staticImage;
        private int frameIndex = 0;
        private DispatcherTimer timer;
        private int interval = 100;

        public ImageRotator()
        {
            timer = ControlFactory.CreateTimer(Interval, false, OnTimerTick);
        }

        public List<ImageSource> GetFrames() => frames;
        public void SetFrames(List<ImageSource> value)
        {
            frames = value;
        }
        public int Interval
        {
            get => interval;
            set { interval = value; }
        }

        void OnTimerTick(object? sender, EventArgs args)
        {
            // A null or empty frame list leaves the current image unchanged.
            if (!CollectionUtil.IsListNullOrEmpty(GetFrames()))
            {
                // Resets the index if SetFrames swapped in a shorter list since the last tick.
                if (frameIndex >= GetFrames().Count) frameIndex = 0;
                base.Source = GetFrames()[frameIndex];
                // Advances after showing; with 3 frames, index 2 shows the last frame, becomes 3
                // and wraps to 0.
                if (++frameIndex >= GetFrames().Count) frameIndex = 0;
                WpfUtil.Refresh(this);
            }
        }

        public void Start() => timer.Start();
        public void StopAnimation()
        {
            timer.Stop();
            // Resetting here makes the next Start begin at the first frame.
            frameIndex = 0;
            base.Source = GetStaticImage();
        }

        public ImageSource GetStaticImage() => staticImage;
        public void SetStaticImage(ImageSource value)
        {
            staticImage = value;
            // While the timer runs, the new image is only stored, and StopAnimation shows it
            // later.
            if (!timer.IsEnabled)
            {
                base.Source = staticImage;
            }
        }
    }
}

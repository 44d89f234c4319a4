/*
 * Plays a GIF as a looping sequence of its decoded frames inside an Image element. Setting
 * SourcePath decodes the file and builds an Int32Animation that counts FrameIndex from the first
 * frame to the last. Every change of FrameIndex swaps Source to that frame. The animation runs
 * only while the control is visible: becoming visible starts it, becoming hidden removes it, and a
 * new SourcePath starts it at once if the control is already visible.
 */
namespace App
{
    #region

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;

    #endregion

    internal sealed class AnimatedGifImage : Image
    {
        #region Fields

        private GifBitmapDecoder decoder;

        private Int32Animation animation;

        private string sourcePath = string.Empty;

        /// <summary>
        /// Frames played per second; LoadImage divides the frame count by it to get the loop
        /// duration.
        /// </summary>
        private int segmentCount = 10;

        #endregion

        #region Constructors and Destructors

        public AnimatedGifImage()
        {
            this.IsVisibleChanged += this.OnVisibleChanged;
        }

        #endregion

        public static readonly DependencyProperty FrameIndexProperty = DependencyProperty.Register(
            ResourceStrings.Get(1453154266),
            typeof(int),
            typeof(AnimatedGifImage),
            new UIPropertyMetadata(0, new PropertyChangedCallback(OnFrameIndexChanged)));

        #region Public Methods and Operators

        public string SourcePath
        {
            get
            {
                return this.sourcePath;
            }

            set
            {
                this.sourcePath = value;
                // The animation is rebuilt before it is started, so StartAnimation below plays the
                // new file's frames.
                this.LoadImage();
                if (this.IsVisible)
                {
                    this.StartAnimation();
                }
            }
        }

        public int SegmentCount
        {
            get
            {
                return this.segmentCount;
            }

            set
            {
                this.segmentCount = value;
                // Rebuilds the animation with the new rate but does not start it.
                this.LoadImage();
            }
        }

        public int FrameIndex
        {
            get
            {
                return (int)this.GetValue(FrameIndexProperty);
            }

            set
            {
                this.SetValue(FrameIndexProperty, value);
            }
        }

        public BitmapFrame GetFrame(int index)
        {
            // Returns null until a non-empty SourcePath has been loaded.
            return this.decoder?.Frames[index];
        }

        public void StartAnimation()
        {
            this.BeginAnimation(FrameIndexProperty, this.animation);
        }

        public void StopAnimation()
        {
            // Passing null removes the running animation, so FrameIndex falls back to its base
            // value.
            this.BeginAnimation(FrameIndexProperty, null);
        }

        #endregion

        #region Methods

        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var image = (AnimatedGifImage)sender;
            if ((bool)e.NewValue)
            {
                image.StartAnimation();
                return;
            }

            image.StopAnimation();
        }

        private void LoadImage()
        {
            if (!string.IsNullOrEmpty(this.SourcePath))
            {
                // The decoded path is a fixed prefix joined to SourcePath. An empty SourcePath
                // leaves the previous decoder and animation in place.
                this.decoder = new GifBitmapDecoder(new Uri(ResourceStrings.Get(1453154283) + this.SourcePath), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                // The duration is the frame count divided by segmentCount, split into whole
                // seconds plus milliseconds for the remainder. For 25 frames and 10, seconds is 2,
                // the remainder is 25 - 20 = 5 frames, and 5 * 1000 / 10 = 500 ms, so one loop
                // lasts 2.5 s.
                int seconds = this.decoder.Frames.Count / this.segmentCount;
                this.animation = new Int32Animation(
                    0,
                    this.decoder.Frames.Count - 1,
                    new Duration(new TimeSpan(0, 0, 0, seconds, (this.decoder.Frames.Count - seconds * this.segmentCount) * 1000 / this.segmentCount)))
                {
                    RepeatBehavior = RepeatBehavior.Forever
                };
                this.Source = this.decoder.Frames[0];
            }
        }

        private static void OnFrameIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = (AnimatedGifImage)d;
            image.Source = image.GetFrame((int)e.NewValue);
        }

        #endregion
    }
}

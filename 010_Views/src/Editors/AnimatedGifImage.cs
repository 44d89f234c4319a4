/*
 * Shows an animated GIF by animating an integer FrameIndex dependency property from the first to
 * the last frame and swapping the Image source in its change callback. Setting ImagePath loads the
 * frames into a decoder and builds a looping timeline sized from FramesPerSecond. Visibility
 * changes start and stop that timeline, so the frames only cycle while the control is shown.
 */
namespace Editors {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// An animated GIF image.
    /// </summary>
    internal sealed class AnimatedGifImage : Image {
        private GifBitmapDecoder decoder;

        private Int32Animation animation;

        private string imagePath = string.Empty;

        private int framesPerSecond = 10;

        public AnimatedGifImage() {
            // The control is wired to its own visibility, so a hidden image does not keep driving
            // frame changes.
            IsVisibleChanged += OnIsVisibleChanged;
        }

        /// <summary>
        /// Default value 0 matches the first frame. OnFrameIndexChanged turns every new value,
        /// animated or set directly, into a new Source.
        /// </summary>
        public static readonly System.Windows.DependencyProperty FrameIndexProperty = System.Windows.DependencyProperty.Register(StringTable.Get(1647242767), typeof(int), typeof(AnimatedGifImage), new System.Windows.UIPropertyMetadata(0, OnFrameIndexChanged));

        private void OnIsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
            var image = (AnimatedGifImage)sender;
            if ((bool)e.NewValue) {
                image.StartAnimation();
            }
            else {
                image.StopAnimation();
            }
        }

        /// <summary>
        /// Create animation.
        /// </summary>
        private void CreateAnimation() {
            // Load the GIF image
            decoder = new GifBitmapDecoder(new Uri(StringTable.Get(1647242782) + ImagePath), System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            // Integer division gives the whole seconds, and the remainder of frames becomes
            // milliseconds. For example, 25 frames at 10 fps gives 2 seconds plus (25 - 20) * 1000
            // / 10 = 500 ms, which is 2.5 s.
            var seconds = decoder.Frames.Count / framesPerSecond;
            // The animation interpolates linearly from 0 to Count - 1 over that duration, so each
            // frame index is held for about 1/framesPerSecond.
            animation = new Int32Animation(0, decoder.Frames.Count - 1, new Duration(new TimeSpan(0, 0, 0, seconds, (decoder.Frames.Count - seconds * framesPerSecond) * 1000 / framesPerSecond)));
            animation.RepeatBehavior = RepeatBehavior.Forever;
            // The first frame is shown right away, before any animation runs.
            Source = decoder.Frames[0];
        }

        public string ImagePath {
            get { return imagePath; }
            // Each setter reloads the decoder and rebuilds the animation; a visible control
            // starts the new animation at once.
            set { imagePath = value;
                CreateAnimation();
                if (IsVisible) {
                    StartAnimation();
                }
            }
        }

        public int FramesPerSecond {
            get { return framesPerSecond; }
            set {
                framesPerSecond = value;
                if (!string.IsNullOrEmpty(imagePath)) {
                    // This only rebuilds the timeline. An animation that is already running keeps
                    // the previous one until StartAnimation is called again.
                    CreateAnimation();
                }
            }
        }

        public System.Windows.Media.Imaging.BitmapFrame GetFrame(int index) {
            // Index must lie in 0 to Frames.Count - 1, the range the animation produces.
            return decoder.Frames[index];
        }

        /// <summary>
        /// Start animation.
        /// </summary>
        public void StartAnimation() {
            BeginAnimation(FrameIndexProperty, animation);
        }

        /// <summary>
        /// Stop animation.
        /// </summary>
        public void StopAnimation() {
            // Passing null removes the animation, so FrameIndex falls back to its base value.
            BeginAnimation(FrameIndexProperty, null);
        }

        public int FrameIndex {
            get { return (int)GetValue(FrameIndexProperty); }
            set { SetValue(FrameIndexProperty, value); }
        }

        /// <summary>
        /// Shows the frame selected by the FrameIndexProperty.
        /// </summary>
        /// <param name="s">The object.</param>
        /// <param name="e">The event parameters.</param>
        private static void OnFrameIndexChanged(DependencyObject s, System.Windows.DependencyPropertyChangedEventArgs e) {
            var image = (AnimatedGifImage)s;
            // The new value is used as a frame index into the current decoder.
            image.Source = image.GetFrame((int)e.NewValue);
        }
    }
}

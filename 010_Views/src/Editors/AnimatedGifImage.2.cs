using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Editors
{
    /// <summary>
    /// Image control that plays the frames of an animated GIF file.
    /// </summary>
    internal sealed class AnimatedGifImage : Image {
        public AnimatedGifImage() {
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.HandleVisibleChanged);
        }

        /// <summary>
        /// Identifies the <see cref= "FrameIndex"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FrameIndexProperty = DependencyProperty.Register(StringTable.ade(-272427157),
                typeof(Int32),
                typeof(AnimatedGifImage),
                new UIPropertyMetadata(0, HandleFrameIndexChanged));

        /// <summary>
        /// Handles changes to the <see cref="UIElement.IsVisible"/> property.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void HandleVisibleChanged(Object sender, DependencyPropertyChangedEventArgs e) {
            // The sender is the same instance as this, so the cast always succeeds.
            var image = (AnimatedGifImage)sender;
            if ((Boolean)e.NewValue) {
                // The animation runs only while the control is visible, and stops as soon as it
                // becomes hidden.
                image.StartAnimation();
            } else {
                image.StopAnimation();
            }
        }

        /// <summary>
        /// Backing variable for path to the GIF file to display.
        /// </summary>
        private String fileName;

        /// <summary>
        /// The GIF decoder that will be responsible for reading the image from the GIF file and decoding
        /// it into a collection of <see cref="BitmapSource"/> objects.
        /// </summary>
        private GifBitmapDecoder decoder;

        /// <summary>
        /// The animation object that will morph the animation through the list of frames in the image.
        /// </summary>
        private Int32Animation animation;

        /// <summary>
        /// Backing variable for the frame rate of the animation.
        /// </summary>
        private Int32 framesPerSecond = 10;

        /// <summary>
        /// Loads the image from the GIF file, decodes it and sets the initial image(frame 0).
        /// </summary>
        private void LoadImage() {
            /*
                * Load the image data.
                */
            decoder = new GifBitmapDecoder(new Uri(StringTable.ade(-272427260) + this.FileName),
                    BitmapCreateOptions.PreservePixelFormat,
                    BitmapCacheOption.Default);

            /*
                * Create the animation that will modify this class (via the FrameIndex)
                *
                * The duration is the frame count played at the configured frame rate.
                */
            Int32 seconds = decoder.Frames.Count / framesPerSecond;
            // The animation runs FrameIndex from 0 to the last frame over a duration of Count /
            // framesPerSecond seconds. For example, 25 frames at 10 fps gives 2 seconds plus (25 -
            // 20) * 1000 / 10 = 500 ms, for a total of 2.5 s.
            animation = new Int32Animation(0,
                    decoder.Frames.Count - 1,
                    new Duration(new TimeSpan(0,
                                0,
                                0,
                                seconds,
                                ( decoder.Frames.Count - ( seconds * framesPerSecond ) ) * 1000 / framesPerSecond)));
            // The animation repeats forever, and only StopAnimation or hiding the control ends it.
            animation.RepeatBehavior = RepeatBehavior.Forever;

            // Set the initial image in case the image's animation is not enabled.
            Source = decoder.Frames[0];
        }

        /// <summary>
        /// Gets or sets the GIF file to display.
        /// </summary>
        /// <value>The source path.</value>
        public String FileName {
            get {
                return this.fileName;
            }
            set {
                this.fileName = value;
                // Every assignment decodes the file again and rebuilds the animation; a visible
                // control starts the new animation at once.
                this.LoadImage();
                if (this.IsVisible) {
                    this.StartAnimation();
                }
            }
        }

        /// <summary>
        /// Gets or sets the target FPS for this image. Normally this value should stay at the default value
        /// of 10 but can be adjusted if the <i>expected</i> FPS rate is known to be different to 10.
        /// </summary>
        /// <value>The FPS.</value>
        public Int32 FramesPerSecond {
            get {
                return this.framesPerSecond;
            }
            set {
                this.framesPerSecond = value;
                // The animation is rebuilt so its duration matches the new rate; a value of 0
                // throws a divide-by-zero error inside LoadImage.
                if (this.fileName != null) {
                    this.LoadImage();
                }
            }
        }

        /// <summary>
        /// Gets the image data for the specified frame index.
        /// </summary>
        /// <param name="index">The index to get data for.</param>
        /// <returns>Image data for the specified frame index.</returns>
        public BitmapFrame GetFrame(Int32 index) {
            return this.decoder.Frames[index];
        }

        /// <summary>
        /// Turns on the animation that is responsible for modifying the FrameIndex (thus morphing the
        /// image).
        /// </summary>
        public void StartAnimation() {
            this.BeginAnimation(AnimatedGifImage.FrameIndexProperty, this.animation);
        }

        /// <summary>
        /// Turns off the animation. The <see cref="FrameIndex"/> will stay at the current(last set) value,
        /// thus the image will "freeze" on the current frame.
        /// </summary>
        public void StopAnimation() {
            // Passing null removes the animation, and the property keeps its last animated value.
            this.BeginAnimation(AnimatedGifImage.FrameIndexProperty, null);
        }

        /// <summary>
        /// Gets and sets the animation <see cref="FrameIndex"/>, which indicates which frame of the GIF
        /// should be displayed.
        /// </summary>
        /// <value>The index of the frame.</value>
        public Int32 FrameIndex {
            get {
                return (Int32)this.GetValue(FrameIndexProperty);
            }
            set {
                this.SetValue(FrameIndexProperty, value);
            }
        }

        /// <summary>
        /// Handles changes to the FrameIndex DependencyProperty on the target object. Updates the image
        /// displayed by the control.
        /// </summary>
        /// <param name="target">The control whose frame index changed.</param>
        /// <param name="e">The event data.</param>
        private static void HandleFrameIndexChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) {
            var image = (AnimatedGifImage)target;
            // The displayed image follows FrameIndex, so the index must stay within the decoded
            // frame range.
            image.Source = image.GetFrame((Int32)e.NewValue);
        }
    }
}

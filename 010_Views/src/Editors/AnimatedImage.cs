using Morph.CSContracts;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
namespace Editors
{
    /// <summary>
    /// A simple implementation of an animated image; when Play is called, on an interval (1/10th second by default) the image moves on to the next one in the Frames collection.
    /// </summary>
    internal class AnimatedImage : System.Windows.Controls.Image
    {
        /// <summary>
        /// Stored and returned by reference, so a caller can fill the list returned by GetFrames.
        /// </summary>
        List<System.Windows.Media.ImageSource> frames = new List<System.Windows.Media.ImageSource>();
        private System.Windows.Media.ImageSource staticFrame;
        private int frameInterval = 100;
        private int frameIndex;
        private System.Windows.Threading.DispatcherTimer timer;
        /// <summary>
        /// Initializes a new instance of the <see cref="AnimatedImage"/> class.
        /// </summary>
        public AnimatedImage()
        {
            // The interval is first read here (100 ms by default); the FrameInterval setter also
            // updates the timer.
            this.timer = ControlFactory.CreateTimer(FrameInterval, false, new EventHandler(this.OnTimerTick));
        }
        public List<System.Windows.Media.ImageSource> GetFrames()
        {
            return this.frames;
        }

        public void SetFrames(List<System.Windows.Media.ImageSource> frames)
        {
            this.frames = frames;
            if (frames == null || this.frameIndex >= frames.Count)
                this.frameIndex = 0;
        }

        /// <summary>
        /// Gets or sets the number of milliseconds between displaying images; default is 100 (1/10th second).
        /// </summary>
        public int FrameInterval
        {
            get { return this.frameInterval; }
            set
            {
                this.frameInterval = value;
                this.timer.Interval = TimeSpan.FromMilliseconds(value);
            }
        }
        private void OnTimerTick(object sender, EventArgs e)
        {
            // With no frames, a tick does nothing and the current Source stays.
            if (!CollectionUtil.IsListNullOrEmpty(this.GetFrames())) {
                this.Source = this.GetFrames()[this.frameIndex];
                // Wraps after the last frame: with 3 frames, the shown indexes run 0, 1, 2, 0, and
                // so on.
                if (++this.frameIndex >= this.GetFrames().Count) this.frameIndex = 0;
                WpfUtil.Refresh(this);
            }
        }
        /// <summary>
        /// Starts the animation; does nothing if already started.
        /// </summary>
        public void Play()
        {
            this.timer.Start();
        }
        /// <summary>
        /// Stops the animation and shows the static image; does nothing if already stopped.
        /// </summary>
        public void Stop()
        {
            this.timer.Stop();
            // Resetting the index makes the next Play start from the first frame.
            this.frameIndex = 0;
            this.Source = this.GetStaticFrame();
        }
        /// <summary>
        /// Gets the image displayed when animation is stopped.
        /// </summary>
        public System.Windows.Media.ImageSource GetStaticFrame()
        {
            return this.staticFrame;
        }

        public void SetStaticFrame(System.Windows.Media.ImageSource staticFrame)
        {
            this.staticFrame = staticFrame;
            // While the timer runs, the new static frame is only stored; it is shown on Stop.
            if (!this.timer.IsEnabled)
                this.Source = this.staticFrame;
        }
    }
}

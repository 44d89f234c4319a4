using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace App.Views
{
    /// <summary>
    /// A custom control that displays an animated loading graphic.
    /// The control supports Gif rendering.
    /// </summary>
    internal sealed class GifImage : Image
    {
        #region Public Methods

        public string GifPath
        {
            get { return _sourceUri; }
            set
            {
                _sourceUri = value;
                // Each setter rebuilds the decoder and the animation at once, so GifPath must name
                // a loadable file whenever either property is set.
                PrepareAnimation();
            }
        }

        public int FramesPerSecond
        {
            get { return _basicAnimationDurationInSeconds; }
            set
            {
                // This value divides the frame count in PrepareAnimation, so zero makes it throw
                // DivideByZeroException.
                _basicAnimationDurationInSeconds = value;
                PrepareAnimation();
            }
        }

        public static readonly DependencyProperty FrameIndexProperty =
            DependencyProperty.Register(StringResources.Get(1620410881), typeof(int), typeof(GifImage),
            new UIPropertyMetadata(0, new PropertyChangedCallback(OnFrameChanged)));

        public BitmapFrame GetFrame(int frameIndex)
        {
            return _gifDecoder.Frames[frameIndex];
        }

        /// <summary>
        /// Starts animation
        /// </summary>
        public void StartAnimation()
        {
            // The animation starts From 0, so every start replays from the first frame.
            BeginAnimation(FrameIndexProperty, _animation);
        }

        /// <summary>
        /// Stops animation.
        /// </summary>
        public void StopAnimation()
        {
            // Removing the animation returns FrameIndex to its base value, which is 0 unless set.
            BeginAnimation(FrameIndexProperty, null);
        }

        public int FrameIndex
        {
            get
            {
                return (int)GetValue(FrameIndexProperty);
            }
            set
            {
                SetValue(FrameIndexProperty, value);
            }
        }

        #endregion

        #region Non-public methods

        /// <summary>
        /// Constructor
        /// </summary>
        public GifImage()
        {
            //a. When :
            //      i. Visiiblility changes : PLAY or STOP animation

            IsVisibleChanged += delegate(object sender, DependencyPropertyChangedEventArgs args)
                                    {
                                        // The animation runs only while the control is visible.
                                        GifImage loader = (GifImage)sender;

                                        if((bool)args.NewValue)
                                        {
                                            loader.StartAnimation();
                                        }
                                        else
                                        {
                                            loader.StopAnimation();
                                        }
                                    };
        }

        /// <summary>
        /// Generates the animation.
        /// <b>Note the following code is designed to work without needing a Gif control library (i.e. the code uses the classes
        /// <see cref="Int32AnimationUsingKeyFrames"/>, <see cref="GifBitmapDecoder"/>, etc... instead.</b>
        /// 
        /// Also, the motivation behind this is the following : when a .gif file is loaded using <see cref="BitmapImage"/>,
        /// the result is a single frame (the first frame).
        /// 
        /// A .gif file can be converted to a <see cref="GifBitmapDecoder"/>, which has a collection of <see cref="BitmapFrame"/>
        /// instances. Once we extract all the frames, we can alternate between them to get our gif animation.
        /// </summary>
        private void PrepareAnimation()
        {
            StopAnimation();
            _gifDecoder = new GifBitmapDecoder(new Uri(StringResources.Get(1620410934) + GifPath), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            // Despite the local name, this is the whole seconds of one loop. Example: 25 frames at
            // 10 give 2.
            int fps = _gifDecoder.Frames.Count / FramesPerSecond; //frames per second
            // The milliseconds add the leftover frames. Example: (25 - 2*10)*1000/10 = 500, so one
            // loop of 25 frames at 10 lasts 2.5 s.
            _animation = new Int32Animation(0, _gifDecoder.Frames.Count - 1, new Duration(new TimeSpan(0, 0, 0, fps, ((_gifDecoder.Frames.Count - (fps * FramesPerSecond)) * 1000 / FramesPerSecond))));
            _animation.RepeatBehavior = RepeatBehavior.Forever;
            // Shows the first frame right away, so the image is not blank before the animation
            // starts.
            Source = _gifDecoder.Frames[0];
            if (IsVisible)
            {
                StartAnimation();
            }
        }

        private static void OnFrameChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            GifImage _image = (GifImage)target;           
            // Each animated FrameIndex value swaps Source to that decoded frame. The index must be
            // below the frame count of the current decoder.
            _image.Source = _image.GetFrame((int)e.NewValue);
        }

        #endregion

        #region Fields

        private string _sourceUri = String.Empty;

        /// <summary>
        /// The number of frames per second
        /// </summary>
        private int _basicAnimationDurationInSeconds = 10; 
        private GifBitmapDecoder _gifDecoder;
        private Int32Animation _animation;

        #endregion
    }
}

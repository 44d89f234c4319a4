using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{
   /// <summary> An animated image. </summary>
   internal class AnimatedImage : Image
   {
      #region Constructor

      readonly DispatcherTimer mTimer;

      /// <summary>
      /// Constructor.
      /// </summary>
      public AnimatedImage()
      {
         // Ticks every 100 ms by default; IntervalMilliseconds can change this.
         mTimer = ControlFactory.CreateTimer(100, false, AnimateImage);
      }

      #endregion

      #region Animating

      List<ImageSource> mAnimationSources = new List<ImageSource>();

      /// <summary>
      /// Gets the animation sources.
      /// </summary>
      /// <returns>
      /// The image sources controlling the animation.
      /// </returns>
      public List<ImageSource> GetFrames()
      {
         return mAnimationSources;
      }

      /// <summary>
      /// Sets the animation sources.
      /// </summary>
      /// <param name="allSources">
      /// The sources of the animation.
      /// </param>
      public void SetFrames(List<ImageSource> allSources)
      {
         // Keeps the caller's list instead of copying it, so later changes to that list show up in
         // the animation.
         mAnimationSources = allSources;
         if (allSources == null || mCurrentImagePosition >= allSources.Count)
         {
            mCurrentImagePosition = 0;
         }
      }

      #endregion

      #region Methods

      /// <inheritdoc />
      protected override void OnInitialized(EventArgs e)
      {
         base.OnInitialized(e);
      }

      /// <summary>
      /// Index of the next frame to show; reset to 0 by StopAnimation.
      /// </summary>
      int mCurrentImagePosition;

      /// <summary>
      /// Animates the image.
      /// </summary>
      /// <param name="sender">
      /// param for sender argument.
      /// </param>
      /// <param name="e">
      /// param for E argument.
      /// </param>
      void AnimateImage(object sender, EventArgs e)
      {
         // With no frames a tick does nothing, so the current image stays.
         if (!CollectionUtil.IsListNullOrEmpty(GetFrames()))
         {
            // SetFrames resets the index when a shorter list would leave it outside.
            Source = GetFrames()[mCurrentImagePosition];
            // Advances after showing the frame and wraps to 0, so with 3 frames the order is 0, 1,
            // 2, 0.
            if (++mCurrentImagePosition >= GetFrames().Count)
            {
               mCurrentImagePosition = 0;
            }

            // Forces a redraw right away so each frame is visible even while the dispatcher is
            // busy.
            WpfUtil.Refresh(this);
         }
      }

       /// <summary>
      /// Start the animation. When were do not need the animation anymore, we are supposed to run 
       /// StopAnimation().
       /// </summary>
      public void StartAnimation()
      {
         mTimer.Start();
      }

      /// <summary>
      /// Stop the animation. We are supposed to run this when we are hiding the control or if we do not 
      /// need the animation anymore.
      /// </summary>
      public void StopAnimation()
      {
         mTimer.Stop();
         // Resetting here makes the next StartAnimation begin from the first frame.
         mCurrentImagePosition = 0;
         Source = GetDefaultFrame();
      }

      /// <summary>
      /// Gets the still image.
      /// </summary>
      /// <returns>
      /// The still image.
      /// </returns>
      public ImageSource GetDefaultFrame()
      {
         return mStillImage;
      }

      ImageSource mStillImage;

      /// <summary>
      /// Sets the still image.
      /// </summary>
      /// <param name="value">
      /// The still image.
      /// </param>
      public void SetDefaultFrame(ImageSource value)
      {
         mStillImage = value;
         // While animating, the still image is only stored and is shown when StopAnimation runs.
         if (!mTimer.IsEnabled)
         {
            Source = mStillImage;
         }
      }

      /// <summary>
      /// Gets the image timer interval in milliseconds.
      /// </summary>
      /// <value>
      /// The image timer interval in milliseconds.
      /// </value>
      public int IntervalMilliseconds
      {
         get => (int)mTimer.Interval.TotalMilliseconds;

         // Value is taken as whole milliseconds; 250 gives a tick every quarter second.
         set => mTimer.Interval = new TimeSpan(0,0,0,0, value );
      }

      #endregion
   }
}

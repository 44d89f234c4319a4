/*
 * A Canvas that, while MeasureContent is true, asks for a size large enough to hold every
 * FrameworkElement child at its Left and Top offset. It also raises Rendering from OnRender so
 * subscribers can draw with its DrawingContext. Handlers are added and removed through a lock-free
 * compare-and-exchange loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace App.Views
{
    internal class MeasuringCanvas : System.Windows.Controls.Canvas
    {
        /// <summary>
        /// Null while nobody is subscribed to Rendering.
        /// </summary>
        private Morph.CSContracts.ObjectEventHandler<System.Windows.Media.DrawingContext> rendering;
        private bool measureContent = true;
        
        public MeasuringCanvas()
        {
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;
        }

        public bool MeasureContent
        {
            get { return measureContent; }
            set { measureContent = value; }
        }

        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            // The base call measures the children first, which sets the DesiredSize values read
            // below.
            var measure = base.MeasureOverride(constraint);
            // Only do the next process if we are interested in measuring the content
            if (!MeasureContent)
            {
                return measure;
            }
            // Only FrameworkElement children count; other UIElements are skipped.
            var gestureElements = InternalChildren.OfType<System.Windows.FrameworkElement>();
            var enumerable = gestureElements;
            if (enumerable.Any() == false)
            {
                // No child element, return
                return new System.Windows.Size(0D, 0D);
            }
            // A child's extent is its desired size plus its offset; Right and Bottom are not
            // considered. Example: width 50 at Left 20 gives 70. An unset (NaN) offset counts
            // as 0, as Canvas places such a child at 0.
            var maxX = enumerable.Max(me => me.DesiredSize.Width + (double.IsNaN(GetLeft(me)) ? 0.0 : GetLeft(me)));
            var maxY = enumerable.Max(me => me.DesiredSize.Height + (double.IsNaN(GetTop(me)) ? 0.0 : GetTop(me)));

            // A NaN extent falls back to 0.
            if (double.IsNaN(maxX))
            {
                maxX = 0.0;
            }
            if (double.IsNaN(maxY))
            {
                maxY = 0.0;
            }
            // Example: a 50x30 child at (20, 10) and a 40x40 child at (0, 60) give a size of 70 by
            // 100.
            return new System.Windows.Size(maxX, maxY);
        }

        /// <summary>
        /// Handles the event OnRender
        /// </summary>
        public event Morph.CSContracts.ObjectEventHandler<System.Windows.Media.DrawingContext> Rendering
        {
            add
            {
                // Builds the combined delegate from the value read and stores it only if the field
                // still holds that value; if another thread changed it meanwhile, CompareExchange
                // returns the newer value and the loop retries with it.
                var eventValue = rendering;
                Morph.CSContracts.ObjectEventHandler<System.Windows.Media.DrawingContext> eventAfter;
                do
                {
                    eventAfter = eventValue;
                    var eventResult = (Morph.CSContracts.ObjectEventHandler<System.Windows.Media.DrawingContext>)Delegate.Combine(eventAfter, value);
                    eventValue = System.Threading.Interlocked.CompareExchange(ref rendering, eventResult, eventAfter);
                } while ((eventValue != eventAfter));
            }
            remove
            {
                var eventValue = rendering;
                Morph.CSContracts.ObjectEventHandler<System.Windows.Media.DrawingContext> eventAfter;
                do
                {
                    eventAfter = eventValue;
                    // Delegate.Remove returns the list unchanged when the handler is not in it, so
                    // removing an unknown handler leaves the field as it was.
                    var eventResult = (Morph.CSContracts.ObjectEventHandler<System.Windows.Media.DrawingContext>)Delegate.Remove(eventAfter, value);
                    eventValue = System.Threading.Interlocked.CompareExchange(ref rendering, eventResult, eventAfter);
                } while ((eventValue != eventAfter));
            }
        }

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Raised after the base drawing so subscribers draw on top of it; the field is read
            // once, so a concurrent unsubscribe cannot null it between check and call.
            this.rendering?.Invoke(this, new Morph.CSContracts.ObjectEventArgs<System.Windows.Media.DrawingContext>(drawingContext));
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Views
{
    /// <summary> Slider with its own style that gives access to the tooltip of its thumb. </summary>
    internal sealed class NumberInputSlider : Slider
    {
        /// <summary> The track. </summary>
        private Track _Track;

        /// <summary> Constructor. Applies the slider style. </summary>
        public NumberInputSlider()
        {
            // The style is set in the constructor, so the resource must be reachable from the
            // slider when it is created.
            Style = (Style)FindResource("NumberInputSliderStyle");
        }

        /// <summary> Creates the private members from the template. </summary>
        public override void OnApplyTemplate()
        {
            // The track is read before the base call and is null when the template has no
            // PART_Track, which makes the tooltip methods do nothing.
            _Track = (Track)GetTemplateChild("PART_Track");
            base.OnApplyTemplate();
        }

        /// <summary> Gets the tooltip of the thumb. </summary>
        public object GetThumbToolTip()
        {
            // Before the template is applied this returns null.
            return _Track?.Thumb.ToolTip;
        }

        /// <summary> Sets the tooltip of the thumb. </summary>
        public void SetThumbToolTip(object value)
        {
            if (_Track != null)
            {
                _Track.Thumb.ToolTip = value;
            }
        }
    }
}

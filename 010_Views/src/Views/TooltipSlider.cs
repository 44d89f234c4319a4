/*
 * A slider styled with the "SliderStyle1" resource that keeps the template's track so its thumb
 * tooltip can be read and set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Views
{
    internal sealed class TooltipSlider : Slider
    {
        private Track track;

        public TooltipSlider()
        {
            Style = (Style) FindResource("SliderStyle1");
        }

        public override void OnApplyTemplate()
        {
            track = (Track) GetTemplateChild("PART_Track");
            base.OnApplyTemplate();
        }

        public object GetThumbToolTip()
        {
            // Null until the template has been applied.
            return track?.Thumb.ToolTip;
        }

        public void SetThumbToolTip(object value)
        {
            // Before the template is applied the value is silently dropped.
            if (track != null)
                track.Thumb.ToolTip = value;
        }
    }
}

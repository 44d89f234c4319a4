using System.Windows.Media;

namespace Views
{
    /// <summary>
    /// Toggle button that shows the current sort direction as Icon and the opposite direction as
    /// Icon2.
    /// </summary>
    sealed class SortArrowControl : IconToggleBorder
    {
        SortDirection direction;
        readonly Geometry upIcon = Geometry.Parse("m 10.0,1.0 5.0,9.0 h -4.0 v 7.0 H 9.0 L 8.7840189,16.818299 6.2640518,17.541195 V 10.0 H 1.0 Z");
        readonly Geometry downIcon = Geometry.Parse("M 1.0,0.0 H 7.7359482 L 10.0,6.8182988 5.0,16.0 1.0,9.0 H 5.0 V 1.7588009 Z");
        public SortArrowControl()
        {
            // Going through the property setter, not the field, means both icons are set before
            // the control is first shown.
            Direction = SortDirection.Up;
        }
        public SortDirection Direction
        {
            get
            {
                return direction;
            }
            // Each assignment swaps both icons and calls UpdateIcon, even when the value is
            // unchanged.
            set
            {
                direction = value;
                if (direction == SortDirection.Up)
                {
                    Icon = upIcon;
                    Icon2 = downIcon;
                }
                else
                {
                    Icon = downIcon;
                    Icon2 = upIcon;
                }
                UpdateIcon();
            }
        }
    }
}

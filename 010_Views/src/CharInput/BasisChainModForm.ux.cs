/*
 * Holds a sort arrow whose Direction setter puts one of two parsed geometries into adim and the
 * other into adin, then calls adiv.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CharInput
{
    internal sealed class SortArrow : SortIndicatorBase
    {
        public SortArrow()
        {
            // Field initializers run before this body, so both geometries are already parsed when
            // the setter assigns them.
            Direction = SortDirection.Up;
        }

        public SortDirection Direction
        {
            get
            {
                return direction;
            }
            set
            {
                direction = value;
                // Any value other than Up takes the else branch.
                if (direction == SortDirection.Up)
                {
                    adim = upGeometry;
                    adin = downGeometry;
                }
                else
                {
                    adim = downGeometry;
                    adin = upGeometry;
                }
                adiv();
            }
        }

        private SortDirection direction;
        private System.Windows.Media.Geometry upGeometry = System.Windows.Media.Geometry.Parse(ResourceIds.joj(33445105));
        private System.Windows.Media.Geometry downGeometry = System.Windows.Media.Geometry.Parse(ResourceIds.joj(33445144));
    }
}

/*
 * Holds a vertical direction and, on each change, assigns two fixed path geometries to the base
 * icon's DrawingA and DrawingB, swapping them for non-Up values, then requests a redraw.
 */
namespace App.Icons;

using System.Windows.Media;

internal sealed class DirectionIcon : IconBase
{
    private VerticalDirection __dim;
    private Geometry __d1 = Geometry.Parse("M 0, 40 H 80 Z");
    private Geometry __d2 = Geometry.Parse("M 0, 40 V 120 H 80 Z");

    public DirectionIcon()
    {
        // Goes through the setter so both drawings are assigned at construction; setting only the
        // field would skip that.
        CurrentDirection = VerticalDirection.Up;
    }

    public VerticalDirection CurrentDirection
    {
        get => __dim;

        set
        {
            __dim = value;
            // Any value other than Up takes the swapped order.
            if (__dim == VerticalDirection.Up)
            {
                DrawingA = __d1;
                DrawingB = __d2;
            }
            else
            {
                DrawingA = __d2;
                DrawingB = __d1;
            }
            InvalidateVisual();
        }
    }
}

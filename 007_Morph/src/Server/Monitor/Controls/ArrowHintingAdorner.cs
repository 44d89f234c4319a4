/*
 * Draws a translucent blue hint arrow on an element's adorner layer, pointing straight up from 50
 * units below the element's center to 10 units below it. OnRender takes both points from the
 * element's DesiredSize and passes them to DrawArrow, which builds a fixed arrow outline and then
 * scales, rotates and moves it between them. Hit testing is off, so input reaches the element
 * underneath.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Morph.Server.Monitor.Controls
{
    public class ArrowHintingAdorner : Adorner
    {
        private readonly System.Windows.Controls.Grid _container;

        private readonly Pen _arrowPen;
        private readonly Color _backdrop = Color.FromArgb(140, 0, 0, 0);

        /// Arrow color.
        private readonly SolidColorBrush _brush = new SolidColorBrush(Color.FromArgb(0x8c, 0x17, 0x51, 0xa2));

        /// <summary>
        /// The container is kept only for the backdrop bounds, and the pen uses the fill brush, so
        /// the outline matches the arrow body.
        /// </summary>
        public ArrowHintingAdorner(UIElement adornedElement, System.Windows.Controls.Grid container) : base(adornedElement)
        {
            _container = container;
            IsHitTestVisible = false;
            _arrowPen = new Pen(_brush, 1.0);
        }

        /// Draws an arrow.
        private void DrawArrow(Pen pen, Point @from, Point to, DrawingContext context)
        {
            // compute angle
            double theta = Math.Atan2(from.Y - to.Y, from.X - to.X);

            // compute length of from->to
            double distance = Math.Sqrt((from.X - to.X) * (from.X - to.X) +
                                        (from.Y - to.Y) * (from.Y - to.Y));

            // geometry of arrow shape. size of 125 is very carefully
            // chosen as the distance between the tip and the left/right
            // edges of the arrowshape
            var geometry = new StreamGeometry();
            using(StreamGeometryContext sgc = geometry.Open())
            {
                // The closed outline has wings spanning x 0 to 106 at y 60, a shaft from x 27 to
                // 80 running down to y 124, and the tip at (53, 0).
                sgc.BeginFigure(new Point(0, 60), true, true);
                sgc.LineTo(new Point(27, 60), true, true);
                sgc.LineTo(new Point(27, 124), true, true);
                sgc.LineTo(new Point(80, 124), true, true);
                sgc.LineTo(new Point(80, 60), true, true);
                sgc.LineTo(new Point(106, 60), true, true);
                sgc.LineTo(new Point(53, 0), true, true);
            }

            // Scale and rotate the arrow to point it in the right direction
            geometry.Transform = new TransformGroup // 125 is the distance between the tip
            {
                Children = new TransformCollection
                {
                    new TranslateTransform(-53, -124),
                    new ScaleTransform(distance / 125, distance / 125),
                    new RotateTransform {Angle = (theta * 180.0 / Math.PI) - 90},
                    new TranslateTransform(from.X, from.Y)
                }
            };

            // The transforms apply in order: the shaft base (53,124) moves to the origin, then the
            // shape is scaled by distance/125, turned by theta minus 90 degrees and moved onto
            // from. Example from OnRender: equal X and from.Y - to.Y = 40 give theta 90 degrees,
            // so there is no rotation, and scale 0.32 puts the tip about 39.7 units above from.
            context.DrawGeometry(_brush, pen, geometry);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The end point sits 10 units below the measured center and the start point 40 units
            // below that.
            var adornedControlCenter = new Point(AdornedElement.DesiredSize.Width / 2.0, AdornedElement.DesiredSize.Height / 2.0 + 10);

            Point bottommiddle = new Point(AdornedElement.DesiredSize.Width / 2.0, AdornedElement.DesiredSize.Height / 2.0 + 10 + 40);
            DrawArrow(_arrowPen, bottommiddle, adornedControlCenter, drawingContext);

            base.OnRender(drawingContext);
        }

        private void DrawBackdrop(DrawingContext drawingContext)
        {
            Rect backdrop = new Rect(_container.DesiredSize);
            GeneralTransform transform = _container.TransformToDescendant(AdornedElement);
            Rect backdropRel = transform.TransformBounds(backdrop);

            Point adornedControlCenter = new Point(this.AdornedElement.DesiredSize.Width / 2.0, 
                                                    this.AdornedElement.DesiredSize.Height / 2.0);

            Point backdropRelTopLeft = new Point(backdropRel.Left, backdropRel.Top);
            Point focus = new Point((adornedControlCenter.X - backdropRelTopLeft.X) / backdropRel.Width,
                                    (adornedControlCenter.Y - backdropRelTopLeft.Y) / backdropRel.Height);

            // RadiusX is a fraction of the width, so multiplying by height/width makes the clear
            // ellipse radii 0.2 and 0.1 of the height. For example, a 1000 by 500 backdrop gets
            // radii of 100 and 50 units.
            double f = backdropRel.Height / backdropRel.Width;

            RadialGradientBrush backdropBrush = new RadialGradientBrush
                                                {
                                                    GradientOrigin = focus, 
                                                    Center = focus, 
                                                    RadiusX = 0.2 * f, 
                                                    RadiusY = 0.1
                                                };

            // The stops run from transparent at the focus to the shaded color at the rim, so the
            // element shows through while the rest is darkened.
            backdropBrush.GradientStops.Add(new GradientStop(Colors.Transparent, 0.0));
            backdropBrush.GradientStops.Add(new GradientStop(_backdrop, 1.0));

            backdropBrush.Freeze();

            drawingContext.DrawRectangle(backdropBrush, null, backdropRel);
        }
    }
}

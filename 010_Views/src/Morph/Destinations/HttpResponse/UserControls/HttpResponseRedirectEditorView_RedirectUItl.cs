/*
 * Builds a grid of five columns: a 7-pixel gutter at each end and three equal star columns between
 * them. Each star column holds one 7x7 ellipse, centred in its cell and filled from a brush
 * resource.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.CSContracts.Util;

namespace Morph.Destinations.HttpResponse.UserControls
{
    /// <summary>
    /// A grid showing three evenly spaced dots.
    /// </summary>
    internal sealed class HttpResponseRedirectEditorView_RedirectUItl:Grid
    {
        public HttpResponseRedirectEditorView_RedirectUItl()
        {
            // The two gutters take 14 pixels, and the star columns share what is left equally; at
            // a width of 100 pixels each gets (100 - 14) / 3, about 28.7 pixels.
            WpfUtil.AddGridColumns(this, new System.Windows.GridLength(7, System.Windows.GridUnitType.Pixel), new System.Windows.GridLength(1, System.Windows.GridUnitType.Star), new System.Windows.GridLength(1, System.Windows.GridUnitType.Star), new System.Windows.GridLength(1, System.Windows.GridUnitType.Star), new System.Windows.GridLength(7, System.Windows.GridUnitType.Pixel));
            WpfUtil.AddToGrid(Dot(), this, 1, 0);
            WpfUtil.AddToGrid(Dot(), this, 2, 0);
            WpfUtil.AddToGrid(Dot(), this, 3, 0);
        }

        private Path Dot()
        {
            var p = new Path();
            var e = new EllipseGeometry(new System.Windows.Rect(0, 0, 7, 7));
            p.Data = e;
            // FindResource throws ResourceReferenceKeyNotFoundException if the key cannot be
            // resolved from this element or the application resources. Because this runs in the
            // constructor, no parent resources are reachable yet.
            p.Fill = (Brush)this.FindResource("MorphBrushTransparentPurple");
            p.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            p.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            return p;
        }
    }
}

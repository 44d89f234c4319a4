/*
 * Draws a horizontal dashed line across the adorned element, with a small filled triangle marking
 * each end. The line sits at the element's top edge or one unit above its bottom edge, and can be
 * shifted by the two offsets. It spans the element's width unless a fixed length is given. Its
 * brush comes from a resource looked up when the adorner renders.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Pen = System.Windows.Media.Pen;

#region DashedLineAdorner

/// <summary>
/// Helper class to identify area to which a modification
/// has been applied or should be applied.
/// </summary>
internal sealed class DashedLineAdorner : Adorner
{
    #region fields

    private bool _top = false;
    private double hOffset = 0;
    private double vOffset = 0;
    private double? _length = null;

    #endregion fields

    #region ctor

    /// <summary>
    /// Class constructor
    /// </summary>
    public DashedLineAdorner(UIElement element, bool top = false, double hoffset = 0, double vOffset = 0, double? length = null)
        : base(element)
    {
        // Hit testing is off so that mouse input passes through the line to the element beneath
        // it.
        IsHitTestVisible = false;
        Top = top;
        HorizontalOffset = hoffset;
        VerticalOffset = vOffset;
        Length = length;
    }

    #endregion ctor

    #region properties

    private bool Top
    {
        get { return _top; }
        set { _top = value; }
    }

    private double? Length
    {
        get { return _length; }
        set { _length = value; }
    }

    public double HorizontalOffset
    {
        get { return hOffset; }
        set { hOffset = value; }
    }

    public double VerticalOffset
    {
        get { return vOffset; }
        set { vOffset = value; }
    }

    #endregion properties

    protected override void OnRender(DrawingContext dc)
    {

      // Length and y are worked out from the current render size on each render. For example, with
      // a 200 by 30 element, Top set and no offsets, the line runs from (0,29) to (200,29).
      var length = Length ?? this.AdornedElement.RenderSize.Width;
      var height = this.AdornedElement.RenderSize.Height - 1;
      double x = this.HorizontalOffset;
      double y= (this.Top ? height : 0) + VerticalOffset;
      var p1 = new Point(x, y);
      var p2 = new Point(x + length, y);
      var aBrush = (Brush)FindResource(Keys.KLeftLightColor);

      var aPen = new Pen(aBrush, 2.0);
      aPen.DashCap = PenLineCap.Square;
      aPen.DashStyle = new DashStyle(new double[] {2.0, 2.0}, 0);

      dc.DrawLine(aPen, p1, p2);

      // Parsed geometry is cloned to get a modifiable copy before Transform is assigned. After
      // translation this triangle's corners are (x-5,y-4), (x-15,y-4) and (x-5,y+6), so it ends
      // just left of the line's start.
      var ds1 = System.Windows.Media.Geometry.Parse("M 0,0 L -10,0 0,10Z").Clone();
      ds1.Transform = new TranslateTransform(x-5, y-4);
      dc.DrawGeometry(aBrush, null, ds1);

      // This triangle mirrors the first one, with corners at (x+length,y-4), (x+length+10,y-4) and
      // (x+length,y+6).
      var ds2 = System.Windows.Media.Geometry.Parse("M 0,0 L10,0 0,10Z").Clone();
      ds2.Transform = new TranslateTransform(x + length, y-4);
      dc.DrawGeometry(aBrush, null, ds2);
    }
}
#endregion DashedLineAdorner

/*
 * Holds the arrow line between two element groups and places its ends from the first border of
 * each group.
 */
using System.Windows.Controls;
using Morph.CSContracts.Util;

internal sealed class LineConnector
{
    private ElementGroup m_source = null!;
    private ElementGroup m_target = null!;
    private ArrowLine m_lineShape = null!;

    /// <summary>
    /// Joins the source zone's bars to the target zone's bars with a new line; the merge zones view places the
    /// line on its canvas and sets its ends through UpdateLineGeometry.
    /// </summary>
    public LineConnector(ElementGroup source, ElementGroup target)
    {
        SetSource(source);
        SetTarget(target);
        SetLineShape(new ArrowLine());
    }

    public ElementGroup GetSource()
    {
        return m_source;
    }

    private void SetSource(ElementGroup value)
    {
        m_source = value;
    }

    public ElementGroup GetTarget()
    {
        return m_target;
    }

    private void SetTarget(ElementGroup value)
    {
        m_target = value;
    }

    public ArrowLine GetLineShape()
    {
        return m_lineShape;
    }

    private void SetLineShape(ArrowLine value)
    {
        m_lineShape = value;
    }

    /// <summary>
    /// If either group is null or has no borders, the line keeps its previous coordinates.
    /// Otherwise the ends join the facing edges of the first borders. A source at left 50 with
    /// width 100 and a target at 300 give X1 150 and X2 300. Swapped, a source at 300 and a target
    /// at 50 with width 100 give X1 300 and X2 150. Equal lefts take the second branch.
    /// </summary>
    public void UpdateLineGeometry(double top, double bottom, double left, double headerHeight)
    {
        if (CollectionUtil.IsListNullOrEmpty(GetSource()?.GetBorders()) || CollectionUtil.IsListNullOrEmpty(GetTarget()?.GetBorders()))
        {
            return;
        }

        double num = Canvas.GetLeft(GetSource().GetBorders()[0]);
        double num2 = Canvas.GetLeft(GetTarget().GetBorders()[0]);
        if (num < num2)
        {
            GetLineShape().X1 = num + GetSource().GetBorders()[0].Width;
            GetLineShape().X2 = num2;
        }
        else
        {
            GetLineShape().X1 = num;
            GetLineShape().X2 = num2 + GetTarget().GetBorders()[0].Width;
        }

        // The vertical ends are offset by left plus the header height times top or bottom. For
        // example, left 20, header height 30, top 2 and bottom 5 give Y1 80 and Y2 170.
        GetLineShape().Y1 = left + headerHeight * top;
        GetLineShape().Y2 = left + headerHeight * bottom;
    }
}

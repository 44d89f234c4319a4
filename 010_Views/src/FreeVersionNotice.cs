/*
 * Converts WPF sizes into PDF page units through PageLayoutHelper and draws onto PdfSharp pages:
 * wrapped, aligned text inside a box placed from page margins, and a small footer line that is
 * also made a clickable web link. Several public members are alternate names that forward to the
 * same conversion and drawing routines. Text drawing saves the graphics state and clips to the box
 * only in some cases, then restores it, so later drawing on the same XGraphics is not left
 * clipped.
 */
using System.Windows;
using System.Windows.Media;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;

/// <summary>
/// A helper class to facilitate PdfSharp operations.
/// </summary>
static class FreeVersionNotice
{
    /// <summary>
    /// Shared by the XFonts created in DrawWrappedText and DrawFooterWithLink: Unicode encoding
    /// with complete font files embedded.
    /// </summary>
    public static XPdfFontOptions FontOptions = new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.EmbedCompleteFontFile);

    /// <summary>
    /// ConvertWidth and ConvertHeight make the same PageLayoutHelper call, so which axis a value
    /// belongs to does not change its result.
    /// </summary>
    public static double ConvertWidth(double xWpf)
    {
        return PageLayoutHelper.ConvertPixelsToUnits(xWpf);
    }

    public static double ConvertHeight(double yWpf)
    {
        return PageLayoutHelper.ConvertPixelsToUnits(yWpf);
    }

    /// <summary>
    /// ConvertWidth and ConvertHeight under the names the chart legend calls.
    /// </summary>
    public static double ScaleX(double xWpf) => ConvertWidth(xWpf);

    public static double ScaleY(double yWpf) => ConvertHeight(yWpf);

    /// <summary>
    /// ConvertWidth and ConvertHeight under the names the report table calls for its PDF boxes.
    /// </summary>
    public static double GetPdfWidth(double xWpf) => ConvertWidth(xWpf);

    public static double GetPdfHeight(double yWpf) => ConvertHeight(yWpf);

    /// <summary>
    /// DrawWrappedText under the name the report text and title elements call.
    /// </summary>
    public static void DrawText(XGraphics g, string sMessage, double dFontSize, bool bFontIsBold, bool bFontIsItalic, TextAlignment txtAlign,
        Color wpfFontColor, PageSetupBase psBase, double margX, double margY, double boundsWidthInPoints, double boundsHeightInPoints,
        bool bEnsureVerticalCentering) =>
        DrawWrappedText(g, sMessage, dFontSize, bFontIsBold, bFontIsItalic, txtAlign, wpfFontColor, psBase, margX, margY,
            boundsWidthInPoints, boundsHeightInPoints, bEnsureVerticalCentering);

    public static void DrawWrappedText(
        XGraphics g,
        string sMessage,
        double dFontSize,
        bool bFontIsBold,
        bool bFontIsItalic,
        TextAlignment txtAlign,
        Color wpfFontColor,
        PageSetupBase psBase,
        double margX,
        double margY,
        double boundsWidthInPoints,
        double boundsHeightInPoints,
        bool bEnsureVerticalCentering)
    {
        // The box's left edge comes from margX through GetHeightWithMargin, and its top edge from
        // margY through GetWidthWithMargin.
        double boundsCenteredTopXPos = PageLayoutHelper.GetHeightWithMargin(margX, psBase);
        double boundsCenteredTopYPos = PageLayoutHelper.GetWidthWithMargin(margY, psBase);

        // Bounds go through the same pixel-to-unit conversion as every other size here.
        double boundsWidth = FreeVersionNotice.ConvertWidth(boundsWidthInPoints);
        double boundsHeight = FreeVersionNotice.ConvertHeight(boundsHeightInPoints);

        XFontStyleEx fontStyle = XFontStyleEx.Regular;
        // Bold and italic together give BoldItalic; neither flag gives Regular.
        if (bFontIsBold && bFontIsItalic)
            fontStyle = XFontStyleEx.BoldItalic;
        else if (bFontIsBold)
            fontStyle = XFontStyleEx.Bold;
        else if (bFontIsItalic)
            fontStyle = XFontStyleEx.Italic;

        // The font size is converted like a height, so text scales with the same factor as the
        // box.
        dFontSize = FreeVersionNotice.ConvertHeight(dFontSize);
        XFont font = new XFont(ResourceStrings.ResolveString(548664302), dFontSize, fontStyle, FontOptions);

        XGraphicsState state = null;
        var strSize = g.MeasureString(sMessage, font);
        // Clipping applies when the box exceeds the measured text size in either dimension; for
        // example, a 200 by 20 box holding text measured at 150 by 12 is clipped, while a 100 by
        // 10 box holding that text is not.
        bool bSavedState = (boundsWidth > strSize.Width || boundsHeight > strSize.Height);
        if (bSavedState)
        {
            state = g.Save();
            g.IntersectClip(new XRect(boundsCenteredTopXPos, boundsCenteredTopYPos, boundsWidth, boundsHeight));
        }

        XBrush brush = new XSolidBrush(new XColor { A = wpfFontColor.A, R = wpfFontColor.R, G = wpfFontColor.G, B = wpfFontColor.B });
        XTextFormatter textFormatter = new XTextFormatter(g);
        // Any alignment other than Center or Left, including Justify, is drawn as Right.
        if (txtAlign == System.Windows.TextAlignment.Center)
            textFormatter.Alignment = XParagraphAlignment.Center;
        else if (txtAlign == System.Windows.TextAlignment.Left)
            textFormatter.Alignment = XParagraphAlignment.Left;
        else
            textFormatter.Alignment = XParagraphAlignment.Right;

        // The top moves down by half the spare height; a 40 high box with text measured 10 high
        // shifts the top by 15.
        if (bEnsureVerticalCentering && strSize.Height < boundsHeight)
            boundsCenteredTopYPos += ((boundsHeight - strSize.Height) / 2);

        textFormatter.DrawString(sMessage, font, brush, new XRect(boundsCenteredTopXPos, boundsCenteredTopYPos, boundsWidth, boundsHeight), XStringFormats.TopLeft);

        // Restore runs only when Save ran, keeping the pair matched.
        if (bSavedState)
            g.Restore(state);
    }

    /// <summary>DrawFooterWithLink under the name the report designer calls for a free version's PDF pages.</summary>
    public static void DrawFreeVersionMessage(PdfPage page, XGraphics g, PageMarin marin) => DrawFooterWithLink(page, g, marin);

    /// <summary>
    /// The footer uses a 7 point font, starts at the margin offset from the left, and sits that
    /// same offset above the page bottom.
    /// </summary>
    public static void DrawFooterWithLink(PdfPage page, XGraphics g, PageMarin marin)
    {
        // The middle resource string appears in parentheses in the visible text and is also the
        // link target.
        string linkText = ResourceStrings.ResolveString(548524015) + StringUtil.InParentheses(ResourceStrings.ResolveString(548511560)) + ResourceStrings.ResolveString(548523913);
        double linkPos = PageLayoutHelper.GetMarginPoints(marin);

        XFont linkFont = new XFont(ResourceStrings.ResolveString(548664302), 7, XFontStyleEx.Regular, FreeVersionNotice.FontOptions);

        XSize size = g.MeasureString(linkText, linkFont);

        double x, y;
        x = linkPos;
        // DrawString with a point treats y as the text baseline, so the link rectangle's top is
        // found by subtracting the measured height.
        y = page.Height.Point - linkPos;
        g.DrawString(linkText, linkFont, XBrushes.Black, x, y);

        y -= size.Height;
        XRect rect = new XRect(x, y, size.Width, size.Height);

        // The rectangle is mapped from the graphics' world coordinates into default PDF page
        // coordinates, the space AddWebLink's rectangle is placed in.
        XRect linkRect = g.Transformer.WorldToDefaultPage(rect);

        page.AddWebLink(new PdfRectangle(linkRect), ResourceStrings.ResolveString(548511560));
    }
}

/*
 * Shows a ReportText on the report canvas as a wrapped Arial TextBlock and draws the same text
 * into a PDF page through XGraphics. RefreshAsync copies text, colour, size and alignment
 * synchronously and returns a completed task, while Draw uses the same size and alignment mappings
 * with the item's inner bounds, so screen and PDF agree.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Mappers;
using PdfSharp.Drawing;
using BrushMapper = Morph.Wpf.Common.Mappers.WpfColorMapper;

internal sealed class TextReportItemControl : ResizableReportItem
{
    private TextBlock _tb;

    public TextReportItemControl( ReportText reportText ) : base( reportText )
    {
        // WrapWithOverflow breaks lines at spaces but lets a single word wider than the box run
        // past its edge.
        _tb = new TextBlock() { FontFamily = new FontFamily( "Arial" ), TextWrapping = TextWrapping.WrapWithOverflow };
        GetMoveArea().Child = _tb;
    }

    public override Task RefreshAsync()
    {
        _tb.Text = GetReportText().Text;
        _tb.Foreground = new SolidColorBrush( BrushMapper.ToWindowsColor( GetReportText().Color ) );
        _tb.FontSize = ToPointSize( GetReportText().FontSize );
        _tb.TextAlignment = WpfTextAlignmentMapper.ToWindowsAlignment( GetReportText().Alignment );
        return Task.CompletedTask;
    }

    public override void Draw( XGraphics g )
    {
        // Empty or whitespace-only text draws nothing into the PDF.
        if (HasContent())
        {
            FreeVersionNotice.DrawText(g, GetReportText().Text, ToPointSize( GetReportText().FontSize ),
                   false, false, WpfTextAlignmentMapper.ToWindowsAlignment( GetReportText().Alignment ),
                   BrushMapper.ToWindowsColor( GetReportText().Color ), GetPageSetup(), GetInnerLeft(), GetInnerTop(),
                   GetInnerWidth(), GetInnerHeight(), false );
        }
    }

    /// <summary>
    /// The as cast yields null if the report object is not a ReportText, and the callers here would
    /// then throw NullReferenceException.
    /// </summary>
    public ReportText GetReportText() { return GetReportObject() as ReportText; }

    /**
     * Convert font size to proper size.
     */
    public int ToPointSize( FontSize fs )
    {
        // Picks one of the point sizes 12, 18 and 24 using the FontSize value's integer.
        return HelperUtil.Choose<int>((int)fs, new int[] { 12, 18, 24 });
    }

    public override bool HasContent()
    {
        return !string.IsNullOrWhiteSpace(GetReportText().Text);
    }
}

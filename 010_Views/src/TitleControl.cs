/*
 * Report title item that shows its text in a wrapping Arial TextBlock on screen and draws the same
 * text onto a PDF page through XGraphics. Both paths evaluate the title's Text as an expression
 * against its project and use the same mapping for colour, alignment and font size.
 */
using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Mappers;
using PdfSharp.Drawing;
using System.Threading.Tasks;
using System.Windows.Media;

internal sealed class TitleControl : ResizableReportItem
{
	private readonly System.Windows.Controls.TextBlock textBlock;

	public TitleControl(ReportTitle reportTitle)
		: base(reportTitle)
	{
		textBlock = new System.Windows.Controls.TextBlock
		{
			FontFamily = new FontFamily("Arial"),
			TextWrapping = System.Windows.TextWrapping.WrapWithOverflow
		};
		GetMoveArea().Child = textBlock;
	}

	/// <summary>
	/// Runs synchronously and returns an already completed task.
	/// </summary>
	public override Task RefreshAsync()
	{
		textBlock.Text = DisplayText();
		textBlock.Foreground = new SolidColorBrush(WpfColorMapper.ToWindowsColor(GetReportTitle().Color));
		textBlock.FontSize = GetFontPoints(GetReportTitle().FontSize);
		textBlock.TextAlignment = WpfTextAlignmentMapper.ToWindowsAlignment(GetReportTitle().Alignment);
		return Task.CompletedTask;
	}

	public override void Draw(XGraphics gfx)
	{
		// Skipped when the evaluated text is null, empty or whitespace; the expression is
		// evaluated again for drawing.
		if (HasContent())
		{
			FreeVersionNotice.DrawText(gfx, DisplayText(), GetFontPoints(GetReportTitle().FontSize), false, false, WpfTextAlignmentMapper.ToWindowsAlignment(GetReportTitle().Alignment), WpfColorMapper.ToWindowsColor(GetReportTitle().Color), GetPageSetup(), GetInnerLeft(), GetInnerTop(), GetInnerWidth(), GetInnerHeight(), false);
		}
	}

	public ReportTitle GetReportTitle()
	{
		return GetReportObject() as ReportTitle;
	}

	private string DisplayText()
	{
		return WindowHelper.EvaluateExpression(GetReportTitle().Text, GetReportTitle().Project);
	}

	public int GetFontPoints(FontSize fontSize)
	{
		// Selects one of 24, 36 or 52 points by the font size's integer value.
		return HelperUtil.Choose((int)fontSize, 24, 36, 52);
	}

	public override bool HasContent()
	{
		return !string.IsNullOrWhiteSpace(DisplayText());
	}
}

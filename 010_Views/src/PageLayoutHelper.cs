/*
 * Turns page setup values into sizes and PdfSharp settings for report layout, and trims text to
 * fit a given width. A margin is one of two values in inches, NORMAL or anything else, and is
 * converted to points at 72 per inch. Page sizes are kept in inches and swapped for landscape
 * before the margin is subtracted from both sides. GetImageByName maps a few fixed names to icon
 * resources.
 */
#region Using Directives

using System.Windows;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;
using PdfSharp.Drawing;

using PdfPageOrientation = PdfSharp.PageOrientation;
using PdfPageSize = PdfSharp.PageSize;

#endregion

public static class PageLayoutHelper
{
	public static double GetHeightWithMargin(double pageWidth, PageSetupBase pageSetup)
	{
		// For example, 960 converts to 540, and a NORMAL margin then adds 18, giving 558.
		var colWidth = ConvertPixelsToUnits(pageWidth);
		return colWidth + GetMarginPoints(pageSetup.Margin);
	}

	public static double GetWidthWithMargin(double pageWidth, PageSetupBase pageSetup)
	{
		var colWidth = ConvertPixelsToUnits(pageWidth);
		return colWidth + GetMarginPoints(pageSetup.Margin);
	}

	public static double ConvertPixelsToUnits(double pageWidth)
	{
		// Divides by 96 before multiplying, so 96 gives 54 and 192 gives 108.
		return pageWidth / 96 * 54;
	}

	public static double ConvertUnitsToPixels(double pageWidth)
	{
		// For example, 1 gives 1 × 96 × 1.333… = 128.
		return pageWidth * 96 * 1.3333333333333333;
	}

	public static string TruncateToWidth(string text, double width, XGraphics graphics, XFont font)
	{
		// Null or empty text is returned unchanged.
		if (string.IsNullOrEmpty(text))
			return text;

		var size      = graphics.MeasureString(text, font);
		var textWidth = size.Width;
		// Text that already fits comes back without a suffix. This first check accepts an exact
		// fit, while the loop below requires strictly less than width.
		if (textWidth <= width)
			return text;

		bool isTextFits;
		do
		{
			// Each pass measures the candidate with the suffix attached and, if it still does not
			// fit, removes one character from the end. For example, a too-wide "Report" tries
			// "Report ...", then "Repor ...", and so on.
			var newText = text + " ...";
			size      = graphics.MeasureString(newText, font);
			textWidth = size.Width;
			isTextFits = textWidth < width;
			if (!isTextFits)
			{
				text = text.Remove(text.Length - 1, 1);
				// Stopping at one character guarantees the loop ends even when nothing fits, in
				// which case the returned text can still be wider than width.
				if (text.Length <= 1)
					break;
			}
		} while (!isTextFits);

		return text + " ...";
	}

	public static PdfPageOrientation GetPdfOrientation(PageSetupBase pageSetup)
	{
		// Every orientation other than Portrait maps to Landscape.
		return pageSetup.Orientation != PageOrientation.Portrait
			       ? PdfPageOrientation.Landscape
			       : PdfPageOrientation.Portrait;
	}

	public static PdfPageSize GetPdfPageSize(ReportPageSetup pageSetup)
	{
		switch (pageSetup.Size)
		{
			case PageSize.A3:
				return PdfPageSize.A3;
			case PageSize.A4:
				return PdfPageSize.A4;
			case PageSize.Legal:
				return PdfPageSize.Legal;
			// Every size not listed above, Letter included, maps to Letter.
			default:
				return PdfPageSize.Letter;
		}
	}

	public static double GetMarginInches(PageMarin margin)
	{
		return margin == PageMarin.NORMAL ? 0.25 : 0.75; // in inches
	}

	public static double GetMarginPoints(PageMarin marhgin)
	{
		// NORMAL gives 0.25 × 72 = 18 points; every other margin gives 54.
		return GetMarginInches(marhgin) * 72; // in points
	}

	public static Size GetPageSizeInches(PageSize size)
	{
		switch (size)
		{
			case PageSize.A3:
				return new Size(11.7, 16.5);
			case PageSize.A4:
				return new Size(8.27, 11.7);
			case PageSize.Legal:
				return new Size(8.5, 14.0);
			default:
				return new Size(8.5, 11.0);
		}
	}

	public static Size GetOrientedPageSize(PageSize size, PageOrientation orientation)
	{
		var pageSizeInInches = GetPageSizeInches(size);
		// Only Landscape swaps width and height.
		if (orientation == PageOrientation.Landscape)
			pageSizeInInches = new Size(pageSizeInInches.Height, pageSizeInInches.Width);

		return pageSizeInInches;
	}

	public static Size GetPrintableArea(PageSize size, PageOrientation orientation, PageMarin marin)
	{
		var pageSizeInInches = GetOrientedPageSize(size, orientation);
		var marginInInches   = GetMarginInches(marin);
		// The margin is taken off both edges. For example, A4 portrait with a NORMAL margin gives
		// 8.27 − 0.5 = 7.77 by 11.7 − 0.5 = 11.2 inches.
		return new Size(pageSizeInInches.Width - marginInInches * 2, pageSizeInInches.Height - marginInInches * 2);
	}


	public static ImageSource? GetImageByName(string? imageName)
	{
		// Null and empty names return null here, and unknown names return null from the switch's
		// default case.
		if (string.IsNullOrEmpty(imageName))
			return null;

		// "Truncate" and "TrunctedText" both map to the same icon.
		return imageName switch
		       {
			       "Compare"     => ResourceLoader.GetImage("/MetaDataset-16.png"),
			       "CreateTable" => ResourceLoader.GetImage("/CreateTable-16.png"),
			       "CSharp"      => ResourceLoader.GetImage("/CsProject-16.png"),
			       "Text"        => ResourceLoader.GetImage("/Text-File-16.png"),
			       "Template"    => ResourceLoader.GetImage("/Template-16.png"),
			       "Truncate" or
			       "TrunctedText" => ResourceLoader.GetImage("/Truncate-16.png"),
			       _ => null
		       };
	}
}

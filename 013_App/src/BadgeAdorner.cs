/*
 * Draws a badge over the adorned element: a background rectangle covering its whole render area,
 * an optional dashed border, then an optional image and a line of text centred inside. The first
 * constructor sets the opacities (0.8 active, 0.85 inactive), the dashed-border flag and turns hit
 * testing off, so the adorner never takes mouse input from the element beneath. The second
 * constructor adds the image, text and active flag. Setting IsActive to a new value asks the
 * element's adorner layer to update, and OnRender then picks the active or inactive background
 * resource and opacity.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;

/// <summary>
/// Provides adorner highlights.
/// </summary>
internal sealed partial class BadgeAdorner : Adorner
{
	private double activeOpacity;
	private double inactiveOpacity;
	private bool hasDashedFocus;
	private readonly ImageSource image;
	private bool isActive;
	private readonly string text = string.Empty;

	/// <summary>
	/// Ctor
	/// </summary>
	public BadgeAdorner(UIElement element) : base(element)
	{
		SetActiveOpacity(0.8);
		SetInactiveOpacity(0.85);
		IsHitTestVisible = false;
		SetHasDashedFocus(true);
	}

	/// <summary>
	/// Ctor
	/// </summary>
	public BadgeAdorner(UIElement element, ImageSource image, string text, bool isActive = true)
		: this(element)
	{
		this.image = image;
		this.text = text;
		this.isActive = isActive;
	}

	/// <summary>
	/// Renders the adorner.
	/// </summary>
	/// <param name="drawingContext">Context to draw on.</param>
	protected override void OnRender(DrawingContext drawingContext)
	{
		var bounds = new Rect(AdornedElement.RenderSize);
		// Shrinks the rectangle by half a pixel on each side so the 1-pixel pen, centred on the
		// edge, stays inside the element: a 100x40 element gives a 99x39 rectangle at (0.5, 0.5).
		bounds.Inflate(-0.5, -0.5);
		Pen borderPen = null;

		if (HasDashedFocus())
		{
			var pen = new Pen((Brush) FindResource(StringTable.Get(-1182742747)), 1);
			pen.DashCap = PenLineCap.Square;
			pen.DashStyle = new DashStyle(new[] {3d, 3d}, 0);
			borderPen = pen;
			// Frozen brushes and pens are immutable and need no change tracking while drawing.
			borderPen.Freeze();
		}

		var background = new SolidColorBrush((Color)FindResource(IsActive ? StringTable.Get(-1182742688) : StringTable.Get(-1182742780)))
		{
			Opacity =
				IsActive
				? GetActiveOpacity()
				: GetInactiveOpacity()
		};
		background.Freeze();

		drawingContext.DrawRectangle(background, borderPen, bounds);

		var formattedText = WpfUtil.FormatText(text, StringTable.Get(-1182742662), 14, false, (Brush) FindResource(StringTable.Get(-1182742709)));
		// Default text horizontal
		double textLeft;
		if (image != null)
		{
			// Image and text are centred as one block with a 10-pixel gap. With a 16-wide image,
			// 60-wide text and bounds 99 wide, the content is 86, imageLeft is (int)(13/2) = 6 and
			// textLeft is 6 + 16 + 10 = 32.
			var contentWidth = image.Width + formattedText.Width + 10;
			var imageLeft = (int) ((bounds.Width - contentWidth)/2);
			var imageTop = (int) ((bounds.Height - image.Height)/2);
			drawingContext.DrawImage(image, new Rect(imageLeft, imageTop, image.Width, image.Height));
			textLeft = imageLeft + image.Width + 10;
		}
		else
		{
			textLeft = (int) ((bounds.Width - formattedText.Width)/2);
		}
		// Always vertically centered
		var textTop = (bounds.Height - formattedText.Height)/2;
		drawingContext.DrawText(formattedText, new Point(textLeft, textTop));
	}

	/// <summary>
	/// Sets/gets the active status of the adorner.
	/// </summary>
	public bool IsActive
	{
		get { return isActive; }
		set
		{
			if (isActive == value)
			{
				return;
			}
			isActive = value;
			AdornerLayer.GetAdornerLayer(AdornedElement).Update();
		}
	}
}

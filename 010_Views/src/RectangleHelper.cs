/// <summary>
/// Gives the four corner points of a System.Drawing rectangle, builds a rectangle from two corner
/// points given in any order, and converts a GDI+ bitmap into a WPF BitmapSource. Right and Bottom
/// equal Left plus Width and Top plus Height. This means the right and bottom corners lie one pixel
/// past the last covered column and row.
/// </summary>
internal static class RectangleHelper {
	public static global::System.Drawing.Point TopLeft(global::System.Drawing.Rectangle rectangle) {
		return new global::System.Drawing.Point(rectangle.Left, rectangle.Top);
	}

	public static global::System.Drawing.Point TopRight(global::System.Drawing.Rectangle rectangle) {
		return new global::System.Drawing.Point(rectangle.Right, rectangle.Top);
	}

	public static global::System.Drawing.Point BottomLeft(global::System.Drawing.Rectangle rectangle) {
		return new global::System.Drawing.Point(rectangle.Left, rectangle.Bottom);
	}

	public static global::System.Drawing.Point BottomRight(global::System.Drawing.Rectangle rectangle) {
		return new global::System.Drawing.Point(rectangle.Right, rectangle.Bottom);
	}

	/// <summary>
	/// For example, (10, 20, 4, 20) swaps x to give x1 = 4 and x2 = 10, so the width is 6. The
	/// height of 0 is raised to 1, which gives Rectangle(4, 20, 6, 1).
	/// </summary>
	public static global::System.Drawing.Rectangle MakeRectangle(int x1, int y1, int x2, int y2) {
		if (x2 < x1) {
			global::Morph.CSContracts.Util.HelperUtil.Swap(ref x1, ref x2);
		}
		if (y2 < y1) {
			global::Morph.CSContracts.Util.HelperUtil.Swap(ref y1, ref y2);
		}
		int width = x2 - x1;
		// A rectangle is never empty: equal coordinates still give a width or height of 1.
		if (width < 1) {
			width = 1;
		}
		int height = y2 - y1;
		if (height < 1) {
			height = 1;
		}
		return new global::System.Drawing.Rectangle(x1, y1, width, height);
	}

	/// <summary>
	/// Copies the pixels into a WPF bitmap while the bits are locked. The data is always labelled
	/// Pbgra32, so the bits are locked as premultiplied 32-bit ARGB, which has that layout, and
	/// GDI+ converts other sources.
	/// </summary>
	public static global::System.Windows.Media.Imaging.BitmapSource ToBitmapSource(global::System.Drawing.Bitmap bitmap) {
		global::System.Drawing.Rectangle rect = new global::System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
		global::System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(rect, global::System.Drawing.Imaging.ImageLockMode.ReadOnly, global::System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
		// The buffer size passed is stride times height, which covers the whole locked image. The
		// bitmap's own DPI values are carried over.
		global::System.Windows.Media.Imaging.BitmapSource result = global::System.Windows.Media.Imaging.BitmapSource.Create(bitmap.Width, bitmap.Height, bitmap.HorizontalResolution, bitmap.VerticalResolution, global::System.Windows.Media.PixelFormats.Pbgra32, null, bitmapData.Scan0, bitmapData.Stride * bitmap.Height, bitmapData.Stride);
		// The bits are unlocked only after the WPF bitmap has been created from Scan0. If Create
		// throws, the bitmap stays locked.
		bitmap.UnlockBits(bitmapData);
		return result;
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

using String = System.String;
using Morph.CSContracts;

/// <summary>
/// Canvas that draws up to 100 text lines in a fixed character grid plus a ruler of column markers,
/// and does its own scrolling through IScrollInfo. Column positions are counted in characters and
/// turned into pixels through the measured width of one character.
/// </summary>
internal sealed class ColumnRulerCanvas : Canvas, IScrollInfo {
	public FixedWidthColumnCollection Columns {
		get { return columns; }
		set { columns = value; }
	}

	#region Constructors

	public ColumnRulerCanvas() {
		// Performance
		SnapsToDevicePixels = true;
		UseLayoutRounding = true;
		TextOptions.SetTextRenderingMode(this, TextRenderingMode.Auto);
		TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
		TextOptions.SetTextHintingMode(this, TextHintingMode.Fixed);

		// Measure the size of a character
		var formattedText = WpfUtil.FormatText("a", GetFontFamily(), GetFontSize(), false, false, 1000, 1000, TextAlignment.Center, Brushes.Black, true);
		SetCharacterHeight(formattedText.Height);
		SetCharacterWidth(formattedText.Width);

		// Needs the "backgroundGray3Header" resource to be reachable from this control, or
		// FindResource throws during construction.
		BuildWidthLines();
		this.Loaded += OnLoaded;
		this.Unloaded += OnUnloaded;
		this.SizeChanged += ColumnRulerCanvas_SizeChanged;
	}

	#endregion
	#region Private Fields

	private FixedWidthColumnCollection columns;
	private double charHeight;
	private double charWidth;
	private System.Windows.Size extent = new System.Windows.Size(0, 0);
	private System.Windows.Size viewport = new System.Windows.Size(0, 0);
	private string fontFamily = "Segoe UI";
	private int fontSize = 16;
	private System.Windows.Point offset = new System.Windows.Point(0, 0);
	private string[] lines;
	private int visibleLineCount;
	private int visibleCharCount;
	private int firstVisibleLine;
	private int lastVisibleLine;
	private int firstVisibleChar;
	private int lastVisibleChar;
	private int dragColumnIndex = -1;
	private int dragStartWidth;
	private double dragStartX;
	private bool messageVisible = false;
	private string message;
	private int maxLineLength = 0;
	// IScrollInfo fields
	private bool canVerticallyScroll = false; // Can scroll vertically
	private bool canHorizontallyScroll = false; // Can scroll horizontally
	private ScrollViewer scrollOwner;
	private int selectedColumn = -1;
	private List<Tuple<Rect, Geometry, int>> headerHitBoxes = new List<Tuple<Rect, Geometry, int>>(); // Column headers bounding boxes
	// Pens and brushes
	private SolidColorBrush columnBrush;
	private SolidColorBrush selectedColumnBrush;
	private Pen columnBorderPen;
	private Pen selectedColumnBorderPen;
	private Pen columnLinePen;
	private Pen selectedColumnLinePen;
	private Pen headerLinePen;
	private EventHandler selectedColumnChanged;
	private readonly Lazy<Geometry> markerGeometry = new Lazy<Geometry>(() => Geometry.Parse("M0 -4.767 L 5.129 4.091 L -5.129 4.091 Z")); // Triangle
	#endregion
	#region Public Properties

	/// <summary>
	/// Gets the font that is used to render the characters.
	/// </summary>
	public string GetFontFamily() {
		return this.fontFamily;
	}

	/// <summary>
	/// Sets the font that is used to render the characters.
	/// </summary>
	public void SetFontFamily(string value) {
		this.fontFamily = value;
	}
	/// <summary>
	/// Gets the font size that is used to render the characters.
	/// </summary>
	public int GetFontSize() {
		return this.fontSize;
	}

	/// <summary>
	/// Sets the font size that is used to render the characters.
	/// </summary>
	public void SetFontSize(int value) {
		this.fontSize = value;
	}

	/// <summary>
	/// Gets the height, in pixels, of a single character.
	/// </summary>
	public double GetLineHeight() {
		return this.charHeight;
	}

	/// <summary>
	/// Sets the height, in pixels, of a single character.
	/// </summary>
	private void SetCharacterHeight(double value) {
		this.charHeight = value;
	}

	/// <summary>
	/// Gets the width, in pixels, of a single character.
	/// </summary>
	public double GetCharWidth() {
		return this.charWidth;
	}

	/// <summary>
	/// Sets the width, in pixels, of a single character.
	/// </summary>
	private void SetCharacterWidth(double value) {
		this.charWidth = value;
	}

	/// <summary>
	/// Gets a value indicating whether there is a message to display.
	/// </summary>
	public bool IsMessageVisible() {
		return this.messageVisible;
	}

	/// <summary>
	/// Sets a value indicating whether there is a message to display.
	/// </summary>
	private void SetMessageVisible(bool value) {
		this.messageVisible = value;
	}

	/// <summary>
	/// Creates the handler that refreshes the control when the owner scrolls.
	/// </summary>
	private ScrollChangedEventHandler OnScrollChange() {
		return (s, e) => {
			Refresh();
		};
	}

	private void ColumnRulerCanvas_SizeChanged(object sender, SizeChangedEventArgs e) {
		OnInvalidate();
		Refresh();
	}

	/// <summary>
	/// Gets the height, in pixels, of the column header row.
	/// </summary>
	private double ColumnHeaderHeight() {
		return GetLineHeight() * 1.5f;
	}

	/// <summary>
	/// Gets the column index that is currently selected.
	/// </summary>
	public int GetSelectedColumn() {
		return this.selectedColumn;
	}

	/// <summary>
	/// Sets the column index that is currently selected.
	/// </summary>
	public void SetSelectedColumn(int value) {
		if (this.selectedColumn == value) {
			return;
		}

		this.selectedColumn = value;
		OnSelectedColumnChanged();
	}

	#endregion
	#region Private Methods

	/// <summary>
	/// Constraints an offset to be within a valid range.
	/// </summary>
	public void ScrollToClamped(double x, double y) {
		bool hasChanged = false;

		if (this.offset.X != x) {
			hasChanged = true;

			// If the viewport is wider than the content, the offset is pinned to 0. Otherwise it
			// is capped so the right edge of the viewport lands exactly on the extent.
			if ((x < 0) || (this.viewport.Width >= this.extent.Width)) {
				x = 0;
			}
			else if (x + this.viewport.Width >= this.extent.Width) {
				x = this.extent.Width - this.viewport.Width;
			}

			this.offset.X = x;
		}

		if (this.offset.Y != y) {
			hasChanged = true;

			if ((y < 0) || (this.viewport.Height >= this.extent.Height)) {
				y = 0;
			}
			else if (y + this.viewport.Height >= this.extent.Height) {
				y = this.extent.Height - this.viewport.Height;
			}

			// Rounds up to a whole line so that text rows stay aligned. For example, with a 20px
			// line height and y = 45, the offset becomes 60.
			this.offset.Y = this.GetLineHeight() * Math.Ceiling(y / this.GetLineHeight());
		}

		if (hasChanged) {
			InvalidateArrange();
			OnInvalidate();
		}
	}

	/// <summary>
	/// Updates the state of the various things whenever the state changes.
	/// </summary>
	private void OnInvalidate() {
		ComputeExtent();
		ComputeOffset();
	}

	/// <summary>
	/// Calculates the size of the whole scrollable area of the control.
	/// </summary>
	private void ComputeExtent() {
		// The width covers whichever is longer, the longest line or the sum of column widths, so a
		// column that reaches past the text can still be scrolled to. The extra 15px leaves room
		// for the last marker. For example, 40 characters at 8px plus 15 gives 335.
		double width = (Math.Max(this.GetMaxLineLength(), this.GetTotalColumnWidth()) * this.GetCharWidth()) + 15;
		double height = this.GetLineCount() == 0 || this.GetLineHeight() == 0 ? 0 : this.GetLineCount() * this.GetLineHeight();
		this.extent = new System.Windows.Size(width, height);
	}

	/// <summary>
	/// Computes the range of lines and character positions that are currently visible.
	/// </summary>
	private void ComputeOffset() {
		// The header row takes 1.5 line heights off the top, and only the rest holds text lines.
		this.visibleLineCount = (int)Math.Floor((this.ViewportHeight - this.ColumnHeaderHeight()) / this.GetLineHeight());
		this.firstVisibleLine = (int)Math.Floor(this.VerticalOffset / this.GetLineHeight());
		this.lastVisibleLine = this.firstVisibleLine + this.visibleLineCount;
		// Clamped so that indexing into lines stays in range. With no lines this gives -1, and the
		// draw loop then runs zero times.
		if (this.lastVisibleLine > this.GetLineCount() - 1) {
			this.lastVisibleLine = this.GetLineCount() - 1;
		}

		this.visibleCharCount = (int)Math.Floor(this.ViewportWidth / this.GetCharWidth());
		this.firstVisibleChar = (int)Math.Floor(this.HorizontalOffset / this.GetCharWidth());
		this.lastVisibleChar = this.firstVisibleChar + this.visibleCharCount;
		// With a zero max length this becomes -1.
		if (this.lastVisibleChar > this.GetMaxLineLength() - 1) {
			this.lastVisibleChar = this.GetMaxLineLength() - 1;
		}
	}

	/// <summary>
	/// Paints on-screen what the WPF view is supposed to look like.
	/// </summary>
	protected override void OnRender(DrawingContext dc) {
		// Clear the background
		dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, ViewportWidth, ViewportHeight));
		#region If there's a message, display that

		if (IsMessageVisible()) {
			var formattedText = WpfUtil.FormatText(message, GetFontFamily(), GetFontSize(), false, false, (ViewportWidth - 20), ViewportHeight, TextAlignment.Center, Brushes.Black, true);
			dc.DrawText(formattedText, new System.Windows.Point(10, 0));
			return;
		}
		#endregion

		// Checked after the message branch, so a message shows even when there is no text.
		if (CollectionUtil.IsListNullOrEmpty(lines)) {
			return;
		}

		#region Calculate the main pieces of our regions to paint later

		double y = ColumnHeaderHeight();
		double y1 = y;
		#endregion
		#region Draw the border/line above the column headers

		DrawLineAboveColumnHeaders(dc, y);
		#endregion
		#region Draw the visible lines of text

		DrawLabelsOfColumnHeader(dc, y1);
		#endregion
		#region Draw the columns and their bounding boxes

		// Hit boxes are rebuilt on every render, so header hit testing only matches what was last
		// painted.
		headerHitBoxes.Clear();

		DrawColumnHeaders(dc, ref y, ref y1);
		#endregion
	}

	/// <summary>
	/// (Re)Draws the border/line just above the column headers.
	/// </summary>
	private void DrawLineAboveColumnHeaders(DrawingContext dc, double y) {
		var p0 = new System.Windows.Point(0, y);
		var p1 = new System.Windows.Point(ViewportWidth, y);
		dc.DrawLine(headerLinePen, p0, p1);
	}
	/// <summary>
	/// (Re)Paints the visible part of the visible lines of text.
	/// </summary>
	private void DrawLabelsOfColumnHeader(DrawingContext dc, double y1) {
		for (int i = firstVisibleLine; i <= lastVisibleLine; i++) {
			var formattedText = lines[i];
			int startRun = firstVisibleChar;
			// Draws only the slice starting at the first visible character. When the line is
			// shorter than the horizontal scroll, runLength is zero or negative and the row is
			// skipped, but y1 still advances so rows stay aligned.
			int runLength = startRun + visibleCharCount < formattedText.Length ? visibleCharCount : formattedText.Length - startRun;
			if (runLength > 0) {
				formattedText = formattedText.Substring(startRun, runLength);

				FormattedText text = WpfUtil.FormatText(formattedText, GetFontFamily(), GetFontSize(), false, false, ViewportWidth, ViewportHeight, TextAlignment.Left, Brushes.Black, true);
				dc.DrawText(text, new System.Windows.Point(0, y1));
			}
			y1 = y1 + GetLineHeight();
		}
	}

	/// <summary>
	/// (Re)Draws the columns themselves. That includes the column widths and their bounding boxes.
	/// </summary>
	private void DrawColumnHeaders(DrawingContext dc, ref double y, ref double y1) {
		if (CollectionUtil.IsListNullOrEmpty(Columns)) {
			return;
		}

		#region Calculate the X coordinate for each column

		int runningX = 0;

		List<int> _allColumnIndexes = new List<int>();
		List<int> _allColumnIndexesExceptSelected = new List<int>();

		for (int i = 0; i <= Columns.Count - 1; i++) {
			runningX += Columns[i].Width;
			// Holds the cumulative right edge of each column in characters, indexed by column. For
			// widths 5, 3 and 4 this gives 5, 8 and 12.
			_allColumnIndexes.Add(runningX);

			if (i != GetSelectedColumn()) {
				_allColumnIndexesExceptSelected.Add(i);
			}
		}

		// The selected column is moved to the end of the draw order so its marker and line paint
		// on top of overlapping ones.
		if (GetSelectedColumn() != -1) {
			_allColumnIndexesExceptSelected.Add(GetSelectedColumn());
		}
		#endregion
		#region Draw each column's contents and bounding box

		for (int i = 0; i <= _allColumnIndexesExceptSelected.Count - 1; i++) {
			int columnIndex = _allColumnIndexesExceptSelected[i];
			FixedWidthColumn column = Columns[columnIndex];
			double x = (_allColumnIndexes[columnIndex] - firstVisibleChar) * GetCharWidth();

			#region Build the string describing the column's aspects

			// Only boundaries inside the viewport are drawn and made hit-testable, so an
			// off-screen column cannot be selected from the header.
			if (NumberUtil.IsBetween(x, 0, ViewportWidth, true, true)) {
				SolidColorBrush brushToUse = (columnIndex == GetSelectedColumn() ? selectedColumnBrush : columnBrush);
				Pen penToUseX = (columnIndex == GetSelectedColumn() ? selectedColumnBorderPen : columnBorderPen);
				Pen penToUseY = (columnIndex == GetSelectedColumn() ? selectedColumnLinePen : columnLinePen);
				#endregion
				#region Draw the column itself and its text properties

				var coordinates = WpfUtil.FormatText($"{column.Width}", GetFontFamily(), 11, false, brushToUse);
				Geometry geom = this.markerGeometry.Value.Clone();
				// The triangle sits just above the header line, and the width label box is stacked
				// above the triangle.
				double ty = y - geom.Bounds.Height;
				double tx = x - (geom.Bounds.Width / 2);
				geom.Transform = new TranslateTransform(tx, ty);
				dc.DrawGeometry(brushToUse, null, geom);
				#endregion
				#region Determine the bounding box of the drawing of the column

				Rect coordinateBoundingBox = WpfHelpers.SnapRectToPixels(
					new Rect(x - (coordinates.Width / 2) - 2, ty - coordinates.Height, coordinates.Width + 4, coordinates.Height));
				headerHitBoxes.Add(new Tuple<Rect, Geometry, int>(coordinateBoundingBox, geom, columnIndex));
				#endregion
				#region Actually draw the columns

				dc.DrawRectangle(Brushes.White, penToUseX, coordinateBoundingBox);
				dc.DrawText(coordinates, new System.Windows.Point(x - (coordinates.Width / 2), ty - coordinates.Height));
				dc.DrawLine(penToUseY, new System.Windows.Point(x, y), new System.Windows.Point(x, ViewportHeight + 1));
				#endregion
			}
		}
		#endregion
	}

	/// <summary>
	/// Displays a message instead of the text content.
	/// </summary>
	public void ShowMessage(string errorStatement) {
		#region Handle where there is a message -- don't over-analyze/complicate it

		this.SetMessageVisible(true);
		this.message = errorStatement;
		// Clearing the extent stops any scrolling while the message is shown. Selection is reset
		// without raising the change event.
		this.extent = new System.Windows.Size(0, 0);

		InvalidateVisual();
		this.selectedColumn = -1;
		#endregion
	}
	/// <summary>
	/// Registers the current content of the control to be displayed, so the control
	/// itself can parse it and give us back the widths of its individual contents.
	/// </summary>
	public void SetText(string textToDisplay) {
		this.SetMessageVisible(false);

		if (textToDisplay != null) {
			// Splits on both CRLF and LF and keeps only the first 100 lines. A trailing newline
			// yields a final empty line.
			this.lines = textToDisplay.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None)
				.Take(100)
				.ToArray();
		}
		else {
			this.lines = Array.Empty<string>();
		}

		this.SetMaxLineLength(this.lines.Length == 0 ? 0 : this.lines.Max(d => d.Length));
		OnInvalidate();
		InvalidateVisual();
	}

	public void ClearText() {
		this.SetMessageVisible(false);

		this.message = String.Empty;
		this.lines = Array.Empty<string>();
		this.SetMaxLineLength(0);
		selectedColumn = -1;

		OnInvalidate();
		this.Refresh();
	}

	/// <summary>
	/// Recalculates the layout and repaints the control.
	/// </summary>
	public void Refresh() {
		OnInvalidate();

		// Causes layout to be re-calculated whenever the size of the items changes
		this.ScrollOwner.InvalidateScrollInfo();
		InvalidateVisual();
	}

	/// <summary>
	/// Gets the number of lines currently displayed.
	/// </summary>
	public int GetLineCount() {
		if (lines != null) {
			return lines.Length;
		}
		return 0;
	}

	/// <summary>
	/// Gets the maximum width of all lines currently displayed in the control.
	/// </summary>
	public int GetMaxLineLength() {
		return this.maxLineLength;
	}

	/// <summary>
	/// Sets the maximum width of all lines currently displayed in the control.
	/// </summary>
	private void SetMaxLineLength(int value) {
		this.maxLineLength = value;
	}

	#endregion
	#region "Inherited" Events

	/// <summary>
	/// Overridden to allow measuring how much space this panel wants.
	/// This method should be overriden to measure the size needed to express all of the
	/// canvas. We need to update the scroll area to make the proper size.
	/// </summary>
	protected override System.Windows.Size MeasureOverride(System.Windows.Size size) {
		// Calculate the extents
		this.viewport = size;
		ComputeExtent();

		// Validate our offsets
		#region Horizontal offset

		double horizontalOffset = this.ScrollOwner.ViewportWidth;

		if (horizontalOffset >= this.extent.Width) {
			SetHorizontalOffset(0);
		}
		else if (this.offset.X + horizontalOffset >= this.extent.Width) {
			SetHorizontalOffset(this.extent.Width - horizontalOffset);
		}
		#endregion
		#region Vertical offset

		double verticalOffset = this.ScrollOwner.ViewportHeight;

		if (verticalOffset >= this.extent.Height) {
			SetVerticalOffset(0);
		}
		else if (this.offset.Y + verticalOffset >= this.extent.Height) {
			SetVerticalOffset(this.extent.Height - verticalOffset);
		}
		#endregion
		// Update what we should be showing
		ComputeOffset();
		return base.MeasureOverride(size);
	}

	/// <summary>
	/// Overridden to allow us to react to when the size of the canvas changes. This updates the scrollable area.
	/// </summary>
	protected override System.Windows.Size ArrangeOverride(System.Windows.Size arrangeSize) {
		OnInvalidate();
		this.ScrollOwner.InvalidateScrollInfo();
		return base.ArrangeOverride(arrangeSize);
	}

	#endregion

	#region IScrollInfo

	/// <summary>
	/// Set the amount that is being scrolled.
	/// </summary>
	/// <param name="offset">The new scroll amount.</param>
	public void SetHorizontalOffset(double offset) {
		this.ScrollToClamped(offset, this.offset.Y);
	}

	/// <summary>
	/// Set the amount that is being scrolled.
	/// </summary>
	/// <param name="offset">The new scroll amount.</param>
	public void SetVerticalOffset(double offset) {
		this.ScrollToClamped(this.offset.X, offset);
	}

	/// <summary>
	/// Tells the underlying scroller that does not have to do any additional instructions due to this change.
	/// </summary>
	public Rect MakeVisible(Visual visual, Rect rectangle) {
		return rectangle;
	}

	/// <summary>
	/// Gets a value indicating if the ability to scroll vertically is enabled.
	/// </summary>
	public bool CanVerticallyScroll {
		get { return this.canVerticallyScroll; }
		set { this.canVerticallyScroll = value; }
	}

	/// <summary>
	/// Gets a value indicating if the ability to scroll horizontally is enabled.
	/// </summary>
	public bool CanHorizontallyScroll {
		get { return this.canHorizontallyScroll; }
		set { this.canHorizontallyScroll = value; }
	}

	/// <summary>
	/// Gets the width, in pixels, of the scrolling.
	/// </summary>
	public double ExtentWidth {
		get { return this.extent.Width; }
	}

	/// <summary>
	/// Gets the height, in pixels, of the scrolling.
	/// </summary>
	public double ExtentHeight {
		get { return this.extent.Height; }
	}

	/// <summary>
	/// Gets the width, in pixels, of the visible area being scrolled.
	/// </summary>
	public double ViewportWidth {
		get { return this.viewport.Width; }
	}

	/// <summary>
	/// Gets the height, in pixels, of the visible area being scrolled.
	/// </summary>
	public double ViewportHeight {
		get { return this.viewport.Height; }
	}

	/// <summary>
	/// Gets the width, in pixels, into the scroll area that is currently visible.
	/// </summary>
	public double HorizontalOffset {
		get { return offset.X; }
	}

	/// <summary>
	/// Gets the height, in pixels, into the scroll area that is currently visible.
	/// </summary>
	public double VerticalOffset {
		get { return offset.Y; }
	}

	/// <summary>
	/// Gets or sets the owning scrollviewer element.
	/// </summary>
	public ScrollViewer ScrollOwner {
		get {
			return this.scrollOwner;
		}
		set {
			this.scrollOwner = value;
		}
	}

	/// <summary>
	/// Scroll down by one logical unit.
	/// </summary>
	public void LineDown() {
		SetVerticalOffset(VerticalOffset + GetLineHeight());
	}

	/// <summary>
	/// Scroll left by one logical unit.
	/// </summary>
	public void LineLeft() {
		// Horizontal steps are fixed pixel amounts, 10 for a line and 30 for the wheel, and do not
		// follow the character width.
		SetHorizontalOffset(HorizontalOffset - 10);
	}

	/// <summary>
	/// Scroll right by one logical unit.
	/// </summary>
	public void LineRight() {
		SetHorizontalOffset(HorizontalOffset + 10);
	}

	/// <summary>
	/// Scroll up by one logical unit.
	/// </summary>
	public void LineUp() {
		SetVerticalOffset(VerticalOffset - GetLineHeight());
	}

	/// <summary>
	/// Scroll down by six logical units.
	/// </summary>
	public void MouseWheelDown() {
		SetVerticalOffset(VerticalOffset + GetLineHeight() * 6);
	}

	/// <summary>
	/// Scroll left by three logical unit.
	/// </summary>
	public void MouseWheelLeft() {
		SetHorizontalOffset(HorizontalOffset - 30);
	}

	/// <summary>
	/// Scroll right by three logical unit.
	/// </summary>
	public void MouseWheelRight() {
		SetHorizontalOffset(HorizontalOffset + 30);
	}

	/// <summary>
	/// Scroll up by six logical units.
	/// </summary>
	public void MouseWheelUp() {
		SetVerticalOffset(VerticalOffset - GetLineHeight() * 6);
	}

	/// <summary>
	/// Scroll down by one page.
	/// </summary>
	public void PageDown() {
		SetVerticalOffset(VerticalOffset + ViewportHeight);
	}

	/// <summary>
	/// Scroll left by one page.
	/// </summary>
	public void PageLeft() {
		SetHorizontalOffset(HorizontalOffset - ViewportWidth);
	}

	/// <summary>
	/// Scroll right by one page.
	/// </summary>
	public void PageRight() {
		SetHorizontalOffset(HorizontalOffset + ViewportWidth);
	}

	/// <summary>
	/// Scroll up by one page.
	/// </summary>
	public void PageUp() {
		SetVerticalOffset(VerticalOffset - ViewportHeight);
	}

	#endregion
	#region Column Management

	/// <summary>
	/// Gets a value indicating if a column can be added.
	/// </summary>
	public bool CanAddColumn() {
		return Columns != null && !IsMessageVisible();
	}

	/// <summary>
	/// Gets a value indicating if there's columns to use.
	/// </summary>
	public bool CanClearColumns() {
		return !CollectionUtil.IsListNullOrEmpty(Columns) && !IsMessageVisible();
	}

	/// <summary>
	/// Gets a value indicating if there's a column already selected.
	/// </summary>
	public bool CanRemoveColumn() {
		return Columns != null && GetSelectedColumn() > -1 && !IsMessageVisible();
	}

	/// <summary>
	/// Adds a column to the set of columns running down the control.
	/// </summary>
	public void AddColumn() {
		if (!CanAddColumn()) {
			return;
		}

		// The selection index is set before the add, so the change event fires while that index
		// does not exist yet.
		SetSelectedColumn(Columns.Count);
		Columns.Add(new FixedWidthColumn());
	}

	/// <summary>
	/// Removes a column from the set of columns running down the control.
	/// </summary>
	public void RemoveSelectedColumn() {
		if (!CanRemoveColumn()) {
			return;
		}

		int selectedColumn = GetSelectedColumn();

		// Removing a column gives its width to the next column so that the later boundaries keep
		// their positions. Removing the last column simply shortens the total.
		if (selectedColumn < (Columns.Count - 1)) {
			Columns[selectedColumn + 1].Width += Columns[selectedColumn].Width;
		}

		// The selection is cleared before the removal so that no handler sees an index past the
		// end.
		SetSelectedColumn(-1);
		Columns.RemoveAt(selectedColumn);
	}

	/// <summary>
	/// Removes all columns from the current set of columns.
	/// </summary>
	public void ClearColumns() {
		if (!CanClearColumns()) {
			return;
		}

		SetSelectedColumn(-1);
		Columns.Clear();
	}

	/// <summary>
	/// Tells our object that someone started to drag a column.
	/// </summary>
	private void InitializeColumnDrag(int columnIndex, double x) {
		dragColumnIndex = columnIndex;
		dragStartX = x;
		// Drag resizing works from the width at mouse-down plus the pixel delta, not from small
		// steps, so rounding does not build up while dragging.
		dragStartWidth = Columns[dragColumnIndex].Width;
		CaptureMouse();
	}

	/// <summary>
	/// Introduces a newly added column, with association to its exact location.
	/// </summary>
	private void InitializeNewColumn(double x, double y) {
		var newColumnIndex = IndexIfColumnCanBeAdded(x, y, out int newColumnWidth);
		if (newColumnIndex != null && newColumnWidth > 0) {
			SetSelectedColumn(newColumnIndex.Value + 1);

			// A new column past the current end is appended. Otherwise it is inserted, and the
			// next column gives up the same width so the boundaries after it stay where they were.
			if (GetSelectedColumn() > Columns.Count - 1) {
				Columns.Add(new FixedWidthColumn() { Width = newColumnWidth });
			}
			else {
				Columns.Insert(newColumnIndex.Value + 1, new FixedWidthColumn() { Width = newColumnWidth });
			}

			if (GetSelectedColumn() < (Columns.Count - 1)) {
				Columns[GetSelectedColumn() + 1].Width -= newColumnWidth;
			}
		}
	}

	#endregion

	protected override void OnMouseDown(MouseButtonEventArgs e) {
		if (IsMessageVisible()) {
			return;
		}

		if (e.ChangedButton != MouseButton.Left) {
			return;
		}

		Focus();

		var point = e.GetPosition(this);

		// If it was in the header row somewhere, it might be on a column...
		if (point.Y <= ColumnHeaderHeight()) {
			int columnIndex = HitTestHeader(point);

			if (columnIndex != -1) {
				SetSelectedColumn(columnIndex);
				InitializeColumnDrag(GetSelectedColumn(), point.X);
			}
		}
		else {
			// ...or else it might be on a column boundary, or start a new column
			int columnIndex = HitTestColumn(point.X + HorizontalOffset, point.Y, 2);

			if (columnIndex > -1) {
				SetSelectedColumn(columnIndex);
				InitializeColumnDrag(GetSelectedColumn(), point.X);
			}
			else {
				InitializeNewColumn(point.X, point.Y);
			}
		}

		Refresh();
	}

	protected override void OnMouseMove(MouseEventArgs e) {
		if (IsMessageVisible()) {
			return;
		}

		var point = e.GetPosition(this);

		if (dragColumnIndex == -1) {
			int isNearColumnEdgeIfNotColumnDead = HitTestColumn(point.X + HorizontalOffset, point.Y, 2);

			if (isNearColumnEdgeIfNotColumnDead == -1) {
				isNearColumnEdgeIfNotColumnDead = HitTestHeader(point);
			}

			Cursor = (isNearColumnEdgeIfNotColumnDead > -1) ? Cursors.SizeWE : Cursors.Arrow;
		}
		else {
			double difference = point.X - dragStartX;
			// Truncates toward zero to whole characters and never goes below 1. For example, a
			// drag of 20px with 8px characters adds 2.
			int width = dragStartWidth + (int)(difference / GetCharWidth());

			if (width < 1) {
				width = 1;
			}

			// Width is assigned only when it changes, so the collection is not touched on every
			// mouse move.
			if (Columns[dragColumnIndex].Width != width) {
				Columns[dragColumnIndex].Width = width;
			}

			OnInvalidate();
		}

		base.OnMouseMove(e);
	}
	protected override void OnMouseUp(MouseButtonEventArgs e) {
		if (IsMessageVisible()) {
			return;
		}

		// Capture is released on any button, but drag state is reset only on left-button up.
		ReleaseMouseCapture();

		if ((e.ChangedButton == MouseButton.Left) && (dragColumnIndex > -1)) {
			dragColumnIndex = -1;
			dragStartX = 0;
			dragStartWidth = 0;
		}

		base.OnMouseUp(e);
	}

	/// <summary>
	/// Gives back the index of the column whose right boundary lies within the margin of the given position.
	/// </summary>
	public int HitTestColumn(double x, double y, int margin) {
		int val = -1;

		if ((x < 0) || (y < 0) || (Columns == null)) {
			return val;
		}

		double w = 0;

		for (int i = 0; i <= Columns.Count - 1; i++) {
			w += (Columns[i].Width * GetCharWidth());

			// Matches within the margin in pixels on either side of each cumulative boundary, and
			// the first match wins when boundaries sit close together.
			if (NumberUtil.IsBetween(x, w - margin, w + margin, true, true)) {
				val = i;
				break;
			}
		}

		return val;
	}

	/// <summary>
	/// Gives back the index of a column header if a point is contained within its bounding rect.
	/// </summary>
	public int HitTestHeader(System.Windows.Point point) {
		var verification = headerHitBoxes.FirstOrDefault(d => d.Item1.Contains(point) ||
			d.Item2.FillContains(point));

		if (verification != null) {
			return verification.Item3;
		}

		return -1;
	}

	/// <summary>
	/// Gives back the index of a newly added column, that is a column that hasn't been added yet.
	/// </summary>
	private int? IndexIfColumnCanBeAdded(double x, double y, out int width) {
		width = 0;

		if (y < ColumnHeaderHeight()) {
			return null;
		}

		// Snaps the click to the nearest character boundary.
		int pixelPos = (int)Math.Round((x + HorizontalOffset) / GetCharWidth());
		// By default the new column goes after the last one, with width equal to the gap past the
		// current total. A click before the total gives a width of zero or less, which the caller
		// rejects.
		int? val = Columns.Count - 1;
		width = pixelPos - GetTotalColumnWidth();
		int w = 0, o = 0;

		for (int i = 0; i <= Columns.Count - 1; i++) {
			w += Columns[i].Width;

			// A click exactly on an existing boundary adds nothing.
			if (w == pixelPos) {
				val = null;
				break;
			}

			if (w > pixelPos) {
				// The click falls inside column i, so the new column goes at index i and covers
				// the space from the previous boundary to the click. For example, widths 5 and 3
				// with a click at 7 give index 1 and width 2, and the next column shrinks to 1.
				val = i - 1;
				width = pixelPos - o;
				break;
			}

			o = w;
		}

		return val;
	}

	/// <summary>
	/// Calculates the total width of all columns if they were all lined up together.
	/// </summary>
	public int GetTotalColumnWidth() {
		if (CollectionUtil.IsListNullOrEmpty(Columns)) {
			return 0;
		}

		int max = 0;

		for (int i = 0; i <= Columns.Count - 1; i++) {
			max += Columns[i].Width;
		}

		return max;
	}

	private void BuildWidthLines() {
		columnBrush = new SolidColorBrush() {
			Color = new Color() {
				A = 96,
				R = 255,
				G = 0,
				B = 0
			}
		};
		columnBrush.Freeze();

		selectedColumnBrush = new SolidColorBrush() {
			Color = new Color() {
				A = 255,
				R = 255,
				G = 0,
				B = 0
			}
		};
		selectedColumnBrush.Freeze();
		columnBorderPen = new Pen(columnBrush, 1);
		columnBorderPen.Freeze();
		selectedColumnBorderPen = new Pen(selectedColumnBrush, 1);
		selectedColumnBorderPen.Freeze();
		columnLinePen = new Pen(columnBrush, 2);
		columnLinePen.Freeze();
		selectedColumnLinePen = new Pen(selectedColumnBrush, 2);
		selectedColumnLinePen.Freeze();
		headerLinePen = new Pen((Brush)this.FindResource("backgroundGray3Header"), 1);
		headerLinePen.Freeze();
	}

	#region Selected column changed
	public void AddSelectedColumnChangedHandler(EventHandler handler) {
		EventHandler current = selectedColumnChanged;
		EventHandler previous;
		// Lock-free add that retries until no other thread has replaced the delegate in between.
		do {
			previous = current;
			current = Interlocked.CompareExchange(ref selectedColumnChanged, (EventHandler)Delegate.Combine(previous, handler), previous);
		} while (current != previous);
	}

	public void RemoveSelectedColumnChangedHandler(EventHandler handler) {
		EventHandler current = selectedColumnChanged;
		EventHandler previous;
		do {
			previous = current;
			current = Interlocked.CompareExchange(ref selectedColumnChanged, (EventHandler)Delegate.Remove(previous, handler), previous);
		} while (current != previous);
	}

	protected void OnSelectedColumnChanged() {
		selectedColumnChanged?.Invoke(this, EventArgs.Empty);
	}
	#endregion

	#region Events
	void OnLoaded(object sender, RoutedEventArgs e) {
		// OnScrollChange returns a new delegate on every call, so the matching -= in Unloaded
		// removes nothing, and each load adds another handler.
		ScrollOwner.ScrollChanged += OnScrollChange();
	}
	void OnUnloaded(object sender, RoutedEventArgs e) {
		ScrollOwner.ScrollChanged -= OnScrollChange();
	}
	#endregion
}

/*
 * A WPF canvas control that draws a histogram from an array of bins and lets the user drag a lower
 * and an upper handle to pick a value range. SetBins fixes the value span and either resets or
 * clamps the selection. OnRender lays out the regions, then draws the selection shading, bars,
 * bound labels and handles, keeping each handle's label box and marker for hit testing. Mouse
 * handlers use those shapes, capture the mouse and report moves through the selection callback. A
 * debounce timer turns resizes into a step width reported through the step callback.
 */
namespace Views {
    using Morph.FSContracts;
    using Morph.Wpf.Common.Utils;
    using WpfUtil = Morph.CSContracts.Util.WpfUtil;
    using Morph.CSContracts.Util;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// When there is one bin whose lower and upper bounds are equal, the control draws a single
    /// centred bar and ignores dragging.
    /// </summary>
    sealed class HistogramRangeSlider : Canvas {


      /// <summary>
      /// Font family used for every piece of text the control draws; it is resolved from a resource
      /// string at construction.
      /// </summary>
      private string _fontFamily = ResourceStrings.ResolveString(548664302);
      int _fontSize = 11;
      /// <summary>
      /// When true, the area between the handles is shaded; when false, the parts of the histogram
      /// outside the handles are shaded.
      /// </summary>
      bool _isSelectionInside = true;
      ColumnFormat _columnFormat;
      /// <summary>
      /// A multiple of 5 derived from the histogram width by UpdateStepWidth; the step callback
      /// fires only when it changes.
      /// </summary>
      int _stepWidth;
      /// <summary>
      /// The span comes from the bins; the selected values use the same units and may be out of
      /// order while a handle is dragged past the other one, until mouse up.
      /// </summary>
      decimal _minimum, _maximum, _lowerSelected, _upperSelected;
      HistogramBin[] _bins;
      /// <summary>
      /// Recomputed from the current size by UpdateLayoutRects before each render and in
      /// UpdateStepWidth.
      /// </summary>
      Rect _wholeControlRect, _histogramRect, _rangeTextRect, _handleAreaRect;
      /// <summary>
      /// _binWidth is the whole-pixel width given to each bin; _barsWidth is the total bar width
      /// less one pixel and is the length used to map values to x and back.
      /// </summary>
      double _binWidth, _barsWidth;
      bool _isDraggingLower, _isDraggingUpper;
      /// <summary>
      /// The label box and translated marker geometry of each handle from the last range render,
      /// used by the mouse handlers for hit testing.
      /// </summary>
      Tuple<Rect, Geometry> _lowerHandle, _upperHandle;

      /// <summary>
      /// Debounces SizeChanged so the step width is recomputed only once resizing pauses.
      /// </summary>
      readonly DispatcherTimer _resizeTimer;

      /// <summary>
      /// Called after UpdateStepWidth stores a new step width.
      /// </summary>
      Action _stepChanged;

      /// <summary>
      /// Called on every mouse move while a handle is dragged.
      /// </summary>
      Action _selectionChanged;

      #region Tooltip

      HoverPopup _tooltip;
      Grid _tooltipGrid;

      #endregion

      Color _backgroundColor, _textColor, _barColor, _handleColor, _selectionColor, _lineColor;
      Brush _backgroundBrush, _textBrush, _barBrush, _handleBrush, _selectionBrush, _lineBrush;
      /// <summary>
      /// Marker shape for the handles; DrawHandle draws a translated clone of it, so this template
      /// never gets a transform.
      /// </summary>
      readonly Geometry _handleGeometry = Geometry.Parse(ResourceStrings.ResolveString(548628798));

      /// <summary>
      /// True at start and after ClearBins, so the next SetBins selects the whole span; later calls
      /// keep the current selection clamped to the new span.
      /// </summary>
      bool _resetSelection = true;
      /// <summary>
      /// Pens are rebuilt together with their brushes in SetHandleColor and SetLineColor.
      /// </summary>
      Pen _handlePen, _linePen;
      /// <summary>
      /// The colour setters run first so every brush and pen exists before any render.
      /// </summary>
      public HistogramRangeSlider() {

        SetBackgroundColor((Color)FindResource(ResourceStrings.ResolveString(548569340)));
        SetTextColor((Color)FindResource(ResourceStrings.ResolveString(548569312)));
        SetBarColor((Color)ColorConverter.ConvertFromString(ResourceStrings.ResolveString(548427211)));
        SetHandleColor(Colors.Red);
        SetSelectionColor(Colors.WhiteSmoke);
        SetLineColor(Colors.LightGray);


        Focusable = true;
        FocusVisualStyle = null;
        SnapsToDevicePixels = true;
        UseLayoutRounding = true;
        TextOptions.SetTextRenderingMode(this, TextRenderingMode.Auto);
        TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
        TextOptions.SetTextHintingMode(this, TextHintingMode.Fixed);


        // Builds the tooltip grid and popup once for the control's lifetime.
        Initialize();



        Loaded += OnLoaded;
        SizeChanged += OnSizeChanged;

        // A separate timer lets resizing settle before the step width is recomputed.
        _resizeTimer = ControlFactory.CreateTimer(500, true, OnResizeTimerTick);
        // The tick handler stops the timer and computes an initial step width right away.
        OnResizeTimerTick(this, EventArgs.Empty);
      }

      public string GetFontFamily() {
        return _fontFamily;
      }

      public void SetFontFamily(string fontFamily) {
        _fontFamily = fontFamily;
      }

      public int GetFontSize() {
        return _fontSize;
      }

      public void SetFontSize(int fontSize) {
        _fontSize = fontSize;
      }

      public bool GetIsSelectionInside() {
        return _isSelectionInside;
      }

      public void SetIsSelectionInside(bool isSelectionInside) {
        _isSelectionInside = isSelectionInside;
      }

      public ColumnFormat GetColumnFormat() {
        return _columnFormat;
      }

      /// <summary>
      /// The column format controls how every number label and bound text is formatted.
      /// </summary>
      public void SetColumnFormat(ColumnFormat columnFormat) {
        _columnFormat = columnFormat;
      }

      public int GetStepWidth() {
        return _stepWidth;
      }

      /// <summary>
      /// Only stores the value; UpdateStepWidth calls this and then fires the step callback.
      /// </summary>
      public void SetStepWidth(int stepWidth) {
        _stepWidth = stepWidth;
      }

      public Action GetStepChanged() {
        return _stepChanged;
      }

      public void SetStepChanged(Action stepChanged) {
        _stepChanged = stepChanged;
      }

      public Action GetSelectionChanged() {
        return _selectionChanged;
      }

      public void SetSelectionChanged(Action selectionChanged) {
        _selectionChanged = selectionChanged;
      }
      #region Event Handlers

      /// <summary>
      /// Once loaded the control has a size, so the step width is computed at once and any pending
      /// debounce tick is cancelled.
      /// </summary>
      private void OnLoaded(object sender, RoutedEventArgs e) {
        UpdateStepWidth();
        _resizeTimer.Stop();
      }

      private void OnSizeChanged(object sender, SizeChangedEventArgs e) {
        // Restarting the timer delays the step width update until resizing settles.
        _resizeTimer.Stop();
        _resizeTimer.Start();
      }
      /// <summary>
      /// Runs after the size has stayed unchanged for the timer interval.
      /// </summary>
      private void OnResizeTimerTick(object sender, EventArgs e) {
        _resizeTimer.Stop();
        UpdateStepWidth();
      }
      #endregion

      /// <summary>
      /// In design mode, or with no bins, nothing is drawn, not even the background.
      /// </summary>
      protected override void OnRender(DrawingContext context) {
        if (WpfUtil.IsDesignMode()) {
          return;
        }

        if (CollectionUtil.IsListNullOrEmpty(_bins)) {
          return;
        }

        UpdateLayoutRects();
        context.DrawRectangle(_backgroundBrush, null, _wholeControlRect);
        // Line underneath range text
        double lineY = WpfHelpers.OffsetWholeNumber(_rangeTextRect.Top);
        // A light line spans the full control width along the top of the range text strip.
        context.DrawLine(_linePen, new Point(_wholeControlRect.Left, lineY), new Point(_wholeControlRect.Right, lineY));
        if (IsSingleValue()) {
          RenderSingleValue(context);
        } else {
          RenderRange(context);
        }
      }

      private void RenderSingleValue(DrawingContext context) {
        // A single value is drawn as one centred bar a third as wide as the histogram area
        double barWidth = Math.Floor(_histogramRect.Width / 3d);
        // Worked example: a histogram 301 wide gives a bar of floor(100.33) = 100, offset
        // floor(201 / 2) = 100 from the left edge.
        double barLeft = _histogramRect.Left + Math.Floor((_histogramRect.Width - barWidth) / 2d);
        Rect barRect = new Rect(barLeft, _histogramRect.Top, barWidth, _histogramRect.Height);
        context.DrawRectangle(_barBrush, null, barRect);
        // The label is the bin's lower bound, centred under the bar in the text strip.
        FormattedText text = WpfUtil.FormatText(ContractsUtil.FormatNumber(_bins[0].Lower, GetColumnFormat()), GetFontFamily(), GetFontSize(), false, _textBrush);
        context.DrawText(text, new Point(_rangeTextRect.Left + ((_rangeTextRect.Width - text.Width) / 2d), _rangeTextRect.Top));
      }

      private void RenderRange(DrawingContext context) {
        // Local copies are put in order so the shading and handles draw correctly while a drag has
        // crossed the handles, without touching the stored fields.
        decimal lower = _lowerSelected, upper = _upperSelected;
        if (lower > upper) {
          HelperUtil.Swap(ref lower, ref upper);
        }
        // Example: span 0 to 100, left 10, bars width 299; value 50 maps to 10 + 299 * 0.5 =
        // 159.5, truncated to 159.
        int lowerX = (int)ValueToCoordinate(lower, _minimum, _maximum, _histogramRect.Left, _barsWidth), upperX = (int)ValueToCoordinate(upper, _minimum, _maximum, _histogramRect.Left, _barsWidth);
        Rect insideRect, leftRect, rightRect;
        if (GetIsSelectionInside()) {
          // The inside mode tests the stored fields, so an empty selection draws no shading.
          if (_lowerSelected != _upperSelected) {
            insideRect = new Rect(lowerX, _histogramRect.Top, upperX - lowerX, _histogramRect.Height);
            insideRect = WpfHelpers.SnapRectToPixels(insideRect);
            context.DrawRectangle(_selectionBrush, null, insideRect);
          }
        } else {
          // The left strip is drawn only when the lower value sits above the minimum, and the
          // right strip only when the upper value sits below the maximum.
          if (_lowerSelected > _minimum) {
            leftRect = new Rect(_histogramRect.Left, _histogramRect.Top, lowerX - _histogramRect.Left, _histogramRect.Height);
            leftRect = WpfHelpers.SnapRectToPixels(leftRect);
            context.DrawRectangle(_selectionBrush, null, leftRect);
          }
          if (_upperSelected < _maximum) {
            rightRect = new Rect(upperX, _histogramRect.Top, _histogramRect.Right - upperX, _histogramRect.Height);
            rightRect = WpfHelpers.SnapRectToPixels(rightRect);
            context.DrawRectangle(_selectionBrush, null, rightRect);
          }
        }
        #region Generate histogram bars
        // Bar heights are scaled so the tallest bin fills the histogram height; baseY is the y
        // coordinate of a zero count.
        decimal minCount = Decimal.Zero, maxCount = _bins.Max(bin => bin.Count);
        int baseY = (int)ChartHelpers.InterpolateCoordinate(minCount, minCount, maxCount, _histogramRect.Top, _histogramRect.Height);
        for (int i = 0; i <= _bins.Length - 1; i++) {
          decimal count = _bins[i].Count;
          // Zero-count bins draw nothing but still take their slot, so later bars keep their x
          // positions.
          if (count == Decimal.Zero) {
            continue;
          }
          double barLeft = _histogramRect.Left + (i * _binWidth);
          double barTop = (int)ChartHelpers.InterpolateCoordinate(count, minCount, maxCount, _histogramRect.Top, _histogramRect.Height);
          // Bar i starts at i * _binWidth from the left and is one pixel narrower than its slot,
          // leaving a gap between bars.
          Rect barRect = new Rect(barLeft, barTop, _binWidth - 1d, baseY - barTop);
          context.DrawRectangle(_barBrush, null, barRect);
        }
        #endregion
        #region Draw histogram bounds
        // The minimum is drawn flush left and the maximum flush right in the text strip.
        string minimumText = ContractsUtil.FormatNumber(_minimum, GetColumnFormat()), maximumText = ContractsUtil.FormatNumber(_maximum, GetColumnFormat());
        FormattedText text = WpfUtil.FormatText(minimumText, GetFontFamily(), GetFontSize(), false, _textBrush);
        context.DrawText(text, new Point(_rangeTextRect.Left, _rangeTextRect.Top));
        text = WpfUtil.FormatText(maximumText, GetFontFamily(), GetFontSize(), false, _textBrush);
        context.DrawText(text, new Point(_rangeTextRect.Right - text.Width, _rangeTextRect.Top));
        #endregion

        #region Draw min/max lines
        // The handle being dragged is drawn last so it ends up on top; otherwise the lower handle
        // is drawn first.
        if (_isDraggingLower) {
          _upperHandle = DrawHandle(context, upperX, upper, _isDraggingUpper || !IsDragging());
          _lowerHandle = DrawHandle(context, lowerX, lower, _isDraggingLower || !IsDragging());
        } else {
          _lowerHandle = DrawHandle(context, lowerX, lower, _isDraggingLower || !IsDragging());
          _upperHandle = DrawHandle(context, upperX, upper, _isDraggingUpper || !IsDragging());
        }
        #endregion
      }

      /// <summary>
      /// Draws a marker at the bottom of the top handle area, a vertical line across the histogram
      /// and a boxed value label above the marker, and returns the box and the marker for hit
      /// testing.
      /// </summary>
      private Tuple<Rect, Geometry> DrawHandle(DrawingContext context, double x, decimal value, bool isActive) {
        x = WpfHelpers.OffsetWholeNumber(x);
        // The clone gets its own translation, leaving the template untouched.
        Geometry marker = _handleGeometry.Clone();
        double bottom = _handleAreaRect.Bottom, labelWidth, labelLeft;
        Rect markerBounds = marker.Bounds, labelRect;
        // The marker's bottom is aligned with the bottom of the handle area, 20 pixels from the
        // top.
        double markerTop = bottom - markerBounds.Height, markerLeft;
        markerBounds = marker.Bounds;
        markerLeft = x - markerBounds.Width / 2d;
        marker.Transform = new TranslateTransform(markerLeft, markerTop);
        context.DrawGeometry(_handleBrush, null, marker);
        context.DrawLine(_handlePen, new Point(x, _histogramRect.Top), new Point(x, _histogramRect.Bottom));
        FormattedText label = WpfUtil.FormatText(ContractsUtil.FormatNumber(value, GetColumnFormat()), GetFontFamily(), GetFontSize(), false, _handleBrush);
        // The box has 4 pixels of padding and is never narrower than the marker.
        labelWidth = label.Width + 4d;
        if (labelWidth < marker.Bounds.Width) {
          labelWidth = marker.Bounds.Width;
        }
        double labelHeight = label.Height + 4d;
        labelLeft = x - (labelWidth / 2d);
        double labelTop = markerTop - labelHeight;
        // The box is kept inside the handle area; for example x = 12 with a box 40 wide gives a
        // left of -8, which is moved to 0.
        if (labelLeft < _handleAreaRect.Left) {
          labelLeft = _handleAreaRect.Left;
        }
        if (labelLeft > _handleAreaRect.Right - labelWidth) {
          labelLeft = _handleAreaRect.Right - labelWidth;
        }
        labelRect = new Rect(labelLeft, labelTop, labelWidth, labelHeight);
        labelRect = WpfHelpers.SnapRectToPixels(labelRect);
        context.DrawRectangle(Brushes.White, _handlePen, labelRect);
        // The text is centred horizontally in the box and placed 2 pixels below its top edge.
        context.DrawText(label, new Point(labelLeft + ((labelWidth - label.Width) / 2), labelTop + 2));
        return Tuple.Create(labelRect, marker);
      }

      protected override void OnMouseDown(MouseButtonEventArgs e) {
        if (IsSingleValue() || CollectionUtil.IsListNullOrEmpty(_bins)) {
          return;
        }

        if (e.ChangedButton != MouseButton.Left) {
          return;
        }
        Point position = e.GetPosition(this);
        // The tolerance is five pixels' worth of value; with span 0 to 100 over 299 pixels it is
        // about 0.33 * 5, roughly 1.67.
        decimal value = CoordinateToValue(position.X, _histogramRect.Left, _barsWidth, _minimum, _maximum), tolerance = ValuePerPixel(_minimum, _maximum, _barsWidth) * 5;
        _isDraggingLower = false;
        _isDraggingUpper = false;
        // The lower handle is tested first, so when both handles overlap the lower one is grabbed.
        if (NumberUtil.IsBetween(value, _lowerSelected - tolerance, _lowerSelected + tolerance)) {
          _isDraggingLower = true;
        } else if (NumberUtil.IsBetween(value, _upperSelected - tolerance, _upperSelected + tolerance)) {
          _isDraggingUpper = true;
        }
        // If the pointer is not near a handle line, a click on a handle's label box or marker
        // still grabs that handle.
        if (!IsDragging()) {
          _isDraggingLower = _lowerHandle.Item1.Contains(position) || _lowerHandle.Item2.FillContains(position);
          if (!_isDraggingLower) {
            _isDraggingUpper = _upperHandle.Item1.Contains(position) || _upperHandle.Item2.FillContains(position);
          }
        }
        if (_isDraggingLower || _isDraggingUpper) {
          // Capturing the mouse keeps move and up events coming while the pointer leaves the
          // control.
          CaptureMouse();
          InvalidateVisual();
        }
        base.OnMouseDown(e);
      }

      protected override void OnMouseMove(MouseEventArgs e) {
        Point position = e.GetPosition(this);
        // With no drag in progress, the cursor reflects the same hit test used on mouse down and
        // the tooltip follows the pointer.
        if (!_isDraggingLower && !_isDraggingUpper) {
          if (!IsSingleValue() && !CollectionUtil.IsListNullOrEmpty(_bins)) {
            decimal value = CoordinateToValue(position.X, _histogramRect.Left, _barsWidth, _minimum, _maximum), tolerance = ValuePerPixel(_minimum, _maximum, _barsWidth) * 5;
            if (NumberUtil.IsBetween(value, _lowerSelected - tolerance, _lowerSelected + tolerance) || NumberUtil.IsBetween(value, _upperSelected - tolerance, _upperSelected + tolerance) || _lowerHandle.Item1.Contains(position) ||
                 _lowerHandle.Item2.FillContains(position) || _upperHandle.Item1.Contains(position) || _upperHandle.Item2.FillContains(position)) {
              Cursor = Cursors.SizeWE;
            } else {
              Cursor = Cursors.Arrow;
            }
          }
          UpdateTooltip(position);
        } else {
          // A move without the left button held changes nothing, even though the drag flags are
          // still set.
          if (e.LeftButton != MouseButtonState.Pressed) {
            return;
          }
          if (_isDraggingLower) {
            _lowerSelected = CoordinateToValue(position.X, _histogramRect.Left, _barsWidth, _minimum, _maximum);
          } else if (_isDraggingUpper) {
            _upperSelected = CoordinateToValue(position.X, _histogramRect.Left, _barsWidth, _minimum, _maximum);
          }
          // The pointer value is not clamped by CoordinateToValue, so both ends are clamped here;
          // the handles may still cross, and mouse up puts them back in order.
          NumberUtil.MakeBetween(ref _lowerSelected, _minimum, _maximum);
          NumberUtil.MakeBetween(ref _upperSelected, _minimum, _maximum);
          InvalidateVisual();
          // Tell our host that we changed.
          GetSelectionChanged()?.Invoke();
        }
        base.OnMouseMove(e);
      }

      /// <summary>
      /// Ends any drag, restores lower &lt;= upper in the stored fields and releases the capture.
      /// </summary>
      protected override void OnMouseUp(MouseButtonEventArgs e) {
        if (IsSingleValue()) {
          return;
        }

        _isDraggingLower = false;
        _isDraggingUpper = false;
        if (_lowerSelected > _upperSelected) {
          HelperUtil.Swap(ref _lowerSelected, ref _upperSelected);
        }
        ReleaseMouseCapture();
        Cursor = Cursors.Arrow;
        base.OnMouseUp(e);
      }

      /// <summary>
      /// Example: a control 300 wide gives a histogram 280 wide, floor(280 / 25) = 11 bars, and 5 *
      /// (11 / 5) = 5 * 2 = 10 using integer division.
      /// </summary>
      public void UpdateStepWidth() {
        UpdateLayoutRects();
        if (IsSingleValue()) {
          return;
        }
        int barCount = (int)Math.Floor(_histogramRect.Width / 25d);
        int stepWidth = 5 * (barCount / 5);
        if (stepWidth != GetStepWidth()) {
          SetStepWidth(stepWidth);
          GetStepChanged()?.Invoke();
        }
      }

      public void SetBins(HistogramBin[] bins) {
        // An empty or null array clears the control rather than keeping stale bins.
        if (CollectionUtil.IsListNullOrEmpty(bins)) {
          ClearBins();
          return;
        }
        // The span runs from the smallest lower bound to the largest upper bound across all bins.
        _minimum = bins.Min(bin => bin.Lower);
        _maximum = bins.Max(bin => bin.Upper);
        if (_resetSelection) {
          _lowerSelected = _minimum;
          _upperSelected = _maximum;
        } else {
          NumberUtil.MakeBetween(ref _lowerSelected, _minimum, _maximum);
          NumberUtil.MakeBetween(ref _upperSelected, _minimum, _maximum);
        }
        _bins = bins;
        InvalidateVisual();
        _resetSelection = false;
      }

      /// <summary>
      /// Zeroes the span and selection and drops the bins, so the next render draws nothing.
      /// </summary>
      public void ClearBins() {
        _minimum = Decimal.Zero;
        _maximum = Decimal.Zero;
        _lowerSelected = Decimal.Zero;
        _upperSelected = Decimal.Zero;
        _bins = null;
        InvalidateVisual();
        _resetSelection = true;
      }

      #region Private/helper methods

      /// <summary>
      ///   One time heavyweight initialization.
      /// </summary>
      void Initialize() {
        #region Tooltip
        // Create the Grid that lives in the tooltip
        _tooltipGrid = new Grid {
          ColumnDefinitions =
              {
                  new ColumnDefinition {
                      // The first column sizes to the labels; the second takes the remaining
                      // width, up to 500.
                      Width = GridLength.Auto
                  },
                  new ColumnDefinition {
                      Width = new GridLength(1d, GridUnitType.Star),
                      MaxWidth = 500d
                  }
              }
        };
        // Create the tooltip, owned by this control, which takes the Grid we created above as its child.
        _tooltip = new HoverPopup(this, _tooltipGrid);

        #endregion
      }

      /// <summary>
      /// An empty list means the pointer is over no bar, which makes UpdateTooltip hide the popup.
      /// </summary>
      List<Tuple<string, string>> GetTooltipRows(Point position) {
        // The label/value pairs shown in the tooltip
        var rows = new List<Tuple<string, string>>();
        if (IsSingleValue()) {
          // For a single value, rows appear only while the pointer is over the centred bar,
          // showing its upper bound and count.
          if (IsOverSingleValueBar(position.X)) {
            rows.Add(new Tuple<string, string>(ResourceStrings.ResolveString(548617303), _bins[0].Upper.ToString()));
            rows.Add(new Tuple<string, string>(ResourceStrings.ResolveString(548628981), _bins[0].Count.ToString(ResourceStrings.ResolveString(548645810))));
          }
        } else if (!CollectionUtil.IsListNullOrEmpty(_bins)) {
          // Get our X value into bin space.
          int binIndex = ChartHelpers.CoordinateToIndex(position.X, 0, _histogramRect.Left, _binWidth, _bins.Length);
          if (NumberUtil.IsBetween(binIndex, 0, _bins.Length - 1)) {
            // Get our picked Y value in bin counts
            decimal minCount = 0M, maxCount = _bins.Max(bin => bin.Count);
            // The y position is converted back to a count on the bar scale, and rows appear only
            // when it falls between zero and this bin's count, that is over the filled bar.
            if (NumberUtil.IsBetween(ChartHelpers.ReverseInterpolateFromEnd(position.Y, _histogramRect.Top, _histogramRect.Height, minCount, maxCount), Decimal.Zero, _bins[binIndex].Count)) {
              rows.Add(new Tuple<string, string>(ResourceStrings.ResolveString(548427261), _bins[binIndex].Lower.ToString()));
              rows.Add(new Tuple<string, string>(ResourceStrings.ResolveString(548427250), _bins[binIndex].Upper.ToString()));
              rows.Add(new Tuple<string, string>(ResourceStrings.ResolveString(548628981), _bins[binIndex].Count.ToString(ResourceStrings.ResolveString(548645810))));
            }
          }
        }
        return rows;
      }

      /// <summary>
      /// The grid is rebuilt from scratch on each call, with one row per label and value pair.
      /// </summary>
      void UpdateTooltip(Point position) {
        List<Tuple<string, string>> rows = GetTooltipRows(position);
        // Show or hide the tooltip depending on whether we have any rows to add.
        if (CollectionUtil.IsListNullOrEmpty(rows)) {
          _tooltip.IsOpen = false;
          return;
        }
        // Reset everything - we don't know which rows the last tooltip had.
        _tooltipGrid.RowDefinitions.Clear();
        _tooltipGrid.Children.Clear();
        foreach (Tuple<string, string> row in rows) {
          // One grid row per pair.
          _tooltipGrid.RowDefinitions.Add(new RowDefinition());
          TextBlock label = ControlFactory.CreateTextBlock(row.Item1, new Thickness(3d), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, null, null);
          label.MaxWidth = 500;
          WpfUtil.AddToGrid(label, _tooltipGrid, 0, _tooltipGrid.RowDefinitions.Count - 1);
          WpfUtil.AddToGrid(ControlFactory.CreateTextBlock(row.Item2, new Thickness(3d), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null), _tooltipGrid, 1, _tooltipGrid.RowDefinitions.Count - 1);
        }
        // Layout is updated after the rows change, so the popup is measured with its new content
        // before it is moved and opened.
        _tooltip.UpdateLayout();
        // The popup sits 10 pixels right of and below the pointer.
        _tooltip.HorizontalOffset = position.X + 10;
        _tooltip.VerticalOffset = position.Y + 10;
        // Now show the tooltip.
        _tooltip.IsOpen = true;
      }

      /// <summary>
      /// An empty span maps every value to the start, which avoids dividing by zero.
      /// </summary>
      static double ValueToCoordinate(decimal value, decimal minimum, decimal maximum, double start, double length) {
        if (minimum == maximum) {
          return start;
        }
        return start + (length * (double)(value - minimum) / (double)(maximum - minimum));
      }

      /// <summary>
      /// Gives the value covered by one pixel, used to turn the 5-pixel grab distance into a value
      /// tolerance; an empty span gives zero.
      /// </summary>
      private static decimal ValuePerPixel(decimal minimum, decimal maximum, double length) {
        if (minimum == maximum) {
          return Decimal.Zero;
        }
        return (maximum - minimum) / (decimal)length;
      }

      /// <summary>
      /// The inverse of ValueToCoordinate, computed in double: x = 159.5 with start 10, length 299
      /// and span 0 to 100 gives 50. Points beyond the bars give values outside the span.
      /// </summary>
      static decimal CoordinateToValue(double coordinate, double start, double length, decimal minimum, decimal maximum) {
        double min = (double)minimum, max = (double)maximum;
        return (decimal)(min + (((coordinate - start) * (max - min)) / length));
      }

      /// <summary>
      /// Uses the same geometry as RenderSingleValue, so the tooltip hit area matches the drawn
      /// bar.
      /// </summary>
      bool IsOverSingleValueBar(double x) {
        double barWidth = Math.Floor(_histogramRect.Width / 3), barLeft = _histogramRect.Left + Math.Floor((_histogramRect.Width - barWidth) / 2), barRight = barLeft + barWidth;
        return NumberUtil.IsBetween(x, barLeft, barRight);
      }

      /// <summary>
      /// With no size yet, the previous rects are kept.
      /// </summary>
      void UpdateLayoutRects() {
        if (ActualWidth == 0d || ActualHeight == 0d) {
          return;
        }
        _wholeControlRect = new Rect(0d, 0d, ActualWidth, ActualHeight);
        // The histogram is inset 10 pixels left and right, leaves a 20-pixel handle area on top
        // and a 10-pixel text strip below; a 300 by 100 control gives a histogram at (10, 20) of
        // 280 by 70 and text at y 90.
        _histogramRect = new Rect(10d, 20d, ActualWidth - 20, ActualHeight - 30);
        _rangeTextRect = new Rect(_histogramRect.Left, _histogramRect.Bottom, _histogramRect.Width, 10d);
        _handleAreaRect = new Rect(0d, 0d, ActualWidth, 20d);
        if (!CollectionUtil.IsListNullOrEmpty(_bins)) {
          // Example: 280 pixels across 12 bins gives floor(23.3) = 23 per bin and a bars width of
          // 23 * 12 - 1 = 275.
          _binWidth = Math.Floor(_histogramRect.Width / _bins.Length);
          _barsWidth = (_binWidth * _bins.Length) - 1;
        }
      }

      /// <summary>
      /// Setters such as the colour and font setters do not repaint, so this makes their changes
      /// visible.
      /// </summary>
      public void Refresh() {
        InvalidateVisual();
      }

      #endregion

      public decimal GetLowerSelected() {
        return _lowerSelected;
      }

      public decimal GetUpperSelected() {
        return _upperSelected;
      }

      /// <summary>
      /// Both ends are clamped into the current span and put in order; this does not call the
      /// selection callback. Before any bins are set the span is zero to zero.
      /// </summary>
      public void SetSelection(decimal lower, decimal upper) {
        NumberUtil.MakeBetween(ref lower, _minimum, _maximum);
        NumberUtil.MakeBetween(ref upper, _minimum, _maximum);
        if (lower > upper) {
          HelperUtil.Swap(ref lower, ref upper);
        }
        _lowerSelected = lower;
        _upperSelected = upper;
        InvalidateVisual();
      }

      private bool IsDragging() {
        return _isDraggingLower || _isDraggingUpper;
      }

      /// <summary>
      /// Exactly one bin whose lower and upper bounds are equal; this switches rendering to the
      /// single bar and turns off dragging.
      /// </summary>
      public bool IsSingleValue() {
        return !CollectionUtil.IsListNullOrEmpty(_bins) && _bins.Length == 1 && _bins[0].Lower == _bins[0].Upper;
      }

      public Color GetBackgroundColor() {
        return _backgroundColor;
      }

      /// <summary>
      /// A new frozen brush replaces the old one; nothing is invalidated here, so the change shows
      /// on the next render.
      /// </summary>
      public void SetBackgroundColor(Color color) {
        _backgroundColor = color;
        _backgroundBrush = new SolidColorBrush(_backgroundColor);
        _backgroundBrush.Freeze();
      }

      public Color GetTextColor() {
        return _textColor;
      }

      public void SetTextColor(Color color) {
        _textColor = color;
        _textBrush = new SolidColorBrush(_textColor);
        _textBrush.Freeze();
      }

      public Color GetBarColor() {
        return _barColor;
      }

      public void SetBarColor(Color color) {
        _barColor = color;
        _barBrush = new SolidColorBrush(_barColor);
        _barBrush.Freeze();
      }

      public Color GetHandleColor() {
        return _handleColor;
      }

      /// <summary>
      /// The 1-pixel handle pen shares this brush and draws the handle lines and the label box
      /// borders.
      /// </summary>
      public void SetHandleColor(Color color) {
        _handleColor = color;
        _handleBrush = new SolidColorBrush(_handleColor);
        _handleBrush.Freeze();
        _handlePen = new Pen(_handleBrush, 1d);
        _handlePen.Freeze();
      }

      public Color GetSelectionColor() {
        return _selectionColor;
      }

      public void SetSelectionColor(Color color) {
        _selectionColor = color;
        _selectionBrush = new SolidColorBrush(_selectionColor);
        _selectionBrush.Freeze();
      }

      public Color GetLineColor() {
        return _lineColor;
      }

      /// <summary>
      /// The line pen draws the rule above the range text.
      /// </summary>
      public void SetLineColor(Color color) {
        _lineColor = color;
        _lineBrush = new SolidColorBrush(_lineColor);
        _lineBrush.Freeze();
        _linePen = new Pen(_lineBrush, 1d);
        _linePen.Freeze();
      }
    }
}

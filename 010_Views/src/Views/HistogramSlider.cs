/*
 * Draws a histogram of value bins on a canvas and lets the user pick a value range by dragging two
 * handles along it. SetBins supplies the bins and fixes the data range, and SetRange or a drag
 * moves the selection. OnRender redraws everything from the layout rectangles that UpdateDrawAreas
 * computes from the current size. The mouse handlers hit-test the handle boxes and arrows saved by
 * the last render and report drags through the selection callback. Size changes are debounced with
 * a timer that recomputes the label step and reports it through the bin step callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Math = System.Math;

namespace Views
{
    /// <summary>
    /// This class draws a histogram with a range slider.
    /// </summary>
    internal sealed class HistogramSlider : Canvas
    {
        private string _fontFamily = "ink free";

        private int _fontSize = 11;

        private ColumnFormat _columnFormat;

        /// <summary>
        /// Label spacing derived from the bar area width by UpdateLabelStep; changes are announced
        /// through the bin step callback.
        /// </summary>
        private int _labelStep;

        /// <summary>
        /// Drag state: set on mouse down when the low or high handle is grabbed and cleared on
        /// mouse up. While either is set, mouse moves move that handle instead of showing the hover
        /// popup.
        /// </summary>
        private bool _lowSelected;

        private bool _highSelected;

        /// <summary>
        /// The actual pair spans the data, from the lowest bin Lower to the highest bin Upper. The
        /// selected pair are the handle values, which can cross during a drag and are put back in
        /// order on mouse up.
        /// </summary>
        private decimal _actualMin, _actualMax, _selectedMin, _selectedMax;

        /// <summary>
        /// Width of one bar in whole pixels and the width of all bars minus one pixel, both
        /// recomputed by UpdateDrawAreas; mapping between values and pixels uses the latter.
        /// </summary>
        private double _barWidth,
                       _actualBarsWidth;

        /// <summary>
        /// True shades the range between the handles; false shades the parts of the data range
        /// outside them.
        /// </summary>
        private bool _isSelectionInside = true;

        /// <summary>
        /// Set until the first non-empty SetBins and again after ClearBins; while set, the next
        /// SetBins selects the whole data range instead of keeping the current selection.
        /// </summary>
        private bool _isEmpty = true;
        HistogramBin[] _items;

        /// <summary>
        /// Whole control area, filled with the background colour.
        /// </summary>
        private Rect _outline;

        // Below are drawing areas for each element
        private Rect _actualBarsRect;
        /// <summary>
        /// Strip 10 pixels high under the bars, holding the minimum and maximum labels.
        /// </summary>
        private Rect _arrowInfoAreaLow;
        /// <summary>
        /// Strip 20 pixels high along the top, holding the handle arrows and their value boxes.
        /// </summary>
        private Rect _arrowInfoAreaArrows;

        /// <summary>
        /// Shared arrow template; DrawArrow clones it before positioning, so this instance never
        /// receives a transform.
        /// </summary>
        private readonly Geometry _arrowGeometry =
            Geometry.Parse("M 0 0 l 10 15 A 2, 2, 45, 0, 0, -10,15 z");

        /// <summary>
        /// Value box and positioned arrow from the last render, used by the mouse handlers to
        /// hit-test the handles.
        /// </summary>
        private Tuple<Rect, Geometry> _lowArrowInfo;

        private Tuple<Rect, Geometry> _highArrowInfo;

        /// <summary>
        /// Delays label step updates so they run once resizing pauses instead of on every size
        /// change.
        /// </summary>
        private readonly DispatcherTimer _redrawDelayTimer;

        /// <summary>
        /// Callbacks run when the label step changes and when a drag moves a handle.
        /// </summary>
        private Action _binStepChanged;

        private Action _selectionChanged;

        #region Controls

        private HoverPopup _hoverPopup;
        private Grid _hoverPopupContentGrid;
        private Color _backColor;
        private Color _textColor;
        private Color _barColor;
        private Color _arrowColor;
        private Color _selectedRangeColor;
        private Color _lineColor;
        private Brush _backColorBrush;
        private Brush _textColorBrush;
        private Brush _barColorBrush;
        private Brush _arrowColorBrush;
        private Brush _selectedRangeColorBrush;
        private Brush _lineColorBrush;
        private Pen _outlinePen;
        private Pen _guidePen;

        #endregion Controls

        #region Constructors

        /// <summary>
        /// Colours go through the setters so that each brush and pen is built and frozen before any
        /// render happens.
        /// </summary>
        public HistogramSlider()
        {
            SetBackgroundColor((Color)this.FindResource("ETransparent"));
            SetTextColor((Color)this.FindResource("MainBackgroundRevertedColor"));
            SetBinColor((Color)ColorConverter.ConvertFromString("#ffffe296"));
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

            CreatePopup();

            Loaded += this.OnLoaded;
            SizeChanged += this.OnSizeChanged;

            _redrawDelayTimer = Morph.Util.ControlFactories.CreateDispatcherTimer(500, true, this.OnRedrawDelayTimerTicked);
            // Calling the tick handler directly stops the timer and computes the label step at
            // once instead of waiting for a tick.
            OnRedrawDelayTimerTicked(this, EventArgs.Empty);
        }

        #endregion Constructors

        #region Public methods

        public string GetFontFamily()
        {
            return this._fontFamily;
        }
        public void SetFontFamily(string value)
        {
            this._fontFamily = value;
        }
        public int GetFontSize()
        {
            return this._fontSize;
        }
        public void SetFontSize(int value)
        {
            this._fontSize = value;
        }

        public bool GetIsSelectionInside()
        {
            return this._isSelectionInside;
        }
        public void SetIsSelectionInside(bool value)
        {
            this._isSelectionInside = value;
        }

        public ColumnFormat GetColumnFormat()
        {
            return this._columnFormat;
        }
        public void SetColumnFormat(ColumnFormat value)
        {
            this._columnFormat = value;
        }

        public int GetLabelStep()
        {
            return this._labelStep;
        }
        public void SetLabelStep(int value)
        {
            this._labelStep = value;
        }


        public Action GetBinStepChanged()
        {
            return this._binStepChanged;
        }
        public void SetBinStepChanged(Action value)
        {
            this._binStepChanged = value;
        }

        public Action GetSelectionChanged()
        {
            return this._selectionChanged;
        }
        public void SetSelectionChanged(Action value)
        {
            this._selectionChanged = value;
        }

        /// <summary>
        /// With the control laid out, the label step is computed now and any pending delayed update
        /// is dropped.
        /// </summary>
        private void OnLoaded(
            object sender,
            RoutedEventArgs e)
        {
            UpdateLabelStep();
            this._redrawDelayTimer.Stop();
        }

        /// <summary>
        /// Restarting the timer on each size change means the tick runs only after the size has
        /// stayed the same for the timer's interval.
        /// </summary>
        private void OnSizeChanged(
            object sender,
            SizeChangedEventArgs e)
        {
            this._redrawDelayTimer.Stop();
            this._redrawDelayTimer.Start();
        }

        private void OnRedrawDelayTimerTicked(object sender,
                                              EventArgs e)
        {
            _redrawDelayTimer.Stop();
            UpdateLabelStep();
        }

        /// <summary>
        /// Nothing is drawn in the designer or without bins. Draw areas are refreshed first because
        /// the control may have been resized since they were last computed. Then come the
        /// background, the guide line along the bottom of the bars, and either the single-bin or
        /// the standard layout.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (WpfUtil.IsDesignMode())
            {
                return;
            }

            if (CollectionUtil.IsListNullOrEmpty(_items))
            {
                return;
            }

            UpdateDrawAreas();

            dc.DrawRectangle(_backColorBrush,
                             null,
                             _outline);

            // The guide line lies at the top of the lower label strip, which is the bottom edge of
            // the bar area.
            var yPos = WpfHelpers.RoundToHalfPixel(_arrowInfoAreaLow.Top);

            dc.DrawLine(
                _guidePen,
                new Point(_outline.Left, yPos),
                new Point(_outline.Right, yPos));

            if (IsSingleBin())
            {
                DrawSpecialOneBin(dc);
            }
            else
            {
                DrawStandardBins(dc);
            }
        }

        /// <summary>
        /// A bin whose Lower equals Upper has no width to map, so one bar a third of the bar area
        /// wide is centred and labelled with its value. With a 280 pixel area starting at x 10, the
        /// bar is 93 pixels wide at x 103. InSpecialCaseOneBinBarArea repeats this arithmetic for
        /// hover tests, so the two must change together.
        /// </summary>
        private void DrawSpecialOneBin(DrawingContext dc)
        {
            var width = Math.Floor(_actualBarsRect.Width / 3);

            var xPos = _actualBarsRect.Left + Math.Floor((_actualBarsRect.Width - width) / 2);
            var barRect = new Rect(xPos,
                                   _actualBarsRect.Top,
                                   width,
                                   _actualBarsRect.Height);

            dc.DrawRectangle(_barColorBrush,
                             null,
                             barRect);

            var formattedText0 = WpfUtil.FormatText(ContractsUtil.FormatNumber(_items[0].Lower, this.GetColumnFormat(), null),
                                                    this.GetFontFamily(),
                                                    this.GetFontSize(),
                                                    false,
                                                    this._textColorBrush);

            dc.DrawText(formattedText0,
                        new Point(this._arrowInfoAreaLow.Left + (_arrowInfoAreaLow.Width - formattedText0.Width) / 2,
                                  this._arrowInfoAreaLow.Top));
        }

        /// <summary>
        /// Draws the selection shading, the bars, the range labels and both handles in that order,
        /// so later items paint over earlier ones.
        /// </summary>
        private void DrawStandardBins(
            DrawingContext dc)
        {
            double lowValPixel, highValPixel;
            int i;
            // Local copies are put in order so the shading and handles stay correct while a drag
            // has moved the low handle past the high one; the fields themselves are reordered only
            // on mouse up.
            var tmpLow = this._selectedMin;
            var tmpHigh = this._selectedMax;
            if (tmpLow > tmpHigh)
            {
                HelperUtil.Swap(ref tmpLow,
                                ref tmpHigh);
            }

            // Values map linearly onto the bar span. With a range of 0 to 100, left 10 and width
            // 275, the value 50 lands at 147.5, and the cast truncates it to 147.
            lowValPixel =
                (int)
                MapDouble(tmpLow,
                          this._actualMin,
                          this._actualMax,
                          _actualBarsRect.Left,
                          this._actualBarsWidth);

            highValPixel =
                (int)
                MapDouble(tmpHigh,
                          this._actualMin,
                          this._actualMax,
                          _actualBarsRect.Left,
                          this._actualBarsWidth);

            Rect selectedRangeArea;

            // Inside mode shades between the handles and draws nothing when both hold the same
            // value.
            if (GetIsSelectionInside())
            {
                if (this._selectedMin != this._selectedMax)
                {
                    selectedRangeArea
                        = new Rect(lowValPixel, _actualBarsRect.Top,
                                   highValPixel - lowValPixel, _actualBarsRect.Height);

                    selectedRangeArea = WpfHelpers.SnapRectToPixels(selectedRangeArea);

                    dc.DrawRectangle(_selectedRangeColorBrush,
                                     null,
                                     selectedRangeArea);
                }
            }
            else
            {
                // Outside mode shades from the left edge to the low handle and from the high
                // handle to the right edge. Each part is drawn only when that handle has moved in
                // from its end of the data range.
                if (this._selectedMin > this._actualMin)
                {
                    selectedRangeArea
                        = new Rect(_actualBarsRect.Left,
                                   _actualBarsRect.Top,
                                   lowValPixel - _actualBarsRect.Left, _actualBarsRect.Height);

                    selectedRangeArea = WpfHelpers.SnapRectToPixels(selectedRangeArea);

                    dc.DrawRectangle(_selectedRangeColorBrush,
                                     null,
                                     selectedRangeArea);
                }

                if (this._selectedMax < this._actualMax)
                {
                    selectedRangeArea
                        = new Rect(highValPixel, _actualBarsRect.Top,
                                   _actualBarsRect.Right - highValPixel, _actualBarsRect.Height);

                    selectedRangeArea = WpfHelpers.SnapRectToPixels(selectedRangeArea);

                    dc.DrawRectangle(_selectedRangeColorBrush,
                                     null,
                                     selectedRangeArea);
                }
            }
            // Bar heights are scaled from zero to the largest count, so the tallest bin fills the
            // bar area. barValueBottomPixel is where a count of zero lands, and each bar runs from
            // its own count down to it.
            decimal yMin = 0;
            var yMax = (decimal)_items.Max(
                                           x => x.Count);

            double barValueBottomPixel
                = (int)ChartHelpers.InterpolateCoordinate(yMin,
                                                 yMin, yMax,
                                                 _actualBarsRect.Top,
                                                 _actualBarsRect.Height);

            // Empty bins are skipped, and each bar is one pixel narrower than its slot to leave a
            // gap between neighbours.
            for (i = 0; i <= _items.Length - 1; i++)
            {
                decimal yVal;
                yVal = _items[i].Count;

                // Draw a bar
                if (yVal != 0)
                {
                    var xPos = _actualBarsRect.Left + i * _barWidth;
                    double yPos = (int)ChartHelpers.InterpolateCoordinate(yVal, yMin, yMax,
                                                                 _actualBarsRect.Top,
                                                                 _actualBarsRect.Height);

                    var rect = new Rect(xPos,
                                        yPos,
                                        _barWidth - 1,
                                             barValueBottomPixel - yPos);

                    dc.DrawRectangle(_barColorBrush,
                                     null,
                                     rect);
                }
            }

            // The data minimum is drawn at the left end of the lower strip and the maximum
            // right-aligned at its right end.
            var lowMinText
                = ContractsUtil.FormatNumber(this._actualMin, this.GetColumnFormat(), null);

            var highMinText
                = ContractsUtil.FormatNumber(this._actualMax, this.GetColumnFormat(), null);

            var min = WpfUtil.FormatText(lowMinText,
                                         GetFontFamily(),
                                         GetFontSize(),
                                         false,
                                         _textColorBrush);

            dc.DrawText(min,
                        new Point(_arrowInfoAreaLow.Left,
                                  _arrowInfoAreaLow.Top));

            var max = WpfUtil.FormatText(highMinText,
                                         this.GetFontFamily(),
                                         this.GetFontSize(),
                                         false,
                                         this._textColorBrush);

            dc.DrawText(max,
                        new Point(_arrowInfoAreaLow.Right - max.Width, _arrowInfoAreaLow.Top));

            // When the low handle is being dragged, the high handle is drawn first so the dragged
            // one paints on top; otherwise the high handle ends up on top. The returned boxes and
            // arrows are kept for hit tests.
            if (this._lowSelected)
            {
                _highArrowInfo =
                    DrawArrow(dc, highValPixel, tmpHigh,
                              _highSelected || !ImmediateDrag());

                _lowArrowInfo =
                    DrawArrow(dc, lowValPixel, tmpLow,
                              _lowSelected || !ImmediateDrag());
            }
            else
            {
                _lowArrowInfo =
                    DrawArrow(dc, lowValPixel, tmpLow,
                              _lowSelected || !ImmediateDrag());

                _highArrowInfo =
                    DrawArrow(dc, highValPixel, tmpHigh,
                              _highSelected || !ImmediateDrag());
            }
        }

        /// <summary>
        /// Draws one handle: an arrow sitting on the bottom of the top strip, a vertical line
        /// through the bars at the handle, and a white box above the arrow showing the value. It
        /// returns the box and the positioned arrow so the mouse handlers can test whether the
        /// pointer is on the handle.
        /// </summary>
        private Tuple<Rect, Geometry> DrawArrow(
            DrawingContext dc,
            double valuePixel,
            decimal value,
            bool selected)
        {
            valuePixel = WpfHelpers.RoundToHalfPixel(valuePixel);

            // Create a copy of the arrow geometry so that we can translate it.
            Geometry arrowCopy = this._arrowGeometry.Clone();

            // The arrow's bottom sits on the bottom of the top strip, and the arrow is centred
            // horizontally on the handle pixel.
            var yPos = _arrowInfoAreaArrows.Bottom - arrowCopy.Bounds.Height;

            var xPos = valuePixel - arrowCopy.Bounds.Width / 2;

            // Create a transform that moves the geometry to the desired location
            arrowCopy.Transform = new TranslateTransform(xPos, yPos);

            dc.DrawGeometry(_arrowColorBrush, null, arrowCopy);

            dc.DrawLine(_outlinePen,
                        new Point(valuePixel, _actualBarsRect.Top),
                        new Point(valuePixel, _actualBarsRect.Bottom));

            var tmpText = WpfUtil.FormatText(ContractsUtil.FormatNumber(value, this.GetColumnFormat(), null),
                                             this.GetFontFamily(),
                                             this.GetFontSize(),
                                             false,
                                             _arrowColorBrush);

            // The box has 2 pixels of padding on each side of the text and is never narrower than
            // the arrow.
            var tmpW = tmpText.Width + 4;

            if (tmpW < arrowCopy.Bounds.Width)
            {
                tmpW = arrowCopy.Bounds.Width;
            }

            var tmpH = tmpText.Height + 4;

            var tmpX = valuePixel - tmpW / 2;

            var tmpY = yPos - tmpH;

            // The box is centred on the handle but shifted to stay inside the strip. A 40 pixel
            // box for a handle at x 295 in a strip 300 pixels wide would start at 275, so it is
            // moved to start at 260.
            if (tmpX < _arrowInfoAreaArrows.Left)
            {
                tmpX = _arrowInfoAreaArrows.Left;
            }

            if (tmpX > _arrowInfoAreaArrows.Right - tmpW)
            {
                tmpX = _arrowInfoAreaArrows.Right - tmpW;
            }

            Rect rect = new Rect(tmpX, tmpY, tmpW, tmpH);

            rect = WpfHelpers.SnapRectToPixels(rect);

            dc.DrawRectangle(Brushes.White,
                             _outlinePen,
                             rect);

            dc.DrawText(tmpText,
                        new Point(tmpX + (tmpW - tmpText.Width) / 2,
                                  tmpY + 2));

            return new Tuple<Rect, Geometry>(rect, arrowCopy);
        }
        /// <summary>
        /// Left clicks start a drag when they land near a handle; single-bin and empty histograms
        /// have no handles to grab.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (IsSingleBin() || CollectionUtil.IsListNullOrEmpty(_items))
            {
                return;
            }

            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            var hotPoint = e.GetPosition(this);

            // The click is converted to a value and compared with each handle, using a tolerance
            // of five pixels' worth of value. For a range of 0 to 100 over 275 pixels, that
            // tolerance is about 1.82. The low handle wins when both are within reach, as when
            // they overlap.
            var selectedVal = MapPixelToValue(hotPoint.X, _actualBarsRect.Left,
                                              this._actualBarsWidth,
                                              this._actualMin,
                                              this._actualMax);

            var minVal =
                GetValuePerPixel(this._actualMin,
                                 this._actualMax,
                                 this._actualBarsWidth) * 5;

            this._lowSelected = false;
            this._highSelected = false;
            if (NumberUtil.IsBetween(selectedVal,
                                     this._selectedMin - minVal,
                                     this._selectedMin + minVal,
                                     true,
                                     true))
            {
                this._lowSelected = true;
            }
            else if (NumberUtil.IsBetween(selectedVal,
                                          this._selectedMax - minVal,
                                          this._selectedMax + minVal,
                                          true,
                                          true))
            {
                this._highSelected = true;
            }

            // Only when neither handle line was close enough are the value boxes and arrows saved
            // by the last render hit-tested, again giving the low handle priority.
            if (!ImmediateDrag())
            {
                _lowSelected = _lowArrowInfo.Item1.Contains(hotPoint) ||
                               _lowArrowInfo.Item2.FillContains(hotPoint);

                if (!_lowSelected)
                {
                    _highSelected = _highArrowInfo.Item1.Contains(hotPoint) ||
                                    _highArrowInfo.Item2.FillContains(hotPoint);
                }
            }

            // Capturing the mouse keeps move and up events arriving while the pointer leaves the
            // control during the drag.
            if ((this._lowSelected) || (this._highSelected))
            {
                CaptureMouse();
                InvalidateVisual();
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Without a drag, the cursor shows whether a handle is under the pointer, and the hover
        /// popup describes the bar there. During a drag, the grabbed handle follows the pointer.
        /// </summary>
        protected override void OnMouseMove(
            MouseEventArgs e)
        {
            var hotPoint = e.GetPosition(this);

            if ((this._lowSelected == false) && (this._highSelected == false))
            {
                if (!IsSingleBin() && !CollectionUtil.IsListNullOrEmpty(_items))
                {
                    var selectedVal = MapPixelToValue(hotPoint.X, _actualBarsRect.Left,
                                                      this._actualBarsWidth,
                                                      this._actualMin,
                                                      this._actualMax);

                    var minVal =
                        GetValuePerPixel(this._actualMin,
                                         this._actualMax,
                                         this._actualBarsWidth) * 5;

                    if (NumberUtil.IsBetween(selectedVal,
                                             this._selectedMin - minVal,
                                             this._selectedMin + minVal,
                                             true,
                                             true))
                    {
                        Cursor = Cursors.SizeWE;
                    }
                    else if (NumberUtil.IsBetween(selectedVal,
                                                  this._selectedMax - minVal,
                                                  this._selectedMax + minVal,
                                                  true,
                                                  true))
                    {
                        Cursor = Cursors.SizeWE;
                    }
                    else if (this._lowArrowInfo.Item1.Contains(hotPoint) ||
                             this._lowArrowInfo.Item2.FillContains(hotPoint) ||
                             this._highArrowInfo.Item1.Contains(hotPoint) ||
                             this._highArrowInfo.Item2.FillContains(hotPoint))
                    {
                        Cursor = Cursors.SizeWE;
                    }
                    else
                    {
                        Cursor = Cursors.Arrow;
                    }
                }

                DisplayHoverPopup(hotPoint);
            }
            else
            {
                // A drag whose button is no longer pressed moves nothing.
                if (e.LeftButton != MouseButtonState.Pressed)
                    return;

                // The pointer position becomes the new handle value. Both handles are then clamped
                // to the data range, so dragging past either end stops there, and the selection
                // callback runs on every move.
                if (this._lowSelected)
                {
                    this._selectedMin =
                        MapPixelToValue(hotPoint.X,
                                        _actualBarsRect.Left,
                                        _actualBarsRect.Width,
                                        this._actualMin,
                                        this._actualMax);
                }
                else if (this._highSelected)
                {
                    this._selectedMax =
                        MapPixelToValue(hotPoint.X,
                                        _actualBarsRect.Left,
                                        _actualBarsRect.Width,
                                        this._actualMin,
                                        this._actualMax);
                }
                NumberUtil.MakeBetween(ref this._selectedMin, this._actualMin, this._actualMax);
                NumberUtil.MakeBetween(ref this._selectedMax, this._actualMin, this._actualMax);

                InvalidateVisual();

                GetSelectionChanged()?.Invoke();
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Ends a drag: handles that crossed are swapped so the selection runs from low to high
        /// again, capture is released and the cursor is reset.
        /// </summary>
        protected override void OnMouseUp(
            MouseButtonEventArgs e)
        {
            if (IsSingleBin())
            {
                return;
            }

            this._lowSelected = false;
            this._highSelected = false;
            if (this._selectedMin > this._selectedMax)
            {
                HelperUtil.Swap(ref this._selectedMin,
                                ref this._selectedMax);
            }

            ReleaseMouseCapture();

            Cursor = Cursors.Arrow;

            base.OnMouseUp(e);
        }

        /// <summary>
        /// The label step is one label per 25 pixels of bar area, rounded down to a multiple of
        /// five, so a 280 pixel area gives 11 and then 10. The callback runs only when the value
        /// changes, and single-bin histograms keep their current step.
        /// </summary>
        public void UpdateLabelStep()
        {
            UpdateDrawAreas();

            if (IsSingleBin())
            {
                return;
            }

            var tmpBarsCount = (int)Math.Floor(_actualBarsRect.Width / 25);
            var tmpVal = 5 * (tmpBarsCount / 5);
            if (tmpVal != GetLabelStep())
            {
                SetLabelStep(tmpVal);
                GetBinStepChanged()?.Invoke();
            }
        }

        /// <summary>
        /// A null or empty array clears the histogram; otherwise the data range becomes the lowest
        /// Lower to the highest Upper. The first bins after construction or ClearBins select that
        /// whole range. Later calls keep the selection clamped into it, so a selection of 20 to 80
        /// becomes 30 to 60 when the new data spans 30 to 60.
        /// </summary>
        public void SetBins(
            HistogramBin[] items)
        {
            if (CollectionUtil.IsListNullOrEmpty(items))
            {
                ClearBins();
                return;
            }

            this._actualMin = items.Min(x => x.Lower);
            this._actualMax = items.Max(x => x.Upper);

            if (this._isEmpty)
            {
                this._selectedMin = this._actualMin;
                this._selectedMax = this._actualMax;
            }
            else
            {
                NumberUtil.MakeBetween(ref this._selectedMin, this._actualMin, this._actualMax);
                NumberUtil.MakeBetween(ref this._selectedMax, this._actualMin, this._actualMax);
            }

            this._items = items;

            InvalidateVisual();
            this._isEmpty = false;
        }

        /// <summary>
        /// Resets every range to zero and marks the control empty, so the next SetBins selects the
        /// full data range.
        /// </summary>
        public void ClearBins()
        {
            this._actualMin = default(decimal);
            this._actualMax = default(decimal);

            this._selectedMin = default(decimal);
            this._selectedMax = default(decimal);
            this._items = null;

            InvalidateVisual();
            this._isEmpty = true;
        }
        #endregion Public methods

        #region Private methods
        /// <summary>
        /// The popup grid has an auto-width label column and a value column limited to 500 pixels;
        /// DisplayHoverPopup fills its rows.
        /// </summary>
        private void CreatePopup()
        {
            _hoverPopupContentGrid = new Grid();
            _hoverPopupContentGrid.ColumnDefinitions.Add(
                                                         new ColumnDefinition
                                                         {
                                                             Width = GridLength.Auto
                                                         });
            _hoverPopupContentGrid.ColumnDefinitions.Add(
                                                         new ColumnDefinition
                                                         {
                                                             Width = new GridLength(1, GridUnitType.Star),
                                                             MaxWidth = 500
                                                         });
            _hoverPopup = new HoverPopup(this, _hoverPopupContentGrid);
        }

        /// <summary>
        /// Returns label and value pairs for the bar under the pointer, or an empty list, which
        /// makes the caller close the popup. For a single bin, the pointer only needs to be within
        /// the centred bar's horizontal span.
        /// </summary>
        private List<Tuple<string, string>> CalculateHotBarInfo(
            Point hotPoint)
        {
            var retVal = new List<Tuple<string, string>>();
            if (IsSingleBin())
            {
                if (InSpecialCaseOneBinBarArea(hotPoint.X))
                {
                    retVal.Add(new Tuple<string, string>(
                                                         "Value:",
                                                         this._items[0].Upper.ToString()));
                    retVal.Add(
                               new Tuple<string, string>("Count:",
                                                         this._items[0].Count.ToString("#0")));
                }
            }
            else if (!CollectionUtil.IsListNullOrEmpty(this._items))
            {
                // Setting these will then be used for the popup.
                int barIndex =
                    ChartHelpers.CoordinateToIndex(hotPoint.X,
                                              0, _actualBarsRect.Left,
                                              this._barWidth,
                                              this._items.Length);

                // The pointer's x picks a bin index, which must fall within the array, and its y
                // is converted back to a count. The bin is reported only when that count lies
                // between zero and the bin's own count, meaning the pointer is on the bar and not
                // in the empty space above it.
                if (
                    NumberUtil.IsBetween(barIndex, 0, this._items.Length - 1, true, true)
                )
                {
                    decimal minVal;
                    minVal = 0;

                    decimal maxVal
                        = this._items.Max(x => x.Count);

                    var yVal
                        = ChartHelpers.ReverseInterpolateFromEnd(
                                                    hotPoint.Y,
                                                    _actualBarsRect.Top,
                                                    _actualBarsRect.Height,
                                                    minVal,
                                                    maxVal);

                    var xValBar = this._items[barIndex].Count;
                    if (NumberUtil.IsBetween(yVal, 0m, xValBar, true, true))
                    {
                        retVal.Add(
                                   new Tuple<string, string>("Lower:",
                                                             this._items[barIndex].Lower.ToString()));

                        retVal.Add(
                                   new Tuple<string, string>("Upper:",
                                                             this._items[barIndex].Upper.ToString()));

                        retVal.Add(
                                   new Tuple<string, string>("Count:",
                                                             this._items[barIndex].Count.ToString("#0")));
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Rebuilds the grid on each call, with one row per pair, the label in column 0 and the
        /// value in column 1. It then opens the popup 10 pixels right of and below the pointer.
        /// </summary>
        private void DisplayHoverPopup(
            Point hotPoint)
        {
            var hotBarInfo = CalculateHotBarInfo(hotPoint);
            if (CollectionUtil.IsListNullOrEmpty(hotBarInfo))
            {
                this._hoverPopup.IsOpen = false;
                return;
            }

            this._hoverPopupContentGrid.RowDefinitions.Clear();
            this._hoverPopupContentGrid.Children.Clear();

            foreach (var item in hotBarInfo)
            {
                this._hoverPopupContentGrid.RowDefinitions.Add(new RowDefinition());

                var textbox
                    = ControlFactory.CreateTextBlock(item.Item1,
                                                     new Thickness(3),
                                                     HorizontalAlignment.Stretch,
                                                     VerticalAlignment.Center,
                                                     false,
                                                     true,
                                                     false,
                                                     null,
                                                     null);
                textbox.MaxWidth = 500;
                WpfUtil.AddToGrid(textbox,
                                  this._hoverPopupContentGrid,
                                  0,
                                  this._hoverPopupContentGrid.RowDefinitions.Count - 1,
                                  1,
                                  1);

                WpfUtil.AddToGrid(
                                  ControlFactory.CreateTextBlock(
                                                                 item.Item2,
                                                                 new Thickness(3),
                                                                 HorizontalAlignment.Stretch,
                                                                 VerticalAlignment.Center,
                                                                 false,
                                                                 false,
                                                                 false,
                                                                 null,
                                                                 null),
                                  this._hoverPopupContentGrid,
                                  1,
                                  this._hoverPopupContentGrid.RowDefinitions.Count - 1,
                                  1,
                                  1);
            }

            this._hoverPopup.UpdateLayout();
            this._hoverPopup.HorizontalOffset = hotPoint.X + 10;
            this._hoverPopup.VerticalOffset = hotPoint.Y + 10;
            this._hoverPopup.IsOpen = true;
        }

        /// <summary>
        /// Inverse of MapDouble: x is the pixel, y the left edge of the bar span and z its width.
        /// With a range of 0 to 100, y of 10 and z of 275, the pixel 147.5 maps back to 50. The
        /// arithmetic runs in double and the result is converted back to decimal.
        /// </summary>
        private decimal MapPixelToValue(
            double x,
            double y,
            double z,
            decimal yMin,
            decimal yMax)
        {
            var dYMin = (double)yMin;
            var dYMax = (double)yMax;
            var result = dYMin + (x - y) * (dYMax - dYMin) / z;
            return (decimal)result;
        }

        /// <summary>
        /// Value covered by one pixel, or zero for an empty range so that no division by zero
        /// occurs; multiplied by five, it gives the handle grab tolerance.
        /// </summary>
        private decimal GetValuePerPixel(
            decimal minValue,
            decimal maxValue,
            double pixelWidth)
        {
            if (minValue == maxValue)
            {
                return 0;
            }

            return (maxValue - minValue) / (decimal)pixelWidth;
        }

        /// <summary>
        /// Maps a value linearly from the data range to pixels, with maxPixel added to minPixel as
        /// a span because callers pass the bar width. An empty range maps every value to minPixel.
        /// </summary>
        private double MapDouble(
            decimal val,
            decimal minValue,
            decimal maxValue,
            double minPixel,
            double maxPixel)
        {
            if (minValue == maxValue)
            {
                return minPixel;
            }
            else
            {
                return minPixel + maxPixel * (double)(val - minValue) / (double)(maxValue - minValue);
            }
        }

        /// <summary>
        /// Hover test matching the bar placement in DrawSpecialOneBin; both edges count as inside.
        /// </summary>
        private bool InSpecialCaseOneBinBarArea(
            double x)
        {
            var barWidth = Math.Floor(_actualBarsRect.Width / 3);
            var spaceWidth = Math.Floor((_actualBarsRect.Width - barWidth) / 2);

            var leftPos = _actualBarsRect.Left + spaceWidth;
            var rightPos = leftPos + barWidth;

            return NumberUtil.IsBetween(x, leftPos, rightPos, true, true);
        }

        /// <summary>
        /// Derives every layout rectangle from the current size, keeping the earlier ones while
        /// either dimension is zero. The bar area has a 10 pixel margin at each side, 20 pixels
        /// above for the handles and 10 below for the labels. A 300 by 100 control with 12 bins
        /// gives a bar area 280 by 70 at (10, 20), bars 23 pixels wide and a mapped span of 275.
        /// </summary>
        private void UpdateDrawAreas()
        {
            if (this.ActualWidth == 0 || this.ActualHeight == 0)
            {
                return;
            }

            _outline = new Rect(0, 0, this.ActualWidth, this.ActualHeight);

            _actualBarsRect = new Rect(10, 20, ActualWidth - 20, ActualHeight - 30);

            _arrowInfoAreaLow = new Rect(_actualBarsRect.Left, _actualBarsRect.Bottom, _actualBarsRect.Width, 10);
            _arrowInfoAreaArrows = new Rect(0, 0, ActualWidth, 20);

            if (!CollectionUtil.IsListNullOrEmpty(this._items))
            {
                this._barWidth = Math.Floor(_actualBarsRect.Width / this._items.Length);
                this._actualBarsWidth = (this._barWidth * this._items.Length) - 1;
            }
        }

        public void RequestRedraw()
        {
            InvalidateVisual();
        }

        public decimal GetRangeLow()
        {
            return this._selectedMin;
        }
        public decimal GetRangeHigh()
        {
            return this._selectedMax;
        }
        /// <summary>
        /// Clamps both values into the data range and orders them before storing, so swapped
        /// arguments are accepted; unlike a drag, it does not run the selection callback. Before
        /// any bins are set the data range is zero to zero, so both values end up zero.
        /// </summary>
        public void SetRange(decimal minSelectedValue, decimal maxSelectedValue)
        {
            NumberUtil.MakeBetween(ref minSelectedValue, this._actualMin, this._actualMax);
            NumberUtil.MakeBetween(ref maxSelectedValue, this._actualMin, this._actualMax);
            if (minSelectedValue > maxSelectedValue)
            {
                HelperUtil.Swap(ref minSelectedValue,
                                ref maxSelectedValue);
            }

            this._selectedMin = minSelectedValue;
            this._selectedMax = maxSelectedValue;
            InvalidateVisual();
        }

        /// <summary>
        /// True once a mouse down has grabbed a handle by being close to its line.
        /// </summary>
        private bool ImmediateDrag()
        {
            return this._lowSelected || this._highSelected;
        }

        /// <summary>
        /// A single bin with no width; it gets its own layout and disables dragging and label step
        /// updates.
        /// </summary>
        public bool IsSingleBin()
        {
            return !CollectionUtil.IsListNullOrEmpty(this._items)
                   && this._items.Length == 1
                   && this._items[0].Lower == this._items[0].Upper;
        }

        public Color GetBackgroundColor()
        {
            return this._backColor;
        }
        /// <summary>
        /// Each colour setter builds and freezes a new brush that rendering then reuses; nothing is
        /// redrawn until the next render.
        /// </summary>
        public void SetBackgroundColor(Color value)
        {
            this._backColor = value;
            this._backColorBrush = new SolidColorBrush(this._backColor);
            this._backColorBrush.Freeze();
        }

        public Color GetTextColor()
        {
            return this._textColor;
        }
        public void SetTextColor(Color value)
        {
            this._textColor = value;
            this._textColorBrush = new SolidColorBrush(this._textColor);
            this._textColorBrush.Freeze();
        }

        public Color GetBinColor()
        {
            return this._barColor;
        }
        public void SetBinColor(Color value)
        {
            this._barColor = value;
            this._barColorBrush = new SolidColorBrush(this._barColor);
            this._barColorBrush.Freeze();
        }

        public Color GetHandleColor()
        {
            return this._arrowColor;
        }
        /// <summary>
        /// The handle colour also rebuilds the one-pixel pen used for the handle lines and the
        /// value box borders.
        /// </summary>
        public void SetHandleColor(Color value)
        {
            this._arrowColor = value;
            this._arrowColorBrush = new SolidColorBrush(this._arrowColor);
            this._arrowColorBrush.Freeze();
            this._outlinePen = new Pen(this._arrowColorBrush, 1);
            this._outlinePen.Freeze();
        }

        public Color GetSelectionColor()
        {
            return this._selectedRangeColor;
        }
        public void SetSelectionColor(Color value)
        {
            this._selectedRangeColor = value;
            this._selectedRangeColorBrush = new SolidColorBrush(this._selectedRangeColor);
            this._selectedRangeColorBrush.Freeze();
        }

        public Color GetLineColor()
        {
            return this._lineColor;
        }
        /// <summary>
        /// The line colour also rebuilds the pen for the guide line under the bars.
        /// </summary>
        public void SetLineColor(Color value)
        {
            this._lineColor = value;
            this._lineColorBrush = new SolidColorBrush(this._lineColor);
            this._lineColorBrush.Freeze();
            this._guidePen = new Pen(this._lineColorBrush, 1);
            this._guidePen.Freeze();
        }

        #endregion Private methods
    }
}

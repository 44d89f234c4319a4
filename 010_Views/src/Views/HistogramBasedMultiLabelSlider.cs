/*
 * Draws a histogram as a WPF Canvas and lets the user pick a value range on it with two draggable
 * handles. SetBins supplies the bins and sets the range from the lowest Lower to the highest
 * Upper. Update recomputes the layout rectangles from the actual size, and OnRender draws the
 * bars, the selection shading, the axis labels and one titled pointer per handle. The title
 * rectangles and pointer shapes from the last render are kept for the mouse handlers' hit tests:
 * mouse down picks a handle, mouse move drags it and fires the selection callback, and mouse up
 * puts the two ends back in order. A debounced resize timer recomputes the wanted bin count and
 * calls the refresh callback when it changes, and a lone bin whose Lower equals its Upper is drawn
 * as a centered block with one label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using Morph.FSContracts;

using Morph.CSContracts.Util;

namespace Views
{
	internal sealed class HistogramBasedMultiLabelSlider : Canvas
	{
		#region (InterfaceImplementations)
		#endregion

		#region (ExceptionMessages)
		#endregion

		#region (Identities)
		#endregion

		#region (InternalDefinitions)
		#endregion

		#region (Fields)
		/// <summary>
		/// Format passed to FormatNumber for every value label: the axis ends, the handle titles
		/// and the single-bin label.
		/// </summary>
		private ColumnFormat colFormat;
		/// <summary>
		/// Holds the bin count computed by UpdateTickStep and exposed through
		/// GetTickStep/SetTickStep; it is unrelated to the local drag tolerance that the mouse
		/// handlers also call precision.
		/// </summary>
		private int precision;
		private string fontName = "Segoe UI";
		private int fontSize = 11;
		/// <summary>
		/// When true the area between the handles is shaded; when false the areas outside them are
		/// shaded. It is exposed as SelectInside.
		/// </summary>
		private bool granularSelection = true;
		/// <summary>
		/// Data range taken from the bins in SetBins; both are zero after ClearBins.
		/// </summary>
		private decimal min, max;
		/// <summary>
		/// Selected range. During a drag one handle may pass the other, so selectionMin can exceed
		/// selectionMax until OnMouseUp swaps them.
		/// </summary>
		private decimal selectionMin, selectionMax;
		private HistogramBin[] data;
		private Rect ptClientRect;
		private Rect histogramRect;
		private Rect topInfoRect;
		private Rect bottomInfoRect;
		/// <summary>
		/// Whole-pixel width of one bar, floor(histogram width / bin count).
		/// </summary>
		private double segmentWidth;
		/// <summary>
		/// Width used to map values to x: segmentWidth * bins - 1. For example, a width of 300 with
		/// 7 bins gives segments of 42 and a histogramWidth of 293.
		/// </summary>
		private double histogramWidth;
		private bool isDraggingStart;
		private bool isDraggingEnd;
		/// <summary>
		/// Title rectangle and translated pointer geometry of each handle, set by RenderHistogram
		/// and reused by the mouse handlers for hit tests.
		/// </summary>
		private Tuple<Rect, Geometry> selectionStartTraits;
		private Tuple<Rect, Geometry> selectionEndTraits;
		/// <summary>
		/// True at start and after ClearBins, so the next SetBins selects the full range;
		/// afterwards SetBins keeps the selection and only clamps it.
		/// </summary>
		private bool resetSliders = true;

		/// <summary>
		/// Debounce timer: each resize restarts it, so the bin count is recomputed 500 ms after the
		/// last size change.
		/// </summary>
		private DispatcherTimer updateTimer;
		private Action onSelectionChanged;
		private Action onRefreshHistogramRequested;
		private HoverPopup toolTip;
		private Grid pointInfoGrid;

		#region (Colors)
		/// <summary>
		/// Each color has a frozen brush, and two of them also have a pen. The Set*Color methods
		/// rebuild these, so the brushes must not be assigned directly.
		/// </summary>
		private Color clBAColor;
		private Color clBFColor;
		private Color clBlockColor;
		private Color clSelColor;
		private Color clSS0Color;
		private Color clSS1Color;
		private Brush clBA;
		private Brush clBF;
		private Brush clBlock;
		private Brush clSel;
		private Brush clSS0;
		private Brush clSS1;
		private Pen prBlockPen;
		private Pen prSS1Pen;
		#endregion

		#region (Geometries)
		/// <summary>
		/// Pointer shape: a 512 by 216 box with a notch pointing down to (256,256). RenderTitle
		/// places it by its bounds, so the notch tip sits on the handle's x.
		/// </summary>
		private Geometry selectionRectGm = Geometry.Parse("F1 M256,256L224,216 0,216 0,0 512,0 512,216 288,216z");
		#endregion
		#endregion

		#region (InitializationMethods)
		/// <summary>
		/// Colors go through the setters so that the brushes and pens exist before the first
		/// render.
		/// </summary>
		public HistogramBasedMultiLabelSlider()
		{
            this.SetBackgroundColor( (Color)this.FindResource( "DefaultBorderBrush2" ) );
            this.SetTextColor( (Color)this.FindResource( "DefaultBackgroundBrush3" ) );
            this.SetBarColor( (Color)ColorConverter.ConvertFromString( "#FF656565" ) );

            this.SetHandleColor( Colors.Red );
            this.SetSelectionColor( Colors.WhiteSmoke );
            this.SetAxisColor( Colors.LightGray );

            this.Focusable = true;
            this.FocusVisualStyle = null;

            this.SnapsToDevicePixels = true;
            this.UseLayoutRounding = true;

            TextOptions.SetTextRenderingMode( this, TextRenderingMode.Auto );
            TextOptions.SetTextFormattingMode( this, TextFormattingMode.Display );
            TextOptions.SetTextHintingMode( this, TextHintingMode.Fixed );

            InitializePointInfoGrid();

            this.Loaded += HistogramBasedMultiLabelSlider_Loaded;
            // Restarting the timer on every size change collapses a burst of resizes into one
            // UpdateTickStep.
            this.SizeChanged += ( e, v ) => { updateTimer.Stop(); updateTimer.Start(); };

            updateTimer = new DispatcherTimer();
            updateTimer.Interval = new TimeSpan( 0, 0, 0, 0, 500 );
            updateTimer.Tick += UpdateTimer_Tick;
            updateTimer.Start();
            // UpdateTimer_Tick stops the timer, so after this immediate call nothing is pending
            // until the next size change.
            UpdateTimer_Tick( this, EventArgs.Empty );
        }
        #endregion

        #region (PublicAndProtectedMethods)
        public string GetFontFamily()
        {
            return this.fontName;
        }

        public void SetFontFamily( string value )
        {
            this.fontName = value;
        }

        public int GetFontSize()
        {
            return this.fontSize;
        }

        public void SetFontSize( int value )
        {
            this.fontSize = value;
        }

        public bool GetSelectInside()
        {
            return this.granularSelection;
        }

        public void SetSelectInside( bool value )
        {
            this.granularSelection = value;
        }

        public ColumnFormat GetColumnFormat()
        {
            return this.colFormat;
        }

        public void SetColumnFormat( ColumnFormat value )
        {
            this.colFormat = value;
        }

        /// <summary>
        /// Returns the bin count last computed by UpdateTickStep.
        /// </summary>
        public int GetTickStep()
        {
            return this.precision;
        }

        public void SetTickStep( int value )
        {
            this.precision = value;
        }

        public Action GetBinStepChanged()
        {
            return this.onRefreshHistogramRequested;
        }

        /// <summary>
        /// Callback invoked by UpdateTickStep when the wanted bin count changes, so the owner can
        /// build new bins and pass them to SetBins.
        /// </summary>
        public void SetBinStepChanged( Action value )
        {
            this.onRefreshHistogramRequested = value;
        }

        public Action GetSelectionChanged()
        {
            return this.onSelectionChanged;
        }

        /// <summary>
        /// Callback invoked on every mouse move while a handle is dragged; SetSelection does not
        /// invoke it.
        /// </summary>
        public void SetSelectionChanged( Action value )
        {
            this.onSelectionChanged = value;
        }

        /// <summary>
        /// On load the size is known, so the bin count is computed now and any pending timer run is
        /// dropped.
        /// </summary>
        private void HistogramBasedMultiLabelSlider_Loaded( object sender, RoutedEventArgs e )
        {
            UpdateTickStep();
            updateTimer.Stop();
        }

        private void UpdateTimer_Tick( object sender, EventArgs e )
        {
            updateTimer.Stop();
            UpdateTickStep();
        }
        #endregion

        #region (DrawingRegion)
        /// <summary>
        /// Layout is recomputed before drawing, and nothing is drawn in the designer or without
        /// bins. Background and baseline come first, then either the single-bin block or the full
        /// histogram.
        /// </summary>
        protected override void OnRender( DrawingContext dc )
        {
            if ( WpfUtil.IsDesignMode() )
            {
                return;
            }

            if ( this.data.IsListNullOrEmpty() )
            {
                return;
            }

            Update();

            dc.DrawRectangle( this.clBA, null, this.ptClientRect );
            // Rounding to a half pixel centers the one-pixel baseline pen on a device pixel row.
            double midH = WpfHelpers.RoundToHalfPixel( this.bottomInfoRect.Top );
            dc.DrawLine( this.prSS1Pen, new Point( this.ptClientRect.Left, midH ), new Point( this.ptClientRect.Right, midH ) );

            if ( IsSingleBin() )
            {
                RenderHistogramInRangeExplanation( dc );
            }
            else
            {
                RenderHistogram( dc );
            }
        }

        /// <summary>
        /// Block one third of the histogram width, centered. For example, a width of 300 gives a
        /// block 100 wide starting 100 px in. IsPointInExplanationRect repeats this arithmetic and
        /// must stay in step with it.
        /// </summary>
        private void RenderHistogramInRangeExplanation( DrawingContext dc )
        {
            double width = Math.Floor( this.histogramRect.Width / 3 );
            double drawingRectLeft = this.histogramRect.Left + Math.Floor( (this.histogramRect.Width - width) / 2 );
            Rect drawingRect = new Rect( drawingRectLeft, this.histogramRect.Top, width, this.histogramRect.Height );

            dc.DrawRectangle( this.clSS0, null, drawingRect );

            FormattedText ft = WpfUtil.FormatText( this.data[0].Lower.FormatNumber( this.colFormat ), this.fontName, this.fontSize, false, this.clBF );
            dc.DrawText( ft, new Point( this.bottomInfoRect.Left + (this.bottomInfoRect.Width - ft.Width) / 2, this.bottomInfoRect.Top ) );
        }

        private void RenderHistogram( DrawingContext dc )
        {
            // Copies are ordered for drawing, while the fields may stay crossed during a drag.
            decimal selectionMinCopy = this.selectionMin;
            decimal selectionMaxCopy = this.selectionMax;

            if ( selectionMinCopy > selectionMaxCopy )
            {
                HelperUtil.Swap( ref selectionMinCopy, ref selectionMaxCopy );
            }

            // The casts truncate the x positions to whole pixels.
            int xSelectionMin = (int)GetTitleHorizontalPosition( selectionMinCopy, this.min, this.max, this.histogramRect.Left, this.histogramWidth );
            int xSelectionMax = (int)GetTitleHorizontalPosition( selectionMaxCopy, this.min, this.max, this.histogramRect.Left, this.histogramWidth );

            if ( this.granularSelection )
            {
                if ( this.selectionMin != this.selectionMax )
                {   // Render the selection.
                    Rect selectionRect = new Rect( xSelectionMin, this.histogramRect.Top, xSelectionMax - xSelectionMin, this.histogramRect.Height );
                    selectionRect = WpfHelpers.SnapRectToPixels( selectionRect );
                    dc.DrawRectangle( this.clSel, null, selectionRect );
                }
            }
            else
            {
                // Outside mode: shades from the left edge up to the start handle, and from the end
                // handle to the right edge, only where those handles are not at the range ends.
                if ( this.selectionMin > this.min )
                {
                    Rect selectionRect = new Rect( this.histogramRect.Left, this.histogramRect.Top, xSelectionMin - this.histogramRect.Left, this.histogramRect.Height );
                    selectionRect = WpfHelpers.SnapRectToPixels( selectionRect );
                    dc.DrawRectangle( this.clSel, null, selectionRect );
                }

                if ( this.selectionMax < this.max )
                {
                    Rect selectionRect = new Rect( xSelectionMax, this.histogramRect.Top, this.histogramRect.Right - xSelectionMax, this.histogramRect.Height );
                    selectionRect = WpfHelpers.SnapRectToPixels( selectionRect );
                    dc.DrawRectangle( this.clSel, null, selectionRect );
                }
            }

            // Bars are scaled from zero to the largest count. barBottom is the coordinate of count
            // zero, so each bar runs from its own top down to it.
            decimal minCount = 0;
            decimal maxCount = this.data.Max( e => e.Count );
            double barBottom = (int)ChartHelpers.InterpolateCoordinate( minCount, minCount, maxCount, this.histogramRect.Top, this.histogramRect.Height );

            for ( int i = 0; i < this.data.Length; ++i )
            {
                decimal segment = this.data[i].Count;
                // Empty bins get no bar, and each bar is one pixel narrower than its segment,
                // which leaves a gap between bars.
                if ( segment != 0 )
                {
                    double left = this.histogramRect.Left + (i * this.segmentWidth);
                    double top = (int)ChartHelpers.InterpolateCoordinate( segment, minCount, maxCount, this.histogramRect.Top, this.histogramRect.Height );
                    Rect bar = new Rect( left, top, this.segmentWidth - 1, barBottom - top );
                    dc.DrawRectangle( this.clSS0, null, bar );
                }
            }

            // These locals shadow the min and max fields and hold only their formatted text.
            string min = this.min.FormatNumber( this.colFormat );
            string max = this.max.FormatNumber( this.colFormat );

            FormattedText ftMin = WpfUtil.FormatText( min, this.fontName, this.fontSize, false, this.clBF );
            dc.DrawText( ftMin, new Point( this.bottomInfoRect.Left, this.bottomInfoRect.Top ) );

            FormattedText ftMax = WpfUtil.FormatText( max, this.fontName, this.fontSize, false, this.clBF );
            dc.DrawText( ftMax, new Point( this.bottomInfoRect.Right - ftMax.Width, this.bottomInfoRect.Top ) );

            // The title drawn last lies on top. While the start handle is dragged it is drawn
            // last; otherwise the end handle is.
            if ( this.isDraggingStart )
            {
                this.selectionEndTraits = RenderTitle( dc, xSelectionMax, selectionMaxCopy, this.isDraggingEnd || !IsDragging() );
                this.selectionStartTraits = RenderTitle( dc, xSelectionMin, selectionMinCopy, this.isDraggingStart || !IsDragging() );
            }
            else
            {
                this.selectionStartTraits = RenderTitle( dc, xSelectionMin, selectionMinCopy, this.isDraggingStart || !IsDragging() );
                this.selectionEndTraits = RenderTitle( dc, xSelectionMax, selectionMaxCopy, this.isDraggingEnd || !IsDragging() );
            }
        }

        /// <summary>
        /// Places the pointer with its bottom on topInfoRect.Bottom, centered on x, and draws the
        /// handle line down the histogram. The value box sits above the pointer, is at least as
        /// wide as the pointer, and is clamped inside topInfoRect. It returns the box and the
        /// pointer for hit tests.
        /// </summary>
        private Tuple<Rect, Geometry> RenderTitle( DrawingContext dc, double x, decimal valueCopy, bool active )
        {
            x = WpfHelpers.RoundToHalfPixel( x );

            // Each handle gets its own clone, so setting the transform does not move the shared
            // template geometry.
            Geometry gmCopy = this.selectionRectGm.Clone();

            double y = this.topInfoRect.Bottom - gmCopy.Bounds.Height;
            double middle = x - (gmCopy.Bounds.Width / 2);
            gmCopy.Transform = new TranslateTransform( middle, y );
            dc.DrawGeometry( this.clBlock, null, gmCopy );

            dc.DrawLine( this.prBlockPen, new Point( x, this.histogramRect.Top ), new Point( x, this.histogramRect.Bottom ) );

            FormattedText ft = WpfUtil.FormatText( valueCopy.FormatNumber( this.colFormat ), this.fontName, this.fontSize, false, this.clBlock );
            // Four pixels of padding, two on each side; the text is drawn two pixels in from the
            // box's top and centered horizontally.
            double titleWidth = ft.Width + 4;
            if ( titleWidth < gmCopy.Bounds.Width )
            {
                titleWidth = gmCopy.Bounds.Width;
            }

            double titleHeight = ft.Height + 4;

            double titleLeft = x - titleWidth / 2;
            double titleTop = y - titleHeight;

            // Clamping keeps labels near the edges visible. For example, x = 5 with a box 40 wide
            // gives a left of -15, which becomes topInfoRect.Left.
            if ( titleLeft < this.topInfoRect.Left )
            {
                titleLeft = this.topInfoRect.Left;
            }

            if ( titleLeft > (this.topInfoRect.Right - titleWidth) )
            {
                titleLeft = this.topInfoRect.Right - titleWidth;
            }

            Rect titleRect = new Rect( titleLeft, titleTop, titleWidth, titleHeight );
            titleRect = WpfHelpers.SnapRectToPixels( titleRect );
            dc.DrawRectangle( Brushes.White, this.prBlockPen, titleRect );
            dc.DrawText( ft, new Point( titleLeft + (titleWidth - ft.Width) / 2, titleTop + 2 ) );

            return new Tuple<Rect, Geometry>( titleRect, gmCopy );
        }
        #endregion 

        #region (MouseActionRegion)
        /// <summary>
        /// Maps the click to a value and takes as tolerance five pixels' worth of value. For
        /// example, a range of 0 to 1000 over 500 px is 2 per pixel, so the tolerance is 10, and a
        /// click at 103 with selectionMin 100 grabs the start handle.
        /// </summary>
        protected override void OnMouseDown( System.Windows.Input.MouseButtonEventArgs e )
        {
            if ( IsSingleBin() || this.data.IsListNullOrEmpty() )
            {
                return;
            }

            if ( e.ChangedButton != System.Windows.Input.MouseButton.Left )
            {
                return;
            }

            Point pt = e.GetPosition( this );

            decimal value = CalculateValue( pt.X, this.histogramRect.Left, this.histogramWidth, this.min, this.max );
            decimal precision = CalculatePrecision( this.min, this.max, this.histogramWidth ) * 5;

            this.isDraggingStart = false;
            this.isDraggingEnd = false;

            // The start handle is tested first, so when both handles are within tolerance the
            // start handle wins.
            if ( value.IsBetween( this.selectionMin - precision, this.selectionMin + precision ) )
            {
                this.isDraggingStart = true;
            }
            else if ( value.IsBetween( this.selectionMax - precision, this.selectionMax + precision ) )
            {
                this.isDraggingEnd = true;
            }

            // If neither line is near, a hit on a handle's title box or pointer shape also grabs
            // it.
            if ( !IsDragging() )
            {
                this.isDraggingStart = this.selectionStartTraits.Item1.Contains( pt ) || this.selectionStartTraits.Item2.FillContains( pt );
                if ( !this.isDraggingStart )
                {
                    this.isDraggingEnd = this.selectionEndTraits.Item1.Contains( pt ) || this.selectionEndTraits.Item2.FillContains( pt );
                }
            }

            // Capturing the mouse keeps the move and up events coming when the pointer leaves the
            // control mid-drag.
            if ( this.isDraggingStart || this.isDraggingEnd )
            {
                this.CaptureMouse();
                this.InvalidateVisual();
            }

            base.OnMouseDown( e );
        }

        protected override void OnMouseMove( System.Windows.Input.MouseEventArgs e )
        {
            Point pt = e.GetPosition( this );

            // Not dragging: shows a resize cursor wherever OnMouseDown would grab a handle, using
            // the same tests, and refreshes the tooltip.
            if ( !this.isDraggingStart && !this.isDraggingEnd )
            {
                if ( !IsSingleBin() && !this.data.IsListNullOrEmpty() )
                {
                    decimal value = CalculateValue( pt.X, this.histogramRect.Left, this.histogramWidth, this.min, this.max );
                    decimal precision = CalculatePrecision( this.min, this.max, this.histogramWidth ) * 5;

                    if ( value.IsBetween( this.selectionMin - precision, this.selectionMin + precision ) || value.IsBetween( this.selectionMax - precision, this.selectionMax + precision ) ||
                        this.selectionStartTraits.Item1.Contains( pt ) || this.selectionStartTraits.Item2.FillContains( pt ) ||
                        this.selectionEndTraits.Item1.Contains( pt ) || this.selectionEndTraits.Item2.FillContains( pt ) )
                    {
                        this.Cursor = System.Windows.Input.Cursors.SizeWE;
                    }
                    else
                    {
                        this.Cursor = System.Windows.Input.Cursors.Arrow;
                    }
                }

                UpdateToolTip( pt );
            }
            else
            {
                // Moves with the left button released are ignored while a drag flag is still set.
                if ( e.LeftButton != System.Windows.Input.MouseButtonState.Pressed )
                {
                    return;
                }

                if ( this.isDraggingStart )
                {
                    // The drag maps the position with histogramWidth, as drawing and hit-testing do.
                    this.selectionMin = CalculateValue( pt.X, this.histogramRect.Left, this.histogramWidth, this.min, this.max );
                }
                else if ( this.isDraggingEnd )
                {
                    this.selectionMax = CalculateValue( pt.X, this.histogramRect.Left, this.histogramWidth, this.min, this.max );
                }

                // Both ends are clamped to the data range. A handle may pass the other one here;
                // the order is restored in OnMouseUp.
                NumberUtil.MakeBetween( ref this.selectionMin, this.min, this.max );
                NumberUtil.MakeBetween( ref this.selectionMax, this.min, this.max );

                this.InvalidateVisual();
                this.onSelectionChanged?.Invoke();
            }

            base.OnMouseMove( e );
        }

        /// <summary>
        /// Ends any drag, restores the order of the range and releases the capture. It returns
        /// early when the data is a single bin.
        /// </summary>
        protected override void OnMouseUp( System.Windows.Input.MouseButtonEventArgs e )
        {
            if ( IsSingleBin() )
            {
                return;
            }

            this.isDraggingStart = false;
            this.isDraggingEnd = false;

            if ( this.selectionMin > this.selectionMax )
            {
                HelperUtil.Swap( ref this.selectionMin, ref this.selectionMax );
            }

            this.ReleaseMouseCapture();
            this.Cursor = System.Windows.Input.Cursors.Arrow;

            base.OnMouseUp( e );
        }
        #endregion

        #region (MethodRegion)
        /// <summary>
        /// Wants one bin per 25 px, rounded down to a multiple of 5. For example, a width of 380
        /// gives 15, and 360 gives 14, which becomes 10. The callback fires only when the count
        /// changes. Before layout histogramRect is empty, which gives 0.
        /// </summary>
        public void UpdateTickStep()
        {
            Update();

            if ( IsSingleBin() )
            {
                return;
            }

            int histogramSize = (int)Math.Floor( this.histogramRect.Width / 25 );
            int newHisogramSize = 5 * (histogramSize / 5);
            if ( newHisogramSize != this.precision )
            {
                this.precision = newHisogramSize;
                this.onRefreshHistogramRequested?.Invoke();
            }
        }

        /// <summary>
        /// Null or empty input clears the control. Otherwise the range spans every bin, and the
        /// selection is reset on the first set after a clear or else clamped to the new range.
        /// </summary>
        public void SetBins( HistogramBin[] data )
        {
            if ( data.IsListNullOrEmpty() )
            {
                this.ClearBins();
                return;
            }

            this.min = data.Min( e => e.Lower );
            this.max = data.Max( e => e.Upper );

            if ( this.resetSliders )
            {
                this.selectionMin = this.min;
                this.selectionMax = this.max;
            }
            else
            {
                NumberUtil.MakeBetween( ref this.selectionMin, this.min, this.max );
                NumberUtil.MakeBetween( ref this.selectionMax, this.min, this.max );
            }

            this.data = data;

            this.InvalidateVisual();

            this.resetSliders = false;
        }

        /// <summary>
        /// Zeroes the range and the selection and drops the bins; the next SetBins selects the full
        /// range again.
        /// </summary>
        public void ClearBins()
        {
            this.min = 0;
            this.max = 0;
            this.selectionMin = 0;
            this.selectionMax = 0;
            this.data = null;

            this.InvalidateVisual();

            this.resetSliders = true;
        }

        /// <summary>
        /// Tooltip grid with an auto-width label column and a value column capped at 500 px.
        /// </summary>
        private void InitializePointInfoGrid()
        {
            this.pointInfoGrid = new Grid();
            this.pointInfoGrid.ColumnDefinitions.Add( new ColumnDefinition { Width = GridLength.Auto } );
            this.pointInfoGrid.ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength( 1, GridUnitType.Star ), MaxWidth = 500 } );

            this.toolTip = new HoverPopup( this, pointInfoGrid );
        }

        /// <summary>
        /// Gives label/value rows for the tooltip. A single bin shows its value and count when x is
        /// inside the centered block; otherwise it finds the bar under x and shows it only when the
        /// pointer's y lies within that bar's height.
        /// </summary>
        private List<Tuple<string, string>> GetPtInfo( Point pt )
        {
            List<Tuple<string, string>> resultList = new List<Tuple<string, string>>();

            if ( IsSingleBin() )
            {
                if ( IsPointInExplanationRect( pt.X ) )
                {
                    resultList.Add( new Tuple<string, string>( "Value: ", this.data[0].Upper.ToString() ) );
                    resultList.Add( new Tuple<string, string>( "Count: ", this.data[0].Count.ToString( "#,###" ) ) );
                }
            }
            else if ( !this.data.IsListNullOrEmpty() )
            {
                int barIndex = ChartHelpers.CoordinateToIndex( pt.X, 0, this.histogramRect.Left, this.segmentWidth, this.data.Length );

                // The pointer can be outside the bars, so the index is range-checked before use.
                if ( barIndex.IsBetween( 0, this.data.Length - 1 ) )
                {
                    decimal min = 0;
                    decimal max = this.data.Max( e => e.Count );

                    // Turns the pointer's y back into a count on the same 0-to-max scale as the
                    // bars, so it can be compared with the bar's count.
                    decimal mouseDataValue = ChartHelpers.ReverseInterpolateFromEnd( pt.Y, this.histogramRect.Top, this.histogramRect.Height, min, max );
                    if ( mouseDataValue.IsBetween( 0, this.data[barIndex].Count ) )
                    {
                        resultList.Add( new Tuple<string, string>( "Value From: ", this.data[barIndex].Lower.ToString() ) );
                        resultList.Add( new Tuple<string, string>( "Value To: ", this.data[barIndex].Upper.ToString() ) );
                        resultList.Add( new Tuple<string, string>( "Count: ", this.data[barIndex].Count.ToString( "#,###" ) ) );
                    }
                }
            }

            return resultList;
        }

        /// <summary>
        /// Hides the tooltip when there is nothing to show. Otherwise it rebuilds one grid row per
        /// entry and opens the tooltip 10 px right of and below the pointer.
        /// </summary>
        private void UpdateToolTip( Point pt )
        {
            List<Tuple<string, string>> resultList = GetPtInfo( pt );

            if ( resultList.IsListNullOrEmpty() )
            {
                toolTip.IsOpen = false;
                return;
            }

            this.pointInfoGrid.RowDefinitions.Clear();
            this.pointInfoGrid.Children.Clear();
            foreach ( Tuple<string, string> tpl in resultList )
            {
                this.pointInfoGrid.RowDefinitions.Add( new RowDefinition() );
                WpfUtil.AddToGrid( new TextBlock { Text = tpl.Item1, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness( 3 ), MaxWidth = 500, TextTrimming = TextTrimming.CharacterEllipsis }, this.pointInfoGrid, 0, this.pointInfoGrid.RowDefinitions.Count - 1, 1, 1 );
                WpfUtil.AddToGrid( new TextBlock { Text = tpl.Item2, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness( 3 ) }, this.pointInfoGrid, 1, this.pointInfoGrid.RowDefinitions.Count - 1, 1, 1 );
            }

            toolTip.UpdateLayout();
            toolTip.HorizontalOffset = pt.X + 10;
            toolTip.VerticalOffset = pt.Y + 10;
            toolTip.IsOpen = true;
        }

        /// <summary>
        /// Linear value-to-x mapping; an empty range returns the left edge to avoid dividing by
        /// zero. For example, value 250 over 0 to 1000 with offset 10 and size 293 gives 10 + 73.25
        /// = 83.25.
        /// </summary>
        private double GetTitleHorizontalPosition( decimal value, decimal min, decimal max, double rectOffset, double rectSize )
        {
            if ( min == max )
            {
                return rectOffset;
            }

            return rectOffset + rectSize * (double)( value - min ) / (double)(max - min);
        }

        /// <summary>
        /// Value per pixel, zero for an empty range. For example, 0 to 1000 over 500 px gives 2.
        /// </summary>
        private decimal CalculatePrecision( decimal minimum, decimal maximum, double size )
        {
            if ( minimum == maximum )
            {
                return 0;
            }

            return ( maximum - minimum ) / (decimal)size;
        }

        /// <summary>
        /// Inverse of GetTitleHorizontalPosition, computed in double. For example, position 83.25
        /// with offset 10, size 293 and range 0 to 1000 gives back 250.
        /// </summary>
        private decimal CalculateValue( double pos, double rectOffset, double rectSize, decimal min, decimal max )
        {
            double decimalMin = (double)min;
            double decimalMax = (double)max;

            return (decimal)( decimalMin + ( ( pos - rectOffset ) * ( decimalMax - decimalMin ) / rectSize ) );
        }

        /// <summary>
        /// Same arithmetic as RenderHistogramInRangeExplanation, so tooltip hits match the drawn
        /// block.
        /// </summary>
        private bool IsPointInExplanationRect( double x )
        {
            double halfRectWidth = Math.Floor( this.histogramRect.Width / 3 );
            double rectLeft = this.histogramRect.Left + Math.Floor( (this.histogramRect.Width - halfRectWidth) / 2 );
            double rectRight = rectLeft + halfRectWidth;

            return x.IsBetween( rectLeft, rectRight );
        }

        /// <summary>
        /// Lays out the control: a 20 px title band on top, 10 px side margins and a 10 px label
        /// band below the bars. For example, 320 by 100 gives histogramRect (10, 20, 300, 70) with
        /// labels at y = 90. Before layout, when a size is zero, all values are kept as they were.
        /// </summary>
        private void Update()
        {
            if ( this.ActualWidth == 0 || this.ActualHeight == 0 )
            {
                return;
            }

            this.ptClientRect = new Rect( 0, 0, this.ActualWidth, this.ActualHeight );
            this.histogramRect = new Rect( 10, 20, this.ActualWidth - 20, this.ActualHeight - 30 );
            this.bottomInfoRect = new Rect( this.histogramRect.Left, this.histogramRect.Bottom, this.histogramRect.Width, 10 );
            this.topInfoRect = new Rect( 0, 0, this.ActualWidth, 20 );

            if ( !this.data.IsListNullOrEmpty() )
            {
                // Without bins the segment and histogram widths keep their previous values.
                this.segmentWidth = Math.Floor( this.histogramRect.Width / this.data.Length );
                this.histogramWidth = ( this.segmentWidth * this.data.Length ) - 1;
            }
        }

        public void Refresh()
        {
            this.InvalidateVisual();
        }
        #endregion

        #region (PropertyMethods)
        public decimal GetSelectedMin()
        {
            return this.selectionMin;
        }

        public decimal GetSelectedMax()
        {
            return this.selectionMax;
        }

        /// <summary>
        /// Clamps both ends to the data range and orders them before storing, then redraws.
        /// </summary>
        public void SetSelection( decimal selMin, decimal selMax )
        {
            NumberUtil.MakeBetween( ref selMin, this.min, this.max );
            NumberUtil.MakeBetween( ref selMax, this.min, this.max );

            if ( selMin > selMax )
            {
                HelperUtil.Swap( ref selMin, ref selMax );
            }

            this.selectionMin = selMin;
            this.selectionMax = selMax;

            this.InvalidateVisual();
        }

        private bool IsDragging()
        {
            return this.isDraggingStart || this.isDraggingEnd;
        }

        /// <summary>
        /// True only for exactly one bin whose Lower equals its Upper; a single bin with a real
        /// width is drawn as a normal histogram.
        /// </summary>
        public bool IsSingleBin()
        {
            return !this.data.IsListNullOrEmpty() && this.data.Length == 1 && this.data[ 0 ].Lower == this.data[ 0 ].Upper;
        }

        public Color GetBackgroundColor()
        {
            return this.clBAColor;
        }

        /// <summary>
        /// Freezing makes the brush immutable, so WPF does not track changes to it.
        /// </summary>
        public void SetBackgroundColor( Color value )
        {
            this.clBAColor = value;
            this.clBA = new SolidColorBrush( this.clBAColor );
            this.clBA.Freeze();
        }

        public Color GetTextColor()
        {
            return this.clBFColor;
        }

        public void SetTextColor( Color value )
        {
            this.clBFColor = value;
            this.clBF = new SolidColorBrush( this.clBFColor );
            this.clBF.Freeze();
        }

        public Color GetBarColor()
        {
            return this.clSS0Color;
        }

        public void SetBarColor( Color value )
        {
            this.clSS0Color = value;
            this.clSS0 = new SolidColorBrush( this.clSS0Color );
            this.clSS0.Freeze();
        }

        public Color GetHandleColor()
        {
            return this.clBlockColor;
        }

        /// <summary>
        /// The handle color also builds the one-pixel pen used for the handle lines and the title
        /// box borders.
        /// </summary>
        public void SetHandleColor( Color value )
        {
            this.clBlockColor = value;
            this.clBlock = new SolidColorBrush( this.clBlockColor );
            this.clBlock.Freeze();
            this.prBlockPen = new Pen( this.clBlock, 1 );
            this.prBlockPen.Freeze();
        }

        public Color GetSelectionColor()
        {
            return this.clSelColor;
        }

        public void SetSelectionColor( Color value )
        {
            this.clSelColor = value;
            this.clSel = new SolidColorBrush( this.clSelColor );
            this.clSel.Freeze();
        }

        public Color GetAxisColor()
        {
            return this.clSS1Color;
        }

        /// <summary>
        /// The axis color also builds the one-pixel pen used for the baseline.
        /// </summary>
        public void SetAxisColor( Color value )
        {
            this.clSS1Color = value;
            this.clSS1 = new SolidColorBrush( this.clSS1Color );
            this.clSS1.Freeze();
            this.prSS1Pen = new Pen( this.clSS1, 1 );
            this.prSS1Pen.Freeze();
        }
        #endregion
    }
}

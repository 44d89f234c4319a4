/*
 * A canvas control that draws a histogram of decimal bins and lets the user pick a range [lower,
 * upper] by dragging two handles. SetBins derives the value range from the bins and either resets
 * the selection to that full range or clamps it into it. OnRender recomputes the layout rectangles
 * from the current size, then draws either a single centred bar or the full histogram with
 * shading, labels and handles. DrawHistogram stores the handle hit areas, which the mouse handlers
 * read to start a drag, move a selection bound and then reorder the bounds on release. Size
 * changes are debounced through a timer that recalculates the tick step and reports changes.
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

namespace App.Views
{
	internal sealed class HistogramRangeSlider : Canvas
	{
		private ColumnFormat valueFormat;
		private int tickStep;
		private decimal minValue;
		private decimal maxValue;
		/// <summary>
		/// During a drag the lower bound may pass the upper one. OnMouseUp swaps them back so that
		/// lower &lt;= upper.
		/// </summary>
		private decimal lowerSelection;
		private decimal upperSelection;
		private HistogramBin[] bins;
		private Rect bounds;
		private Rect plotArea;
		private Rect labelArea;
		private Rect handleArea;
		/// <summary>
		/// binWidth is a whole number of pixels per bin. histogramWidth is binWidth times the bin
		/// count minus one, and it is the pixel span used for value and x conversion.
		/// </summary>
		private double binWidth;
		private double histogramWidth;
		private bool draggingLower;
		private bool draggingUpper;
		/// <summary>
		/// The label box and the translated handle geometry from the last DrawHistogram. These are
		/// assigned only there and are used by the mouse hit tests.
		/// </summary>
		private Tuple<Rect, Geometry> lowerHandle;
		private Tuple<Rect, Geometry> upperHandle;
		private DispatcherTimer resizeTimer;
		private Action stepChangedCallback;
		private Action selectionChangedCallback;
		private TooltipPopup tooltip;
		private Grid tooltipGrid;
		private Color rangeColor;
		private Color labelColor;
		private Color binColor;
		private Color handleColor;
		private Color shadeColor;
		private Color axisColor;
		private Brush rangeBrush;
		private Brush labelBrush;
		private Brush binBrush;
		private Brush handleBrush;
		private Brush shadeBrush;
		private Brush axisBrush;
		private Pen handlePen;
		private Pen axisPen;

		private string labelFontFamily = StringLookup.beh(-1811162727);

		private int labelFontSize = 11;

		private bool shadeBetween = true;

		private Geometry handleShape = Geometry.Parse(StringLookup.beh(-1811186084));

		/// <summary>
		/// This is true at start and after ClearBins, so that the next SetBins selects the full
		/// range. After that, later SetBins calls only clamp the existing selection.
		/// </summary>
		private bool resetSelection = true;

		public HistogramRangeSlider()
		{
			SetRangeColor((Color)FindResource(StringLookup.beh(-1811262498)));
			SetLabelColor((Color)FindResource(StringLookup.beh(-1811262526)));
			SetBinColor((Color)ColorConverter.ConvertFromString(StringLookup.beh(-1811243270)));
			SetHandleColor(Colors.Red);
			SetShadeColor(Colors.WhiteSmoke);
			SetAxisColor(Colors.LightGray);
			base.Focusable = true;
			base.FocusVisualStyle = null;
			base.SnapsToDevicePixels = true;
			base.UseLayoutRounding = true;
			TextOptions.SetTextRenderingMode(this, TextRenderingMode.Auto);
			TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
			TextOptions.SetTextHintingMode(this, TextHintingMode.Fixed);
			CreateTooltip();
			Loaded += OnLoaded;
			// Each resize restarts the timer, so tick recalculation runs once after resizing
			// settles rather than on every size step.
			base.SizeChanged += delegate(object sender, SizeChangedEventArgs args)
			{
				resizeTimer.Stop();
				resizeTimer.Start();
			};
			resizeTimer = ControlFactory.blc(500, true, OnResizeTimer);
			// Runs once immediately. This stops the timer and computes an initial tick step.
			OnResizeTimer(this, EventArgs.Empty);
		}

		public string GetLabelFontFamily()
		{
			return labelFontFamily;
		}

		public void SetLabelFontFamily(string value)
		{
			labelFontFamily = value;
		}

		public int GetLabelFontSize()
		{
			return labelFontSize;
		}

		public void SetLabelFontSize(int value)
		{
			labelFontSize = value;
		}

		public bool IsShadeBetween()
		{
			return shadeBetween;
		}

		public void SetShadeBetween(bool value)
		{
			shadeBetween = value;
		}

		public ColumnFormat GetValueFormat()
		{
			return valueFormat;
		}

		public void SetValueFormat(ColumnFormat value)
		{
			valueFormat = value;
		}

		public int GetTickStep()
		{
			return tickStep;
		}

		public void SetTickStep(int value)
		{
			tickStep = value;
		}

		public Action GetStepChangedCallback()
		{
			return stepChangedCallback;
		}

		public void SetStepChangedCallback(Action value)
		{
			stepChangedCallback = value;
		}

		public Action GetSelectionChangedCallback()
		{
			return selectionChangedCallback;
		}

		public void SetSelectionChangedCallback(Action value)
		{
			selectionChangedCallback = value;
		}

		private void OnLoaded(object sender, RoutedEventArgs args)
		{
			// Stopping the timer afterwards drops any pending debounced run, because the step was
			// just recalculated.
			RecalculateTickStep();
			resizeTimer.Stop();
		}

		private void OnResizeTimer(object sender, EventArgs args)
		{
			resizeTimer.Stop();
			RecalculateTickStep();
		}

		protected override void OnRender(DrawingContext e)
		{
			if (WpfUtil.IsDesignMode())
			{
				return;
			}
			if (CollectionUtil.IsListNullOrEmpty(bins))
			{
				return;
			}
			// Layout is refreshed before drawing so that every rectangle matches the current
			// ActualWidth and ActualHeight.
			UpdateLayoutRects();
			e.DrawRectangle(rangeBrush, null, bounds);
			double num = ItemHighlighter.ecn(labelArea.Top);
			e.DrawLine(axisPen, new Point(bounds.Left, num), new Point(bounds.Right, num));
			if (IsSingleValue())
			{
				DrawSingleValue(e);
			}
			else
			{
				DrawHistogram(e);
			}
		}

		private void DrawSingleValue(DrawingContext context)
		{
			// The single bar is a third of the plot width and centred. For example, a plot 300
			// wide starting at 10 gives a 100-wide bar starting at x 110.
			double num = Math.Floor(plotArea.Width / 3.0);
			double left = plotArea.Left + Math.Floor((plotArea.Width - num) / 2.0);
			Rect rectangle = new Rect(left, plotArea.Top, num, plotArea.Height);
			context.DrawRectangle(binBrush, null, rectangle);
			FormattedText formattedText = WpfUtil.FormatText(ContractsUtil.FormatNumber(bins[0].Lower, GetValueFormat(), null), GetLabelFontFamily(), GetLabelFontSize(), false, labelBrush);
			context.DrawText(formattedText, new Point(labelArea.Left + (labelArea.Width - formattedText.Width) / 2.0, labelArea.Top));
		}

		private void DrawHistogram(DrawingContext context)
		{
			// Local copies are put in order so that pixel positions are correct even while a drag
			// has the fields reversed.
			decimal num = lowerSelection;
			decimal num2 = upperSelection;
			if (num > num2)
			{
				HelperUtil.Swap(ref num, ref num2);
			}
			int num3 = (int)ValueToX(num, minValue, maxValue, plotArea.Left, histogramWidth);
			int num4 = (int)ValueToX(num2, minValue, maxValue, plotArea.Left, histogramWidth);
			// In shade-between mode the selected band is filled. Otherwise only the parts outside
			// the selection are filled, and each part only when the selection stops short of that
			// end.
			if (IsShadeBetween())
			{
				if (lowerSelection != upperSelection)
				{
					Rect rect = new Rect(num3, plotArea.Top, num4 - num3, plotArea.Height);
					rect = ItemHighlighter.ecm(rect);
					context.DrawRectangle(shadeBrush, null, rect);
				}
			}
			else
			{
				if (lowerSelection > minValue)
				{
					Rect rect2 = new Rect(plotArea.Left, plotArea.Top, num3 - plotArea.Left, plotArea.Height);
					rect2 = ItemHighlighter.ecm(rect2);
					context.DrawRectangle(shadeBrush, null, rect2);
				}
				if (upperSelection < maxValue)
				{
					Rect rect3 = new Rect(num4, plotArea.Top, plotArea.Right - (double)num4, plotArea.Height);
					rect3 = ItemHighlighter.ecm(rect3);
					context.DrawRectangle(shadeBrush, null, rect3);
				}
			}
			// Bar heights scale from 0 up to the largest bin count. num5 is the y that Icons.jhn
			// gives for a count of zero, and it serves as the bottom of every bar.
			decimal min = 0m;
			decimal max = this.bins.Max((HistogramBin bin) => bin.Count);
			double num5 = (int)Icons.jhn(min, min, max, plotArea.Top, plotArea.Height);
			for (int i = 0; i <= this.bins.Length - 1; i++)
			{
				decimal num6 = this.bins[i].Count;
				// Empty bins draw nothing. Each drawn bar is one pixel narrower than binWidth,
				// leaving a gap between bars.
				if (!(num6 == 0m))
				{
					double left = plotArea.Left + (double)i * binWidth;
					double num7 = (int)Icons.jhn(num6, min, max, plotArea.Top, plotArea.Height);
					Rect rectangle = new Rect(left, num7, binWidth - 1.0, num5 - num7);
					context.DrawRectangle(binBrush, null, rectangle);
				}
			}
			string text = ContractsUtil.FormatNumber(minValue, GetValueFormat(), null);
			string text2 = ContractsUtil.FormatNumber(maxValue, GetValueFormat(), null);
			FormattedText formattedText = WpfUtil.FormatText(text, GetLabelFontFamily(), GetLabelFontSize(), false, labelBrush);
			context.DrawText(formattedText, new Point(labelArea.Left, labelArea.Top));
			formattedText = WpfUtil.FormatText(text2, GetLabelFontFamily(), GetLabelFontSize(), false, labelBrush);
			context.DrawText(formattedText, new Point(labelArea.Right - formattedText.Width, labelArea.Top));
			// The handle being dragged is drawn last so it appears on top. lowerHandle always
			// receives the smaller value's position, so after a drag crosses the other handle, the
			// field follows position rather than the bound being dragged.
			if (draggingLower)
			{
				upperHandle = DrawHandle(context, num4, num2, draggingUpper || !IsDragging());
				lowerHandle = DrawHandle(context, num3, num, draggingLower || !IsDragging());
			}
			else
			{
				lowerHandle = DrawHandle(context, num3, num, draggingLower || !IsDragging());
				upperHandle = DrawHandle(context, num4, num2, draggingUpper || !IsDragging());
			}
		}

		/// <summary>
		/// The cloned shape is placed so that its bottom sits on the bottom of the handle strip and
		/// it is centred on x. A vertical line is drawn through the plot. A value label box sits
		/// above the shape.
		/// </summary>
		private Tuple<Rect, Geometry> DrawHandle(DrawingContext context, double x, decimal value, bool active)
		{
			x = ItemHighlighter.ecn(x);
			Geometry geometry = handleShape.Clone();
			double bottom = handleArea.Bottom;
			double num = bottom - geometry.Bounds.Height;
			double num2 = x;
			Rect shapeBounds = geometry.Bounds;
			double num3 = num2 - shapeBounds.Width / 2.0;
			geometry.Transform = new TranslateTransform(num3, num);
			context.DrawGeometry(handleBrush, null, geometry);
			context.DrawLine(handlePen, new Point(x, plotArea.Top), new Point(x, plotArea.Bottom));
			FormattedText obj = WpfUtil.FormatText(ContractsUtil.FormatNumber(value, GetValueFormat(), null), GetLabelFontFamily(), GetLabelFontSize(), false, handleBrush);
			// The box is the text width plus 4, and never narrower than the shape. It is then
			// clamped inside the handle strip. For example, text 30 wide at x 12 gives a 34-wide
			// box whose left edge of -5 is moved to 0.
			double num4 = obj.Width + 4.0;
			shapeBounds = geometry.Bounds;
			if (num4 < shapeBounds.Width)
			{
				shapeBounds = geometry.Bounds;
				num4 = shapeBounds.Width;
			}
			double height = obj.Height;
			double num5 = height + 4.0;
			double num6 = x - num4 / 2.0;
			double num7 = num - num5;
			if (num6 < handleArea.Left)
			{
				num6 = handleArea.Left;
			}
			if (num6 > handleArea.Right - num4)
			{
				num6 = handleArea.Right - num4;
			}
			Rect rect = new Rect(num6, num7, num4, num5);
			rect = ItemHighlighter.ecm(rect);
			context.DrawRectangle(Brushes.White, handlePen, rect);
			context.DrawText(obj, new Point(num6 + (num4 - obj.Width) / 2.0, num7 + 2.0));
			// The returned box and placed geometry become the hit areas that OnMouseDown and
			// OnMouseMove test.
			return new Tuple<Rect, Geometry>(rect, geometry);
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			if (IsSingleValue() || CollectionUtil.IsListNullOrEmpty(bins))
			{
				return;
			}
			if (e.ChangedButton != MouseButton.Left)
			{
				return;
			}
			Point position = e.GetPosition(this);
			decimal num = XToValue(position.X, plotArea.Left, histogramWidth, minValue, maxValue);
			// The grab tolerance is 5 pixels converted to value units. The lower bound is tested
			// first, so when both bounds lie within reach, the lower one wins.
			decimal num2 = ValuePerPixel(minValue, maxValue, histogramWidth) * 5m;
			draggingLower = false;
			draggingUpper = false;
			if (NumberUtil.IsBetween(num, lowerSelection - num2, lowerSelection + num2, true, true))
			{
				draggingLower = true;
			}
			else if (NumberUtil.IsBetween(num, upperSelection - num2, upperSelection + num2, true, true))
			{
				draggingUpper = true;
			}
			// When neither bound is close enough, clicking on a handle's label box or its shape
			// also starts a drag.
			if (!IsDragging())
			{
				draggingLower = (lowerHandle.Item1.Contains(position) || lowerHandle.Item2.FillContains(position));
				if (!draggingLower)
				{
					draggingUpper = (upperHandle.Item1.Contains(position) || upperHandle.Item2.FillContains(position));
				}
			}
			if (draggingLower || draggingUpper)
			{
				// Capturing the mouse keeps move and up events arriving while the pointer is
				// outside the control.
				CaptureMouse();
				InvalidateVisual();
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			Point position = e.GetPosition(this);
			// Without a drag, the cursor signals whether a handle is within reach, and the tooltip
			// follows the pointer.
			if (!draggingLower && !draggingUpper)
			{
				if (!IsSingleValue() && !CollectionUtil.IsListNullOrEmpty(bins))
				{
					decimal num = XToValue(position.X, plotArea.Left, histogramWidth, minValue, maxValue);
					decimal num2 = ValuePerPixel(minValue, maxValue, histogramWidth) * 5m;
					if (NumberUtil.IsBetween(num, lowerSelection - num2, lowerSelection + num2, true, true) || NumberUtil.IsBetween(num, upperSelection - num2, upperSelection + num2, true, true) || lowerHandle.Item1.Contains(position) || lowerHandle.Item2.FillContains(position) || upperHandle.Item1.Contains(position) || upperHandle.Item2.FillContains(position))
					{
						Cursor = Cursors.SizeWE;
					}
					else
					{
						Cursor = Cursors.Arrow;
					}
				}
				ShowTooltip(position);
			}
			else
			{
				if (e.LeftButton != MouseButtonState.Pressed)
				{
					return;
				}
				if (draggingLower)
				{
					// The pointer's value is written without ordering the bounds. Clamping to
					// [minValue, maxValue] follows, and the callback fires on every move.
					lowerSelection = XToValue(position.X, plotArea.Left, histogramWidth, minValue, maxValue);
				}
				else if (draggingUpper)
				{
					upperSelection = XToValue(position.X, plotArea.Left, histogramWidth, minValue, maxValue);
				}
				NumberUtil.MakeBetween(ref lowerSelection, minValue, maxValue);
				NumberUtil.MakeBetween(ref upperSelection, minValue, maxValue);
				InvalidateVisual();
				GetSelectionChangedCallback()?.Invoke();
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			if (IsSingleValue())
			{
				return;
			}
			draggingLower = false;
			draggingUpper = false;
			// Restores lower <= upper after a drag that crossed the other handle.
			if (lowerSelection > upperSelection)
			{
				HelperUtil.Swap(ref lowerSelection, ref upperSelection);
			}
			ReleaseMouseCapture();
			Cursor = Cursors.Arrow;
			base.OnMouseUp(e);
		}

		public void RecalculateTickStep()
		{
			UpdateLayoutRects();
			if (IsSingleValue())
			{
				return;
			}
			// One tick per 25 pixels, rounded down to a multiple of 5. A width of 380 gives 15 and
			// a width of 240 gives 5. The callback fires only when the step changes.
			int num = (int)Math.Floor(plotArea.Width / 25.0);
			int num2 = 5 * (num / 5);
			if (num2 != GetTickStep())
			{
				SetTickStep(num2);
				GetStepChangedCallback()?.Invoke();
			}
		}

		public void SetBins(HistogramBin[] newBins)
		{
			if (CollectionUtil.IsListNullOrEmpty(newBins))
			{
				ClearBins();
				return;
			}
			// The range spans the smallest Lower to the largest Upper across all bins. A null or
			// empty array clears everything instead.
			minValue = newBins.Min((HistogramBin bin) => bin.Lower);
			maxValue = newBins.Max((HistogramBin bin) => bin.Upper);
			if (resetSelection)
			{
				lowerSelection = minValue;
				upperSelection = maxValue;
			}
			else
			{
				NumberUtil.MakeBetween(ref lowerSelection, minValue, maxValue);
				NumberUtil.MakeBetween(ref upperSelection, minValue, maxValue);
			}
			bins = newBins;
			InvalidateVisual();
			resetSelection = false;
		}

		public void ClearBins()
		{
			minValue = default(decimal);
			maxValue = default(decimal);
			lowerSelection = default(decimal);
			upperSelection = default(decimal);
			bins = null;
			InvalidateVisual();
			resetSelection = true;
		}

		private void CreateTooltip()
		{
			tooltipGrid = new Grid();
			tooltipGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = GridLength.Auto
			});
			tooltipGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1.0, GridUnitType.Star),
				MaxWidth = 500.0
			});
			tooltip = new TooltipPopup(this, tooltipGrid);
		}

		private List<Tuple<string, string>> GetTooltipRows(Point point)
		{
			List<Tuple<string, string>> list = new List<Tuple<string, string>>();
			if (IsSingleValue())
			{
				if (IsOverSingleBar(point.X))
				{
					// In the single-value case Lower equals Upper, so one value row is shown.
					list.Add(new Tuple<string, string>(StringLookup.beh(-1811195747), bins[0].Upper.ToString()));
					list.Add(new Tuple<string, string>(StringLookup.beh(-1811186311), bins[0].Count.ToString(StringLookup.beh(-1811261753))));
				}
			}
			else if (!CollectionUtil.IsListNullOrEmpty(bins))
			{
				// The bin index from the pointer x is range-checked before use, because positions
				// beside the bars map outside 0 to Length-1.
				int num = Icons.jhp(point.X, 0, plotArea.Left, binWidth, bins.Length);
				if (NumberUtil.IsBetween(num, 0, bins.Length - 1, true, true))
				{
					decimal num2 = 0m;
					decimal num3 = bins.Max((HistogramBin bin) => bin.Count);
					decimal countAtPointer = Icons.jhr(point.Y, plotArea.Top, plotArea.Height, num2, num3);
					// Rows appear only when the pointer's height, mapped back to a count, lies
					// within that bin's bar.
					if (NumberUtil.IsBetween(countAtPointer, 0m, bins[num].Count, true, true))
					{
						list.Add(new Tuple<string, string>(StringLookup.beh(-1811243288), bins[num].Lower.ToString()));
						list.Add(new Tuple<string, string>(StringLookup.beh(-1811243293), bins[num].Upper.ToString()));
						list.Add(new Tuple<string, string>(StringLookup.beh(-1811186311), bins[num].Count.ToString(StringLookup.beh(-1811261753))));
					}
				}
			}
			return list;
		}

		private void ShowTooltip(Point point)
		{
			List<Tuple<string, string>> list = GetTooltipRows(point);
			if (CollectionUtil.IsListNullOrEmpty(list))
			{
				tooltip.IsOpen = false;
				return;
			}
			// The grid is rebuilt from scratch on each call, one row per pair: label in column 0
			// and value in column 1.
			tooltipGrid.RowDefinitions.Clear();
			tooltipGrid.Children.Clear();
			foreach (Tuple<string, string> item in list)
			{
				tooltipGrid.RowDefinitions.Add(new RowDefinition());
				WpfUtil.AddToGrid(new TextBlock
				{
					Text = item.Item1,
					VerticalAlignment = VerticalAlignment.Center,
					Margin = new Thickness(3.0),
					MaxWidth = 500.0,
					TextTrimming = TextTrimming.CharacterEllipsis
				}, tooltipGrid, 0, tooltipGrid.RowDefinitions.Count - 1, 1, 1);
				WpfUtil.AddToGrid(new TextBlock
				{
					Text = item.Item2,
					VerticalAlignment = VerticalAlignment.Center,
					Margin = new Thickness(3.0)
				}, tooltipGrid, 1, tooltipGrid.RowDefinitions.Count - 1, 1, 1);
			}
			tooltip.UpdateLayout();
			tooltip.HorizontalOffset = point.X + 10.0;
			tooltip.VerticalOffset = point.Y + 10.0;
			tooltip.IsOpen = true;
		}

		/// <summary>
		/// Linear mapping from value to pixel. An empty range returns left to avoid dividing by
		/// zero. For example, min 0, max 100, left 10, width 299 and value 50 give 159.5.
		/// </summary>
		private double ValueToX(decimal value, decimal min, decimal max, double left, double width)
		{
			if (min == max)
			{
				return left;
			}
			return left + width * (double)(value - min) / (double)(max - min);
		}

		/// <summary>
		/// Returns 0 for an empty range, which shrinks the grab tolerance to the exact value.
		/// </summary>
		private decimal ValuePerPixel(decimal min, decimal max, double width)
		{
			if (min == max)
			{
				return 0m;
			}
			return (max - min) / (decimal)width;
		}

		/// <summary>
		/// This is the inverse of ValueToX, computed in double. The result is not clamped, so
		/// pointers outside the plot give values beyond the range, and callers clamp or compare
		/// them.
		/// </summary>
		private decimal XToValue(double x, double left, double width, decimal min, decimal max)
		{
			double num = (double)min;
			double num2 = (double)max;
			return (decimal)(num + (x - left) * (num2 - num) / width);
		}

		private bool IsOverSingleBar(double x)
		{
			double num = Math.Floor(plotArea.Width / 3.0);
			double num2 = plotArea.Left + Math.Floor((plotArea.Width - num) / 2.0);
			double max = num2 + num;
			return NumberUtil.IsBetween(x, num2, max, true, true);
		}

		private void UpdateLayoutRects()
		{
			// A zero size keeps the previous rectangles.
			if (base.ActualWidth == 0.0 || base.ActualHeight == 0.0)
			{
				return;
			}
			bounds = new Rect(0.0, 0.0, base.ActualWidth, base.ActualHeight);
			// The layout is a 20-pixel handle strip at the top, a plot with 10-pixel side margins
			// starting at y 20, and a 10-pixel label band under the plot. At 400x150 the plot is
			// (10,20,380,120). With 7 bins, binWidth is floor(380/7) = 54 and histogramWidth is
			// 377.
			plotArea = new Rect(10.0, 20.0, base.ActualWidth - 20.0, base.ActualHeight - 30.0);
			labelArea = new Rect(plotArea.Left, plotArea.Bottom, plotArea.Width, 10.0);
			handleArea = new Rect(0.0, 0.0, base.ActualWidth, 20.0);
			if (!CollectionUtil.IsListNullOrEmpty(bins))
			{
				binWidth = Math.Floor(plotArea.Width / (double)bins.Length);
				histogramWidth = binWidth * (double)bins.Length - 1.0;
			}
		}

		public void Refresh()
		{
			InvalidateVisual();
		}

		public decimal GetLowerSelection()
		{
			return lowerSelection;
		}

		public decimal GetUpperSelection()
		{
			return upperSelection;
		}

		/// <summary>
		/// Values are clamped to the current range and put in order. Unlike a drag, this does not
		/// invoke the selection callback.
		/// </summary>
		public void SetSelection(decimal lower, decimal upper)
		{
			NumberUtil.MakeBetween(ref lower, minValue, maxValue);
			NumberUtil.MakeBetween(ref upper, minValue, maxValue);
			if (lower > upper)
			{
				HelperUtil.Swap(ref lower, ref upper);
			}
			lowerSelection = lower;
			upperSelection = upper;
			InvalidateVisual();
		}

		private bool IsDragging()
		{
			if (!draggingLower)
			{
				return draggingUpper;
			}
			return true;
		}

		/// <summary>
		/// True only for exactly one bin whose Lower equals Upper. Multiple bins, or one bin with
		/// width, draw as a histogram.
		/// </summary>
		public bool IsSingleValue()
		{
			if (!CollectionUtil.IsListNullOrEmpty(bins) && bins.Length == 1)
			{
				return bins[0].Lower == bins[0].Upper;
			}
			return false;
		}

		public Color GetRangeColor()
		{
			return rangeColor;
		}

		public void SetRangeColor(Color value)
		{
			rangeColor = value;
			// Each colour setter builds a frozen brush, and for handle and axis also a frozen
			// 1-pixel pen, so rendering reuses unchangeable objects.
			rangeBrush = new SolidColorBrush(rangeColor);
			rangeBrush.Freeze();
		}

		public Color GetLabelColor()
		{
			return labelColor;
		}

		public void SetLabelColor(Color value)
		{
			labelColor = value;
			labelBrush = new SolidColorBrush(labelColor);
			labelBrush.Freeze();
		}

		public Color GetBinColor()
		{
			return binColor;
		}

		public void SetBinColor(Color value)
		{
			binColor = value;
			binBrush = new SolidColorBrush(binColor);
			binBrush.Freeze();
		}

		public Color GetHandleColor()
		{
			return handleColor;
		}

		public void SetHandleColor(Color value)
		{
			handleColor = value;
			handleBrush = new SolidColorBrush(handleColor);
			handleBrush.Freeze();
			handlePen = new Pen(handleBrush, 1.0);
			handlePen.Freeze();
		}

		public Color GetShadeColor()
		{
			return shadeColor;
		}

		public void SetShadeColor(Color value)
		{
			shadeColor = value;
			shadeBrush = new SolidColorBrush(shadeColor);
			shadeBrush.Freeze();
		}

		public Color GetAxisColor()
		{
			return axisColor;
		}

		public void SetAxisColor(Color value)
		{
			axisColor = value;
			axisBrush = new SolidColorBrush(axisColor);
			axisBrush.Freeze();
			axisPen = new Pen(axisBrush, 1.0);
			axisPen.Freeze();
		}
	}
}

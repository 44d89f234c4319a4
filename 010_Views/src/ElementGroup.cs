/*
 * Keeps the marker shapes drawn on a Canvas for one connector: filled Borders coloured by the edge
 * style and white dashed Rectangles that show only while the group is selected. Both kinds are
 * tracked in lists so ClearMarkers can take them off the same canvas. A click on any Border is
 * re-raised to the group's mouse-down handlers, with the group as sender.
 */
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

internal sealed class ElementGroup
{
	private ConnectorKind edgeStyle;

	private ConnectorItem tag;

	private bool isSelected;

	private MouseButtonEventHandler mouseDown;

	private readonly List<Border> borders = new List<Border>();

	private readonly List<Rectangle> dashedRects = new List<Rectangle>();

	public ElementGroup(ConnectorKind edgeStyle)
	{
		SetEdgeStyle(edgeStyle);
	}

	public ConnectorKind GetEdgeStyle()
	{
		return edgeStyle;
	}

	public void SetEdgeStyle(ConnectorKind edgeStyle)
	{
		this.edgeStyle = edgeStyle;
	}

	public List<Border> GetBorders()
	{
		return borders;
	}

	public List<Rectangle> GetDashedRects()
	{
		return dashedRects;
	}

	public ConnectorItem Tag
	{
		get
		{
			return tag;
		}
		set
		{
			tag = value;
		}
	}

	public void ClearMarkers(Canvas canvas)
	{
		foreach (Border border in GetBorders())
		{
			canvas.Children.Remove(border);
		}
		foreach (Rectangle rect in GetDashedRects())
		{
			canvas.Children.Remove(rect);
		}
		GetBorders().Clear();
		GetDashedRects().Clear();
	}

	public void AddBorder(Canvas canvas, double left, double top, double width, double height)
	{
		if (height > 0.0)
		{
			Border border = new Border
			{
				Background = ConnectorItem.GetBrushFor(GetEdgeStyle())
			};
			Canvas.SetLeft(border, left);
			// The top is floored and the height rounded up to whole units, e.g. top 10.4 and
			// height 5.2 give top 10 and height 6; a height of zero or less adds no border.
			Canvas.SetTop(border, Math.Floor(top));
			border.Height = Math.Ceiling(height);
			border.Width = width;
			border.MouseDown += (sender, e) => OnMouseDown(e);
			GetBorders().Add(border);
			canvas.Children.Add(border);
		}
	}

	public void AddDashedRect(Canvas canvas, double left, double top, double width, double height)
	{
		if (height > 0.0)
		{
			Rectangle rect = new Rectangle
			{
				Stroke = Brushes.White,
				StrokeThickness = 1.0,
				StrokeDashArray = new DoubleCollection { 3.0, 3.0 }
			};
			Canvas.SetTop(rect, top + 2.0);
			left += 2.0;
			// The rectangle is inset by 2 on each side, and a negative height is raised to 1, e.g.
			// height 3 gives 1 while height 4 gives 0.
			double rectHeight = height - 4.0;
			if (rectHeight < 0.0)
			{
				rectHeight = 1.0;
			}
			rect.Height = rectHeight;
			// The duplicate styles span two widths, and the right one is shifted left by one
			// width: left 100 and width 20 give x 102 and width 36, or x 82 for the right style.
			if (GetEdgeStyle() == ConnectorKind.LeftDuplicateDuplicates)
			{
				Canvas.SetLeft(rect, left);
				rect.Width = width * 2.0 - 4.0;
			}
			else if (GetEdgeStyle() == ConnectorKind.RightDuplicateDuplicates)
			{
				Canvas.SetLeft(rect, left - width);
				rect.Width = width * 2.0 - 4.0;
			}
			else
			{
				Canvas.SetLeft(rect, left);
				rect.Width = width - 4.0;
			}
			GetDashedRects().Add(rect);
			canvas.Children.Add(rect);
			// New dashed rectangles get the highest z-index and always start hidden, whatever
			// IsSelected currently is.
			Panel.SetZIndex(rect, int.MaxValue);
			WpfUtil.SetVisibility(false, rect);
		}
	}

	public void SetBordersVisible(bool visible)
	{
		foreach (Border border in GetBorders())
		{
			WpfUtil.SetVisibility(visible, border);
		}
	}

	public bool IsSelected
	{
		get
		{
			return isSelected;
		}
		set
		{
			isSelected = value;
			foreach (Rectangle rect in GetDashedRects())
			{
				WpfUtil.SetVisibility(isSelected, rect);
			}
		}
	}

	public void AddMouseDownHandler(MouseButtonEventHandler handler)
	{
		mouseDown += handler;
	}

	public void RemoveMouseDownHandler(MouseButtonEventHandler handler)
	{
		mouseDown -= handler;
	}

	private void OnMouseDown(MouseButtonEventArgs e)
	{
		mouseDown?.Invoke(this, e);
	}
}

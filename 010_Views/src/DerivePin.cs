/*
 * Draws a clickable pin on a workspace canvas to the right of a table: a horizontal line from the
 * table's right edge, a circle at its end and a plus inside the circle. Attach takes positions
 * from the table's canvas placement and size and adds the three paths, and Detach removes them.
 * Pressing the circle or plus resets the circle's fill and raises the click handlers. The circle
 * shows a hover fill while the pointer is over the pin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.Workspace;
using Views;

internal sealed class DerivePin
{
	private WorkspaceTableControl table = null!;
	private Path? linePath;
	private Path? circlePath;
	private Path? plusPath;
	private MouseButtonEventHandler? click;

	public DerivePin()
	{
	}

	public WorkspaceTableControl Table
	{
		get => this.table;
		private set => this.table = value;
	}

	/// <summary>
	/// Matches the drawn extent: 25 for the line plus the circle's radius of 7 gives 32.
	/// </summary>
	public static double Width => 32;

	public void Attach(WorkspaceTableControl table, WorkspaceCanvas canvas)
	{
		this.Table = table;
		// Removes the paths from an earlier Attach before new ones replace them, so re-attaching
		// leaves no stale shapes.
		this.Detach(canvas);

		this.linePath = this.CreateLine(out var endX, out var endY);
		this.circlePath = this.CreateCircle(endX, endY);
		this.plusPath = this.CreatePlus(endX, endY);

		canvas.AddChildren(new UIElement[] { this.linePath, this.circlePath, this.plusPath });
	}

	public void Detach(WorkspaceCanvas canvas)
	{
		canvas.RemoveChildren(new UIElement[] { this.linePath!, this.circlePath!, this.plusPath! });
	}

	public void AddClickHandler(MouseButtonEventHandler handler)
	{
		this.click += handler;
	}

	public void RemoveClickHandler(MouseButtonEventHandler handler)
	{
		this.click -= handler;
	}

	protected void OnClick(MouseButtonEventArgs e)
	{
		this.click?.Invoke(this, e);
	}

	private Path CreateLine(out double endX, out double endY)
	{
		var path = ControlFactory.CreatePath(ConnectorSelectorBase.GetBaseBrush(), 1, this);

		// Rounding keeps the geometry on whole device-independent units. The -0.5 offset on y then
		// centres the 1-wide stroke on a pixel row instead of splitting it across two.
		var left = Math.Round(Canvas.GetLeft(this.Table));
		var top = Math.Round(Canvas.GetTop(this.Table));

		var startX = left + this.Table.Width;
		// Example: top 100, TitleHeight 20 and ConnectorTop 10 give startY 130. The line runs at y
		// 129.5 from the table's right edge to 25 further right.
		var startY = top + this.Table.TitleHeight + this.Table.ConnectorTop;

		endX = startX + 25;
		endY = startY;

		var figure = new PathFigure() { StartPoint = new Point(startX, startY - 0.5) };
		figure.Segments.Add(new LineSegment(new Point(endX, endY - 0.5), true));

		var geometry = new PathGeometry();
		geometry.Figures.Add(figure);

		path.Data = geometry;

		return path;
	}

	private Path CreateCircle(double centerX, double centerY)
	{
		var path = ControlFactory.CreatePath(ConnectorSelectorBase.GetBaseBrush(), 1, this);

		// A 14 by 14 box centred on the line end gives a circle of radius 7.
		path.Data = new EllipseGeometry(new Rect(centerX - 7, centerY - 7, 14, 14));
		path.Fill = ConnectorSelectorBase.GetDefaultFill();

		path.PreviewMouseLeftButtonDown += this.Connector_PreviewMouseLeftButtonDown;
		path.MouseEnter += this.Circle_MouseEnter;
		path.MouseLeave += this.Circle_MouseLeave;

		path.ToolTip = ResourceStrings.ResolveString(548445124);

		return path;
	}

	private Path CreatePlus(double centerX, double centerY)
	{
		// Drawn with a stroke of 2, and each arm reaches 4 from the centre, so the plus fits
		// inside the circle.
		var path = ControlFactory.CreatePath(ConnectorSelectorBase.GetBaseBrush(), 2, this);

		var horizontal = new PathFigure() { StartPoint = new Point(centerX - 4, centerY) };
		horizontal.Segments.Add(new LineSegment(new Point(centerX + 4, centerY), true));

		var vertical = new PathFigure() { StartPoint = new Point(centerX, centerY - 4) };
		vertical.Segments.Add(new LineSegment(new Point(centerX, centerY + 4), true));

		var geometry = new PathGeometry();
		geometry.Figures.Add(horizontal);
		geometry.Figures.Add(vertical);

		path.Data = geometry;

		path.PreviewMouseLeftButtonDown += this.Connector_PreviewMouseLeftButtonDown;

		return path;
	}

	private void Connector_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		// The hover fill is cleared before the click handlers run.
		this.circlePath!.Fill = ConnectorSelectorBase.GetDefaultFill();
		this.OnClick(e);
	}

	private void Circle_MouseEnter(object sender, MouseEventArgs e)
	{
		this.circlePath!.Fill = ConnectorSelectorBase.GetHoverFill();
	}

	private void Circle_MouseLeave(object sender, MouseEventArgs e)
	{
		var position = e.GetPosition(this.circlePath);

		// The pointer may leave the circle onto the plus drawn over it. If it is still over a Path
		// whose Tag is this pin, the hover fill is kept.
		if (WpfUtil.ObjectFromPoint(this.circlePath, position) is Path hitPath && hitPath.Tag == this)
		{
			return;
		}

		this.circlePath!.Fill = ConnectorSelectorBase.GetDefaultFill();
	}
}

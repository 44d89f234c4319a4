/*
 * Draws one dependency connector between a table action and its group canvas: a line from the
 * action's column out to a pad line, a marker figure (arrowheads or bars) chosen by dependency
 * kind, and a label border at the line's end. The constructor resolves the kind from the
 * dependency's UsedFrom entry for the action and takes the canvas from the table's group control.
 * UpdatePath picks the upper or lower route from the kind, and both routes rewrite the geometry
 * and position of the three visuals in place. Hovering refreshes highlighting through the module
 * diagram's highlighter. A context menu on the label offers navigation to the action, with virtual
 * hooks for subclasses to add items, titles and labels.
 */
using System;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;
using Morph.Workflow.ModuleDiagram;
using Morph.Workflow.WorkArea;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

internal abstract partial class DependencyConnectorBase
{
	private Canvas _Canvas;
	private Path _DependencyPath;
	private Path _ActionPath;
	private Border _LabelBorder;
	private TableControl _TableControl;
	private ActionBase _Action;
	private ModelDependency _Dependency;
	private SizeProfile _Metrics;
	private NotificationPopup _Popup;
	private DependencyKind _DependencyKind;
	private ContextMenu _ContextMenu;
	/// <summary>
	/// Empty defaults returned by the title getters unless a subclass overrides them.
	/// </summary>
	readonly private string defaultTitle = string.Empty;
	readonly private string defaultSubtitle = string.Empty;

	public DependencyConnectorBase(TableControl tableControl, ActionBase action, ModelDependency dependency, SizeProfile metrics)
	{
		Action = action;
		SetDependency(dependency);
		// First throws if the dependency has no kind for this action, so a connector can only be
		// built for an action the dependency actually covers.
		SetDependencyKind(GetDependency().UsedFrom.First(u => u.Action == Action).Kind);
		// The table control must be set before the canvas, because GetGroupControl reads it.
		SetTableControl(tableControl);
		SetCanvas(GetGroupControl().canvas);
		SetMetrics(metrics);
		InitializeVisuals();
	}

	#region Visuals

	public Canvas GetCanvas() => _Canvas;

	private void SetCanvas(Canvas canvas) => _Canvas = canvas;

	public Path GetDependencyPath() => _DependencyPath;

	private void SetDependencyPath(Path path) => _DependencyPath = path;

	public Path GetActionPath() => _ActionPath;

	private void SetActionPath(Path path) => _ActionPath = path;

	public Border GetLabelBorder() => _LabelBorder;

	private void SetLabelBorder(Border border) => _LabelBorder = border;

	#endregion

	#region TableControl

	protected TableControl GetTableControl() => _TableControl;

	private void SetTableControl(TableControl tableControl) => _TableControl = tableControl;

	/// <summary>
	/// Null-propagating chain: it yields null when no table control has been set.
	/// </summary>
	protected GroupControl GetGroupControl() => GetTableControl()?.GroupControl;

	#endregion

	#region Action

	public ActionBase Action
	{
		get { return _Action; }
		private set { _Action = value; }
	}

	#endregion

	#region Dependency

	public ModelDependency GetDependency() => _Dependency;

	private void SetDependency(ModelDependency dependency) => _Dependency = dependency;

	#endregion

	#region ModuleDiagram

	private ModuleDiagramControl GetModuleDiagram() => GetTableControl()?.ModuleDiagram;

	#endregion

	#region WorkArea

	protected WorkAreaControl GetWorkArea() => GetModuleDiagram()?.WorkArea;

	#endregion

	#region DependencyHighlighter

	private DependencyHighlighter GetDependencyHighlighter() => GetTableControl()?.ModuleDiagram?.DependencyIndicatorManager;

	#endregion

	#region Metrics

	protected SizeProfile GetMetrics() => _Metrics;

	private void SetMetrics(SizeProfile metrics) => _Metrics = metrics;

	#endregion

	#region Titles

	protected virtual string GetDefaultTitle() => defaultTitle;

	protected virtual string GetDefaultSubtitle() => defaultSubtitle;

	#endregion

	#region GetProjectLabels

	protected virtual Tuple<string, string> GetProjectLabels(Project project, Module module) => new Tuple<string, string>(string.Empty, string.Empty);

	#endregion

	#region DependencyKind

	public DependencyKind GetDependencyKind() => _DependencyKind;

	public void SetDependencyKind(DependencyKind kind)
	{
		_DependencyKind = kind;
	}

	#endregion

	#region Event handlers

	/// <summary>
	/// Hides the popup and refreshes highlighting; while this connector's context menu is open,
	/// this connector is left out of the refresh. _ContextMenu must already have been built by
	/// Selector_OnLoadedSetupContextMenu when this runs.
	/// </summary>
	private void Selector_OnMouseEnterInternal(object sender, MouseEventArgs e)
	{
		if (Action != null)
			_Popup.Hide();

		if (!_ContextMenu.IsOpen)
			GetDependencyHighlighter().RefreshAll();
		else
			GetDependencyHighlighter().RefreshExcept(this);
	}

	#endregion

	#region Pad

	/// <summary>
	/// Both offsets are truncated to int before the half-unit shift: Left 40.7 and action left 12.9
	/// give 40 + 12 - 0.5 = 51.5, so a one-unit vertical stroke sits inside one pixel column
	/// instead of straddling two.
	/// </summary>
	public double GetActionX() => (int)GetTableControl().Left + (int)GetTableControl().GetActionLeft(Action) - 0.5;

	/// <summary>
	/// The route depends only on the kind; whichever branch runs redraws all three visuals from the
	/// given pad.
	/// </summary>
	public void UpdatePath(double normalizedPad)
	{
		if (UsesUpperRoute())
			UpdateUpperPath(normalizedPad);
		else
			UpdateLowerPath(normalizedPad);
	}

	public void UpdateUpperPath(double normalizedPad)
	{
		var left = GetActionX();

		// The horizontal run lies above the canvas origin: a pad of 10 gives y = -10.5, and larger
		// pads place it further up.
		var scIns = -1 * normalizedPad - 0.5;

		var p1 = new Point(left, GetTableControl().Top);
		var p2 = new Point(left, scIns);
		// The line turns right from the action column by the metrics' extent, and the label is
		// anchored at that end point.
		var p3 = new Point(left + GetMetrics().GetExtent(), scIns);

		PathFigure p1Fig = new PathFigure();
		p1Fig.StartPoint = p1;
		p1Fig.Segments.Add(new LineSegment(p2, true));
		p1Fig.Segments.Add(new LineSegment(p3, true));

		PathGeometry geoPath = new PathGeometry();
		geoPath.Figures.Add(p1Fig);
		GetDependencyPath().Data = geoPath;

		//----------------------

		PathGeometry geoTip = new PathGeometry();
		// The marker sits at the table-top end of the vertical line.
		geoTip.Figures.Add(CreateUpArrowHead(p1, GetMetrics()));
		GetActionPath().Data = geoTip;

		//----------------------

		Canvas.SetLeft(GetLabelBorder(), p3.X);
		// Centres the label on the horizontal run; ActualHeight is zero until the label has been
		// laid out.
		Canvas.SetTop(GetLabelBorder(), scIns - (GetLabelBorder().ActualHeight / 2));
	}

	public void UpdateLowerPath(double normalizedPad)
	{
		var left = GetActionX();

		// Bottom cancels out, so top = group height + pad - 0.5; a 300-high group with pad 8 gives
		// 307.5, just below the group's lower edge.
		var top = GetTableControl().Bottom + (GetGroupControl().Height - GetTableControl().Bottom) + normalizedPad - 0.5;

		var p1 = new Point(left, GetTableControl().Bottom);
		var p2 = new Point(left, top);
		var p3 = new Point(left + GetMetrics().GetExtent(), top);

		PathFigure p1Fig = new PathFigure();
		p1Fig.StartPoint = p1;
		p1Fig.Segments.Add(new LineSegment(p2, true));
		p1Fig.Segments.Add(new LineSegment(p3, true));

		PathGeometry geoPath = new PathGeometry();
		geoPath.Figures.Add(p1Fig);
		GetDependencyPath().Data = geoPath;

		//----------------------

		PathGeometry geoTip = new PathGeometry();

		// UnionFrom gets two bars before the end point instead of an arrow, and Composite adds a
		// second marker at the table's bottom, where the line starts.
		if (GetDependencyKind() == DependencyKind.UnionFrom)
		{
			AddBarMarkers(geoTip, p3, GetMetrics());
		}
		else
		{
			geoTip.Figures.Add(CreateLeftArrowHead(p3, GetMetrics()));

			if (GetDependencyKind() == DependencyKind.Composite)
				geoTip.Figures.Add(CreateDownArrowHead(p1, GetMetrics()));
		}

		GetActionPath().Data = geoTip;

		//----------------------

		Canvas.SetLeft(GetLabelBorder(), p3.X);
		Canvas.SetTop(GetLabelBorder(), top - (GetLabelBorder().ActualHeight / 2));
	}

	#endregion

	#region Dependency kind checks

	public bool UsesUpperRoute() => IsUpperRouteKind(GetDependencyKind());

	public bool IsSplitKind() => IsSplitKindStatic(GetDependencyKind());

	public bool IsCrossKind() => IsCrossKindStatic(GetDependencyKind());

	#endregion

	#region Adorners handling

	public FrameworkElement[] GetVisualElements() => [GetDependencyPath(), GetActionPath(), GetLabelBorder()];

	#endregion

	#region ActionTag & ModuleTag

	public Project GetProject() => Action?.Project;

	public Module GetModule() => Action?.Module;

	public Group GetGroup() => Action?.Table?.Group;

	#endregion

	#region ContextMenu

	/// <summary>
	/// Builds the label's context menu with one navigation item; Custom placement routes
	/// positioning through PlaceContextMenu, and subclasses append items afterwards through
	/// OnContextMenuBuilt.
	/// </summary>
	private void Selector_OnLoadedSetupContextMenu()
	{
		_ContextMenu = new ContextMenu()
		{
			PlacementTarget = GetLabelBorder(),
			Placement = PlacementMode.Custom,
			CustomPopupPlacementCallback = PlaceContextMenu
		};
		_ContextMenu.Items.Add(ControlFactory.CreateMenuItem(ResourceStrings.GetString(548446300), NavigateToActionCommand, null, null, null));
		_ContextMenu.Closed += ContextMenu_Closed;

		OnContextMenuBuilt(_ContextMenu);
	}

	protected virtual void OnContextMenuBuilt(ContextMenu contextMenu)
	{
	}

	private void NavigateToActionCommand(object sender, RoutedEventArgs e)
	{
		GetWorkArea().NavigateToAction(Action);
	}

	/// <summary>
	/// Offsets are relative to the label. When the label's left edge in diagram coordinates (canvas
	/// left plus group left) is scrolled past the viewer's horizontal offset, the menu's right edge
	/// lines up with the label's right edge; a label 120 wide and a menu 200 wide give x = -80.
	/// Otherwise the menu starts at the label's left, and either way it opens directly below the
	/// label.
	/// </summary>
	public CustomPopupPlacement[] PlaceContextMenu(Size popupSize, Size targetSize, Point offset)
	{
		var hOffset = GetModuleDiagram().ScrollViewer.HorizontalOffset;

		if (Canvas.GetLeft(GetLabelBorder()) + GetGroupControl().Left < hOffset)
			return [new CustomPopupPlacement(new Point(GetLabelBorder().ActualWidth - _ContextMenu.ActualWidth, GetLabelBorder().ActualHeight), PopupPrimaryAxis.Vertical)];
		else
			return [new CustomPopupPlacement(new Point(0, GetLabelBorder().ActualHeight), PopupPrimaryAxis.Vertical)];
	}

	#endregion

	#region Utility functions

	//===================== Drawing functions ======================

	public static PathFigure CreateDownArrowHead(Point pos, SizeProfile sizeSettings)
	{
		// Two segments meet at pos, with their outer ends GetColumns below it and GetHalfColumns
		// to either side.
		PathFigure fig = new PathFigure();
		Point p4 = new Point(pos.X - sizeSettings.GetHalfColumns(), pos.Y + sizeSettings.GetColumns());
		Point p5 = new Point(pos.X + sizeSettings.GetHalfColumns(), pos.Y + sizeSettings.GetColumns());

		fig.StartPoint = p4;
		fig.Segments.Add(new LineSegment(pos, true));
		fig.Segments.Add(new LineSegment(p5, true));

		return fig;
	}

	/// <summary>
	/// Same chevron shape with the outer ends GetColumns above pos.
	/// </summary>
	public static PathFigure CreateUpArrowHead(Point pos, SizeProfile sizeSettings)
	{
		PathFigure fig = new PathFigure();
		Point p4 = new Point(pos.X - sizeSettings.GetHalfColumns(), pos.Y - sizeSettings.GetColumns());
		Point p5 = new Point(pos.X + sizeSettings.GetHalfColumns(), pos.Y - sizeSettings.GetColumns());

		fig.StartPoint = p4;
		fig.Segments.Add(new LineSegment(pos, true));
		fig.Segments.Add(new LineSegment(p5, true));

		return fig;
	}

	/// <summary>
	/// The outer ends sit GetColumns to the left of pos and GetHalfColumns above and below it, so
	/// the two segments meet at the line's end point.
	/// </summary>
	public static PathFigure CreateLeftArrowHead(Point pos, SizeProfile sizeSettings)
	{
		PathFigure fig = new PathFigure();
		Point p4 = new Point(pos.X - sizeSettings.GetColumns(), pos.Y - sizeSettings.GetHalfColumns());
		Point p5 = new Point(pos.X - sizeSettings.GetColumns(), pos.Y + sizeSettings.GetHalfColumns());

		fig.StartPoint = p4;
		fig.Segments.Add(new LineSegment(pos, true));
		fig.Segments.Add(new LineSegment(p5, true));

		return fig;
	}

	/// <summary>
	/// For Union, add the vertical line slightly to the left of the position passed,
	/// and another vertical line two vertical-line-distances away from the position
	/// </summary>
	public static void AddBarMarkers(PathGeometry geoTip, Point pos, SizeProfile sizeSettings)
	{
		{
			PathFigure tipFig2 = new PathFigure();
			// With depth 4 and pos.X 100 the bars fall at x = 95 and x = 91, each spanning
			// GetHalfInset above and below pos.Y; the extra 1 moves both left of the line's end.
			Point p4 = new Point(pos.X - sizeSettings.GetDepth() - 1, pos.Y - sizeSettings.GetHalfInset());
			Point p5 = new Point(pos.X - sizeSettings.GetDepth() - 1, pos.Y + sizeSettings.GetHalfInset());

			tipFig2.StartPoint = p4;
			tipFig2.Segments.Add(new LineSegment(p5, true));
			geoTip.Figures.Add(tipFig2);
		}

		{
			PathFigure tipFig3 = new PathFigure();
			Point p6 = new Point(pos.X - sizeSettings.GetDepth() * 2 - 1, pos.Y - sizeSettings.GetHalfInset());
			Point p7 = new Point(pos.X - sizeSettings.GetDepth() * 2 - 1, pos.Y + sizeSettings.GetHalfInset());

			tipFig3.StartPoint = p6;
			tipFig3.Segments.Add(new LineSegment(p7, true));
			geoTip.Figures.Add(tipFig3);
		}
	}

	/// <summary>
	/// Horizontal counterpart of AddBarMarkers: two bars reaching GetHalfInset either side of
	/// pos.X, at one and two depths above pos.Y; WpfHelpers.OffsetWholeNumber adjusts each y value
	/// before 1 is subtracted.
	/// </summary>
	public static void AddHorizontalBars(PathGeometry geoTip, Point pos, SizeProfile sizeSettings)
	{
		{
			PathFigure tipFig1 = new PathFigure();
			var y1 = WpfHelpers.OffsetWholeNumber(pos.Y - sizeSettings.GetDepth()) - 1;
			Point p1 = new Point(pos.X - sizeSettings.GetHalfInset(), y1);
			Point p2 = new Point(pos.X + sizeSettings.GetHalfInset(), y1);

			tipFig1.StartPoint = p1;
			tipFig1.Segments.Add(new LineSegment(p2, true));
			geoTip.Figures.Add(tipFig1);
		}

		{
			PathFigure tipFig2 = new PathFigure();
			var y2 = WpfHelpers.OffsetWholeNumber(pos.Y - sizeSettings.GetDepth() * 2) - 1;
			Point p3 = new Point(pos.X - sizeSettings.GetHalfInset(), y2);
			Point p4 = new Point(pos.X + sizeSettings.GetHalfInset(), y2);

			tipFig2.StartPoint = p3;
			tipFig2.Segments.Add(new LineSegment(p4, true));
			geoTip.Figures.Add(tipFig2);
		}
	}

	//===================== Static Utility ======================

	public static bool IsSplitKindStatic(DependencyKind d)
	{
		return HelperUtil.IsOneOf(d, DependencyKind.ComposedOf, DependencyKind.Composite);
	}

	public static bool IsCrossKindStatic(DependencyKind d)
	{
		return HelperUtil.IsOneOf(d, DependencyKind.Union, DependencyKind.UnionTo);
	}

	/// <summary>
	/// Selects the branch UpdatePath takes: Source and Union are the kinds checked here for the
	/// upper route, and every other kind is drawn below the table.
	/// </summary>
	public static bool IsUpperRouteKind(DependencyKind d)
	{
		return HelperUtil.IsOneOf(d, DependencyKind.Source, DependencyKind.Union);
	}

	/// <summary>
	/// Passes the action's project and module, both of which are null when Action is null.
	/// </summary>
	private Tuple<string, string> GetActionLabels() => GetProjectLabels(GetProject(), GetModule());

	#endregion
}

/*
 * A WPF user control shows one Group of a module diagram as a box holding a ModelObjectControl for
 * each of the group's model objects, lets the user drag those objects inside it, and grows the box
 * to fit them. LoadObjects builds the child controls, and AdjustDimensions resizes the box and
 * writes its size back to the Group. From press to release, the object mouse handlers share
 * dragStartPoint, dragStartPosition and dragMode as drag state. Dragged positions go back into the
 * model through the DiagramLayout, then connectors and dependency indicators are updated and the
 * project is flagged as changed. Clicks on the empty background or border reach subscribers
 * through the hand-written group events, and the context menu opens, renames or removes the group.
 */
using Morph.ModuleDiagram;
using Morph.Controls.WorkArea;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;

namespace Editors
{

	/// <summary>
	/// UC_GroupControl
	/// </summary>
	internal sealed partial class GroupControl : UserControl
	{
		#region Fields

		private ModuleDiagramControl diagramControl;
		private int minimumWidth = 100;
		private int minimumHeight = 70;
		/// <summary>
		/// Pointer position at mouse-down, in this control's coordinates; HasValue marks a drag in
		/// progress, and mouse-up clears it.
		/// </summary>
		private Nullable<Point> dragStartPoint;
		/// <summary>
		/// Canvas Left and Top of the pressed object at mouse-down; each move adds the pointer's
		/// travel from dragStartPoint to this.
		/// </summary>
		private Nullable<Point> dragStartPosition;
		/// <summary>
		/// Becomes Move only after the proximity check below passes; ObjectCanvas_Render draws its
		/// dashed frame only while it is Move.
		/// </summary>
		private DragMode dragMode;
		/// <summary>
		/// Extra space added below each object when sizing the box; ApplySettings sets it from
		/// layout.clo.
		/// </summary>
		private int extraHeight;
		private bool _isSelected;
		private ModelObjectControl _selectedDecisionControl;
		private Group _group;
		/// <summary>
		/// Layout used for all offsets and conversions until ApplySettings replaces it for a zoom
		/// level.
		/// </summary>
		private DiagramLayout layout = DiagramLayout.cmt();
		private MouseButtonEventHandler groupMouseDown;
		private MouseEventHandler groupMouseMove;
		private MouseButtonEventHandler groupMouseUp;
		private DataChangedHandler dataChanged;
		private EventHandler refreshed;
		private CancelObjectEventHandler deleting;
		private EventHandler activated;

		#endregion

		#region Constructors

		public GroupControl(Group _group, ModuleDiagramControl _moduleDiagramControl)
		{
			// InitializeComponent must run first so that titleText exists when SetGroup writes the
			// group name into it.
			InitializeComponent();

			SetGroup( _group );
			ChangeModuleDiagramControl( _moduleDiagramControl );
		}

		#endregion

		#region Methods

		public ModuleDiagramControl GetDiagram()
		{
			return diagramControl;
		}

		private void ChangeModuleDiagramControl(ModuleDiagramControl _moduleDiagramControl)
		{
			diagramControl = _moduleDiagramControl;
		}

		private int GetXOffset()
		{
			return this.layout.cly();
		}

		private int GetYOffset()
		{
			return this.layout.cma();
		}

		/// <summary>
		/// Objects may not be placed left of the X offset, so the offset doubles as the smallest
		/// allowed Left.
		/// </summary>
		private int GetMinimumLeft()
		{
			return GetXOffset();
		}

		private int GetMinimumTop()
		{
			return GetYOffset();
		}

		private int GetExtraHeight()
		{
			return this.extraHeight;
		}

		private void ChangeExtraHeight(int _extraHeight)
		{
			this.extraHeight = _extraHeight;
		}

		public void LoadObjects()
		{
			if ( GetGroup() != null )
			{
				foreach ( ModelObject current in GetGroup().ModelObjects )
				{
					AddObjectControl( current );
				}
			}
			// Sizing runs after every child exists, since it scans all child controls.
			AdjustDimensions();
			foreach ( ModelObjectControl current in GetObjectControls() )
			{
				// Every child gets Int32.MaxValue as its Z index, so among them their order in
				// objectCanvas.Children decides which is drawn on top; SetSelectedObject relies on
				// this.
				System.Windows.Controls.Panel.SetZIndex( current, 2147483647 );
			}
		}

		public ModelObjectControl AddObjectControl( ModelObject _modelObject )
		{
			ModelObjectControl objectControl = new ModelObjectControl( _modelObject, this );
			this.objectCanvas.Children.Add( objectControl );
			objectControl.xki( this.GetDiagram().ZoomLevel );
			// Model coordinates pass through layout.cmk and are shifted by the offsets; the drag
			// handler reverses this with layout.cml after subtracting the offsets.
			objectControl.Left = ( double )( layout.cmk( _modelObject.Left ) + GetXOffset() );
			objectControl.Top = ( double )( layout.cmk( _modelObject.Top ) + GetYOffset() );
			double num = layout.cmk( _modelObject.Width );
			double num2 = objectControl.xkl();
			// The control is never narrower than xkl reports: a layout width of 80 and an xkl of
			// 95 give 95.
			objectControl.Width = ( ( num < num2 ) ? num2 : num );
			objectControl.MouseDown +=new MouseButtonEventHandler(UC_DecisionControl_MouseDown);
			// The drag handler acts only between a left press, which sets dragStartPoint, and the
			// release.
			objectControl.MouseMove += new MouseEventHandler((c, e) => {

			if ( ! dragStartPoint.HasValue )
			{
				return;
			}
			var d = ( ( ModelObjectControl )c );
			// The pointer is translated into this control's coordinates so it can be compared with
			// dragStartPoint, which was recorded the same way.
			Point currentPoint = d.TranslatePoint( e.GetPosition( d ), this );
			if ( dragMode != DragMode.Move )
			{
				// Until a move begins, nothing happens unless PointProximity.bli with both 3.0
				// limits returns true for the press point and the current point, so a plain click
				// does not move the object.
				if ( !PointProximity.bli( this.dragStartPoint.Value, currentPoint, new double?( 3.0 ), new double?( 3.0 ) ) )
				{
					return;
				}
				// Once Move is set it stays until mouse-up, so later moves skip the check and the
				// dashed frame is drawn.
				this.dragMode = DragMode.Move;
				this.objectCanvas.InvalidateVisual();
			}
			// Clamping the pointer as well as the result stops a pointer past the margin from
			// adding further travel.
			if ( currentPoint.X < ( double )this.GetMinimumLeft() )
			{
				currentPoint.X = ( double )this.GetMinimumLeft();
			}
			if ( currentPoint.Y < ( double )this.GetMinimumTop() )
			{
				currentPoint.Y = ( double )this.GetMinimumTop();
			}
			int num3 = ( int )currentPoint.X;
			Point? point = this.dragStartPoint;
			int num4 = num3 - ( int )point.Value.X;
			point = this.dragStartPosition;
			// New position is the start position plus the pointer's travel: pressing at (50,40) on
			// an object at (30,20) and moving to (58,45) puts it at (38,25), which is then clamped
			// to the minimum Left and Top.
			int num5 = ( int )point.Value.X + num4;
			if ( num5 < this.GetMinimumLeft() )
			{
				num5 = this.GetMinimumLeft();
			}
			int num6 = ( int )currentPoint.Y;
			point = this.dragStartPoint;
			int num7 = num6 - ( int )point.Value.Y;
			point = this.dragStartPosition;
			int num8 = ( int )point.Value.Y + num7;
			if ( num8 < this.GetMinimumTop() )
			{
				num8 = this.GetMinimumTop();
			}
			// Skipping unchanged positions avoids resizing, connector updates and flagging the
			// project as changed on moves that shift nothing.
			if ( d.Left == ( double )num5 && d.Top == ( double )num8 )
			{
				return;
			}
			System.Windows.Controls.Canvas.SetLeft( d, ( double )num5 );
			System.Windows.Controls.Canvas.SetTop( d, ( double )num8 );
			// The model stores the position with the offsets removed and converted by layout.cml,
			// the reverse path of AddObjectControl.
			d.ModelObject.Left = this.layout.cml( num5 - this.GetXOffset() );
			d.ModelObject.Top = this.layout.cml( num8 - this.GetYOffset() );
			// The box is resized first, then connectors and dependency indicators are updated
			// through cga and lyw.
			this.AdjustDimensions();
			this.GetDiagram().ConnectorManager.cga();
			this.GetDiagram().DependencyIndicatorManager.lyw();
			this.GetWorkArea().Project.IsChanged = true;
						} );
			objectControl.MouseUp +=new MouseButtonEventHandler(UC_DecisionControl_MouseUp);
			return objectControl;
		}

		/// <summary>
		/// Returns the larger of ActualWidth and the rightmost edge (Canvas Left plus ActualWidth
		/// of ibg) among the diagram's dependency indicators for this group; ActualWidth 180 and an
		/// indicator at Left 150 with width 60 give 210. When CollectionHelper.bfm rejects the
		/// list, the result is ActualWidth.
		/// </summary>
		public double GetMaxDependencyWidth()
		{
			List<DependencyIndicator> list = this.GetDiagram().DependencyIndicatorManager.lza( this );
			double num = 0.0;
			if ( CollectionHelper.bfm<DependencyIndicator>( list ) )
			{
				num = list.Max( c => System.Windows.Controls.Canvas.GetLeft( c.ibg() ) + c.ibg().ActualWidth );
			}
			if ( !( this.ActualWidth < num ) )
			{
				return this.ActualWidth;
			}
			return num;
		}

		/// <summary>
		/// Works like GetMaxDependencyWidth, using each indicator's Canvas Top plus ActualHeight
		/// against this control's ActualHeight.
		/// </summary>
		public double GetMaxDependencyHeight()
		{
			List<DependencyIndicator> list = this.GetDiagram().DependencyIndicatorManager.lza( this );
			double num = 0.0;
			if ( CollectionHelper.bfm<DependencyIndicator>( list ) )
			{
				num = list.Max( c => System.Windows.Controls.Canvas.GetTop( c.ibg() ) + c.ibg().ActualHeight );
			}
			if ( !( this.ActualHeight < num ) )
			{
				return this.ActualHeight;
			}
			return num;
		}

		/// <summary>
		/// Any button selects the object in the diagram; only a left press goes further.
		/// </summary>
		private void UC_DecisionControl_MouseDown( object sender, MouseButtonEventArgs e )
		{
			ModelObjectControl objectControl = ( ModelObjectControl )sender;
			this.GetDiagram().SelectedObjectControl = objectControl;
			if ( e.ChangedButton == MouseButton.Left )
			{
				// A double click navigates to the object instead of starting a drag.
				if ( e.ClickCount == 2 )
				{
					this.GetDiagram().NavigateToModelObject( objectControl.ModelObject );
					return;
				}
				// Capturing the mouse keeps MouseMove and MouseUp coming to this object even when
				// the pointer leaves it during a drag.
				objectControl.CaptureMouse();
				this.dragStartPoint = new Nullable<Point>( objectControl.TranslatePoint( e.GetPosition( objectControl ), this ) );
				this.dragStartPosition = new Nullable<Point>( new Point( System.Windows.Controls.Canvas.GetLeft( objectControl ), System.Windows.Controls.Canvas.GetTop( objectControl ) ) );
				this.objectCanvas.InvalidateVisual();
			}
		}

		private void UC_DecisionControl_MouseUp( object sender, MouseButtonEventArgs e )
		{
			ModelObjectControl objectControl = ( ModelObjectControl )sender;
			objectControl.ReleaseMouseCapture();
			// Clearing both points makes the move handler return at once until the next left
			// press.
			this.dragStartPoint = default(Nullable<Point>);
			this.dragStartPosition = default(Nullable<Point>);
			this.objectCanvas.InvalidateMeasure();
			this.dragMode = DragMode.None;
			this.objectCanvas.InvalidateVisual();
		}

		/// <summary>
		/// While an object is being moved, draws a dashed light-gray frame around the area objects
		/// may occupy: with offsets 10 and 20 on a 200 by 150 canvas the corners are (9.5,19.5) and
		/// (189.5,149.5). The half-pixel shift lines the 1-pixel pen up with device pixels.
		/// </summary>
		private void ObjectCanvas_Render( object sender, ObjectEventArgs<DrawingContext> e )
		{
			if ( this.dragMode != DragMode.Move )
			{
				return;
			}
			DrawingContext drawingContext = e.Object;
			Pen pen = new Pen( Brushes.LightGray, 1.0 );
			pen.DashCap = PenLineCap.Square;
			pen.DashStyle = new DashStyle( new DoubleCollection() { 4.0, 4.0 }, 0.0 );
			double left = this.GetXOffset() - 0.5;
			double top = this.GetYOffset() - 0.5;
			double right = this.objectCanvas.ActualWidth - this.GetXOffset() - 0.5;
			double bottom = this.objectCanvas.ActualHeight - 0.5;
			drawingContext.DrawLine( pen, new Point( left, top ), new Point( left, bottom ) );
			drawingContext.DrawLine( pen, new Point( left, top ), new Point( right, top ) );
			drawingContext.DrawLine( pen, new Point( right, top ), new Point( right, bottom ) );
			drawingContext.DrawLine( pen, new Point( left, bottom ), new Point( right, bottom ) );
		}

#region Grid Background Mouse Events

/// <summary>
/// A left double click anywhere opens the group. A single left click counts only directly over the
/// empty object canvas, not over a child object, and then clears the object selection and raises
/// the group mouse-down event. A right click marks this group as selected in the diagram.
/// </summary>
private void UserControl_MouseDown( object sender, MouseButtonEventArgs e )
{
	if ( e.ChangedButton == MouseButton.Left )
	{
		if ( e.ClickCount == 2 )
		{
			GetDiagram().NavigateToGroup( GetGroup() );
			return;
		}
		if ( Mouse.DirectlyOver == this.objectCanvas )
		{
			this.SetSelectedObject( null );
			this.RaiseGroupMouseDown( e );
			return;
		}
	}
	else if ( e.ChangedButton == MouseButton.Right )
	{
		this.GetDiagram().SelectedGroupControl = this;
	}
}

private void UserControl_MouseMove( object sender, MouseEventArgs e )
{
	// Moves and releases are forwarded only over the empty canvas, matching the mouse-down rule,
	// so events on child objects stay with their own handlers.
	if ( Mouse.DirectlyOver == this.objectCanvas )
	{
		this.RaiseGroupMouseMove( e );
	}
}

private void UserControl_MouseUp( object sender, MouseButtonEventArgs e )
{
	if ( Mouse.DirectlyOver == this.objectCanvas )
	{
		this.RaiseGroupMouseUp( e );
	}
}

/// <summary>
/// Border events go to subscribers unconditionally.
/// </summary>
private void Border_MouseDown( object sender, MouseButtonEventArgs e )
{
	this.RaiseGroupMouseDown( e );
}

private void Border_MouseMove( object sender, MouseEventArgs e )
{
	this.RaiseGroupMouseMove( e );
}

private void Border_MouseUp( object sender, MouseButtonEventArgs e )
{
	this.RaiseGroupMouseUp( e );
}

#endregion

#region Group Context Menu Events

private void ContextMenu_Opened( object sender, RoutedEventArgs e )
{
	// Looks up a menu item by a name taken from StringTable and enables it only when the group may
	// be removed.
	MenuItem mi = ( MenuItem ) LogicalTreeHelper.FindLogicalNode( ( ContextMenu ) sender, StringTable.bgw( 1647228176 ) );
	Util.WpfUtil.EnableControls( this.CanRemoveGroup(), mi );
}

private void OpenGroup_Click( object sender, RoutedEventArgs e )
{
	this.GetDiagram().NavigateToGroup( this.GetGroup() );
}

private void RenameGroup_Click( object sender, RoutedEventArgs e )
{
	this.RenameGroup();
}

private void RemoveGroup_Click( object sender, RoutedEventArgs e )
{
	this.RemoveGroup();
}

private bool CanRemoveGroup()
{
	// The module must keep at least one group, so a module with one group gives false.
	return this.GetDiagram().Module.Groups.Count > 1;
}

private void RemoveGroup()
{
	// Checked again here so that removal does nothing for the last group, whichever caller reaches
	// it.
	if ( !this.CanRemoveGroup() )
	{
		return;
	}
	// This group becomes the work area's selected group between the two SideBar.oya calls, then
	// TabControl.mbp runs with that selection, and the diagram is redrawn last.
	this.GetWorkArea().SideBar.oya( true );
	this.GetWorkArea().SelectedGroup = this.GetGroup();
	this.GetWorkArea().SideBar.oya( false );
	this.GetWorkArea().TabControl.mbp();
	this.GetDiagram().Refresh();
}

private void RenameGroup()
{
	try
	{
		// text keeps the old name for the log and undo entries, while the dialog edits text2
		// through ref.
		string text = this.GetGroup().Name;
		string text2 = text;
		// Continues only when the dialog returns true and the name actually changed, so an
		// unchanged name records nothing.
		if ( Morph.InputDialog.ShowDialog( ref text2, StringTable.bgw( 1647225410 ), 0, true, false, null, null, Window.GetWindow( this ) ) && text2 != this.GetGroup().Name )
		{
			this.GetWorkArea().RenameGroup( this.GetGroup(), text2 );
			ErrorLogger.hob( text, text2, this.GetWorkArea().Module.DisplayName );
			// The undo entry holds both the old and the new name.
			UndoManager.edo( new RenameAction( this.GetGroup(), text, text2 ) );
			this.GetDiagram().Refresh();
		}
	}
	catch ( Exception e )
	{
		// Any failure in the steps above is logged and shown in a message box instead of
		// propagating.
		ErrorLogger.hqu( e, null);
		MessageBoxService.lro(e.Message, this);
	}
}

#endregion

/// <summary>
/// Gets the decision control corresponding to the specified model object
/// </summary>
public ModelObjectControl FindObjectControl( ModelObject _modelObject )
{
	// Linear scan over the child controls; returns null when no child shows that object.
	foreach ( ModelObjectControl objectControl in this.GetObjectControls() )
	{
		if ( objectControl.ModelObject == _modelObject )
		{
			return objectControl;
		}
	}
	return null;
}

public IEnumerable<ModelObjectControl> GetObjectControls()
{
	// Only ModelObjectControl children count; any other canvas children are skipped.
	return this.objectCanvas.Children.OfType<ModelObjectControl>();
}

/// <summary>
/// Hides the inherited CaptureMouse with new, so capture goes to objectCanvas only when called
/// through a GroupControl reference; a call through a base type still captures this control itself.
/// </summary>
public new void CaptureMouse()
{
	this.objectCanvas.CaptureMouse();
}

public void ReleaseMouse()
{
	this.objectCanvas.ReleaseMouseCapture();
}

public WorkAreaControl GetWorkArea()
{
	return this.GetDiagram().WorkArea;
}

		/// <summary>
		/// Wraps the Canvas attached property, so it has meaning only when the parent is a Canvas,
		/// and it reads NaN until set.
		/// </summary>
		public double Left
		{
			get { return Canvas.GetLeft( this ); }
			set { Canvas.SetLeft( this, value ); }
		}

		public double Top
		{
			get { return Canvas.GetTop( this ); }
			set { Canvas.SetTop( this, value ); }
		}

		public double GetBottom()
		{
			// Uses the Height set by AdjustDimensions rather than ActualHeight.
			return this.Top + this.Height;
		}

		/// <summary>
		/// Width is the largest child right edge (at least minimumWidth) plus the X offset plus 3,
		/// and height is the largest child bottom plus extraHeight (at least minimumHeight). A
		/// child at Left 40, width 120, Top 30, height 25, with offset 10 and extraHeight 40, gives
		/// width 173 and height 95. Child Left and Top already include the offsets added in
		/// AddObjectControl.
		/// </summary>
		private void AdjustDimensions()
		{
			double num = ( double )this.minimumWidth;
			double num2 = ( double )this.minimumHeight;
			foreach ( ModelObjectControl current in this.GetObjectControls() )
			{
				double num3 = current.Left;
				double num4 = current.Top;
				if ( num < num3 + current.Width )
				{
					num = num3 + current.Width;
				}
				if ( num2 < num4 + current.Height + ( double )this.GetExtraHeight() )
				{
					num2 = num4 + current.Height + ( double )this.GetExtraHeight();
				}
			}
			this.Width = num + ( double )this.GetXOffset() + 3.0;
			this.Height = num2;
			// The size is copied into the Group model so it is stored with the group.
			this.GetGroup().Width = new Nullable<double>( this.Width );
			this.GetGroup().Height = new Nullable<double>( this.Height );
		}

		public void ApplySettings(ViewSettings _zoomLevel)
		{
			this.layout = DiagramLayout.cmv(_zoomLevel);
			this.titleText.FontSize = this.layout.clm();
			// extraHeight takes the same clo value, so the space AdjustDimensions adds below
			// objects follows the zoom.
			this.ChangeExtraHeight( this.layout.clo() );
			this.headerRow.Height = new GridLength( ( double )this.layout.clq() );
			// The rows are split so header and body add up to clo: with clo 40 and clq 24 the body
			// row is 16.
			this.bodyRow.Height = new GridLength( ( double )( this.layout.clo() - this.layout.clq() ) );
			foreach ( ModelObjectControl current in this.GetObjectControls() )
			{
				// Each existing child gets the same zoom settings through xki.
				current.xki( _zoomLevel );
			}
		}

		public Group GetGroup()
		{
			return _group;
		}

		public void SetGroup(Group _group)
		{
			this._group = _group;
			// The title shows the group name as it is at the time of this call.
			this.titleText.Text = this._group.Name;
		}

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				_isSelected = value;
				// Selection shows or hides selectionBorder.
				Util.WpfUtil.SetVisibility( _isSelected, selectionBorder );
			}
		}

		public ModelObjectControl GetSelectedObject()
		{
			return this._selectedDecisionControl;
		}

		public void SetSelectedObject(ModelObjectControl _selectedDecisionControl)
		{
			// Only the matching child is marked selected and all others are cleared; passing null
			// clears all of them.
			this._selectedDecisionControl = _selectedDecisionControl;
			foreach ( ModelObjectControl current in this.GetObjectControls() )
			{
				current.IsSelected = current == this._selectedDecisionControl;
			}
			if ( this._selectedDecisionControl != null )
			{
				// Removing and re-adding moves the control to the end of Children, so it is drawn
				// above its siblings, which share one Z index.
				this.objectCanvas.Children.Remove( this._selectedDecisionControl );
				this.objectCanvas.Children.Add( this._selectedDecisionControl );
				this._selectedDecisionControl.BringIntoView();
				this._selectedDecisionControl.Focus();
				this.GetDiagram().ConnectorManager.cgb();
				this.GetDiagram().DependencyIndicatorManager.lyy();
				// The group's ModelObjects are then reordered by child index so the model order
				// follows the drawing order. An object with no control gets index -1 and sorts
				// first, and OrderBy keeps ties in their old order.
				IOrderedEnumerable<ModelObject> modelObjects = this.GetGroup().ModelObjects.OrderBy( (mo) => {
				return this.objectCanvas.Children.IndexOf( FindObjectControl( mo ) );
				} );
				this.GetGroup().ModelObjects = new ModelObjectCollection( this.GetGroup(), modelObjects );
			}
			// SideBar.oyd runs whether or not an object was selected.
			this.GetWorkArea().SideBar.oyd();
		}

/// <summary>
/// Synchronized locks on this instance, so concurrent add and remove calls cannot lose an update;
/// Delegate.Combine and Remove build a new delegate each time.
/// </summary>
[MethodImpl(MethodImplOptions.Synchronized)]
public void AddGroupMouseDown(MouseButtonEventHandler value)
{
groupMouseDown = (MouseButtonEventHandler)System.Delegate.Combine(groupMouseDown, value);
}

[MethodImpl(MethodImplOptions.Synchronized)]
public void RemoveGroupMouseDown(MouseButtonEventHandler value)
{
groupMouseDown = (MouseButtonEventHandler)System.Delegate.Remove(groupMouseDown, value);
}

[MethodImpl(MethodImplOptions.Synchronized)]
public void AddGroupMouseMove(MouseEventHandler value)
{
groupMouseMove = (MouseEventHandler)System.Delegate.Combine(groupMouseMove, value);
}

[MethodImpl(MethodImplOptions.Synchronized)]
public void RemoveGroupMouseMove(MouseEventHandler value)
{
groupMouseMove = (MouseEventHandler)System.Delegate.Remove(groupMouseMove, value);
}

[MethodImpl(MethodImplOptions.Synchronized)]
public void AddGroupMouseUp(MouseButtonEventHandler value)
{
groupMouseUp = (MouseButtonEventHandler)System.Delegate.Combine(groupMouseUp, value);
}

[MethodImpl(MethodImplOptions.Synchronized)]
public void RemoveGroupMouseUp(MouseButtonEventHandler value)
{
groupMouseUp = (MouseButtonEventHandler)System.Delegate.Remove(groupMouseUp, value);
}

[MethodImpl(MethodImplOptions.Synchronized)]
public void AddDataChanged(DataChangedHandler value)
{
dataChanged = (DataChangedHandler)System.Delegate.Combine(dataChanged, value);
}

[MethodImpl(MethodImplOptions.Synchronized)]
public void RemoveDataChanged(DataChangedHandler value)
{
dataChanged = (DataChangedHandler)System.Delegate.Remove(dataChanged, value);
}

[MethodImpl(MethodImplOptions.Synchronized)]
public void AddRefreshed(EventHandler value)
{
refreshed = (EventHandler)Delegate.Combine(refreshed, value);
}

[MethodImpl(MethodImplOptions.Synchronized)]
public void RemoveRefreshed(EventHandler value)
{
refreshed = (EventHandler)Delegate.Remove(refreshed, value);
}

[MethodImpl(MethodImplOptions.Synchronized)]
public void AddDeleting(CancelObjectEventHandler value)
{
deleting = (CancelObjectEventHandler)System.Delegate.Combine(deleting, value);
}

[MethodImpl(MethodImplOptions.Synchronized)]
public void RemoveDeleting(CancelObjectEventHandler value)
{
deleting = (CancelObjectEventHandler)System.Delegate.Remove(deleting, value);
}

[MethodImpl(MethodImplOptions.Synchronized)]
public void AddActivated(EventHandler value)
{
activated = (EventHandler)System.Delegate.Combine(activated, value);
}

[MethodImpl(MethodImplOptions.Synchronized)]
public void RemoveActivated(EventHandler value)
{
activated = (EventHandler)System.Delegate.Remove(activated, value);
}

		protected void RaiseGroupMouseDown(MouseButtonEventArgs e)
		{
			// Copying the field to a local first means a handler removed between the null check
			// and the call cannot cause a null reference.
			var d = groupMouseDown; if ( d != null ) d( this, e );
		}

		protected void RaiseGroupMouseMove(MouseEventArgs e)
		{
			var d = groupMouseMove; if ( d != null ) d( this, e );
		}

		protected void RaiseGroupMouseUp(MouseButtonEventArgs e)
		{
			var d = groupMouseUp; if ( d != null ) d( this, e );
		}

		protected void RaiseDataChanged(ChangedEventArgs e)
		{
			var d = dataChanged; if ( d != null ) d( this, e );
		}

		protected void RaiseRefreshed()
		{
			var d = refreshed; if ( d != null ) d( this, EventArgs.Empty );
		}

		protected void RaiseDeleting(CancelObjectEventArgs e)
		{
			var d = deleting; if ( d != null ) d( this, e );
		}

		protected void RaiseActivated()
		{
			var d = activated; if ( d != null ) d( this, EventArgs.Empty );
		}

		#endregion
	}
}

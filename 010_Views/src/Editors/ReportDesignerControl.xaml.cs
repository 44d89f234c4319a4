/*
 * Hosts the design surface for one report group. Each supported ReportObject of the group gets a
 * ReportElement child on designSurface: CreateElement attaches the element's mouse, drag and
 * resize handlers, and RemoveReportObject detaches them. The selection is held in one field.
 * SelectElement moves the chosen element to the end of the children and reorders the group's
 * ReportObjects to match, so the document follows the surface's z-order. Moves and resizes share
 * the drag fields set by a start handler, write the new bounds to both the element and its
 * ReportObject, mark the project changed and raise the modified event; Shift switches between a 1
 * and a 19 pixel grid. SetGroup must be called before building elements, because RebuildElements,
 * SelectElement and ResetReport read the group without a check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using Morph.CSContracts;
using Morph.CSContracts.Reporting;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using Morph.FSContracts;
using Morph.CSContracts.Util;

namespace Editors
{
	internal sealed partial class ReportDesignerControl : UserControl
	{
		/// <summary>
		/// Group whose ReportObjects the surface shows; it is set only through SetGroup.
		/// </summary>
		private Group group;
		/// <summary>
		/// Optional owner; every use except GetReportLayout checks it for null first.
		/// </summary>
		private WorkspaceView editor;
		/// <summary>
		/// None, Move or Resize. The start handlers set it, and the end handlers and application
		/// deactivation reset it. It gates ObjectWrapper_Drag, the resize branch of
		/// designSurface_MouseMove, the Shift key handlers and the grid dots.
		/// </summary>
		private DragMode dragType;
		/// <summary>
		/// Edge grabbed for the current resize, taken from the selector's tuple sender.
		/// </summary>
		private ResizeEdge dragSelector;
		private ReportElement selectedObjectWrapper;
		/// <summary>
		/// Mouse position at the start of a move, in this control's coordinates; resizes do not set
		/// it.
		/// </summary>
		private Point? dragStartPoint;
		/// <summary>
		/// Canvas Left/Top of the element when the drag began; a move adds the mouse delta to it.
		/// </summary>
		private Point? dragStartWrapperPoint;
		/// <summary>
		/// Snap step in pixels: 1 normally and 19 while Shift is held. It is chosen at drag start
		/// and toggled by the Shift key handlers.
		/// </summary>
		private int gridSize;
		private DragAdorner insertionAdorner;
		private Pen whitePageOutlinePen;
		private Brush marginFill;
		private CancelObjectEventHandler objectChanging;
		private EventHandler layoutChanged;
		private ObjectEventHandler objectModified;

		public ReportDesignerControl()
		{
			InitializeComponent();
			// Subscribing on Loaded and unsubscribing on Unloaded keeps the application-wide
			// Deactivated event from holding this control after it leaves the tree. A drag is
			// still cancelled when the user switches away.
			Loaded += (s, e) => Application.Current.Deactivated += Application_Deactivated;
			Unloaded += (s, e) => Application.Current.Deactivated -= Application_Deactivated;
		}

		public Group GetGroup()
		{
			return group;
		}
		public void SetGroup(Group value)
		{
			group = value;
		}
		public WorkspaceView GetEditor()
		{
			return editor;
		}
		public void SetEditor(WorkspaceView value)
		{
			editor = value;
		}
		/// <summary>
		/// Preview events tunnel, so any mouse press inside the control clears the module workspace
		/// clipboard before element or surface handlers see it.
		/// </summary>
		protected override void OnPreviewMouseDown(MouseButtonEventArgs ev)
		{
			base.OnPreviewMouseDown(ev);
			if (GetEditor() != null)
			{
				GetEditor().GetModuleWorkspace().ClearClipboard();
			}
		}

		public ReportObject GetSelectedReportObject()
		{
			if (selectedObjectWrapper == null) return null;
			return selectedObjectWrapper.GetReportObject();
		}
		public void SelectReportObject(ReportObject reportObject)
		{
			SelectElement(FindElement(reportObject));
		}
		public ReportElement GetSelectedElement()
		{
			return selectedObjectWrapper;
		}
		/// <summary>
		/// The changing event is raised before the field changes, so handlers still see the old
		/// selection through GetSelectedElement. Reselecting the current element returns early
		/// without events, and null clears the selection.
		/// </summary>
		public void SelectElement(ReportElement value)
		{
			if (selectedObjectWrapper == value) return;
			RaiseObjectChanging(new CancelObjectEventArgs(value));
			selectedObjectWrapper = value;
			GetElements().ForEach((ow) => { ow.IsSelected = ow == selectedObjectWrapper; });
			if (selectedObjectWrapper != null)
			{
				// Removing and re-adding the element puts it last among the children, which draws
				// it above its siblings.
				designSurface.Children.Remove(selectedObjectWrapper);
				designSurface.Children.Add(selectedObjectWrapper);
			}
			//Sort Z-order of ReportObjects in Document based on Z-order of ObjectWrappers in DocumentPanel
			var reportObjects = GetGroup().ReportObjects.OrderBy(ro => designSurface.Children.IndexOf(FindElement(ro)));
			// A new collection built from the ordered sequence makes the group's object order
			// follow the surface order. For example, selecting the first of three objects moves it
			// to the end of the list. This runs on every selection change, including a change to
			// null.
			GetGroup().ReportObjects = new ReportObjectCollection(GetGroup(), reportObjects);
			RaiseLayoutChanged();
		}
		public ReportElement FindElement(ReportObject reportObject)
		{
			// SingleOrDefault yields null when no element wraps the object and throws if two do,
			// so each object may have at most one element.
			return GetElements().SingleOrDefault(ow => ow.GetReportObject() == reportObject);
		}
		public ModelElement FindElementForModel(ModelObject modelObject)
		{
			// Matches only elements whose ReportObject is a ReportModelObject holding this exact
			// model object.
			return GetModelElements().SingleOrDefault(row => row.GetReportObject() is ReportModelObject && ((ReportModelObject)row.GetReportObject()).ModelObject == modelObject);
		}
		public ReportLayout GetReportLayout()
		{
			return GetEditor().GetModuleWorkspace().GetReportLayout(GetGroup());
		}
		/// <summary>
		/// Returns a fresh list on each call, so callers can remove children while walking it.
		/// </summary>
		public List<ReportElement> GetElements()
		{
			return designSurface.Children.OfType<ReportElement>().ToList();
		}
		public List<ModelElement> GetModelElements()
		{
			return designSurface.Children.OfType<ModelElement>().ToList();
		}
		public List<TableElement> GetTableElements()
		{
			return designSurface.Children.OfType<TableElement>().ToList();
		}
		/// <summary>
		/// Detaches the handlers that CreateElement attached, then removes the element. If the
		/// removed object was selected, the selection is cleared, which also reorders the group's
		/// objects. A null object does nothing.
		/// </summary>
		public void RemoveReportObject(ReportObject reportObject)
		{
			if (reportObject != null)
			{
				ReportElement objectWrapper = FindElement(reportObject);
				if (objectWrapper != null)
				{
					var reportTableWrapper = objectWrapper as TableElement;
					if (reportTableWrapper != null)
					{
						reportTableWrapper.RemoveMetaColumnChanged(ReportTableWrapper_MetaColumnChanged);
					}
					objectWrapper.MouseDown -= wrapper_MouseDown;
					objectWrapper.RemoveDragStart(ObjectWrapper_DragStart);
					objectWrapper.RemoveDrag(ObjectWrapper_Drag);
					objectWrapper.RemoveDragEnd(ObjectWrapper_DragEnd);
					objectWrapper.RemoveSelectorStart(Selector_SelectorStart);
					objectWrapper.RemoveSelectorEnd(Selector_SelectorEnd);
					designSurface.Children.Remove(objectWrapper);
				}
				if (GetSelectedReportObject() == reportObject)
				{
					SelectElement(null);
				}
			}
		}
		/// <summary>
		/// The element is always added to the surface; the selection moves only when selectAfterAdd
		/// is true. An unsupported object yields null, and selecting null then clears the
		/// selection.
		/// </summary>
		public ReportElement AddReportObject(ReportObject reportObject, bool selectAfterAdd)
		{
			ReportElement objectWrapper = CreateElement(reportObject);
			if (selectAfterAdd)
			{
				SelectElement(objectWrapper);
			}
			return objectWrapper;
		}
		/// <summary>
		/// Chooses the element type from the object's runtime type: tables and charts inside a
		/// ReportModelObject, then text, title and image. Any other object, including a model
		/// object whose ModelObject is neither Table nor Chart, gets no element, and null is
		/// returned before anything touches the surface.
		/// </summary>
		public ReportElement CreateElement(ReportObject reportObject)
		{
			ReportElement objectWrapper = null;
			var reportModelObject = reportObject as ReportModelObject;
			if (reportModelObject != null)
			{
				var table = reportModelObject.ModelObject as Morph.CSContracts.Table;
				if (table != null)
				{
					var reportTableWrapper = new TableElement();
					// Subscribed before SetTable, so the handler is already in place if setting
					// the table raises the event.
					reportTableWrapper.AddMetaColumnChanged(ReportTableWrapper_MetaColumnChanged);
					reportTableWrapper.SetTable(table);
					objectWrapper = reportTableWrapper;
				}
				else
				{
					var chart = reportModelObject.ModelObject as Chart;
					if (chart != null)
					{
						objectWrapper = new ChartElement(chart);
					}
				}
			}
			else if (reportObject is ReportText)
			{
				objectWrapper = new TextElement();
			}
			else if (reportObject is ReportTitle)
			{
				objectWrapper = new TitleElement();
			}
			else if (reportObject is ReportImage)
			{
				objectWrapper = new ImageElement();
			}
			if (objectWrapper == null)
			{
				return null;
			}
			objectWrapper.SetReportObject(reportObject);
			objectWrapper.MouseDown += wrapper_MouseDown;
			objectWrapper.AddDragStart(ObjectWrapper_DragStart);
			objectWrapper.AddDrag(ObjectWrapper_Drag);
			objectWrapper.AddDragEnd(ObjectWrapper_DragEnd);
			objectWrapper.AddSelectorStart(Selector_SelectorStart);
			objectWrapper.AddSelectorEnd(Selector_SelectorEnd);
			objectWrapper.ContextMenuOpening += ObjectWrapper_ContextMenuOpening;
			// Size and canvas position come straight from the ReportObject; the drag code writes
			// the same numbers back to it.
			objectWrapper.Width = reportObject.Width;
			objectWrapper.Height = reportObject.Height;
			Canvas.SetLeft(objectWrapper, reportObject.Left);
			Canvas.SetTop(objectWrapper, reportObject.Top);
			designSurface.Children.Add(objectWrapper);
			// ObjectWrapper_ContextMenuOpening looks up the same resource key to relabel the
			// delete item.
			objectWrapper.ContextMenu = (ContextMenu)FindResource("objectWrapperContextMenu");
			objectWrapper.SetPageSetup();
			return objectWrapper;
		}
		public void ResetReport()
		{
			// ReportRefresher resizes the group's objects first, and then every element is
			// recreated from the new sizes.
			ReportRefresher.AutoSizeGroup(GetGroup());
			RebuildElements();
		}
		public void RemoveAllElements()
		{
			// Walks backwards and refetches the list on each pass, because each removal shrinks
			// the children.
			for (int i = GetElements().Count - 1; i >= 0; i--)
			{
				RemoveReportObject(GetElements()[i].GetReportObject());
			}
		}
		public void RebuildElements()
		{
			RemoveAllElements();
			foreach (ReportObject ro in GetGroup().ReportObjects)
			{
				// The check skips an object that already got an element earlier in this loop, so
				// an object listed twice gets only one element.
				if (FindElement(ro) == null)
				{
					CreateElement(ro);
				}
			}
		}
		/// <summary>
		/// Copies the model object's bounds onto the report object and then onto its element.
		/// Requires an element for that model to be on the surface.
		/// </summary>
		public void SyncModelObject(ReportModelObject reportModelObject)
		{
			reportModelObject.Left = reportModelObject.ModelObject.Left;
			reportModelObject.Top = reportModelObject.ModelObject.Top;
			reportModelObject.Width = reportModelObject.ModelObject.Width;
			reportModelObject.Height = reportModelObject.ModelObject.Height;
			ModelElement reportModelObjectWrapper = FindElementForModel(reportModelObject.ModelObject);
			reportModelObjectWrapper.Width = reportModelObject.Width;
			reportModelObjectWrapper.Height = reportModelObject.Height;
			Canvas.SetLeft(reportModelObjectWrapper, reportModelObject.Left);
			Canvas.SetTop(reportModelObjectWrapper, reportModelObject.Top);
		}

		/// <summary>
		/// Acts on the current selection. Right-clicks also reach wrapper_MouseDown, which selects
		/// the clicked element before the menu opens.
		/// </summary>
		private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (GetEditor() != null)
			{
				GetEditor().DeleteSelectedReportObject();
			}
		}
		/// <summary>
		/// Forwards the resized column to the editor and marks the project changed; without an
		/// editor, the change is not forwarded.
		/// </summary>
		private void ReportTableWrapper_MetaColumnChanged(object sender, ObjectEventArgs<MetaColumn> e)
		{
			if (GetEditor() != null)
			{
				GetEditor().ResizeMetaColumn(e.Object);
				GetEditor().GetCurrentProject().IsChanged = true;
			}
		}
		private void wrapper_MouseDown(object sender, MouseButtonEventArgs ev)
		{
			ReportElement objectWrapper = (ReportElement)sender;
			SelectElement(objectWrapper);
			if (GetEditor() != null && !GetEditor().DetailsPanel.IsVerified())
			{
				GetEditor().DetailsPanel.Show();
			}
			// Marking the press handled keeps it from bubbling up to the surface's MouseDown
			// handler, which would clear the selection just made.
			ev.Handled = true;
		}

		/// <summary>
		/// Runs on each surface render. It draws the page outline and margin shading when page
		/// borders are on, then grid dots while a move or resize snaps to 19.
		/// </summary>
		private void designSurface_DrawAtTop(object sender, ObjectEventArgs<DrawingContext> e)
		{
			if (GetProject() == null)
			{
				return;
			}
			DrawingContext dc = e.Object;
			if (GetProject().ShowPageBorders)
			{
				//Draw whole page white with gray border
				Size sheetSize = PageMath.GetMillimeterSize(GetProject().PageSetup);
				double sheetWidthInPixels = PageMath.MillimetersToPixels(sheetSize.Width);
				double sheetHeightInPixels = PageMath.MillimetersToPixels(sheetSize.Height);
				// The 0.5 offset centres the 1-pixel dashed outline on pixel boundaries.
				dc.DrawRectangle(Brushes.White, WhitePageOutlinePen, new Rect(0.5, 0.5, sheetWidthInPixels, sheetHeightInPixels));
				//Draw margins on top of white page
				double marginInMillimeters = PageMath.MillimetersToPixels(PageMath.GetMargin(GetProject().PageSetup.Margin));
				Size paperSize = PageMath.GetMillimeterPaperSize(GetProject().PageSetup);
				double paperWidthInPixels = PageMath.MillimetersToPixels(paperSize.Width);
				double paperHeightInPixels = PageMath.MillimetersToPixels(paperSize.Height);
				// Shades everything to the right of the printable area. Example: a surface 1000 px
				// wide, paper 800 px and a margin of 50 px give a fill starting at x 750 that is
				// 250 px wide. A surface narrower than 750 px draws nothing here.
				double rightMarginRemainingWidth = designSurface.ActualWidth - (paperWidthInPixels - marginInMillimeters);
				if (rightMarginRemainingWidth > 0)
				{
					dc.DrawRectangle(MarginFill, null, new Rect(paperWidthInPixels - marginInMillimeters, 0, rightMarginRemainingWidth, designSurface.ActualHeight));
				}
				// Same for the bottom; the fill spans the full surface width, so it covers the
				// corner too.
				double bottomMarginRemainingHeight = designSurface.ActualHeight - (paperHeightInPixels - marginInMillimeters);
				if (bottomMarginRemainingHeight > 0)
				{
					dc.DrawRectangle(MarginFill, null, new Rect(0, paperHeightInPixels - marginInMillimeters, designSurface.ActualWidth, bottomMarginRemainingHeight));
				}
			}
			// Dots every gridSize pixels from the origin, so a 400 px wide surface gets columns at
			// 0, 19 and so on up to 399.
			if (HelperUtil.IsOneOf(dragType, DragMode.Move, DragMode.Resize) && gridSize == 19)
			{
				for (int x = 0; x <= designSurface.ActualWidth; x += gridSize)
				{
					for (int y = 0; y <= designSurface.ActualHeight; y += gridSize)
					{
						dc.DrawRectangle(Brushes.Gray, null, new Rect(x, y, 1, 1));
					}
				}
			}
		}
		private void Selector_SelectorStart(object sender, MouseButtonEventArgs ev)
		{
			// The sender is a tuple of the element and the grabbed edge, not the element itself.
			// Only the start position is stored here; the resize works from absolute mouse
			// positions in designSurface_MouseMove.
			Tuple<ReportElement, ResizeEdge> senderParams = (Tuple<ReportElement, ResizeEdge>)sender;
			gridSize = (Keyboard.Modifiers == ModifierKeys.Shift ? 19 : 1);
			dragSelector = senderParams.Item2;
			dragStartWrapperPoint = new Point(Canvas.GetLeft(senderParams.Item1), Canvas.GetTop(senderParams.Item1));
			dragType = DragMode.Resize;
			designSurface.InvalidateVisual();
			// Focusing the element lets its key events bubble up to the surface's Shift handlers
			// during the drag.
			GetSelectedElement().Focus();
		}
		private void Selector_SelectorEnd(object sender, MouseButtonEventArgs ev)
		{
			dragStartPoint = null;
			dragStartWrapperPoint = null;
			// Remeasuring lets the surface recompute its size from the changed bounds, and the
			// visual invalidation removes the grid dots now that dragType is None.
			designSurface.InvalidateMeasure();
			dragType = DragMode.None;
			designSurface.InvalidateVisual();
		}
		private void ObjectWrapper_DragStart(object sender, MouseButtonEventArgs ev)
		{
			// Only a left press starts a move; other buttons leave the drag state untouched.
			if (ev.LeftButton != MouseButtonState.Pressed)
			{
				return;
			}
			ReportElement objectWrapper = (ReportElement)sender;
			SelectElement(objectWrapper);
			// Both points are taken in this control's coordinates, which do not move with the
			// element, so later mouse positions give a true delta.
			dragStartPoint = objectWrapper.TranslatePoint(ev.GetPosition(objectWrapper), this);
			dragStartWrapperPoint = new Point(Canvas.GetLeft(objectWrapper), Canvas.GetTop(objectWrapper));
			gridSize = (Keyboard.Modifiers == ModifierKeys.Shift ? 19 : 1);
			dragType = DragMode.Move;
			designSurface.InvalidateVisual();
			GetSelectedElement().Focus();
		}
		private void ObjectWrapper_Drag(object sender, MouseEventArgs e)
		{
			ReportElement objectWrapper = (ReportElement)sender;
			// Ignores mouse movement unless a move drag is active on the selected element.
			if (dragType != DragMode.Move || objectWrapper != selectedObjectWrapper)
			{
				return;
			}
			Point currentPoint = objectWrapper.TranslatePoint(e.GetPosition(objectWrapper), this);
			// Clamping the mouse at 0 stops the pointer from dragging the element past the
			// top-left corner.
			if (currentPoint.X < 0)
			{
				currentPoint.X = 0;
			}
			if (currentPoint.Y < 0)
			{
				currentPoint.Y = 0;
			}
			// Example with grid 1: an element at Left 40, a press at X 100 and the mouse now at X
			// 130 give deltaX 30 and newLeft 70. The casts truncate fractional pixels first.
			int deltaX = (int)currentPoint.X - (int)dragStartPoint.Value.X;
			int newLeft = (int)dragStartWrapperPoint.Value.X + deltaX;
			newLeft = (int)GridMath.RoundToMultipleOf(newLeft, gridSize);
			if (newLeft < 0)
			{
				newLeft = 0;
			}
			int deltaY = (int)currentPoint.Y - (int)dragStartPoint.Value.Y;
			int newTop = (int)dragStartWrapperPoint.Value.Y + deltaY;
			newTop = (int)GridMath.RoundToMultipleOf(newTop, gridSize);
			if (newTop < 0)
			{
				newTop = 0;
			}
			// Nothing is written or raised when snapping leaves the element where it is, so motion
			// within a grid cell does not mark the project changed.
			if (Canvas.GetLeft(objectWrapper) != newLeft || Canvas.GetTop(objectWrapper) != newTop)
			{
				bool moveLeftByMouseTemporarily = false;
				bool moveTopByMouseTemporarily = false;
				//If object was cut off a tiny bit and doesn't align with grid, don't set exact grid value.  Instead move by same amount mouse moved.
				double originalLeft = objectWrapper.GetReportObject().Left % gridSize;
				if (originalLeft > 0 && NumberUtil.IsBetween<double>(deltaX, -originalLeft, gridSize - originalLeft, true, true))
				{
					moveLeftByMouseTemporarily = true;
				}
				double originalTop = objectWrapper.GetReportObject().Top % gridSize;
				if (originalTop > 0 && NumberUtil.IsBetween<double>(deltaY, -originalTop, gridSize - originalTop, true, true))
				{
					moveTopByMouseTemporarily = true;
				}
				if (moveLeftByMouseTemporarily == false)
				{
					Canvas.SetLeft(objectWrapper, newLeft);
					objectWrapper.GetReportObject().Left = newLeft;
				}
				if (moveTopByMouseTemporarily == false)
				{
					Canvas.SetTop(objectWrapper, newTop);
					objectWrapper.GetReportObject().Top = newTop;
				}
				// Each applied step marks the project changed and raises the modified event with
				// the ReportObject.
				if (GetEditor() != null)
				{
					GetEditor().GetCurrentProject().IsChanged = true;
				}
				RaiseObjectModified(objectWrapper.GetReportObject());
			}
		}
		/// <summary>
		/// Same reset as Selector_SelectorEnd.
		/// </summary>
		private void ObjectWrapper_DragEnd(object sender, MouseButtonEventArgs ev)
		{
			ReportElement objectWrapper = (ReportElement)sender;
			dragStartPoint = null;
			dragStartWrapperPoint = null;
			designSurface.InvalidateMeasure();
			dragType = DragMode.None;
			designSurface.InvalidateVisual();
		}
		/// <summary>
		/// Relabels the delete item before each opening based on the current selection, which
		/// wrapper_MouseDown has already set on the right-button press.
		/// </summary>
		private void ObjectWrapper_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			((MenuItem)LogicalTreeHelper.FindLogicalNode((ContextMenu)FindResource("objectWrapperContextMenu"), "deleteObjectWrapperMenuItem")).Header = (GetSelectedReportObject() is ReportModelObject ? "Delete Source Model Object" : "Delete");
		}
		/// <summary>
		/// Holding Shift during a drag switches to the 19 pixel grid, and releasing it returns to
		/// 1. Outside a drag, the keys are left unhandled.
		/// </summary>
		private void designSurface_KeyDown(object sender, KeyEventArgs e)
		{
			if ((e.Key == Key.LeftShift || e.Key == Key.RightShift) && dragType != DragMode.None)
			{
				gridSize = 19;
				designSurface.InvalidateVisual();
				e.Handled = true;
			}
		}
		private void designSurface_KeyUp(object sender, KeyEventArgs e)
		{
			if ((e.Key == Key.LeftShift || e.Key == Key.RightShift) && dragType != DragMode.None)
			{
				gridSize = 1;
				designSurface.InvalidateVisual();
				e.Handled = true;
			}
		}
		/// <summary>
		/// Presses reach this handler only on empty surface, since element presses are marked
		/// handled. A left press clears the selection; other buttons only take focus.
		/// </summary>
		private void designSurface_MouseDown(object sender, MouseButtonEventArgs ev)
		{
			designSurface.Focus();
			if (ev.ChangedButton == MouseButton.Left)
			{
				SelectElement(null);
			}
		}
		/// <summary>
		/// Only resizes happen here; moves run through ObjectWrapper_Drag.
		/// </summary>
		private void designSurface_MouseMove(object sender, MouseEventArgs e)
		{
			Point currentPoint = e.GetPosition(designSurface);

			if (dragType == DragMode.Resize)
			{
				if (e.LeftButton != MouseButtonState.Pressed || selectedObjectWrapper == null)
				{
					return;
				}
				ReportObject currentReportObject = selectedObjectWrapper.GetReportObject();
				bool temporarilyShiftRightBy5 = false;
				bool temporarilyShiftBottomBy5 = false;
				// Width is settled before height, and each axis reads the ReportObject's current
				// bounds, so a corner edge updates both axes in one pass.
				double originalWidth = currentReportObject.Width;
				double originalLeft = currentReportObject.Left;
				double originalRight = originalLeft + originalWidth;
				double roundedX = GridMath.RoundToMultipleOf(currentPoint.X, gridSize);
				if (roundedX < 0)
				{
					roundedX = 0;
				}
				double newLeft = originalLeft;
				double newWidth = originalWidth;
				// Right-side edges move the right border to the snapped mouse X. Example with grid
				// 1: Left 40 and the mouse at 130 give width 90.
				if (dragSelector == ResizeEdge.Right || dragSelector == ResizeEdge.TopRight || dragSelector == ResizeEdge.BottomRight)
				{
					// As with moves, an off-grid right border stays put while the mouse stays
					// within the same grid cell. A right border at 145 with grid 19 gives a
					// remainder of 12 and holds for offsets from -12 to 7.
					double roundedOriginalRight = originalRight % gridSize;
					if (roundedOriginalRight > 0 && NumberUtil.IsBetween<double>(currentPoint.X - originalRight, -roundedOriginalRight, gridSize - roundedOriginalRight, true, true))
					{
						temporarilyShiftRightBy5 = true;
					}
					if (temporarilyShiftRightBy5 == false)
					{
						newWidth = roundedX - originalLeft;
					}
				}
				if (dragSelector == ResizeEdge.Left || dragSelector == ResizeEdge.TopLeft || dragSelector == ResizeEdge.BottomLeft)
				{
					// Left-side edges move the left border and keep the right border fixed.
					// Example: right border 140, mouse at 130 and a minimum size of 20 give Left
					// 130 capped to 120 and width 20, so the right border stays at 140.
					double roundedOriginalLeft = originalLeft % gridSize;
					if (roundedOriginalLeft > 0 && NumberUtil.IsBetween<double>(currentPoint.X - originalLeft, -roundedOriginalLeft, gridSize - roundedOriginalLeft, true, true))
					{
						temporarilyShiftRightBy5 = true;
					}
					if (temporarilyShiftRightBy5 == false)
					{
						newLeft = roundedX;
						newWidth = originalRight - newLeft;
						if (newLeft < 0)
						{
							newLeft = 0;
						}
						if (newLeft > originalRight - selectedObjectWrapper.GetMinSize())
						{
							newLeft = originalRight - selectedObjectWrapper.GetMinSize();
						}
						currentReportObject.Left = newLeft;
						Canvas.SetLeft(selectedObjectWrapper, newLeft);
					}
				}
				// The minimum size applies to every edge, including when the mouse crosses to the
				// far side of the element.
				if (newWidth < selectedObjectWrapper.GetMinSize())
				{
					newWidth = selectedObjectWrapper.GetMinSize();
				}
				selectedObjectWrapper.Width = newWidth;
				currentReportObject.Width = newWidth;
				double newTop = 0;
				double originalHeight = currentReportObject.Height;
				double originalTop = currentReportObject.Top;
				double originalBottom = originalTop + originalHeight;
				double roundedY = GridMath.RoundToMultipleOf(currentPoint.Y, gridSize);
				if (roundedY < 0)
				{
					roundedY = 0;
				}
				double newHeight = originalHeight;
				// Vertical edges repeat the horizontal rules with Top, Height and the snapped
				// mouse Y.
				if (dragSelector == ResizeEdge.Bottom || dragSelector == ResizeEdge.BottomLeft || dragSelector == ResizeEdge.BottomRight)
				{
					double roundedOriginalBottom = originalBottom % gridSize;
					if (roundedOriginalBottom > 0 && NumberUtil.IsBetween<double>(currentPoint.Y - originalBottom, -roundedOriginalBottom, gridSize - roundedOriginalBottom, true, true))
					{
						temporarilyShiftBottomBy5 = true;
					}
					if (temporarilyShiftBottomBy5 == false)
					{
						newHeight = roundedY - originalTop;
					}
				}
				if (dragSelector == ResizeEdge.Top || dragSelector == ResizeEdge.TopLeft || dragSelector == ResizeEdge.TopRight)
				{
					double roundedOriginalTop = originalTop % gridSize;
					if (roundedOriginalTop > 0 && NumberUtil.IsBetween<double>(currentPoint.Y - originalTop, -roundedOriginalTop, gridSize - roundedOriginalTop, true, true))
					{
						temporarilyShiftBottomBy5 = true;
					}
					if (temporarilyShiftBottomBy5 == false)
					{
						newTop = roundedY;
						newHeight = originalBottom - newTop;
						if (newTop < 0)
						{
							newTop = 0;
						}
						if (newTop > originalBottom - selectedObjectWrapper.GetMinSize())
						{
							newTop = originalBottom - selectedObjectWrapper.GetMinSize();
						}
						currentReportObject.Top = newTop;
						Canvas.SetTop(selectedObjectWrapper, newTop);
					}
				}
				if (newHeight < selectedObjectWrapper.GetMinSize())
				{
					newHeight = selectedObjectWrapper.GetMinSize();
				}
				selectedObjectWrapper.Height = newHeight;
				currentReportObject.Height = newHeight;
				// Each resize step marks the project changed and raises the modified event, even
				// when the size did not change.
				if (GetEditor() != null)
				{
					GetEditor().GetCurrentProject().IsChanged = true;
				}
				RaiseObjectModified(currentReportObject);
			}
		}

		/// <summary>
		/// True only when at least one element reports itself highlighted; an empty surface gives
		/// false.
		/// </summary>
		public bool HasElements()
		{
			return GetElements().Any(ow => ow.IsHighlighted());
		}
		/// <summary>
		/// Elements print in surface child order, so later elements land over earlier ones, and the
		/// watermark is drawn last, on top. Nothing is drawn without a project.
		/// </summary>
		public void RenderToPdf(PdfPage pdfPage, bool withModelTrackerMarkup)
		{
			if (GetProject() == null)
			{
				return;
			}
			using (XGraphics g = XGraphics.FromPdfPage(pdfPage))
			{
				foreach (ReportElement objectWrapper in GetElements())
				{
					objectWrapper.PrintPdf(g);
				}
				if (withModelTrackerMarkup)
				{
					PdfOverlay.PrintWaterMark(pdfPage, g, GetProject().PageSetup.Margin);
				}
			}
		}
		/// <summary>
		/// With page borders on, the first row and column are sized to the margin and the second to
		/// paper size minus margin, set as both size and maximum. Example: paper 800 px and margin
		/// 50 px give a 50 px first column and a 750 px second one.
		/// </summary>
		public void UpdatePageLayout()
		{
			if (GetProject() != null && GetProject().ShowPageBorders)
			{
				double marginInMillimeters = PageMath.MillimetersToPixels(PageMath.GetMargin(GetProject().PageSetup.Margin));
				pageGrid.RowDefinitions[0].Height = new GridLength(marginInMillimeters);
				pageGrid.ColumnDefinitions[0].Width = new GridLength(marginInMillimeters);
				Size paperSize = PageMath.GetMillimeterPaperSize(GetProject().PageSetup);
				double paperWidthInPixels = PageMath.MillimetersToPixels(paperSize.Width);
				double paperHeightInPixels = PageMath.MillimetersToPixels(paperSize.Height);
				pageGrid.ColumnDefinitions[1].Width = new GridLength(paperWidthInPixels - marginInMillimeters);
				pageGrid.ColumnDefinitions[1].MaxWidth = paperWidthInPixels - marginInMillimeters;
				pageGrid.RowDefinitions[1].Height = new GridLength(paperHeightInPixels - marginInMillimeters);
				pageGrid.RowDefinitions[1].MaxHeight = paperHeightInPixels - marginInMillimeters;
				// The 20 px offset and the hidden ruler apply only in page view.
				pageGrid.Margin = new Thickness(20, 20, 0, 0);
				leftColumn.Width = new GridLength(0);
				rulerBorder.Visibility = Visibility.Hidden;
			}
			else
			{
				// With page borders off, the margin offset and the size limits set in the other
				// branch are removed.
				pageGrid.ColumnDefinitions[0].Width = new GridLength(0);
				pageGrid.ColumnDefinitions[1].ClearValue(ColumnDefinition.WidthProperty);
				pageGrid.ColumnDefinitions[1].ClearValue(ColumnDefinition.MaxWidthProperty);
				pageGrid.RowDefinitions[1].ClearValue(RowDefinition.HeightProperty);
				pageGrid.RowDefinitions[1].ClearValue(RowDefinition.MaxHeightProperty);
				pageGrid.RowDefinitions[0].Height = new GridLength(0);
				pageGrid.Margin = new Thickness(0);
				leftColumn.Width = new GridLength(3);
				rulerBorder.Visibility = Visibility.Visible;
			}
			// In either branch, elements refresh their page setup after the grid changes.
			designSurface.InvalidateVisual();
			foreach (ReportElement reportObjectWrapper in GetElements())
			{
				reportObjectWrapper.SetPageSetup();
			}
		}
		/// <summary>
		/// Returns null when no group is set; the drawing, PDF and layout methods use this to skip
		/// their work.
		/// </summary>
		public Project GetProject()
		{
			if (GetGroup() != null)
			{
				return GetGroup().Project;
			}
			return null;
		}
		/// <summary>
		/// Leaving the control during a drag removes any insertion adorner.
		/// </summary>
		private void ReportDesignerControl_DragLeave(object sender, DragEventArgs e)
		{
			RemoveInsertionAdorner();
			e.Handled = true;
		}
		/// <summary>
		/// Created once and frozen; a frozen pen is read-only and is reused on every render.
		/// </summary>
		private Pen WhitePageOutlinePen
		{
			get
			{
				if (whitePageOutlinePen == null)
				{
					whitePageOutlinePen = new Pen(Brushes.LightGray, 1);
					whitePageOutlinePen.DashCap = PenLineCap.Square;
					whitePageOutlinePen.DashStyle = new DashStyle(new DoubleCollection() { 3, 3 }, 0);
					whitePageOutlinePen.Freeze();
				}
				return whitePageOutlinePen;
			}
		}
		/// <summary>
		/// Looked up by key on first use, and FindResource throws if the key is missing. The brush
		/// is frozen before reuse.
		/// </summary>
		private Brush MarginFill
		{
			get
			{
				if (marginFill == null)
				{
					marginFill = (Brush)FindResource("MarginFill");
					marginFill.Freeze();
				}
				return marginFill;
			}
		}
		/// <summary>
		/// Cancels any drag or resize when the application loses focus, since the end handlers may
		/// not run for a button released outside the application.
		/// </summary>
		private void Application_Deactivated(object sender, EventArgs e)
		{
			dragType = DragMode.None;
			dragSelector = ResizeEdge.None;
			dragStartPoint = null;
			dragStartWrapperPoint = null;
		}
		/// <summary>
		/// Clearing the field makes a second call do nothing.
		/// </summary>
		private void RemoveInsertionAdorner()
		{
			if (insertionAdorner != null)
			{
				AdornerLayer.GetAdornerLayer(designSurface).Remove(insertionAdorner);
				insertionAdorner = null;
			}
		}
		/// <summary>
		/// Each Add/Remove pair wraps a plain delegate field; removing a handler that was never
		/// added does nothing.
		/// </summary>
		public void AddObjectChanging(CancelObjectEventHandler handler)
		{
			objectChanging += handler;
		}
		public void RemoveObjectChanging(CancelObjectEventHandler handler)
		{
			objectChanging -= handler;
		}
		public void AddLayoutChanged(EventHandler handler)
		{
			layoutChanged += handler;
		}
		public void RemoveLayoutChanged(EventHandler handler)
		{
			layoutChanged -= handler;
		}
		public void AddObjectModified(ObjectEventHandler handler)
		{
			objectModified += handler;
		}
		public void RemoveObjectModified(ObjectEventHandler handler)
		{
			objectModified -= handler;
		}
		/// <summary>
		/// Handlers run synchronously, before SelectElement changes the selection field.
		/// </summary>
		protected void RaiseObjectChanging(CancelObjectEventArgs cancelObjectEventArgs)
		{
			if (objectChanging != null)
			{
				objectChanging(this, cancelObjectEventArgs);
			}
		}
		protected void RaiseLayoutChanged()
		{
			if (layoutChanged != null)
			{
				layoutChanged(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Called by both move and resize with the element's ReportObject.
		/// </summary>
		protected void RaiseObjectModified(object reportObject)
		{
			if (objectModified != null)
			{
				objectModified(this, new ObjectEventArgs(reportObject));
			}
		}
	}
}

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Table = Morph.CSContracts.Table;

namespace Views
{
	internal sealed class ReportPageEditor : UserControl, IComponentConnector
	{
		private Tab tab;

		private ReportController controller;

		private DragMode dragMode;

		private ResizeEdge resizeEdge;

		private ReportObjectView selectedView;

		private Point? dragStartPoint;

		private Point? dragStartPosition;

		private int gridStep;

		private DragAdorner dragAdorner;

		private Pen pageBorderPen;

		private Brush outsideBrush;

		private DependencyObject hitElement;

		private CancelObjectEventHandler objectChanging;

		private EventHandler changed;

		private ObjectEventHandler objectPainted;

		internal ColumnDefinition PageColumn;

		internal Border PageBorder;

		internal AutoScrollViewer Toolbox;

		internal Grid PageGrid;

		internal ChildExtentCanvas Canvas;

		private bool contentLoaded;

		public ReportPageEditor()
		{
			InitializeComponent();
			Loaded += (s, e) => Application.Current.Deactivated += OnApplicationDeactivated;
			Unloaded += (s, e) => Application.Current.Deactivated -= OnApplicationDeactivated;
		}

		public Tab GetReport()
		{
			return tab;
		}

		public void SetReport(Tab report)
		{
			tab = report;
		}

		public ReportController GetController()
		{
			return controller;
		}

		public void SetController(ReportController reportController)
		{
			controller = reportController;
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseDown(e);
			DesignerHost host = FindParentEditor();
			host?.OnChildMouseDown();
		}

		public ReportObject GetSelectedReportObject()
		{
			if (selectedView == null)
			{
				return null;
			}
			return selectedView.GetReportObject();
		}

		public void SelectReportObject(ReportObject reportObject)
		{
			SelectView(FindObjectView(reportObject));
		}

		public ReportObjectView GetSelectedView()
		{
			return selectedView;
		}

		public void SelectView(ReportObjectView view)
		{
			if (selectedView == view)
			{
				return;
			}
			OnObjectChanging(new CancelObjectEventArgs(view));
			selectedView = view;
			GetObjectViews().ForEach(delegate(ReportObjectView item)
			{
				item.IsSelected = item == selectedView;
			});
			if (selectedView != null)
			{
				Canvas.Children.Remove(selectedView);
				Canvas.Children.Add(selectedView);
			}
			IOrderedEnumerable<ReportObject> ordered = from reportObject in GetReport().ReportObjects
				orderby GetChildIndex(reportObject)
				select reportObject;
			GetReport().ReportObjects = new ReportObjectCollection(GetReport(), ordered);
			OnChanged();
		}

		public ReportObjectView FindObjectView(ReportObject reportObject)
		{
			ReportObject target = reportObject;
			return GetObjectViews().SingleOrDefault((ReportObjectView view) => view.GetReportObject() == target);
		}

		public ModelObjectView FindModelObjectView(ModelObject modelObject)
		{
			ModelObject target = modelObject;
			return GetModelObjectViews().SingleOrDefault((ModelObjectView view) => view.GetReportObject() is ReportModelObject && ((ReportModelObject)view.GetReportObject()).ModelObject == target);
		}

		public DesignerHost FindParentEditor()
		{
			return WpfUtil.FindParentByType<DesignerHost>(this);
		}

		public HostContainer GetReportSession()
		{
			return GetController().FindTabItem(GetReport());
		}

		public List<ReportObjectView> GetObjectViews()
		{
			return Canvas.Children.OfType<ReportObjectView>().ToList();
		}

		public List<ModelObjectView> GetModelObjectViews()
		{
			return Canvas.Children.OfType<ModelObjectView>().ToList();
		}

		public List<TableObjectView> GetTableViews()
		{
			return Canvas.Children.OfType<TableObjectView>().ToList();
		}

		public void RemoveObjectView(ReportObject reportObject)
		{
			if (reportObject == null)
			{
				return;
			}
			ReportObjectView view = FindObjectView(reportObject);
			if (view != null)
			{
				if (view is TableObjectView)
				{
					((TableObjectView)view).RemoveTableChanged(OnTableViewChanged);
				}
				view.MouseDown -= OnObjectViewMouseDown;
				view.RemoveMoveStart(OnMoveStart);
				view.RemoveMoving(OnMoving);
				view.RemoveMoveEnd(OnMoveEnd);
				view.RemoveResizeStart(OnResizeStart);
				view.RemoveResizeEnd(OnResizeEnd);
				Canvas.Children.Remove(view);
			}
			if (GetSelectedReportObject() == reportObject)
			{
				SelectView(null);
			}
		}

		public ReportObjectView AddObjectView(ReportObject reportObject, bool select)
		{
			ReportObjectView view = CreateObjectView(reportObject);
			if (select)
			{
				SelectView(view);
			}
			return view;
		}

		public ReportObjectView CreateObjectView(ReportObject reportObject)
		{
			ReportObjectView view = null;
			if (reportObject is ReportModelObject)
			{
				ReportModelObject reportModelObject = (ReportModelObject)reportObject;
				if (reportModelObject.ModelObject is Table)
				{
					TableObjectView tableView = new TableObjectView();
					tableView.AddTableChanged(OnTableViewChanged);
					tableView.SetTable((Table)reportModelObject.ModelObject);
					view = tableView;
				}
				else if (reportModelObject.ModelObject is Chart)
				{
					view = new ChartObjectView((Chart)reportModelObject.ModelObject);
				}
			}
			else if (reportObject is ReportText)
			{
				view = new TextObjectView();
			}
			else if (reportObject is ReportTitle)
			{
				view = new TitleObjectView();
			}
			else if (reportObject is ReportImage)
			{
				view = new ImageObjectView();
			}
			view.SetReportObject(reportObject);
			view.MouseDown += OnObjectViewMouseDown;
			view.AddMoveStart(OnMoveStart);
			view.AddMoving(OnMoving);
			view.AddMoveEnd(OnMoveEnd);
			view.AddResizeStart(OnResizeStart);
			view.AddResizeEnd(OnResizeEnd);
			view.ContextMenuOpening += delegate(object sender, ContextMenuEventArgs args)
			{
				((MenuItem)LogicalTreeHelper.FindLogicalNode((ContextMenu)FindResource(ResourceStrings.Lookup(1419717796)), ResourceStrings.Lookup(1419679998))).Header = ((GetSelectedReportObject() is ReportModelObject) ? ResourceStrings.Lookup(1419688675) : ResourceStrings.Lookup(1419669537));
			};
			view.Width = reportObject.Width;
			view.Height = reportObject.Height;
			System.Windows.Controls.Canvas.SetLeft(view, reportObject.Left);
			System.Windows.Controls.Canvas.SetTop(view, reportObject.Top);
			Canvas.Children.Add(view);
			view.ContextMenu = (ContextMenu)FindResource(ResourceStrings.Lookup(1419717796));
			view.RefreshView();
			return view;
		}

		public void RefreshLayout()
		{
			ActionQueries.ArrangeObjects(GetReport());
			SyncObjectViews();
		}

		public void RemoveAllObjectViews()
		{
			for (int index = GetObjectViews().Count - 1; index >= 0; index--)
			{
				RemoveObjectView(GetObjectViews()[index].GetReportObject());
			}
		}

		public void SyncObjectViews()
		{
			RemoveAllObjectViews();
			foreach (ReportObject reportObject in GetReport().ReportObjects)
			{
				if (FindObjectView(reportObject) == null)
				{
					CreateObjectView(reportObject);
				}
			}
		}

		public void UpdateViewFromModel(ReportModelObject reportModelObject)
		{
			reportModelObject.Left = reportModelObject.ModelObject.Left;
			reportModelObject.Top = reportModelObject.ModelObject.Top;
			reportModelObject.Width = reportModelObject.ModelObject.Width;
			reportModelObject.Height = reportModelObject.ModelObject.Height;
			ModelObjectView view = FindModelObjectView(reportModelObject.ModelObject);
			view.Width = reportModelObject.Width;
			view.Height = reportModelObject.Height;
			System.Windows.Controls.Canvas.SetLeft(view, reportModelObject.Left);
			System.Windows.Controls.Canvas.SetTop(view, reportModelObject.Top);
		}

		private void OnDeleteMenuItemClick(object sender, RoutedEventArgs e)
		{
			if (GetController() != null)
			{
				GetController().DeleteSelectedReportObject();
			}
		}

		private void OnTableViewChanged(object sender, EventArgs e)
		{
			if (GetController() != null)
			{
				TableObjectView tableView = (TableObjectView)sender;
				GetReportSession().GetDataSession().FindTable(tableView.GetTableModel().Table).Refresh();
				GetController().MarkChanged();
			}
		}

		private void OnObjectViewMouseDown(object sender, MouseButtonEventArgs e)
		{
			ReportObjectView view = (ReportObjectView)sender;
			SelectView(view);
			if (GetController() != null && !GetController().GetSidePanel().IsOpen())
			{
				GetController().GetSidePanel().Open();
			}
			e.Handled = true;
		}

		private void OnCanvasPaint(object sender, ObjectEventArgs e)
		{
			if (GetProject() == null)
			{
				return;
			}
			DrawingContext context = (DrawingContext)e.Object;
			if (GetProject().ShowPageBorders)
			{
				double margin = IconProvider.ToPixels(IconProvider.GetMarginSize(GetProject().PageSetup.Margin));
				Size printableSize = IconProvider.GetPrintableSize(GetProject().PageSetup);
				double printableWidth = IconProvider.ToPixels(printableSize.Width);
				double printableHeight = IconProvider.ToPixels(printableSize.Height);
				context.DrawRectangle(Brushes.White, GetPageBorderPen(), new Rect(0.5, 0.5, printableWidth, printableHeight));
				Size pageSize = IconProvider.GetPageSize(GetProject().PageSetup);
				double pageWidth = IconProvider.ToPixels(pageSize.Width);
				double pageHeight = IconProvider.ToPixels(pageSize.Height);
				double outsideWidth = Canvas.ActualWidth - (pageWidth - margin);
				if (outsideWidth > 0.0)
				{
					context.DrawRectangle(GetOutsideBrush(), null, new Rect(pageWidth - margin, 0.0, outsideWidth, Canvas.ActualHeight));
				}
				double outsideHeight = Canvas.ActualHeight - (pageHeight - margin);
				if (outsideHeight > 0.0)
				{
					context.DrawRectangle(GetOutsideBrush(), null, new Rect(0.0, pageHeight - margin, Canvas.ActualWidth, outsideHeight));
				}
			}
			if (!HelperUtil.IsOneOf(dragMode, new object[2]
			{
				DragMode.Move,
				DragMode.Resize
			}) || gridStep != 19)
			{
				return;
			}
			for (double x = 0.0; x <= Canvas.ActualWidth; x += (double)gridStep)
			{
				for (double y = 0.0; y <= Canvas.ActualHeight; y += (double)gridStep)
				{
					context.DrawRectangle(Brushes.Gray, null, new Rect(x, y, 1.0, 1.0));
				}
			}
		}

		private void OnResizeStart(object sender, MouseButtonEventArgs e)
		{
			Tuple<ReportObjectView, ResizeEdge> args = (Tuple<ReportObjectView, ResizeEdge>)sender;
			ReportObjectView view = args.Item1;
			gridStep = ((Keyboard.Modifiers == ModifierKeys.Shift) ? 19 : 1);
			resizeEdge = args.Item2;
			dragStartPosition = new Point(System.Windows.Controls.Canvas.GetLeft(view), System.Windows.Controls.Canvas.GetTop(view));
			dragMode = DragMode.Resize;
			Canvas.InvalidateVisual();
			GetSelectedView().Focus();
		}

		private void OnResizeEnd(object sender, MouseButtonEventArgs e)
		{
			_ = (Tuple<ReportObjectView, ResizeEdge>)sender;
			dragStartPoint = null;
			dragStartPosition = null;
			Canvas.InvalidateMeasure();
			dragMode = DragMode.None;
			Canvas.InvalidateVisual();
		}

		private void OnMoveStart(object sender, MouseButtonEventArgs e)
		{
			if (e.LeftButton != MouseButtonState.Pressed)
			{
				return;
			}
			ReportObjectView view = (ReportObjectView)sender;
			SelectView(view);
			dragStartPoint = view.TranslatePoint(e.GetPosition(view), this);
			dragStartPosition = new Point(System.Windows.Controls.Canvas.GetLeft(view), System.Windows.Controls.Canvas.GetTop(view));
			gridStep = ((Keyboard.Modifiers == ModifierKeys.Shift) ? 19 : 1);
			dragMode = DragMode.Move;
			Canvas.InvalidateVisual();
			GetSelectedView().Focus();
		}

		private void OnMoving(object sender, MouseEventArgs e)
		{
			ReportObjectView view = (ReportObjectView)sender;
			if (dragMode != DragMode.Move || view != selectedView)
			{
				return;
			}
			Point point = view.TranslatePoint(e.GetPosition(view), this);
			if (point.X < 0.0)
			{
				point.X = 0.0;
			}
			if (point.Y < 0.0)
			{
				point.Y = 0.0;
			}
			int pointX = (int)point.X;
			Point start = dragStartPoint.Value;
			int deltaX = pointX - (int)start.X;
			start = dragStartPosition.Value;
			int left = (int)start.X + deltaX;
			left = (int)ClipboardHelper.SnapToGrid(left, gridStep);
			if (left < 0)
			{
				left = 0;
			}
			int pointY = (int)point.Y;
			start = dragStartPoint.Value;
			int deltaY = pointY - (int)start.Y;
			start = dragStartPosition.Value;
			int top = (int)start.Y + deltaY;
			top = (int)ClipboardHelper.SnapToGrid(top, gridStep);
			if (top < 0)
			{
				top = 0;
			}
			if (System.Windows.Controls.Canvas.GetLeft(view) != (double)left || System.Windows.Controls.Canvas.GetTop(view) != (double)top)
			{
				bool keepLeft = false;
				bool keepTop = false;
				double leftRemainder = view.GetReportObject().Left % (double)gridStep;
				if (leftRemainder > 0.0 && NumberUtil.IsBetween((double)deltaX, 0.0 - leftRemainder, (double)gridStep - leftRemainder, true, true))
				{
					keepLeft = true;
				}
				double topRemainder = view.GetReportObject().Top % (double)gridStep;
				if (topRemainder > 0.0 && NumberUtil.IsBetween((double)deltaY, 0.0 - topRemainder, (double)gridStep - topRemainder, true, true))
				{
					keepTop = true;
				}
				if (!keepLeft)
				{
					System.Windows.Controls.Canvas.SetLeft(view, left);
					view.GetReportObject().Left = left;
				}
				if (!keepTop)
				{
					System.Windows.Controls.Canvas.SetTop(view, top);
					view.GetReportObject().Top = top;
				}
				OnObjectPainted(view.GetReportObject());
			}
		}

		private void OnMoveEnd(object sender, MouseButtonEventArgs e)
		{
			_ = (ReportObjectView)sender;
			dragStartPoint = null;
			dragStartPosition = null;
			Canvas.InvalidateMeasure();
			dragMode = DragMode.None;
			Canvas.InvalidateVisual();
		}

		private void OnCanvasKeyDown(object sender, KeyEventArgs e)
		{
			if ((e.Key == Key.LeftShift || e.Key == Key.RightShift) && dragMode != DragMode.None)
			{
				gridStep = 19;
				Canvas.InvalidateVisual();
				e.Handled = true;
			}
		}

		private void OnCanvasKeyUp(object sender, KeyEventArgs e)
		{
			if ((e.Key == Key.LeftShift || e.Key == Key.RightShift) && dragMode != DragMode.None)
			{
				gridStep = 1;
				Canvas.InvalidateVisual();
				e.Handled = true;
			}
		}

		private void OnCanvasMouseDown(object sender, MouseButtonEventArgs e)
		{
			Canvas.Focus();
			if (e.ChangedButton == MouseButton.Left)
			{
				SelectView(null);
			}
		}

		private void OnCanvasMouseMove(object sender, MouseEventArgs e)
		{
			Point position = e.GetPosition(Canvas);
			if (dragMode == DragMode.Resize)
			{
				if (e.LeftButton != MouseButtonState.Pressed || selectedView == null)
				{
					return;
				}
				ReportObject reportObject = selectedView.GetReportObject();
				bool keepHorizontal = false;
				bool keepVertical = false;
				double width = reportObject.Width;
				double left = reportObject.Left;
				double right = left + width;
				double snappedX = ClipboardHelper.SnapToGrid(position.X, gridStep);
				if (snappedX < 0.0)
				{
					snappedX = 0.0;
				}
				double newLeft = left;
				double newWidth = width;
				if (resizeEdge == ResizeEdge.Right || resizeEdge == ResizeEdge.TopRight || resizeEdge == ResizeEdge.BottomRight)
				{
					double rightRemainder = right % (double)gridStep;
					if (rightRemainder > 0.0 && NumberUtil.IsBetween(position.X - right, 0.0 - rightRemainder, (double)gridStep - rightRemainder, true, true))
					{
						keepHorizontal = true;
					}
					if (!keepHorizontal)
					{
						newWidth = snappedX - left;
					}
				}
				if (resizeEdge == ResizeEdge.Left || resizeEdge == ResizeEdge.TopLeft || resizeEdge == ResizeEdge.BottomLeft)
				{
					double leftRemainder = left % (double)gridStep;
					if (leftRemainder > 0.0 && NumberUtil.IsBetween(position.X - left, 0.0 - leftRemainder, (double)gridStep - leftRemainder, true, true))
					{
						keepHorizontal = true;
					}
					if (!keepHorizontal)
					{
						newLeft = snappedX;
						newWidth = right - newLeft;
						if (newLeft < 0.0)
						{
							newLeft = 0.0;
						}
						if (newLeft > right - (double)selectedView.GetMinimumSize())
						{
							newLeft = right - (double)selectedView.GetMinimumSize();
						}
						reportObject.Left = newLeft;
						System.Windows.Controls.Canvas.SetLeft(selectedView, newLeft);
					}
				}
				if (newWidth < (double)selectedView.GetMinimumSize())
				{
					newWidth = selectedView.GetMinimumSize();
				}
				selectedView.Width = newWidth;
				reportObject.Width = newWidth;
				double height = reportObject.Height;
				double top = reportObject.Top;
				double bottom = top + height;
				double snappedY = ClipboardHelper.SnapToGrid(position.Y, gridStep);
				if (snappedY < 0.0)
				{
					snappedY = 0.0;
				}
				double newTop = top;
				double newHeight = height;
				if (resizeEdge == ResizeEdge.Bottom || resizeEdge == ResizeEdge.BottomLeft || resizeEdge == ResizeEdge.BottomRight)
				{
					double bottomRemainder = bottom % (double)gridStep;
					if (bottomRemainder > 0.0 && NumberUtil.IsBetween(position.Y - bottom, 0.0 - bottomRemainder, (double)gridStep - bottomRemainder, true, true))
					{
						keepVertical = true;
					}
					if (!keepVertical)
					{
						newHeight = snappedY - top;
					}
				}
				if (resizeEdge == ResizeEdge.Top || resizeEdge == ResizeEdge.TopLeft || resizeEdge == ResizeEdge.TopRight)
				{
					double topRemainder = top % (double)gridStep;
					if (topRemainder > 0.0 && NumberUtil.IsBetween(position.Y - top, 0.0 - topRemainder, (double)gridStep - topRemainder, true, true))
					{
						keepVertical = true;
					}
					if (!keepVertical)
					{
						newTop = snappedY;
						newHeight = bottom - newTop;
						if (newTop < 0.0)
						{
							newTop = 0.0;
						}
						if (newTop > bottom - (double)selectedView.GetMinimumSize())
						{
							newTop = bottom - (double)selectedView.GetMinimumSize();
						}
						reportObject.Top = newTop;
						System.Windows.Controls.Canvas.SetTop(selectedView, newTop);
					}
				}
				if (newHeight < (double)selectedView.GetMinimumSize())
				{
					newHeight = selectedView.GetMinimumSize();
				}
				selectedView.Height = newHeight;
				reportObject.Height = newHeight;
				OnObjectPainted(reportObject);
			}
		}

		public bool HasObjects()
		{
			IEnumerable<ReportObjectView> source = GetObjectViews();
			return source.Any((ReportObjectView view) => view.HasContent());
		}

		public void RenderToPdfPage(PdfPage page, bool drawMargins)
		{
			if (GetProject() == null)
			{
				return;
			}
			using (XGraphics graphics = XGraphics.FromPdfPage(page))
			{
				foreach (ReportObjectView item in GetObjectViews())
				{
					item.RenderToPdf(graphics);
				}
				if (drawMargins)
				{
					PdfMarginRenderer.DrawMargins(page, graphics, GetProject().PageSetup.Margin);
				}
			}
		}

		public void UpdatePageLayout()
		{
			if (GetProject() != null && GetProject().ShowPageBorders)
			{
				double margin = IconProvider.ToPixels(IconProvider.GetMarginSize(GetProject().PageSetup.Margin));
				PageGrid.RowDefinitions[0].Height = new GridLength(margin);
				PageGrid.ColumnDefinitions[0].Width = new GridLength(margin);
				Size size = IconProvider.GetPageSize(GetProject().PageSetup);
				double pageWidth = IconProvider.ToPixels(size.Width);
				double pageHeight = IconProvider.ToPixels(size.Height);
				PageGrid.ColumnDefinitions[1].Width = new GridLength(pageWidth - margin);
				PageGrid.ColumnDefinitions[1].MaxWidth = pageWidth - margin;
				PageGrid.RowDefinitions[1].Height = new GridLength(pageHeight - margin);
				PageGrid.RowDefinitions[1].MaxHeight = pageHeight - margin;
				PageGrid.Margin = new Thickness(20.0, 20.0, 0.0, 0.0);
				PageColumn.Width = new GridLength(0.0);
				PageBorder.Visibility = Visibility.Hidden;
			}
			else
			{
				PageGrid.ColumnDefinitions[0].Width = new GridLength(0.0);
				PageGrid.RowDefinitions[0].Height = new GridLength(0.0);
				PageGrid.Margin = new Thickness(0.0);
				PageColumn.Width = new GridLength(3.0);
				PageBorder.Visibility = Visibility.Visible;
			}
			Canvas.InvalidateVisual();
			foreach (ReportObjectView item in GetObjectViews())
			{
				item.RefreshView();
			}
		}

		private void ResetDragState()
		{
			dragMode = DragMode.None;
			resizeEdge = ResizeEdge.None;
			dragStartPoint = null;
			dragStartPosition = null;
		}

		public Project GetProject()
		{
			if (GetReport() != null)
			{
				return GetReport().Project;
			}
			return null;
		}

		private void ShowDragAdorner(string text, bool allowed)
		{
			if (dragAdorner == null)
			{
				DragAdorner adorner = new DragAdorner(Canvas, null, text, allowed);
				adorner.SetHighlighted(false);
				dragAdorner = adorner;
				AdornerLayer.GetAdornerLayer(Canvas).Add(dragAdorner);
			}
		}

		private void HideDragAdorner()
		{
			if (dragAdorner != null)
			{
				AdornerLayer.GetAdornerLayer(Canvas).Remove(dragAdorner);
				dragAdorner = null;
			}
		}

		private void OnCanvasDragEnter(object sender, DragEventArgs e)
		{
			if (MessageService.IsDialogOpen() || BusyGuard.IsBusy())
			{
				e.Effects = DragDropEffects.None;
				e.Handled = true;
			}
			else if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effects = DragDropEffects.None;
				string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
				if (files.Length == 1 && DropFileHelper.IsSupportedImage(ShortcutHelper.ResolveShortcut(files[0])))
				{
					ShowDragAdorner(ResourceStrings.Lookup(1419717822), allowed: true);
					e.Handled = true;
				}
			}
			else if (e.Data.GetDataPresent(typeof(ReportObject)))
			{
				ReportObject reportObject = ItemHighlighter.GetData<ReportObject>(e.Data);
				if (reportObject != null)
				{
					ShowDragAdorner(ResourceStrings.Lookup(1419674287) + reportObject.DisplayName.ToLower(), allowed: true);
					e.Handled = true;
				}
			}
		}

		private void OnCanvasDragLeave(object sender, DragEventArgs e)
		{
			HideDragAdorner();
			e.Handled = true;
		}

		private void OnCanvasDragOver(object sender, DragEventArgs e)
		{
			if (MessageService.IsDialogOpen() || BusyGuard.IsBusy())
			{
				e.Effects = DragDropEffects.None;
				e.Handled = true;
			}
			else if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effects = DragDropEffects.None;
				string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
				if (files.Length == 1 && DropFileHelper.IsSupportedImage(ShortcutHelper.ResolveShortcut(files[0])))
				{
					e.Effects = DragDropEffects.Move;
				}
			}
			else if (e.Data.GetDataPresent(typeof(ReportObject)) && ItemHighlighter.GetData<ReportObject>(e.Data) != null)
			{
				e.Effects = DragDropEffects.Move;
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}
			e.Handled = true;
		}

		private void OnCanvasDrop(object sender, DragEventArgs e)
		{
			if (MessageService.IsDialogOpen() || BusyGuard.IsBusy())
			{
				e.Effects = DragDropEffects.None;
				e.Handled = true;
				return;
			}
			HideDragAdorner();
			if (GetController() == null)
			{
				return;
			}
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
				if (files.Length == 1)
				{
					try
					{
						string path = ShortcutHelper.ResolveShortcut(files[0]);
						if (FileSystemUtil.SafeGetFileSize(path) > 1048576)
						{
							MessageService.ShowError(ResourceStrings.Lookup(1419717966));
							return;
						}
						ReportImage reportImage = new ReportImage(path);
						GetController().AddReportObject(reportImage, e.GetPosition(Canvas), true);
					}
					catch (Exception ex)
					{
						ErrorReporter.LogError(ex, ResourceStrings.Lookup(1419718011));
						MessageService.ShowError(ResourceStrings.Lookup(1419717929) + ex.Message);
					}
				}
				e.Handled = true;
			}
			else
			{
				if (!e.Data.GetDataPresent(typeof(ReportObject)))
				{
					return;
				}
				ReportObject reportObject = ItemHighlighter.GetData<ReportObject>(e.Data);
				if (reportObject != null)
				{
					GetController().AddReportObject(reportObject, e.GetPosition(Canvas), true);
				}
				e.Handled = true;
			}
		}

		private Pen GetPageBorderPen()
		{
			if (pageBorderPen == null)
			{
				pageBorderPen = new Pen(Brushes.LightGray, 1.0)
				{
					DashCap = PenLineCap.Square,
					DashStyle = new DashStyle(new DoubleCollection(new double[2]
					{
						3.0,
						3.0
					}), 0.0)
				};
				pageBorderPen.Freeze();
			}
			return pageBorderPen;
		}

		private Brush GetOutsideBrush()
		{
			if (outsideBrush == null)
			{
				outsideBrush = (Brush)FindResource(ResourceStrings.Lookup(1419684363));
				outsideBrush.Freeze();
			}
			return outsideBrush;
		}

		private ReportObjectView FindViewAt(Point point)
		{
			hitElement = null;
			VisualTreeHelper.HitTest(Canvas, HitTestFilters.HitTestFilterVisibleOnly, OnHitTestResult, new PointHitTestParameters(point));
			if (hitElement != null)
			{
				return WpfUtil.FindParentByType<ReportObjectView>(hitElement);
			}
			return null;
		}

		public HitTestResultBehavior OnHitTestResult(HitTestResult result)
		{
			hitElement = result.VisualHit;
			return HitTestResultBehavior.Stop;
		}

		public void AddObjectChanging(CancelObjectEventHandler handler)
		{
			CancelObjectEventHandler current = objectChanging;
			CancelObjectEventHandler previous;
			do
			{
				previous = current;
				CancelObjectEventHandler value = (CancelObjectEventHandler)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref objectChanging, value, previous);
			}
			while ((object)current != previous);
		}

		public void RemoveObjectChanging(CancelObjectEventHandler handler)
		{
			CancelObjectEventHandler current = objectChanging;
			CancelObjectEventHandler previous;
			do
			{
				previous = current;
				CancelObjectEventHandler value = (CancelObjectEventHandler)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref objectChanging, value, previous);
			}
			while ((object)current != previous);
		}

		public void AddChanged(EventHandler handler)
		{
			EventHandler current = changed;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler value = (EventHandler)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref changed, value, previous);
			}
			while ((object)current != previous);
		}

		public void RemoveChanged(EventHandler handler)
		{
			EventHandler current = changed;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler value = (EventHandler)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref changed, value, previous);
			}
			while ((object)current != previous);
		}

		public void AddObjectPainted(ObjectEventHandler handler)
		{
			ObjectEventHandler current = objectPainted;
			ObjectEventHandler previous;
			do
			{
				previous = current;
				ObjectEventHandler value = (ObjectEventHandler)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref objectPainted, value, previous);
			}
			while ((object)current != previous);
		}

		public void RemoveObjectPainted(ObjectEventHandler handler)
		{
			ObjectEventHandler current = objectPainted;
			ObjectEventHandler previous;
			do
			{
				previous = current;
				ObjectEventHandler value = (ObjectEventHandler)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref objectPainted, value, previous);
			}
			while ((object)current != previous);
		}

		protected void OnObjectChanging(CancelObjectEventArgs e)
		{
			objectChanging?.Invoke(this, e);
		}

		protected void OnChanged()
		{
			changed?.Invoke(this, EventArgs.Empty);
		}

		protected void OnObjectPainted(object obj)
		{
			objectPainted?.Invoke(this, new ObjectEventArgs(obj));
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!contentLoaded)
			{
				contentLoaded = true;
				Uri resourceLocator = new Uri(ResourceStrings.Lookup(1419718084), UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal Delegate CreateEventDelegate(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				((MenuItem)target).Click += OnDeleteMenuItemClick;
				break;
			case 2:
				PageColumn = (ColumnDefinition)target;
				break;
			case 3:
				PageBorder = (Border)target;
				break;
			case 4:
				Toolbox = (AutoScrollViewer)target;
				break;
			case 5:
				PageGrid = (Grid)target;
				break;
			case 6:
				Canvas = (ChildExtentCanvas)target;
				break;
			default:
				contentLoaded = true;
				break;
			}
		}

		private void OnApplicationDeactivated(object sender, EventArgs e)
		{
			ResetDragState();
		}

		private int GetChildIndex(ReportObject reportObject)
		{
			return Canvas.Children.IndexOf(FindObjectView(reportObject));
		}
	}
}

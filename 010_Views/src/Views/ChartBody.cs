/*
 * Hosts a chart's scrollable body: a ScrollContainer wrapping a ScrollContent, and both share one
 * ScrollMetrics instance that the scroll-to-start and scroll-to-end moves read. It also holds a
 * single selected item and raises SelectionChanged when that item changes. Any mouse press that no
 * PreviewMouseDownRequested subscriber cancels clears the selection. SetSelectionBehavior must run
 * before ApplySelectionMode, which drives the attached behavior and then redraws the content.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.Util;

namespace Views
{
	internal sealed class ChartBody : UserControl
	{
		private ScrollMetrics metrics;

		private SelectionBehavior selectionBehavior;

		private ScrollContent scrollContent;

		private ScrollContainer scrollContainer;

		private object selectedItem;

		public event CancellableEventHandler PreviewMouseDownRequested;

		public event EventHandler SelectionChanged;

		public ChartBody()
		{
			base.SizeChanged += OnSizeChanged;
			base.IsTabStop = false;
			scrollContent = new ScrollContent();
			scrollContainer = new ScrollContainer
			{
				HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
				VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
				CanContentScroll = true,
				Focusable = false,
				Content = scrollContent
			};
			// Links the content back to its viewer so the two can exchange scroll state.
			scrollContent.ScrollOwner = scrollContainer;
			base.Content = scrollContainer;
			base.Background = (System.Windows.Media.Brush)FindResource(StringTable.Get(-891080082));
			// The metrics are created first and that same instance is then handed to the content,
			// so both refer to one object.
			SetMetrics(new ScrollMetrics());
			scrollContent.SetMetrics(GetMetrics());
		}

		public ScrollMetrics GetMetrics()
		{
			return metrics;
		}

		private void SetMetrics(ScrollMetrics value)
		{
			metrics = value;
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			// A subscriber that sets Cancel marks the press handled and keeps the current
			// selection; otherwise the selection is cleared before normal processing continues.
			CancellableEventArgs args = new CancellableEventArgs(this);
			RaisePreviewMouseDownRequested(args);
			e.Handled = args.Cancel;
			if (!e.Handled)
			{
				SetSelectedItem(null);
			}
			base.OnPreviewMouseDown(e);
		}

		private void OnSizeChanged(object sender, EventArgs args)
		{
			if (!WpfUtil.IsDesignMode())
			{
				scrollContent.InvalidateContent();
			}
		}

		public object GetSelectedItem()
		{
			return selectedItem;
		}

		public void SetSelectedItem(object item)
		{
			// Reference comparison: setting the same item again raises nothing, and passing null
			// clears the selection.
			if (selectedItem != item)
			{
				selectedItem = item;
				RaiseSelectionChanged();
			}
		}

		public void ApplySelectionMode(bool enabled)
		{
			if (enabled)
			{
				selectionBehavior.EnterMode();
			}
			else
			{
				selectionBehavior.ExitMode();
			}
			selectionBehavior.NotifyModeChanged();
			scrollContent.InvalidateContent();
		}

		public void ScrollToStart()
		{
			scrollContent.UpdateContent();
			if (GetMetrics().IsHorizontal())
			{
				scrollContent.SetHorizontalOffset(0.0);
			}
			else
			{
				scrollContent.SetVerticalOffset(0.0);
			}
		}

		public void ScrollToEnd()
		{
			scrollContent.UpdateContent();
			if (GetMetrics().IsHorizontal())
			{
				// The offset is extent minus viewport, so an extent of 1000 and a viewport of 300
				// give 700, leaving the last viewport-sized span in view.
				scrollContent.SetHorizontalOffset(GetMetrics().GetExtent() - GetMetrics().GetViewport());
			}
			else
			{
				scrollContent.SetVerticalOffset(GetMetrics().GetExtent() - GetMetrics().GetViewport());
			}
		}

		public SelectionBehavior GetSelectionBehavior()
		{
			return selectionBehavior;
		}

		public void SetSelectionBehavior(SelectionBehavior behavior)
		{
			selectionBehavior = behavior;
			selectionBehavior.Attach(this);
		}

		public Bitmap RenderScrollImage()
		{
			return scrollContent.RenderBitmap();
		}

		protected void RaisePreviewMouseDownRequested(CancellableEventArgs e)
		{
			PreviewMouseDownRequested?.Invoke(this, e);
		}

		protected void RaiseSelectionChanged()
		{
			SelectionChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}

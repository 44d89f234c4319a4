/*
 * Hosts a RenderCanvas inside a scroll wrapper from ScrollFactory, and the canvas and the host
 * share one ScrollInfo. The host exposes scrolling, zoom fitting, focus, bitmap capture and a
 * selection anchor. A mouse press first raises Cancelling; unless a handler cancels it, the press
 * clears the selection, which raises SelectionChanged. Resizes defer a scroll reset in the canvas.
 * ApplyFitMode uses the content manager, so SetContentManager must be called first.
 */
namespace App
{
	internal sealed class ScrollHost : System.Windows.Controls.UserControl
	{
		private ScrollInfo _scrollInfo;
		private ContentManager _contentManager;
		private RenderCanvas _tableAdapter;
		private ContentHost _dataGrid;
		private object _cellSelectionAnchor;

		/// <summary>
		/// The wrapper is made the canvas's ScrollOwner, and the wrapper takes keyboard focus
		/// without a focus rectangle. The ScrollInfo created here is the same instance that the
		/// canvas receives and that GetScrollInfo returns. FindResource throws if "TabBrush" can't
		/// be found.
		/// </summary>
		public ScrollHost()
		{
			this.SizeChanged += new System.Windows.SizeChangedEventHandler(ResetScrollPosition);
			this.IsTabStop = false;
			_tableAdapter = new RenderCanvas();
			_dataGrid = ScrollFactory.WrapWithUtility(_tableAdapter, true, null, System.Windows.Controls.ScrollBarVisibility.Auto, System.Windows.Controls.ScrollBarVisibility.Auto);
			_dataGrid.Focusable = true;
			_dataGrid.FocusVisualStyle = null;
			_tableAdapter.ScrollOwner = _dataGrid;
			this.Content = _dataGrid;
			this.Background = (System.Windows.Media.Brush)this.FindResource("TabBrush");
			SetScrollInfo(new ScrollInfo());
			_tableAdapter.SetScrollInfo(GetScrollInfo());
		}

		public ScrollInfo GetScrollInfo()
		{
			return _scrollInfo;
		}

		private void SetScrollInfo(ScrollInfo value)
		{
			_scrollInfo = value;
		}

		protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
		{
			Morph.CSContracts.CancelObjectEventArgs ea = new Morph.CSContracts.CancelObjectEventArgs(this);
			OnCancelling(ea);
			// A cancelled press is marked as handled, which stops it in this preview phase for
			// handlers that skip handled events, and the selection is left as it is.
			e.Handled = ea.Cancel;
			if (!e.Handled)
			{
			  SetSelection(null);
			}
			base.OnPreviewMouseDown(e);
		}

		private void ResetScrollPosition(object sender, System.EventArgs e)
		{
			if (Morph.CSContracts.Util.WpfUtil.IsDesignMode())
			  return;
			_tableAdapter.DeferScrollReset();
		}

		public object GetSelection()
		{
			return _cellSelectionAnchor;
		}

		public void SetSelection(object value)
		{
			// Uses a reference comparison, so setting the same instance again raises no event,
			// while an equal but different object does.
			if (_cellSelectionAnchor == value)
  return;
			_cellSelectionAnchor = value;
			OnSelectionChanged();
		}

		public void ApplyFitMode(bool origin)
		{
			if (origin)
			{
				_contentManager.ZoomInOrigin();
			}
			else
			{
				_contentManager.ZoomInResult();
			}
			// The scroll reset is deferred before DependenciesChanged is called on the content
			// manager.
			_tableAdapter.DeferScrollReset();
			_contentManager.DependenciesChanged();
		}

		public void ScrollToStart()
		{
			_tableAdapter.DeferScrollResetSafe();
			if (GetScrollInfo().IsHorizontal())
			{
				_tableAdapter.SetHorizontalOffset(0.0);
			}
			else
			{
				_tableAdapter.SetVerticalOffset(0.0);
			}
		}

		/// <summary>
		/// The end offset is the total rows minus the visible rows. For example, 100 rows with 20
		/// visible gives an offset of 80. This row count is used for the horizontal axis as well.
		/// </summary>
		public void ScrollToEnd()
		{
			_tableAdapter.DeferScrollResetSafe();
			if (GetScrollInfo().IsHorizontal())
			{
				_tableAdapter.SetHorizontalOffset(GetScrollInfo().GetRows() - GetScrollInfo().GetVisibleRows());
			}
			else
			{
				_tableAdapter.SetVerticalOffset(GetScrollInfo().GetRows() - GetScrollInfo().GetVisibleRows());
			}
		}

		public void FocusContent()
		{
			_dataGrid.Focus();
		}

		public ContentManager GetContentManager()
		{
			return _contentManager;
		}

		/// <summary>
		/// NotifyCell hands this host to the new manager.
		/// </summary>
		public void SetContentManager(ContentManager value)
		{
			_contentManager = value;
			_contentManager.NotifyCell(this);
		}

		public System.Drawing.Bitmap CaptureBitmap()
		{
			return _tableAdapter.GetImage();
		}

		public event Morph.CSContracts.CancelObjectEventHandler Cancelling;

		public event System.EventHandler SelectionChanged;

		protected void OnCancelling(Morph.CSContracts.CancelObjectEventArgs e)
		{
			if (this.Cancelling != null)
			{
				this.Cancelling(this, e);
			}
		}

		protected void OnSelectionChanged()
		{
			if (this.SelectionChanged != null)
			{
				this.SelectionChanged(this, System.EventArgs.Empty);
			}
		}
	}
}

/*
 * User control that hosts a ColumnListView in a scroll viewer and passes its item, column, scroll,
 * expand/collapse, sort, selection and move-check calls straight to that view. The view's
 * items-changed notification is raised again as the panel's own ItemsChanged event with the panel
 * as sender, so listeners subscribe to the panel and never see the inner view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Actions;

namespace Editors {

	/// <summary>
	/// Scrollable host for a column list view.
	/// </summary>
	internal sealed class ColumnListPanel : UserControl {
		private ColumnListView _listView;
		private ActionsScrollViewer _scrollViewer;

		public ColumnListPanel() {
			// Tab navigation skips the panel itself.
			this.IsTabStop = false;
			_listView = new ColumnListView();
			_listView.AddItemsChangedHandler(new EventHandler(OnListViewItemsChanged));
			_scrollViewer = ControlFactory.CreateScrollViewer(_listView, true, default(Thickness?), ScrollBarVisibility.Auto, ScrollBarVisibility.Auto, null);
			// The view is given the viewer that hosts it, so the two refer to each other; this
			// link is made before the viewer becomes the panel's content.
			_listView.ScrollOwner = _scrollViewer;
			this.Content = _scrollViewer;
			// The brush key comes from a localized string lookup, and FindResource throws if no
			// resource in scope has that key.
			this.Background = (Brush)this.FindResource(LocalizedStrings.Get(977516344));
		}

		public void AddItem(string item) {
			_listView.AddItem(item);
		}

		public void RemoveItem(string item) {
			_listView.RemoveItem(item);
		}

		public void ClearItems() {
			_listView.ClearItems();
		}

		public void Refresh() {
			_listView.Refresh();
		}

		public int GetItemCount() {
			return _listView.GetItemCount();
		}

		public int GetRowCount() {
			return _listView.GetRowCount();
		}

		public FixedWidthColumnCollection Columns {
			get { return _listView.Columns; }
			set { _listView.Columns = value; }
		}

		public int GetScrollOffset() {
			return _listView.GetScrollOffset();
		}

		public void SetScrollOffset(int offset) {
			_listView.SetScrollOffset(offset);
		}

		private void OnListViewItemsChanged(object sender, EventArgs e) {
			RaiseItemsChanged();
		}

		public void ExpandAll() {
			_listView.ExpandAll();
		}

		public void CollapseAll() {
			_listView.CollapseAll();
		}

		public void SortItems() {
			_listView.SortItems();
		}

		public bool HasSelection() {
			return _listView.HasSelection();
		}

		public bool CanMoveUp() {
			return _listView.CanMoveUp();
		}

		public bool CanMoveDown() {
			return _listView.CanMoveDown();
		}

		public event EventHandler ItemsChanged;

		/// <summary>
		/// With no subscribers the event is null and the ?. makes raising it a no-op.
		/// </summary>
		protected void RaiseItemsChanged() {
			ItemsChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}

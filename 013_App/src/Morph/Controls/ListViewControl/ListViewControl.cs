using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.Util;

namespace Morph.Controls.ListViewControl
{
	/// <summary>
	/// Thin wrapper that hosts the work area inside a scroll viewer and forwards almost every
	/// member to it.
	/// </summary>
	class ListViewControl : UserControl
	{
		#region Public Fields

		public const string DefaultNoItemsMessage = "The list is empty.";

		#endregion

		#region Private Fields

		private ListViewWorkArea _workArea;
		private ScrollViewerEx _scrollViewer;

		#endregion

		#region Public Properties

		public string DisplayValuePropertyName { get; set; } = string.Empty;

		#endregion

		#region Construction and Initialization

		/// <summary>
		/// Creates an instance of the control.
		/// </summary>
		public ListViewControl()
		{
			IsTabStop = false;
			_workArea = new ListViewWorkArea(this);
			_scrollViewer = ControlFactories.CreateScrollViewerEx
			(
				child: _workArea,
				preserveMouseWheel: true,
				padding: null,
				scrollBarVisibility: ScrollBarVisibility.Auto,
				hScrollBarVisibility: ScrollBarVisibility.Auto
			);
			// Gives the work area its scroll owner, which it needs in order to report extents and
			// offsets back to the viewer.
			_workArea.ScrollOwner = _scrollViewer;

			Content = _scrollViewer;
			Background = (System.Windows.Media.Brush)FindResource("NormalBackgroundBrush");
		}

		/// <summary>
		/// Initializes the instance from the given type.
		/// </summary>
		/// <param name="t"></param>
		public void Initialize(Type t)
		{
			_workArea.Initialize(t);
		}

		#endregion

		#region Data Related

		public string FontName
		{
			get { return _workArea.FontName; }
			set { _workArea.FontName = value; }
		}

		public int FontSize
		{
			get { return _workArea.FontSize; }
			set { _workArea.FontSize = value; }
		}

		public IList ItemsSource
		{
			get { return _workArea.ItemsSource; }
			set { _workArea.ItemsSource = value; }
		}

		public int ItemCount
		{
			get { return _workArea.ItemCount; }
		}

		public double ItemHeight
		{
			get { return _workArea.ItemHeight; }
			set { _workArea.ItemHeight = value; }
		}

		public double? MaxTextHeight
		{
			get { return _workArea.MaxTextHeight; }
			set { _workArea.MaxTextHeight = value; }
		}

		public double HeaderHeight
		{
			get { return _workArea.HeaderHeight; }
			set { _workArea.HeaderHeight = value; }
		}

		public bool ShowColumnHeaders
		{
			get { return _workArea.ShowColumnHeaders; }
			set { _workArea.ShowColumnHeaders = value; }
		}
		
		public int ActiveIndex
		{
			get { return _workArea.ActiveIndex; }
			set { _workArea.ActiveIndex = value; }
		}

		public object ActiveValue
		{
			get
			{
				// Uses the first column's property when no display property is set; if neither
				// exists the property name stays empty.
				var p = DisplayValuePropertyName;
				if (string.IsNullOrEmpty(p) && !CollectionUtil.IsListNullOrEmpty(Columns))
				{
					p = Columns[0].PropertyName;
				}

				// An ActiveIndex of -1 means no active item, and the value is then null.
				if (ItemsSource == null || ActiveIndex == -1)
				{
					return null;
				}
				else
				{
					return _workArea.GetPropertyValue(ActiveIndex, p);
				}
			}
		}

		/// <summary>
		/// Returns an empty string, never null, when there is no active value.
		/// </summary>
		public string ActiveString
		{
			get
			{
				var v = ActiveValue;
				if (v != null)
				{
					return v.ToString();
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Gets/sets the active item.
		/// </summary>
		public object ActiveItem
		{
			get		{ return _workArea.ActiveItem; }
			set		{ _workArea.ActiveItem = value; }
		}

		/// <summary>
		/// Indicates whether the active item is selected.
		/// </summary>
		/// <param name="allowOthersSelected">Whether it is okay to have other items also selected.</param>
		/// <returns></returns>
		public bool IsActiveItemSelected(bool allowOthersSelected)
		{
			// With allowOthersSelected false, this is true only when the active item is the single
			// selected item.
			var isSelected = (ActiveItem != null && SelectedItems.Contains(ActiveItem));
			if (isSelected && !allowOthersSelected)
			{
				isSelected = (SelectedItems.Count == 1);
			}
			return isSelected;
		}

		/// <summary>
		/// Gets the set of selected items.
		/// </summary>
		public HashSet<object> SelectedItems
		{
			get { return _workArea.SelectedItems; }
		}

		/// <summary>
		/// Gets whether there are any selected items.
		/// </summary>
		public bool HasSelectedItems
		{
			// Guards against a null set as well as an empty one.
			get	{ return SelectedItems != null && SelectedItems.Any(); }
		}

		/// <summary>
		/// Specifies the properties for each column of the view.
		/// </summary>
		public ListViewColumnCollection Columns
		{
			get { return _workArea.Columns; }
			set { _workArea.Columns = value; }
		}

		/// <summary>
		/// Ensures that the item pointed to by the mouse is selected.
		/// </summary>
		public void SelectItemAtMousePointer()
		{
			_workArea.SelectItemAtMousePointer();
		}

		/// <summary>
		/// Selects all items.
		/// </summary>
		public void SelectAll()
		{
			_workArea.SelectAll();
		}

		/// <summary>
		/// Unselects all items.
		/// </summary>
		/// <param name="refresh">Whether to refresh as a result.</param>
		public void UnselectAll(bool refresh = true)
		{
			_workArea.UnselectAll(refresh);
		}

		/// <summary>
		/// Gets the total width of all the columns.
		/// </summary>
		/// <returns>Total width of all columns in the list view.</returns>
		public double GetTotalWidthOfColumns()
		{
			return _workArea.GetTotalWidthOfColumns();
		}

		public double VerticalScrollBarWidth
		{
			get	{ return SystemParameters.VerticalScrollBarWidth; }
		}

		public void ScrollUp()
		{
			// Scrolls by exactly one item height per call.
			_workArea.SetVerticalOffset(_workArea.VerticalOffset - ItemHeight);
		}

		public void ScrollDown()
		{
			_workArea.SetVerticalOffset(_workArea.VerticalOffset + ItemHeight);
		}

		public MouseSelectionMode MouseSelectionMode
		{
			get { return _workArea.MouseSelectionMode; }
			set { _workArea.MouseSelectionMode = value; }
		}

		public bool KeepSelectionWithin
		{
			get { return _workArea.KeepSelectionWithin; }
			set { _workArea.KeepSelectionWithin = value; }
		}

		public bool ShowSelectionBorder
		{
			get { return _workArea.ShowSelectionBorder; }
			set { _workArea.ShowSelectionBorder = value; }
		}

		public string SearchPropertyName
		{
			get { return _workArea.SearchPropertyName; }
			set { _workArea.SearchPropertyName = value; }
		}

		public bool AllowColumnResizing
		{
			get { return _workArea.AllowColumnResizing; }
			set { _workArea.AllowColumnResizing = value; }
		}

		public bool AllowColumnSorting
		{
			get { return _workArea.AllowColumnSorting; }
			set { _workArea.AllowColumnSorting = value; }
		}

		public bool AllowMultiSelect
		{
			get { return _workArea.AllowMultiSelect; }
			set { _workArea.AllowMultiSelect = value; }
		}

		#endregion

		#region Image related

		/// <summary>
		/// Specifies the number of image slots.
		/// </summary>
		public int ImageCount
		{
			get { return _workArea.ImageCount; }
			set { _workArea.ImageCount = value; }
		}

		/// <summary>
		/// Specifies the size of each image.
		/// </summary>
		public int ImageSize
		{
			get { return _workArea.ImageSize; }
			set { _workArea.ImageSize = value; }
		}

		public double BeforeImageMargin
		{
			get { return _workArea.BeforeImageMargin; }
			set { _workArea.BeforeImageMargin = value; }
		}

		public double AfterImageMargin
		{
			get { return _workArea.AfterImageMargin; }
			set { _workArea.AfterImageMargin = value; }
		}

		public double TextMargin
		{
			get { return _workArea.TextMargin; }
			set { _workArea.TextMargin = value; }
		}

		public string[] ImagePropertyNames
		{
			get { return _workArea.ImagePropertyNames; }
			set { _workArea.ImagePropertyNames = value; }
		}

		/// <summary>
		/// Clears the contents of the list view.
		/// </summary>
		/// <param name="clearColumns">Whether to clear columns as well.</param>
		public void Clear(bool clearColumns)
		{
			_workArea.Clear(clearColumns);
		}

		/// <summary>
		/// Updates the size (and other properties) of the instance.
		/// </summary>
		public void Update()
		{
			_workArea.Update(true);
		}

		/// <summary>
		/// Sorts the content of the list view according to each columns own sort direction if any.
		/// </summary>
		public void Sort()
		{
			_workArea.Sort();
		}
		
		#endregion

		#region Callback Properties

		public Func<int, ImageSource[]> GetImageCallback
		{
			get { return _workArea.GetImageCallback; }
			set { _workArea.GetImageCallback = value; }
		}

		public Func<int, int, string> GetImageToolTipCallback
		{
			get { return _workArea.GetImageToolTipCallback; }
			set { _workArea.GetImageToolTipCallback = value; }
		}

		public Action<int, int> ImageClickCallback
		{
			get { return _workArea.ImageClickCallback; }
			set { _workArea.ImageClickCallback = value; }
		}

		public Action<int> ItemClickCallback
		{
			get { return _workArea.ItemClickCallback; }
			set { _workArea.ItemClickCallback = value; }
		}

		public Action<int> ItemDoubleClickCallback
		{
			get { return _workArea.ItemDoubleClickCallback; }
			set { _workArea.ItemDoubleClickCallback = value; }
		}

		public Func<int, bool> SelectionChangingCallback
		{
			get { return _workArea.SelectionChangingCallback; }
			set { _workArea.SelectionChangingCallback = value; }
		}

		public Action SelectionChangedCallback
		{
			get { return _workArea.SelectionChangedCallback; }
			set { _workArea.SelectionChangedCallback = value; }
		}

		public Func<int, bool> ShouldDrawSeparatorCallback
		{
			get { return _workArea.ShouldDrawSeparatorCallback; }
			set { _workArea.ShouldDrawSeparatorCallback = value; }
		}

		#endregion

		#region Context Menu related

		public ContextMenu ItemContextMenu
		{
			get { return _workArea.ItemContextMenu; }
			set { _workArea.ItemContextMenu = value; }
		}

		#endregion

		#region Misc Public Methods

		public void AddColumn(string name, string propertyName, int width)
		{
			var column = new ListViewColumn(name, propertyName, width);
			Columns.Add(column);
		}

		/// <summary>
		/// Ensures that the specified item is visible.
		/// </summary>
		/// <param name="item">Item of concern.</param>
		/// <param name="tryCenter">Whether it is okay if the item ends up in the middle of the display area.</param>
		public void EnsureVisible(object item, bool tryCenter = false)
		{
			if (ItemsSource != null && item != null)
			{
				// An item not in the list gives index -1, which is passed on to the work area as
				// it is.
				var index = ItemsSource.IndexOf(item);
				// When the work area reports it did not scroll into view, a full refresh is forced
				// instead.
				if (!_workArea.EnsureVisible(index, tryCenter))
				{
					Refresh();
				}
			}
		}

		public bool IsActiveItemHovered()
		{
			return _workArea.IsActiveItemHovered();
		}

		public int VisibleItemCount
		{
			get { return _workArea.VisibleItemCount; }
		}

		/// <summary>
		/// Specifies whether horizontal scrolling is enabled.
		/// </summary>
		public bool IsHorizontalScrollingEnabled
		{
			// Auto counts as enabled; setting false uses Disabled, not Hidden, so the content is
			// not laid out wider than the viewport.
			get { return _scrollViewer.HorizontalScrollBarVisibility == ScrollBarVisibility.Auto; }
			set
			{
				_scrollViewer.HorizontalScrollBarVisibility = value ?
					ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
			}
		}

		/// <summary>
		/// Message to display when there are no items to display.
		/// </summary>
		public string NoItemsMessage
		{
			get { return _workArea.NoItemsMessage; }
			set	{ _workArea.NoItemsMessage = value; }
		}

		public void Focus()
		{
			_workArea.Focus();
		}

		/// <summary>
		/// Gets the preferred width of the specified column based on the width of its text.
		/// </summary>
		/// <param name="column">Column whose width is of concern.</param>
		/// <param name="limitWidth">The maximum width it can have. Zero or less implies no limit.</param>
		/// <returns>Width of the column relative to its text and spacing.</returns>
		public double GetColumnFitWidth(ListViewColumn column, double limitWidth = 0.0)
		{
			// Returns -1 when the column is not part of this list, instead of failing.
			var index = _workArea.Columns.IndexOf(column);
			if(index != -1)
			{
				return _workArea.GetColumnFitWidth(index, limitWidth);
			}
			return -1.0;
		}

		/// <summary>
		/// Gets the preferred width of the specified column based on the width of its text.
		/// </summary>
		/// <param name="col">Column whose width is of concern.</param>
		/// <param name="limitWidth">The maximum width it can have. Zero or less implies no limit.</param>
		/// <returns>Width of the column relative to its text and spacing.</returns>
		public double GetColumnFitWidth(int col, double limitWidth = 0.0)
		{
			return _workArea.GetColumnFitWidth(col, limitWidth);
		}

		/// <summary>
		/// Adds an item to the underlying item collection.
		/// </summary>
		/// <param name="item">Item to add.</param>
		/// <param name="select">Whether to select it.</param>
		/// <param name="unselectAll">Whether to unselect other items surrounding the add.</param>
		/// <param name="makeActive">Whether to make it active in the view.</param>
		/// <param name="refresh">Whether to refresh as part of it.</param>
		public void AddItem(object item, bool select, bool unselectAll, bool makeActive, bool refresh)
		{
			// The flags are passed straight through; their order matters since all are bool.
			_workArea.AddItem(item, select, unselectAll, makeActive, refresh);
		}

		/// <summary>
		///  Removes an item from the underlying item collection.
		/// </summary>
		/// <param name="item">Item to remove.</param>
		/// <param name="refresh">Whether to refresh as part of it.</param>
		public void RemoveItem(object item, bool refresh)
		{
			_workArea.RemoveItem(item, refresh);
		}

		/// <summary>
		/// Replaces an old item with a new one.
		/// </summary>
		/// <param name="oldItem">Old item.</param>
		/// <param name="newItem">The replacement.</param>
		/// <param name="refresh">Whether to refresh as part of it.</param>
		public void ReplaceItem(object oldItem, object newItem, bool refresh)
		{
			_workArea.ReplaceItem(oldItem, newItem, refresh);
		}

		/// <summary>
		/// Gets the value of the specified property on the specified list item.
		/// </summary>
		/// <param name="item">List item whose property value is of concern.</param>
		/// <param name="propertyName">Name of the property of concern.</param>
		/// <returns></returns>
		public object GetPropertyValue(object item, string propertyName)
		{
			return _workArea.GetPropertyValue(item, propertyName);
		}

		/// <summary>
		/// Refreshes the contents of the control.
		/// </summary>
		public void Refresh()
		{
			_workArea.Refresh();
		}

		/// <summary>
		/// Resets the sort the content of the list view according to each columns own sort direction if any.
		/// </summary>
		public void ResetSort()
		{
			_workArea.ResetSort();
		}

		#endregion

		#region Reorder Items

		public bool CanMoveUp
		{
			get { return _workArea.CanMoveUp; }
		}

		public bool CanMoveDown
		{
			get { return _workArea.CanMoveDown; }
		}

		public void MoveUp()
		{
			_workArea.MoveUp();
		}

		public void MoveDown()
		{
			_workArea.MoveDown();
		}

		#endregion
	}
}

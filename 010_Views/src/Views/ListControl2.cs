/*
 * Wraps a ListPanel in a scroll viewer and forwards almost every member to that panel. List state
 * such as items, selection, checked items, layout, scrolling and handler delegates therefore lives
 * in the panel rather than here. The panel is built with this control as its owner and gets the
 * viewer as its scroll owner, and the viewer becomes this control's content. The logic kept here
 * resolves the selected row's value from a property name and tests whether the current item is
 * checked. It also steps the vertical offset by ScrollStep, measures an item by finding its index,
 * and toggles the viewer's horizontal scroll bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed class ListControl2 : UserControl
    {
        /// <summary>
        /// The panel that holds the list state; every forwarding member reads or writes it.
        /// </summary>
        private ListPanel _listBox;
        /// <summary>
        /// Viewer created around the panel; only the horizontal scroll members touch it directly.
        /// </summary>
        private AutoScrollViewer _formViewScrollViewer;
        /// <summary>
        /// Text stored by SetFilterText and returned by GetFilterText, empty by default.
        /// ResolveSelectedItem uses it as the property name to read from the selected row.
        /// </summary>
        private string idColumnTitle = string.Empty;

        public ListControl2()
        {
            // Keeps this wrapper out of the tab order, so keyboard tabbing lands on the inner list
            // rather than on the container.
            this.IsTabStop = false;

            _listBox = new ListPanel(this);
            _formViewScrollViewer = ControlFactory.create(_listBox, true, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto);
            // Sets the viewer as the panel's scroll owner, so the panel knows which viewer it
            // scrolls in.
            _listBox.ScrollOwner = _formViewScrollViewer;
            this.Content = _formViewScrollViewer;
            // FindResource throws if the key is not found in the resources reachable from this
            // control.
            this.Background = (Brush)FindResource("Morph_Controls_ListView_Background");
        }

        public string GetFilterText()
        {
            return idColumnTitle;
        }

        public void SetFilterText(string text)
        {
            idColumnTitle = text;
        }

        public void SetItemType(Type itemType)
        {
            _listBox.SetItemType(itemType);
        }

        public string GetDisplayMemberPath()
        {
            return _listBox.GetDisplayMemberPath();
        }

        public void SetDisplayMemberPath(string displayMemberPath)
        {
            _listBox.SetDisplayMemberPath(displayMemberPath);
        }

        public int GetMaxItems()
        {
            return _listBox.GetMaxItems();
        }

        public void SetMaxItems(int maxItems)
        {
            _listBox.SetMaxItems(maxItems);
        }

        public IList GetItemsSource()
        {
            return _listBox.GetItemsSource();
        }

        public void SetItemsSource(IList itemsSource)
        {
            _listBox.SetItemsSource(itemsSource);
        }

        public int GetItemCount()
        {
            return _listBox.GetItemCount();
        }

        /// <summary>
        /// Amount by which ScrollUp and ScrollDown move the vertical offset.
        /// </summary>
        public double ScrollStep
        {
            get { return _listBox.GetScrollStep(); }
            set { _listBox.SetScrollStep(value); }
        }

        public double? PreferredWidth
        {
            get { return _listBox.GetPreferredWidth(); }
            set { _listBox.SetPreferredWidth(value); }
        }

        public double ItemHeight
        {
            get { return _listBox.GetItemHeight(); }
            set { _listBox.SetItemHeight(value); }
        }

        public bool GetAllowMultiSelect()
        {
            return _listBox.GetAllowMultiSelect();
        }

        public void SetAllowMultiSelect(bool b)
        {
            _listBox.SetAllowMultiSelect(b);
        }

        /// <summary>
        /// A value of -1 means nothing is selected, and ResolveSelectedItem returns null in that
        /// case.
        /// </summary>
        public int GetSelectedIndex()
        {
            return _listBox.GetSelectedIndex();
        }

        public void SetSelectedIndex(int index)
        {
            _listBox.SetSelectedIndex(index);
        }

        /// <summary>
        /// Takes the property name from the filter text. When that text is empty and the item list
        /// has entries, it uses the first entry's property name instead. Null is returned when
        /// there is no items source, no selection or no property name. Example: with empty filter
        /// text, a first entry with property name Name and selected index 2, the result is
        /// GetItemValue(2, "Name").
        /// </summary>
        public object ResolveSelectedItem()
        {
            string columnProperty = GetFilterText();
            if (string.IsNullOrEmpty(columnProperty) && !CollectionUtil.IsListNullOrEmpty(GetItems()))
            {
                columnProperty = GetItems()[0].GetPropertyName();
            }
            if (GetItemsSource() == null || GetSelectedIndex() == -1 || string.IsNullOrEmpty(columnProperty))
            {
                return null;
            }
            else 
            { 
                return _listBox.GetItemValue(GetSelectedIndex(), columnProperty);
            }
        }

        public string GetSelectedItemText()
        {
            // Returns an empty string rather than null when nothing resolves, so callers can use
            // the text directly.
            object s = ResolveSelectedItem();
            if (s != null)
            {
                return s.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        public object GetCurrentItem()
        {
            return _listBox.GetCurrentItem();
        }

        public void SetCurrentItem(object o)
        {
            _listBox.SetCurrentItem(o);
        }

        public bool IsCurrentItemChecked(bool allowMultipleChecked)
        {
            // A null current item never counts as checked. Example: a current item that is one of
            // three checked items gives true when multiple checks are allowed. It gives false
            // otherwise, because it must then be the only checked item.
            bool blnIsSelected = GetCurrentItem() != null && GetCheckedItems().Contains(GetCurrentItem());
            if (blnIsSelected && !allowMultipleChecked)
            {
                blnIsSelected = (GetCheckedItems().Count == 1);
            }

            return blnIsSelected;
        }

        public HashSet<object> GetCheckedItems()
        {
            return _listBox.GetCheckedItems();
        }

        public bool HasCheckedItems()
        {
            // Checks for a null set before asking whether it has any element.
            return GetCheckedItems() != null && GetCheckedItems().Any();
        }

        public ItemCollection GetItems()
        {
            return _listBox.GetItems();
        }

        public void SetItems(ItemCollection items)
        {
            _listBox.SetItems(items);
        }

        public void Reload()
        {
            _listBox.Reload();
        }

        public void Refresh()
        {
            _listBox.Refresh();
        }

        public void Recalculate(bool force)
        {
            _listBox.Recalculate(true);
        }

        public double GetViewportHeight()
        {
            return _listBox.GetViewportHeight();
        }

        /// <summary>
        /// Uses the system vertical scroll bar width, not a measurement of this control's viewer.
        /// </summary>
        public double GetScrollBarWidth()
        {
            return SystemParameters.VerticalScrollBarWidth;
        }

        public void ScrollUp()
        {
            // Example: an offset of 120 with ScrollStep 40 moves to 80. Any clamping at the ends
            // is left to the panel.
            _listBox.SetVerticalOffset(_listBox.VerticalOffset - ScrollStep);
        }

        public void ScrollDown()
        {
            _listBox.SetVerticalOffset(_listBox.VerticalOffset + ScrollStep);
        }

        public ListLayout GetLayout()
        {
            return _listBox.GetLayout();
        }

        public void SetLayout(ListLayout layout)
        {
            _listBox.SetLayout(layout);
        }

        public bool GetIsGrouped()
        {
            return _listBox.GetIsGrouped();
        }

        public void SetIsGrouped(bool b)
        {
            _listBox.SetIsGrouped(b);
        }

        public bool GetIsEditable()
        {
            return _listBox.GetIsEditable();
        }

        public void SetIsEditable(bool b)
        {
            _listBox.SetIsEditable(b);
        }

        public string Caption
        {
            get { return _listBox.GetCaption(); }
            set { _listBox.SetCaption(value); }
        }

        public bool ShowSelectionBox
        {
            get { return _listBox.GetShowSelectionBox(); }
            set { _listBox.SetShowSelectionBox(value); }
        }

        public bool ShowHeader
        {
            get { return _listBox.GetShowHeader(); }
            set { _listBox.SetShowHeader(value); }
        }

        public bool IsCollapsed
        {
            get { return _listBox.GetIsCollapsed(); }
            set { _listBox.SetIsCollapsed(value); }
        }

        public int ColumnCount
        {
            get { return _listBox.GetColumnCount(); }
            set { _listBox.SetColumnCount(value); }
        }

        public int VisibleRowCount
        {
            get { return _listBox.GetVisibleRowCount(); }
            set { _listBox.SetVisibleRowCount(value); }
        }

        public double GetOffsetX()
        {
            return _listBox.GetOffsetX();
        }

        public void SetOffsetX(double offset)
        {
            _listBox.SetOffsetX(offset);
        }

        public double GetOffsetY()
        {
            return _listBox.GetOffsetY();
        }

        public void SetOffsetY(double offset)
        {
            _listBox.SetOffsetY(offset);
        }

        public double GetPadding()
        {
            return _listBox.GetPadding();
        }

        public void SetPadding(double padding)
        {
            _listBox.SetPadding(padding);
        }

        public string[] GetColumnNames()
        {
            return _listBox.GetColumnNames();
        }

        public void SetColumnNames(string[] columnNames)
        {
            _listBox.SetColumnNames(columnNames);
        }

        public void ClearSelection()
        {
            _listBox.ClearSelection();
        }

        public void SelectAll()
        {
            _listBox.SelectAll(true);
        }

        #region Delegates

        /// <summary>
        /// The delegates in this region are stored on the panel; this control keeps no reference to
        /// them.
        /// </summary>
        public Func<int, ImageSource[]> GetIconProvider()
        {
            return _listBox.GetIconProvider();
        }

        public void SetIconProvider(Func<int, ImageSource[]> rowImages)
        {
            _listBox.SetIconProvider(rowImages);
        }

        public Func<int, int, string> GetTextFormatter()
        {
            return _listBox.GetTextFormatter();
        }

        public void SetTextFormatter(Func<int, int, string> getColumnDisplayProperty)
        {
            _listBox.SetTextFormatter(getColumnDisplayProperty);
        }

        public Action<int, int> GetCellClickHandler()
        {
            return _listBox.GetCellClickHandler();
        }

        public void SetCellClickHandler(Action<int, int> setSelectedColumnContent)
        {
            _listBox.SetCellClickHandler(setSelectedColumnContent);
        }

        public Action<int> GetItemSelectedHandler()
        {
            return _listBox.GetItemSelectedHandler();
        }

        public void SetItemSelectedHandler(Action<int> itemSelected)
        {
            _listBox.SetItemSelectedHandler(itemSelected);
        }

        public Action<int> GetItemDoubleClickHandler()
        {
            return _listBox.GetItemDoubleClickHandler();
        }

        public void SetItemDoubleClickHandler(Action<int> rowDoubleClicked)
        {
            _listBox.SetItemDoubleClickHandler(rowDoubleClicked);
        }

        public Action GetSelectionChangedHandler()
        {
            return _listBox.GetSelectionChangedHandler();
        }

        public void SetSelectionChangedHandler(Action selectionChanged)
        {
            _listBox.SetSelectionChangedHandler(selectionChanged);
        }

        public Func<int, bool> GetItemFilter()
        {
            return _listBox.GetItemFilter();
        }

        public void SetItemFilter(Func<int, bool> itemFilter)
        {
            _listBox.SetItemFilter(itemFilter);
        }

        public ContextMenu GetContextMenu()
        {
            return _listBox.GetContextMenu();
        }

        public void SetContextMenu(ContextMenu contextMenu)
        {
            _listBox.SetContextMenu(contextMenu);
        }

        #endregion

        public void AddItem(string caption, string propertyName, int width)
        {
            ListItem c = new ListItem(caption, propertyName, width);
            // Appends an entry built from caption, property name and width to GetItems. When it is
            // the first entry, its property name is the fallback that ResolveSelectedItem uses.
            GetItems().Add(c);
        }

        public void ScrollItemIntoView(object o)
        {
            // Does nothing when there is no items source or the object is null.
            if (GetItemsSource() != null && o != null)
            {
                // IList.IndexOf gives -1 for an object not in the source, and that value goes to
                // the panel unchanged.
                int index = GetItemsSource().IndexOf(o);
                // When the panel reports false, the selection display is refreshed instead.
                if (!_listBox.ScrollIndexIntoView(index))
                {
                    RefreshSelection();
                }
            }
        }

        public bool IsScrolledToEnd()
        {
            return _listBox.IsScrolledToEnd();
        }

        public int GetFocusedIndex()
        {
            return _listBox.GetFocusedIndex();
        }

        public bool IsHorizontalScrollAuto()
        {
            // True only for Auto; Disabled, the other value this class sets, reads as false.
            return _formViewScrollViewer.HorizontalScrollBarVisibility == ScrollBarVisibility.Auto;
        }

        public void SetHorizontalScrollEnabled(bool isVisible)
        {
            // In WPF, Disabled removes horizontal scrolling altogether, so content is laid out to
            // the viewport width.
            _formViewScrollViewer.HorizontalScrollBarVisibility = isVisible ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
        }

        public string GetSearchPattern()
        {
            return _listBox.GetSearchPattern();
        }

        public void SetSearchPattern(string t)
        {
            _listBox.SetSearchPattern(t);
        }

        public void FocusList()
        {
            _listBox.Focus();
        }

        public double MeasureItem(ListItem item, double listViewHeight)
        {
            // Finds the entry's index in GetItems and returns -1 when it is not there, which tells
            // callers the item was missing rather than measured.
            int index = _listBox.GetItems().IndexOf(item);

            if (index != -1)
            {
                return _listBox.MeasureItemAt(index, listViewHeight);
            }
            else
            {
                return -1;
            }
        }

        public double MeasureItemAt(int index, double listViewHeight)
        {
            // Passes the index straight through, without the lookup that MeasureItem does.
            return _listBox.MeasureItemAt(index, listViewHeight);
        }

        public void UpdateItemState(object item, bool isSelectedItemAndShowAsFocused, bool isItemFocused, bool hasListBoxControlFocus, bool moveKeyboardFocus)
        {
            _listBox.UpdateItemState(item, isSelectedItemAndShowAsFocused, isItemFocused, hasListBoxControlFocus, moveKeyboardFocus);
        }

        public void SetItemChecked(object item, bool isChecked)
        {
            _listBox.SetItemChecked(item, isChecked);
        }

        public void ReplaceItem(object oldItem, object newItem, bool hasListBoxControlFocus)
        {
            _listBox.ReplaceItem(oldItem, newItem, hasListBoxControlFocus);
        }

        public void RefreshSelection()
        {
            _listBox.RefreshSelection();
        }
    }
}

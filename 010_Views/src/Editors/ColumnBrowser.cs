using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Automation;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Documents;
using Morph.Queries;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Queries;
using Morph.CSContracts.DataConnectors.DataReaders;
namespace Editors
{
	/// <summary>
	/// Interaction logic for ColumnBrowser.xaml
	/// </summary>
	internal sealed partial class ColumnBrowser : UserControl
	{
		/// <summary>
		/// This panel lists columns from a ColumnSource and filters them by the search text. It
		/// lets the user select or clear the listed columns, drag a column out, and ask the host to
		/// add or remove it. Before the list or the selection links are used, call SetColumnSource.
		/// Call SetReaderDispatcher if dragged names must be quoted.
		/// </summary>
		public ColumnBrowser()
		{
			this.InitializeComponent();
		}
		
		#region public property
		
		private List<DbColumn> columns = null;
		public List<DbColumn> Columns
		{
			get
			{
				return this.columns;
			}
			private set
			{
				this.columns = value;
			}
		}
	
		#endregion public property
		
		#region private members
		
		private SqlQueryModel queryModel;
	
		private DataReaderDispatcher readerDispatcher;
	
		private Action primaryAction;
	
		private ColumnSource columnSource;
	
		private List<QueryBuilderItem> filteredItems;
	
		private QueryItemView contextItem;
	
		private EventHandler selectionChanging;
	
		private EventHandler selectionChanged;
	
		private EventHandler actionRequested;
	
		private SearchChangedHandler searchChanged;
	
		private EventHandler dragStarted;
	
		private EventHandler dragEnded;
	
		private ItemEventHandler itemRemoveRequested;
	
		private ItemEventHandler itemAddRequested;
	
		private ErrorHandler<Exception> errorRaised;
	
		#endregion private members
		
		#region public methods
	
		/// <summary>
		/// Gets the select SQL query.
		/// </summary>
		public SqlQueryModel GetQueryModel()
		{
			return this.queryModel;
		}
	
		/// <summary>
		/// Sets the select SQL query.
		/// </summary>
		/// <param name="value">The value.</param>
		public void SetQueryModel(SqlQueryModel value)
		{
			this.queryModel = value;
		}
	
		/// <summary>
		/// Gets the data reader dispatcher.
		/// </summary>
		public DataReaderDispatcher GetReaderDispatcher()
		{
			return this.readerDispatcher;
		}
	
		/// <summary>
		/// Sets the data reader dispatcher.
		/// </summary>
		/// <param name="value">The value.</param>
		public void SetReaderDispatcher(DataReaderDispatcher value)
		{
			this.readerDispatcher = value;
		}
	
		/// <summary>
		/// Gets the delegate that is run when the action is requested.
		/// </summary>
		/// <returns></returns>
		public Action GetPrimaryAction()
		{
			return this.primaryAction;
		}
	
		/// <summary>
		/// Hooks up the delegate that is run when the action is requested.
		/// </summary>
		public void SetPrimaryAction(Action value)
		{
			this.primaryAction = value;
		}
	
		/// <summary>
		/// Selects all listed items.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
		private void OnSelectAllClick(object sender, RoutedEventArgs e)
		{
			try
			{
				this.SetAllSelected(true);
			}
			catch (Exception ex)
			{
				this.RaiseErrorRaised(ex);
			}
		}
	
		/// <summary>
		/// Clears the selection of all listed items.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
		private void OnClearClick(object sender, RoutedEventArgs e)
		{
			try
			{
				this.SetAllSelected(false);
			}
			catch (Exception ex)
			{
				this.RaiseErrorRaised(ex);
			}
		}
	
		/// <summary>
		/// Runs the primary action.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
		private void OnActionClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// If no primary action is set, the click has no effect.
				if (this.GetPrimaryAction() != null)
				{
					this.GetPrimaryAction()();
				}
			}
			catch (Exception ex)
			{
				this.RaiseErrorRaised(ex);
			}
		}

		private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				// Each keystroke re-filters the full column source. Errors are reported to the
				// host instead of escaping the WPF event.
				this.ApplyFilter(this.searchBox.Text);
			}
			catch (Exception ex)
			{
				this.RaiseErrorRaised(ex);
			}
		}
	
		public void ApplyFilter(string filterText)
		{
			// A new list is built on each call instead of clearing the old one. Assigning a new
			// reference to ItemsSource makes the ItemsControl rebuild its rows.
			this.filteredItems = new List<QueryBuilderItem>();
			// A column source must be set before this runs. Otherwise it throws, and the search
			// box path reports that through ErrorRaised.
			foreach (QueryBuilderItem item in this.columnSource.Columns)
			{
				// An empty or null filter keeps every column. Otherwise the match is a
				// case-insensitive substring test on the name, so "id" matches "CustomerID".
				if (string.IsNullOrEmpty(filterText) || StringUtil.StringContainsCaseInsensitive(item.Name, filterText))
				{
					this.filteredItems.Add(item);
				}
			}

			this.itemsList.ItemsSource = this.filteredItems;
		}
	
		/// <summary>
		/// Gets the column source.
		/// </summary>
		public ColumnSource GetColumnSource()
		{
			return this.columnSource;
		}
	
		/// <summary>
		/// Sets the column source.
		/// </summary>
		public void SetColumnSource(ColumnSource builder)
		{
			this.columnSource = builder;
			// The new source is filtered at once with the current search text, so a filter the
			// user typed keeps applying to the new columns.
			this.ApplyFilter(this.searchBox.Text);
		}
	
		/// <summary>
		/// Sets the selection of all listed items and fires the selection events.
		/// </summary>
		/// <param name="changeExprTree">if set to <c>true</c> the items are selected.</param>
		public void SetAllSelected(bool changeExprTree)
		{
			// Listeners are told before any item changes and are told again only after the list is
			// redrawn. This lets them suspend and resume their own updates around the batch.
			this.RaiseSelectionChanging(System.EventArgs.Empty);
			// Only the filtered items are changed, so columns hidden by the search keep their
			// state. If no filter has been applied yet, filteredItems is null and this throws.
			this.filteredItems.ForEach(x => x.HoverText = x.Hover(changeExprTree));
			// The list is redrawn explicitly so that the new hover text shows on the rows.
			WpfUtil.RefreshItemsControl((ItemsControl)this.itemsList);
			this.RaiseSelectionChanged(System.EventArgs.Empty);
		}
	
		/// <summary>
		/// Refreshes the display.
		/// </summary>
		public void RefreshItems()
		{
			WpfUtil.RefreshItemsControl((ItemsControl)this.itemsList);
		}
	
		public void ResetView()
		{
			this.builderView.igq();
		}
	
		public void RefreshView()
		{
			this.builderView.adv();
		}
	
		/// <summary>
		/// Clears the search text without re-filtering the list.
		/// </summary>
		public void ClearSearchSilently()
		{
			// The handler is detached so that clearing the text does not run ApplyFilter. The list
			// keeps the items of the old filter until ApplyFilter or SetColumnSource is called
			// again.
			this.searchBox.TextChanged -= new System.Windows.Controls.TextChangedEventHandler(this.OnSearchTextChanged);
			this.searchBox.Text = string.Empty;
			// The handler is attached again right away so that later typing filters as usual. If
			// the text is set between these two lines, nothing is filtered.
			this.searchBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.OnSearchTextChanged);
		}

		/// <summary>
		/// Handles the start point of the drag drop
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs" /> instance containing the event data.</param>
		private void OnItemMouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				if (e.LeftButton != MouseButtonState.Pressed)
				{
					return;
				}

				// The sender must be a QueryItemView whose Tag is a QueryBuilderItem, as the item
				// template binds it. Any other sender throws and is reported through ErrorRaised.
				QueryItemView item = (QueryItemView)sender;
				QueryBuilderItem queryBuilderItem = (QueryBuilderItem)item.Tag;
				// With no reader dispatcher the raw column name is dragged. Otherwise the name is
				// quoted by the current SQL dialect, so text editors receive a name they can paste
				// into a query.
				string str = this.GetReaderDispatcher() == null ? queryBuilderItem.Name : this.GetReaderDispatcher().SqlDialect.WrapName(queryBuilderItem.Name);
				// The drag carries two formats. SQL text editors take the string, and condition
				// editors take the ConditionColumn built from the same item.
				DataObject data = new DataObject();
				data.SetData(str);
				// The last argument is always null here. Only name, type, missing flag and native
				// type come from the item.
				data.SetData(new ConditionColumn(
					queryBuilderItem.Name, queryBuilderItem.ColumnType, queryBuilderItem.IsMissing, queryBuilderItem.ColumnNativeType, null));
				// DoDragDrop does not return until the drop is finished or cancelled. This is why
				// DragEnded is raised after it and always follows DragStarted, unless the drag
				// throws. In that case the catch reports the error and DragEnded is not raised.
				this.RaiseDragStarted(System.EventArgs.Empty);
				DragDrop.DoDragDrop(item, data, DragDropEffects.Move);
				this.RaiseDragEnded(System.EventArgs.Empty);
			}
			catch (Exception ex)
			{
				this.RaiseErrorRaised(ex);
			}
		}
	
		/// <summary>
		/// Handles the Click event of the add menu item.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
		private void OnAddMenuClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// This is null when no context menu has opened yet, and then the click does
				// nothing.
				if (this.contextItem == null)
				{
					return;
				}

				this.RaiseItemAddRequested((QueryBuilderItem)this.contextItem.Tag);
			}
			catch (Exception ex)
			{
				this.RaiseErrorRaised(ex);
			}
		}
	
		/// <summary>
		/// Handles the Click event of the remove menu item.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
		private void OnRemoveMenuClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// This is null when no context menu has opened yet, and then the click does
				// nothing.
				if (this.contextItem == null)
				{
					return;
				}

				this.RaiseItemRemoveRequested((QueryBuilderItem)this.contextItem.Tag);
			}
			catch (Exception ex)
			{
				this.RaiseErrorRaised(ex);
			}
		}
	
		/// <summary>
		/// Handles the ContextMenuOpening event of an item.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Controls.ContextMenuEventArgs" /> instance containing the event data.</param>
		private void OnItemContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// The item under the context menu is remembered here because the menu item Click
			// handlers do not get the row as their sender. The value stays set after the menu
			// closes and is replaced at the next opening.
			this.contextItem = (QueryItemView)sender;
		}
	
		#endregion event handling methods
		
		#region event handling code
		
		/// <summary>
		/// Fires before the selection of all items is changed.
		/// </summary>
		public event EventHandler SelectionChanging
		{
			add
			{
				// Subscriptions use a lock-free compare-and-swap loop. If another thread changes
				// the delegate between the read and the exchange, the exchange fails and the loop
				// retries with the newer value, so no subscription is lost.
				EventHandler eventHandler = this.selectionChanging;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)System.Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.selectionChanging, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				// Removal uses the same retry loop. Removing a handler that was never added leaves
				// the delegate unchanged.
				EventHandler eventHandler = this.selectionChanging;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)System.Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.selectionChanging, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}
	
		/// <summary>
		/// Fires after the selection of all items was changed.
		/// </summary>
		public event EventHandler SelectionChanged
		{
			add
			{
				EventHandler eventHandler = this.selectionChanged;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)System.Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.selectionChanged, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = this.selectionChanged;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)System.Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.selectionChanged, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}
	
		public event EventHandler ActionRequested
		{
			add
			{
				EventHandler eventHandler = this.actionRequested;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)System.Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.actionRequested, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = this.actionRequested;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)System.Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.actionRequested, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}
	
		/// <summary>
		/// Fires when some informational text needs to be displayed to user.
		/// </summary>
		public event SearchChangedHandler SearchChanged
		{
			add
			{
				SearchChangedHandler eventHandler = this.searchChanged;
				SearchChangedHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					SearchChangedHandler value2 = (SearchChangedHandler)System.Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<SearchChangedHandler>(ref this.searchChanged, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				SearchChangedHandler eventHandler = this.searchChanged;
				SearchChangedHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					SearchChangedHandler value2 = (SearchChangedHandler)System.Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<SearchChangedHandler>(ref this.searchChanged, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}
	
		/// <summary>
		/// Fires when the user has started to drag an item from the list.
		/// </summary>
		public event EventHandler DragStarted
		{
			add
			{
				EventHandler eventHandler = this.dragStarted;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)System.Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.dragStarted, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = this.dragStarted;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)System.Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.dragStarted, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}
	
		/// <summary>
		/// Fires when dragging an item from the list has finished.
		/// </summary>
		public event EventHandler DragEnded
		{
			add
			{
				EventHandler eventHandler = this.dragEnded;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)System.Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.dragEnded, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = this.dragEnded;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)System.Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.dragEnded, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}
	
		/// <summary>
		/// Fires when removing an item was requested.
		/// </summary>
		public event ItemEventHandler ItemRemoveRequested
		{
			add
			{
				ItemEventHandler eventHandler = this.itemRemoveRequested;
				ItemEventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					ItemEventHandler value2 = (ItemEventHandler)System.Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<ItemEventHandler>(ref this.itemRemoveRequested, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				ItemEventHandler eventHandler = this.itemRemoveRequested;
				ItemEventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					ItemEventHandler value2 = (ItemEventHandler)System.Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<ItemEventHandler>(ref this.itemRemoveRequested, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}
	
		/// <summary>
		/// Fires when adding an item was requested.
		/// </summary>
		public event ItemEventHandler ItemAddRequested
		{
			add
			{
				ItemEventHandler eventHandler = this.itemAddRequested;
				ItemEventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					ItemEventHandler value2 = (ItemEventHandler)System.Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<ItemEventHandler>(ref this.itemAddRequested, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				ItemEventHandler eventHandler = this.itemAddRequested;
				ItemEventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					ItemEventHandler value2 = (ItemEventHandler)System.Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<ItemEventHandler>(ref this.itemAddRequested, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}
	
		/// <summary>
		/// Called when an error has occurred that needs to be shown to the user.
		/// </summary>
		public event ErrorHandler<Exception> ErrorRaised
		{
			add
			{
				ErrorHandler<Exception> eventHandler = this.errorRaised;
				ErrorHandler<Exception> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					ErrorHandler<Exception> value2 = (ErrorHandler<Exception>)System.Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<ErrorHandler<Exception>>(ref this.errorRaised, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				ErrorHandler<Exception> eventHandler = this.errorRaised;
				ErrorHandler<Exception> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					ErrorHandler<Exception> value2 = (ErrorHandler<Exception>)System.Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<ErrorHandler<Exception>>(ref this.errorRaised, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}
	
		/// <summary>
		/// Raises the <see cref="E:SelectionChanging" /> event.
		/// </summary>
		/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
		protected void RaiseSelectionChanging(EventArgs e)
		{
			if (this.selectionChanging != null)
			{
				this.selectionChanging((object)this, e);
			}
		}
	
		/// <summary>
		/// Raises the <see cref="E:SelectionChanged" /> event.
		/// </summary>
		/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
		protected void RaiseSelectionChanged(EventArgs e)
		{
			if (this.selectionChanged != null)
			{
				this.selectionChanged((object)this, e);
			}
		}
	
		/// <summary>
		/// Raises the <see cref="E:ActionRequested" /> event.
		/// </summary>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		protected void RaiseActionRequested(EventArgs e)
		{
			if (this.actionRequested != null)
			{
				this.actionRequested((object)this, (System.EventArgs)e);
			}
		}
	
		/// <summary>
		/// Raises the <see cref="E:SearchChanged" /> event.
		/// </summary>
		/// <param name="e">The <see cref="FormatChangedEventArgs" /> instance containing the event data.</param>
		protected void RaiseSearchChanged(FormatChangedEventArgs e)
		{
			if (this.searchChanged != null)
			{
				this.searchChanged(this, (FormatChangedEventArgs)e);
			}
		}
	
		/// <summary>
		/// Raises the <see cref="E:SearchChanged"/> event.
		/// </summary>
		/// <param name="message">The message.</param>
		protected void RaiseSearchChanged(string message)
		{
			// The message is wrapped in FormatChangedEventArgs before SearchChanged is raised.
			this.RaiseSearchChanged(new FormatChangedEventArgs(message));
		}
	
		/// <summary>
		/// Raises the <see cref="E:DragStarted"/> event.
		/// </summary>
		/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
		protected void RaiseDragStarted(System.EventArgs e)
		{
			if (this.dragStarted != null)
			{
				this.dragStarted((object)this, e);
			}
		}
	
		/// <summary>
		/// Raises the <see cref="E:DragEnded"/> event.
		/// </summary>
		/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
		protected void RaiseDragEnded(System.EventArgs e)
		{
			if (this.dragEnded != null)
			{
				this.dragEnded((object)this, e);
			}
		}
	
		/// <summary>
		/// Raises the <see cref="E:ItemRemoveRequested"/> event.
		/// </summary>
		/// <param name="e">The <see cref="ItemEventArgs" /> instance containing the event data.</param>
		protected void RaiseItemRemoveRequested(ItemEventArgs e)
		{
			if (this.itemRemoveRequested != null)
			{
				this.itemRemoveRequested(this, e);
			}
		}

		/// <summary>
		/// Raises the <see cref="E:ItemRemoveRequested"/> event.
		/// </summary>
		/// <param name="column">The item.</param>
		protected void RaiseItemRemoveRequested(QueryBuilderItem column)
		{
			// The item is wrapped in ItemEventArgs so that the host receives the QueryBuilderItem
			// under the context menu.
			this.RaiseItemRemoveRequested(new ItemEventArgs(column));
		}

		/// <summary>
		/// Raises the <see cref="E:ItemAddRequested"/> event.
		/// </summary>
		/// <param name="e">The <see cref="ItemEventArgs" /> instance containing the event data.</param>
		protected void RaiseItemAddRequested(ItemEventArgs e)
		{
			if (this.itemAddRequested != null)
			{
				this.itemAddRequested(this, e);
			}
		}

		/// <summary>
		/// Raises the <see cref="E:ItemAddRequested"/> event.
		/// </summary>
		/// <param name="column">The item.</param>
		protected void RaiseItemAddRequested(QueryBuilderItem column)
		{
			// The item is wrapped in ItemEventArgs so that the host receives the QueryBuilderItem
			// under the context menu.
			this.RaiseItemAddRequested(new ItemEventArgs(column));
		}

		/// <summary>
		/// Raises the <see cref="E:ErrorRaised" /> event.
		/// </summary>
		/// <param name="e">The <see cref="ErrorEventArgs{T}" /> instance containing the event data.</param>
		protected void RaiseErrorRaised(ErrorEventArgs<Exception> e)
		{
			// If nothing is subscribed, the error is dropped. Every UI handler in this control
			// catches its exceptions and routes them here, so a missing subscriber hides the
			// failures.
			if (this.errorRaised != null)
			{
				this.errorRaised(this, (ErrorEventArgs<Exception>)e);
			}
		}

		/// <summary>
		/// Raises the <see cref="E:ErrorRaised" /> event.
		/// </summary>
		/// <param name="ex">The exception.</param>
		protected void RaiseErrorRaised(Exception ex)
		{
			// The exception is wrapped in ErrorEventArgs so that subscribers receive the exception
			// object itself.
			this.RaiseErrorRaised(new ErrorEventArgs<Exception>(ex));
		}
		#endregion event handling code
	}
}

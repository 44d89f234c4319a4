/*
 * Shows a lazily loaded tree of projects, workbooks and views supplied by a
 * TableauItemSelectorDriver, and reports selection changes, double-click choice of a view, and
 * load errors to listeners. Each non-view node gets a placeholder child so it shows an expander.
 * Expanding the node replaces that placeholder with the children the driver returns.
 * SelectCurrentViewAsync walks the driver's path to the current state's view, expanding each
 * ancestor in turn, then selects the view. Both loading methods share one cancellation source,
 * which CancelLoading cancels. The driver, and the state for path selection, must be set before
 * loading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.DataDrivers.Tableau.ItemSelector;
using Morph.Wpf.Common.Utils;

namespace Views
{
	internal sealed class TableauItemSelectorView: UserControl
	{
		/// <summary>
		/// The target of SelectCurrentViewAsync. While it is null, that method returns at once
		/// without touching the tree.
		/// </summary>
		private TableauViewSelectorCurrentState currentState;
		private TableauItemSelectorDriver driver;
		private readonly ItemTreeView treeView;
		/// <summary>
		/// Replaced at the start of every load, so CancelLoading reaches only the most recently
		/// started request.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;
		/// <summary>
		/// True while SelectCurrentViewAsync expands ancestors itself. It makes OnItemExpanded skip
		/// its own load, so each ancestor's children are fetched once, by the awaited path walk.
		/// </summary>
		private bool isLoadingPath;
		private EventHandler selectionChanged;
		private ObjectEventHandler viewChosen;
		private ErrorEventHandler error;

		public TableauItemSelectorView()
		{
			treeView = new ItemTreeView();
			treeView.SelectedItemChanged += (object sender, RoutedPropertyChangedEventArgs<object> e) =>
			{
				OnSelectionChanged(e);
			};
			treeView.ItemDoubleClicked += (object sender, ObjectEventArgs e) =>
			{
				OnTreeItemDoubleClicked(sender, e);
			};
			base.Content = treeView;
		}

		public TableauViewSelectorCurrentState GetCurrentState()
		{
			return currentState;
		}

		public void SetCurrentState(TableauViewSelectorCurrentState value)
		{
			currentState = value;
		}

		public TableauItemSelectorDriver GetDriver()
		{
			return driver;
		}

		public void SetDriver(TableauItemSelectorDriver value)
		{
			driver = value;
		}

		/// <summary>
		/// The driver must be set. If it is null, the resulting exception is caught by the general
		/// handler and reported through ErrorOccurred.
		/// </summary>
		public async Task SelectCurrentViewAsync()
		{
			if (currentState == null)
			{
				return;
			}
			try
			{
				Mouse.OverrideCursor = Cursors.Wait;
				WpfUtil.EnableControls(false, treeView);
				cancellationTokenSource = new CancellationTokenSource();
				// The path is consumed root first. For root project A, child project B and
				// workbook W: A is found at the top level, then B among A's loaded children, then
				// W among B's, then the view among W's.
				IReadOnlyList<TableauItemSelectorDriver.ITreeItem> path = await driver.GetPathToViewAsync(currentState, cancellationTokenSource.Token);
				TreeViewItem parent = null;
				TableauItemSelectorDriver.ITreeItem ancestorItem = null;
				isLoadingPath = true;
				foreach (TableauItemSelectorDriver.ITreeItem item in path)
				{
					ancestorItem = item;
					if (ancestorItem is TableauItemSelectorDriver.ProjectItem projectItem)
					{
						// A project without a parent project is searched among the top-level
						// items. Any other project or workbook is searched under the previous
						// container. A miss ends the walk with parent null, so no view is
						// selected.
						parent = ((projectItem.ParentProjectId != null) ? FindChildItem(parent.Items, projectItem.Id) : FindChildItem(treeView.Items, projectItem.Id));
						if (parent == null)
						{
							break;
						}
						// The children must be loaded and awaited here, because the next path item
						// is searched among them.
						await ExpandAndLoadAsync(parent, ancestorItem);
					}
					else if (ancestorItem is TableauItemSelectorDriver.WorkbookItem workbookItem)
					{
						parent = FindChildItem(parent.Items, workbookItem.Id);
						if (parent == null)
						{
							break;
						}
						await ExpandAndLoadAsync(parent, ancestorItem);
					}
				}
				// An empty path leaves ancestorItem null and skips selection. Otherwise parent is
				// the last ancestor's container.
				if (ancestorItem != null && parent != null)
				{
					parent = FindChildItem(parent.Items, GetCurrentState().View.Id);
					if (parent != null)
					{
						parent.BringIntoView();
						// Selecting raises the tree's SelectedItemChanged, which is forwarded as a
						// selection change.
						parent.IsSelected = true;
					}
				}
				WpfUtil.EnableControls(enable: true, treeView);
				Mouse.OverrideCursor = null;
				isLoadingPath = false;
			}
			catch (OperationCanceledException)
			{
				WpfUtil.EnableControls(enable: true, treeView);
				Mouse.OverrideCursor = null;
				isLoadingPath = false;
			}
			catch (Exception ex)
			{
				WpfUtil.EnableControls(enable: true, treeView);
				Mouse.OverrideCursor = null;
				OnError(ex, null);
				isLoadingPath = false;
			}
		}

		/// <summary>
		/// A null container means the top level: new items go directly into the tree. Otherwise the
		/// container's existing children, including the placeholder, are cleared first.
		/// </summary>
		public async Task LoadChildrenAsync(TableauItemSelectorDriver.ITreeItem item, TreeViewItem container)
		{
			if (driver == null)
			{
				return;
			}
			try
			{
				Mouse.OverrideCursor = Cursors.Wait;
				WpfUtil.EnableControls(false, treeView);
				if (container != null)
				{
					container.Items.Clear();
				}
				cancellationTokenSource = new CancellationTokenSource();
				IReadOnlyList<TableauItemSelectorDriver.ITreeItem> obj = await driver.GetTreeItemsAsync(item, cancellationTokenSource.Token);
				foreach (TableauItemSelectorDriver.ITreeItem childItem in obj)
				{
					AddTreeItem(childItem, container);
				}
				WpfUtil.EnableControls(enable: true, treeView);
				Mouse.OverrideCursor = null;
			}
			catch (OperationCanceledException)
			{
				WpfUtil.EnableControls(enable: true, treeView);
				Mouse.OverrideCursor = null;
			}
			catch (Exception ex)
			{
				WpfUtil.EnableControls(enable: true, treeView);
				Mouse.OverrideCursor = null;
				// A top-level failure empties the tree and shows a message dialog. A child failure
				// leaves a single error item under the node that was being expanded.
				if (container == null)
				{
					treeView.Items.Clear();
					MessageDialogs.ShowError(ex.Message, this);
				}
				else
				{
					container.Items.Clear();
					container.Items.Add(treeView.CreateErrorItem(ResourceStrings.ResolveString(548550214), ex));
				}
			}
		}

		/// <summary>
		/// Cancelling makes the pending driver call end with OperationCanceledException, which
		/// restores the cursor and controls without reporting an error.
		/// </summary>
		public void CancelLoading()
		{
			cancellationTokenSource?.Cancel();
		}

		/// <summary>
		/// Null unless the selected node's Tag is a ViewItem.
		/// </summary>
		public TableauItemSelectorDriver.ViewItem View
		{
			get
			{
				TreeViewItem treeViewItem = treeView.SelectedItem as TreeViewItem;
				if (treeViewItem != null && treeViewItem.Tag is TableauItemSelectorDriver.ViewItem result)
				{
					return result;
				}
				return null;
			}
		}

		/// <summary>
		/// Picks the icon and tooltip by item kind. A kind other than project, workbook or view
		/// gets empty keys for both.
		/// </summary>
		private TreeViewItem AddTreeItem(TableauItemSelectorDriver.ITreeItem item, TreeViewItem parentContainer)
		{
			string iconKey = string.Empty;
			string toolTip = string.Empty;
			if (item is TableauItemSelectorDriver.ProjectItem)
			{
				iconKey = ResourceStrings.ResolveString(548550249);
				toolTip = ResourceStrings.ResolveString(548654326);
			}
			else if (item is TableauItemSelectorDriver.WorkbookItem)
			{
				iconKey = ResourceStrings.ResolveString(548550166);
				toolTip = ResourceStrings.ResolveString(548550207);
			}
			else if (item is TableauItemSelectorDriver.ViewItem)
			{
				iconKey = ResourceStrings.ResolveString(548550192);
				toolTip = ResourceStrings.ResolveString(548550424);
			}
			TreeViewItem localItem = treeView.CreateImageItem(item.DisplayName, ResourceLoader.GetImage(iconKey), item, false, toolTip, false);
			if (parentContainer != null)
			{
				parentContainer.Items.Add(localItem);
			}
			else
			{
				treeView.Items.Add(localItem);
			}
			// Views are leaves. Every other node gets an empty placeholder child so WPF draws an
			// expander before any children are loaded, and its Expanded event triggers the real
			// load.
			if (!(item is TableauItemSelectorDriver.ViewItem))
			{
				localItem.Items.Add(treeView.CreateImageItem(string.Empty, null, null, false, null, false));
				localItem.Expanded += OnItemExpanded;
			}
			return localItem;
		}

		/// <summary>
		/// Linear search that returns the first direct child whose Tag is an ITreeItem with a
		/// matching Id, or null. Children with other tags, such as the placeholder, are skipped.
		/// </summary>
		private TreeViewItem FindChildItem(ItemCollection container, string id)
		{
			foreach (object child in container)
			{
				if (child is TreeViewItem treeViewItem && treeViewItem.Tag is TableauItemSelectorDriver.ITreeItem treeItem && treeItem.Id == id)
				{
					return treeViewItem;
				}
			}
			return null;
		}

		private async void OnItemExpanded(object sender, RoutedEventArgs e)
		{
			// Expanded bubbles, and every ancestor node has this handler attached. Marking it
			// handled stops a child's expansion from also reloading its parents' children.
			e.Handled = true;
			if (isLoadingPath)
			{
				return;
			}
			// Source is the node that actually expanded, not necessarily the sender.
			TreeViewItem treeViewItem = (TreeViewItem)e.Source;
			if (treeViewItem.Tag is TableauItemSelectorDriver.ITreeItem item)
			{
				await LoadChildrenAsync(item, treeViewItem);
			}
		}

		/// <summary>
		/// Uses the tree's current selection rather than the event payload, and raises ViewChosen
		/// only when a view is selected.
		/// </summary>
		private void OnTreeItemDoubleClicked(object sender, ObjectEventArgs e)
		{
			TreeViewItem treeViewItem = treeView.SelectedItem as TreeViewItem;
			if (treeViewItem != null && treeViewItem.Tag is TableauItemSelectorDriver.ViewItem tag)
			{
				OnViewChosen(new ObjectEventArgs(tag));
			}
		}

		/// <summary>
		/// Lock-free subscription: it rebuilds the delegate list from the last value read and
		/// retries if another thread changed the field in between.
		/// </summary>
		public void AddSelectionChangedHandler(EventHandler value)
		{
			EventHandler eventHandler = selectionChanged;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref selectionChanged, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		public void RemoveSelectionChangedHandler(EventHandler value)
		{
			EventHandler eventHandler = selectionChanged;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref selectionChanged, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		/// <summary>
		/// Same compare-exchange retry pattern as AddSelectionChangedHandler, applied to
		/// ViewChosen.
		/// </summary>
		public event ObjectEventHandler ViewChosen
		{
			add
			{
				ObjectEventHandler objectEventHandler = viewChosen;
				ObjectEventHandler objectEventHandler2;
				do
				{
					objectEventHandler2 = objectEventHandler;
					ObjectEventHandler value2 = (ObjectEventHandler)Delegate.Combine(objectEventHandler2, value);
					objectEventHandler = Interlocked.CompareExchange(ref viewChosen, value2, objectEventHandler2);
				}
				while (objectEventHandler != objectEventHandler2);
			}
			remove
			{
				ObjectEventHandler objectEventHandler = viewChosen;
				ObjectEventHandler objectEventHandler2;
				do
				{
					objectEventHandler2 = objectEventHandler;
					ObjectEventHandler value2 = (ObjectEventHandler)Delegate.Remove(objectEventHandler2, value);
					objectEventHandler = Interlocked.CompareExchange(ref viewChosen, value2, objectEventHandler2);
				}
				while (objectEventHandler != objectEventHandler2);
			}
		}

		/// <summary>
		/// Same compare-exchange pattern as ViewChosen, used here for error listeners.
		/// </summary>
		public event ErrorEventHandler ErrorOccurred
		{
			add
			{
				ErrorEventHandler handler = error;
				ErrorEventHandler handler2;
				do
				{
					handler2 = handler;
					ErrorEventHandler value2 = (ErrorEventHandler)Delegate.Combine(handler2, value);
					handler = Interlocked.CompareExchange(ref error, value2, handler2);
				}
				while (handler != handler2);
			}
			remove
			{
				ErrorEventHandler handler = error;
				ErrorEventHandler handler2;
				do
				{
					handler2 = handler;
					ErrorEventHandler value2 = (ErrorEventHandler)Delegate.Remove(handler2, value);
					handler = Interlocked.CompareExchange(ref error, value2, handler2);
				}
				while (handler != handler2);
			}
		}

		/// <summary>
		/// The node is expanded before loading, while isLoadingPath is set, so the Expanded handler
		/// does not start a second load.
		/// </summary>
		private async Task ExpandAndLoadAsync(TreeViewItem expanderContainer, TableauItemSelectorDriver.ITreeItem item)
		{
			expanderContainer.IsExpanded = true;
			await LoadChildrenAsync(item, expanderContainer);
		}

		protected void OnSelectionChanged(EventArgs e)
		{
			selectionChanged?.Invoke(this, e);
		}

		protected void OnViewChosen(ObjectEventArgs e)
		{
			viewChosen?.Invoke(this, e);
		}

		protected void OnError(ExceptionEventArgs2 e)
		{
			error?.Invoke(this, e);
		}

		/// <summary>
		/// Wraps the exception, with an optional message, and raises ErrorOccurred.
		/// SelectCurrentViewAsync passes a null message.
		/// </summary>
		protected void OnError(Exception ex, string message)
		{
			OnError(new ExceptionEventArgs2(ex, message));
		}
	}
}

/*
 * Lets the user pick a server task from a combo box filled with a space's task list, with a
 * refresh button beside it. SetSource sets the connection, and LoadTasksAsync fetches the list and
 * rebuilds the box. The box's selection feeds selectedTask and raises the selection-changed
 * notification. Listeners for selection, loading and errors are kept in delegate fields, each
 * updated by a compare-and-swap loop. A cancellation source shared by LoadTasksAsync, SetSource
 * and Dispose lets a newer load, a source change or an unload cancel the fetch in flight.
 */
using Morph.Controls;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.FSContracts.Util;
using Morph.Server.Sdk.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views
{
	internal sealed class TaskSelector : UserControl, IDisposable
	{
		public TaskSelector()
		{
			Grid grid = new Grid();
			WpfUtil.AddGridColumns(grid, new GridLength[]
			{
				new GridLength(1.0, GridUnitType.Star),
				GridLength.Auto
			});
			base.Content = grid;
			// The combo box fills the star-sized first grid column, and the fixed-size refresh
			// button sits in the auto-sized second column.
			this.taskComboBox = new MissableComboBox
			{
				Height = 24.0
			};
			this.taskComboBox.SelectionChanged += this.TaskComboBox_SelectionChanged;
			WpfUtil.AddToGrid(this.taskComboBox, grid, 0, 0, 1, 1);
			this.btnRefreshTaskList = new RefreshButton
			{
				Width = 24.0,
				Height = 24.0,
				ImageMargin = 2.0,
				Margin = new Thickness(0.0),
				Focusable = false
			};
			this.btnRefreshTaskList.Click += this.BtnRefreshTaskList_Click;
			WpfUtil.AddToGrid(this.btnRefreshTaskList, grid, 1, 0, 1, 1);
			// Unloading the control cancels any pending fetch through Dispose.
			base.Unloaded += new RoutedEventHandler(this.TaskSelector_Unloaded);
		}

		public MorphServerTask GetSelectedTask()
		{
			return this.selectedTask;
		}

		public void SetSelectedTask(MorphServerTask task)
		{
			this.selectedTask = task;
		}

		/// <summary>
		/// Only cancels the current load's token; the field keeps the source until a later
		/// LoadTasksAsync replaces it.
		/// </summary>
		public void Dispose()
		{
			CancellationTokenSource cancellationTokenSource = this.cancellationTokenSource;
			if (cancellationTokenSource != null)
			{
				cancellationTokenSource.Cancel();
			}
		}

		private void TaskSelector_Unloaded(object sender, RoutedEventArgs e)
		{
			this.Dispose();
		}

		private void BtnRefreshTaskList_Click(object sender, RoutedEventArgs e)
		{
			this.LoadTasksAsync(true);
		}

		private void TaskComboBox_SelectionChanged(object sender, EventArgs e)
		{
			// LoadTasksAsync detaches this handler while it fills the box, so only selections made
			// outside a rebuild reach here and notify listeners.
			this.SetSelectedTask(this.taskComboBox.GetSelectedValue<MorphServerTask>());
			this.RaiseSelectionChanged();
		}

		public bool SelectByName(string name)
		{
			// A null or empty name is replaced with a resource string before matching, and the
			// result of ValidateSelection is returned unchanged.
			if (string.IsNullOrEmpty(name))
			{
				name = ResourceStrings.Lookup(1419654918);
			}
			return this.taskComboBox.ValidateSelection(name, null);
		}

		public void SetSource(ConnectionHelper connection)
		{
			// Changing the connection cancels the load running against the old one; a new list is
			// fetched only when LoadTasksAsync is called.
			this.connection = connection;
			CancellationTokenSource cancellationTokenSource = this.cancellationTokenSource;
			if (cancellationTokenSource != null)
			{
				cancellationTokenSource.Cancel();
			}
		}

		public void FocusSelector()
		{
			this.taskComboBox.Focus();
		}

		/// <summary>
		/// Fetches the task list from the server and rebuilds the combo box. The selection handler
		/// is detached for the whole rebuild, so filling the box doesn't report a user selection,
		/// and the most recent load reattaches it on every path, including offline, cancelled and
		/// failed loads.
		/// </summary>
		public async void LoadTasksAsync(bool forceReload)
		{
			this.taskComboBox.SelectionChanged -= this.TaskComboBox_SelectionChanged;
			this.cancellationTokenSource?.Cancel();
			CancellationTokenSource loadTokenSource = this.cancellationTokenSource = new CancellationTokenSource();
			// flag marks an offline connection, in which case no fetch runs and the box keeps only
			// what is seeded below.
			bool flag = this.connection != null && this.connection.IsOffline();
			// The box is seeded before fetching. It is emptied when no task is selected. A forced
			// online reload gets an empty list with the selection, since the fetch will replace
			// everything. Otherwise it gets a one-item list holding the selection, which is all an
			// offline box shows.
			if (MorphServerTask.IsNullOrEmpty(this.GetSelectedTask()))
			{
				this.taskComboBox.Clear();
			}
			else if (forceReload && !flag)
			{
				this.taskComboBox.Initialize<MorphServerTask>(new List<MorphServerTask>(), this.GetSelectedTask(), this.taskComparer);
			}
			else
			{
				this.taskComboBox.Initialize<MorphServerTask>(new List<MorphServerTask> { this.GetSelectedTask() }, this.GetSelectedTask(), this.taskComparer);
			}
			if (!flag)
			{
				try
				{
					try
					{
						Mouse.OverrideCursor = Cursors.Wait;
						this.btnRefreshTaskList.BeginRefresh();
						// A new source is made for each load, which cancels the earlier one, and
						// Dispose or SetSource cancels whichever one is current.
						SpaceTasksList spaceTasksList = await this.connection.GetApiClient().GetTasksListAsync(this.connection.GetSpaceName(), loadTokenSource.Token);
						// A cancel that arrives after the fetch returns is still caught here, so a
						// superseded load never overwrites the box that a newer load is filling.
						loadTokenSource.Token.ThrowIfCancellationRequested();
						List<MorphServerTask> list = new List<MorphServerTask>();
						foreach (SpaceTasksListItem spaceTasksListItem in spaceTasksList.Items)
						{
							MorphServerTask morphServerTask = new MorphServerTask(spaceTasksListItem.Id, spaceTasksListItem.TaskName, spaceTasksListItem.Note);
							list.Add(morphServerTask);
						}
						// The earlier selection is passed back to Initialize together with
						// taskComparer, or null when no task is set.
						this.taskComboBox.Initialize<MorphServerTask>(list, MorphServerTask.IsNullOrEmpty(this.GetSelectedTask()) ? null : this.GetSelectedTask(), this.taskComparer);
						this.btnRefreshTaskList.EndRefresh();
						Mouse.OverrideCursor = null;
						this.OnTasksLoaded(EventArgs.Empty);
					}
					catch (OperationCanceledException)
					{
					}
					catch (Exception ex)
					{
						// Other failures are raised as ErrorOccurred with the resource prefix
						// followed by the exception message, while cancellation is swallowed
						// without a report.
						this.ReportError(ResourceStrings.Lookup(1419651238) + ex.Message);
					}
				}
				finally
				{
					// Restores the refresh button and cursor on every exit, including the
					// cancelled and failed paths, even though the success path has already done
					// so.
					this.btnRefreshTaskList.EndRefresh();
					Mouse.OverrideCursor = null;
				}
			}
			// A superseded load skips reattaching, and the newer load that replaced the source
			// reattaches instead, so the handler ends up attached only once.
			if (loadTokenSource == this.cancellationTokenSource)
			{
				this.taskComboBox.SelectionChanged += this.TaskComboBox_SelectionChanged;
			}
		}

		/// <summary>
		/// Uses the same compare-and-swap loop as the event accessors below; callers register for
		/// user selection changes here rather than through an event.
		/// </summary>
		public void AddSelectionChangedHandler(EventHandler handler)
		{
			EventHandler eventHandler = this.selectionChangedHandler;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler combined = (EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.selectionChangedHandler, combined, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		public void RemoveSelectionChangedHandler(EventHandler handler)
		{
			EventHandler eventHandler = this.selectionChangedHandler;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler combined = (EventHandler)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.selectionChangedHandler, combined, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		public event EventHandler TasksLoaded
		{
			add
			{
				EventHandler eventHandler = this.tasksLoadedHandler;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler combined = (EventHandler)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.tasksLoadedHandler, combined, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = this.tasksLoadedHandler;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler combined = (EventHandler)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.tasksLoadedHandler, combined, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		/// <summary>
		/// The error event uses SelectionChangedHandler as its delegate type and is raised with
		/// ConnectorErrorEventArgs through ReportError.
		/// </summary>
		public event SelectionChangedHandler ErrorOccurred
		{
			add
			{
				SelectionChangedHandler handler = this.errorOccurredHandler;
				SelectionChangedHandler handler2;
				do
				{
					handler2 = handler;
					SelectionChangedHandler combined = (SelectionChangedHandler)Delegate.Combine(handler2, value);
					handler = Interlocked.CompareExchange<SelectionChangedHandler>(ref this.errorOccurredHandler, combined, handler2);
				}
				while (handler != handler2);
			}
			remove
			{
				SelectionChangedHandler handler = this.errorOccurredHandler;
				SelectionChangedHandler handler2;
				do
				{
					handler2 = handler;
					SelectionChangedHandler combined = (SelectionChangedHandler)Delegate.Remove(handler2, value);
					handler = Interlocked.CompareExchange<SelectionChangedHandler>(ref this.errorOccurredHandler, combined, handler2);
				}
				while (handler != handler2);
			}
		}

		protected void OnSelectionChanged(EventArgs e)
		{
			// Copies the field before the null check, so a concurrent removal can't leave a null
			// delegate to invoke.
			EventHandler eventHandler = this.selectionChangedHandler;
			if (eventHandler == null)
			{
				return;
			}
			eventHandler(this, e);
		}

		protected void RaiseSelectionChanged()
		{
			this.OnSelectionChanged(EventArgs.Empty);
		}

		protected void OnTasksLoaded(EventArgs e)
		{
			EventHandler eventHandler = this.tasksLoadedHandler;
			if (eventHandler == null)
			{
				return;
			}
			eventHandler(this, e);
		}

		protected void OnErrorOccurred(ConnectorErrorEventArgs e)
		{
			SelectionChangedHandler handler = this.errorOccurredHandler;
			if (handler == null)
			{
				return;
			}
			handler(this, e);
		}

		protected void ReportError(string message)
		{
			this.OnErrorOccurred(new ConnectorErrorEventArgs(message));
		}

		private MorphServerTask selectedTask;
		/// <summary>
		/// Passed to each Initialize call together with the selected task.
		/// </summary>
		private MorphServerTaskComparer taskComparer = new MorphServerTaskComparer();
		private ConnectionHelper connection;
		private MissableComboBox taskComboBox;
		private RefreshButton btnRefreshTaskList;
		/// <summary>
		/// Holds the source of the latest load and is replaced on each load without being cleared,
		/// so cancelling it after that load has finished changes nothing.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;
		private EventHandler selectionChangedHandler;
		private EventHandler tasksLoadedHandler;
		private SelectionChangedHandler errorOccurredHandler;
	}
}

/*
 * Lets the user pick a server task from a combo box filled from the server's task list, with a
 * button that reloads the list. RefreshTasks first fills the box with at most the current
 * selection. Then, when both an API client and a session are set, it loads the list asynchronously
 * and rebuilds the box, raising TasksLoaded on success or LoadFailed with a message on error. A
 * shared cancellation source lets a newer refresh, SetConnection, Dispose or unloading abandon an
 * earlier load. Choices the user makes in the box are copied into the selected task and reported
 * through the selection-changed handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Controls;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;

namespace Views
{
	internal sealed class ServerTaskSelector : UserControl, global::System.IDisposable
	{
		private MorphServerTaskComparer taskComparer = new MorphServerTaskComparer();

		private MorphServerApiClient apiClient;

		private ApiSession apiSession;

		private MissableComboBox taskBox;

		private ImageButton refreshButton;

		private CancellationTokenSource cancellation;

		private MorphServerTask selectedTask;

		private EventHandler selectionChanged;

		public event EventHandler TasksLoaded;

		public event SelectionChangedHandler LoadFailed;

		public async void RefreshTasks(bool emptyWhenOffline)
		{
			// Detached while the list is rebuilt so that Clear and Initialize do not overwrite
			// selectedTask or notify listeners; it is reattached at the end by the most recent
			// refresh only.
			taskBox.SelectionChanged -= OnTaskBoxSelectionChanged;
			// Cancels any earlier refresh still waiting on the server, and keeps this refresh's
			// own source in a local so later checks can tell whether it is still the latest.
			cancellation?.Cancel();
			CancellationTokenSource refreshCancellation = cancellation = new CancellationTokenSource();
			// The box is prefilled before loading. It is cleared when nothing is selected, and
			// given an empty list with the selection as its current value when offline with
			// emptyWhenOffline set. Otherwise it gets only the selected task, so that task stays
			// in the box during the load.
			if (MorphServerTask.IsNullOrEmpty(GetSelectedTask()))
			{
				taskBox.Clear();
			}
			else if (emptyWhenOffline && !IsConnected())
			{
				taskBox.Initialize<MorphServerTask>(new List<MorphServerTask>(), GetSelectedTask(), taskComparer);
			}
			else
			{
				taskBox.Initialize<MorphServerTask>(new List<MorphServerTask> { GetSelectedTask() }, GetSelectedTask(), taskComparer);
			}
			if (IsConnected())
			{
				try
				{
					Mouse.OverrideCursor = Cursors.Wait;
					refreshButton.ShowBusy();
					SpaceTasksList tasksList = await apiClient.GetTasksListAsync(apiSession, refreshCancellation.Token);
					// If a newer refresh, SetConnection or Dispose cancelled this one while it
					// waited, the result is dropped through the cancellation exception, which is
					// caught silently.
					refreshCancellation.Token.ThrowIfCancellationRequested();
					List<MorphServerTask> tasks = new List<MorphServerTask>();
					foreach (SpaceTasksListItem item in tasksList.Items)
					{
						tasks.Add(new MorphServerTask(item.Id, item.TaskName, item.Note));
					}
					// An empty selected task is passed as null, so the box gets no value to
					// select.
					taskBox.Initialize<MorphServerTask>(tasks, MorphServerTask.IsNullOrEmpty(GetSelectedTask()) ? null : GetSelectedTask(), taskComparer);
					refreshButton.HideBusy();
					Mouse.OverrideCursor = null;
					RaiseTasksLoaded(EventArgs.Empty);
				}
				catch (OperationCanceledException)
				{
				}
				catch (Exception ex)
				{
					// Any other failure is reported through LoadFailed as a fixed prefix followed
					// by the exception message.
					ReportLoadFailure(StringTable.Get(-891090934) + ex.Message);
				}
				finally
				{
					refreshButton.HideBusy();
					Mouse.OverrideCursor = null;
				}
			}
			// Only the refresh that still owns the current source reattaches the handler, so an
			// overtaken refresh does not add a second subscription.
			if (refreshCancellation == cancellation)
			{
				taskBox.SelectionChanged += OnTaskBoxSelectionChanged;
			}
		}

		public ServerTaskSelector()
		{
			Grid grid = new Grid();
			grid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star)
			});
			ColumnDefinition item = new ColumnDefinition
			{
				Width = System.Windows.GridLength.Auto
			};
			grid.ColumnDefinitions.Add(item);
			taskBox = new MissableComboBox
			{
				Height = 24.0
			};
			taskBox.SelectionChanged += OnTaskBoxSelectionChanged;
			WpfUtil.AddToGrid(taskBox, grid, 0, 0, 1, 1);
			refreshButton = new ImageButton
			{
				Width = 24.0,
				Height = 24.0,
				ImageMargin = 2.0,
				Margin = new System.Windows.Thickness
				{
					Left = 0.0,
					Top = 0.0,
					Right = 0.0,
					Bottom = 0.0
				},
				Focusable = false
			};
			refreshButton.Click += delegate(object sender, System.Windows.RoutedEventArgs args)
			{
				RefreshTasks(true);
			};
			WpfUtil.AddToGrid(refreshButton, grid, 1, 0, 1, 1);
			base.Content = grid;
			base.Unloaded += OnUnloaded;
		}

		public MorphServerTask GetSelectedTask()
		{
			return selectedTask;
		}

		public void SetSelectedTask(MorphServerTask task)
		{
			// This only stores the value; the box itself is updated only by the next RefreshTasks.
			selectedTask = task;
		}

		public void Dispose()
		{
			cancellation?.Cancel();
		}

		private void OnUnloaded(object sender, System.Windows.RoutedEventArgs args)
		{
			Dispose();
		}

		private void OnTaskBoxSelectionChanged(object sender, System.EventArgs args)
		{
			SetSelectedTask(taskBox.GetSelectedValue<MorphServerTask>());
			NotifySelectionChanged();
		}

		public bool TrySelectTask(string taskName)
		{
			if (string.IsNullOrEmpty(taskName))
			{
				// A null or empty name is replaced by a fixed string-table entry before matching
				// by text.
				taskName = StringTable.Get(-891090227);
			}
			return taskBox.SelectByText(taskName, null);
		}

		public void SetConnection(MorphServerApiClient client, ApiSession session)
		{
			apiClient = client;
			apiSession = session;
			cancellation?.Cancel();
		}

		private bool IsConnected()
		{
			if (apiClient != null)
			{
				return apiSession != null;
			}
			return false;
		}

		public void FocusTaskBox()
		{
			taskBox.Focus();
		}

		public void AddSelectionChanged(EventHandler handler)
		{
			selectionChanged += handler;
		}

		public void RemoveSelectionChanged(EventHandler handler)
		{
			selectionChanged -= handler;
		}

		protected void RaiseSelectionChanged(EventArgs e)
		{
			selectionChanged?.Invoke(this, e);
		}

		protected void NotifySelectionChanged()
		{
			RaiseSelectionChanged(EventArgs.Empty);
		}

		protected void RaiseTasksLoaded(EventArgs e)
		{
			TasksLoaded?.Invoke(this, e);
		}

		protected void RaiseLoadFailed(ConnectorErrorEventArgs e)
		{
			LoadFailed?.Invoke(this, e);
		}

		protected void ReportLoadFailure(string message)
		{
			RaiseLoadFailed(new ConnectorErrorEventArgs(message));
		}
	}
}

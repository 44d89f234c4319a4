/*
 * Edits a MorphServerTask as one of three kinds: a server task, a parameter or a column. Each
 * selection change writes the active input back into the task. SetTask loads a task into the
 * inputs. SetSession or AcquireSessionAsync supplies a server session, and LoadTaskListAsync
 * fetches the task list with it asynchronously, cancelling any load that a newer one replaces.
 * Results are reported through the Loaded, ErrorRaised, ContentChanged and Refreshed events rather
 * than through return values.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;
using Morph.Parameters;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;

namespace Editors
{
	internal sealed partial class MorphServerTaskEditor : UserControl
	{
		private IPooledSession session;

		private CancellationTokenSource cancellationTokenSource;

		/// <summary>
		/// Connector of the last acquisition that produced a session; AcquireSessionAsync compares
		/// against it to decide whether the task list must be reloaded.
		/// </summary>
		private MorphServerDataConnector currentConnector;

		private bool isTaskPanelVisible;

		private MetaDataset metaDataset;

		private MorphServerTask task;

		/// <summary>
		/// Set while LoadFromTask assigns Type, so OnTypeSelectionChanged does not write the inputs
		/// into the task being loaded.
		/// </summary>
		private bool isLoadingFromTask;

		public MorphServerTaskEditor()
		{
			InitializeComponent();
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			CancelLoading();
		}

		private void OnTaskSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Each input handler writes back only while its input is the active type, so changes
			// in hidden inputs leave the task alone.
			if (Type == MorphServerTaskType.Task)
			{
				UpdateTaskFromInputs();
				RaiseContentChanged();
			}
		}

		private void OnParameterSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (Type == MorphServerTaskType.Parameter)
			{
				UpdateTaskFromInputs();
				RaiseContentChanged();
			}
		}

		private void OnColumnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (Type == MorphServerTaskType.Column)
			{
				UpdateTaskFromInputs();
				RaiseContentChanged();
			}
		}

		private void OnRefreshClick(object sender, RoutedEventArgs e)
		{
			// The reload is not awaited, so Refreshed is raised before the fetched list arrives.
			LoadTaskListAsync();
			RaiseRefreshed(EventArgs.Empty);
		}

		private void UpdateTaskFromInputs()
		{
			// Only the fields of the active type are written; fields of the other types keep their
			// values.
			task.Type = Type;
			if (Type == MorphServerTaskType.Task)
			{
				if (taskList.GetSelectedItemValue() is MorphServerTask morphServerTask)
				{
					task.Id = morphServerTask.Id;
					task.Name = morphServerTask.Name;
					task.Note = morphServerTask.Note;
				}
				else
				{
					task.Id = Guid.Empty;
					task.Name = string.Empty;
					task.Note = string.Empty;
				}
			}
			else if (Type == MorphServerTaskType.Parameter)
			{
				task.ParameterName = GetParameterName();
			}
			else if (Type == MorphServerTaskType.Column)
			{
				task.ColumnName = GetColumnName();
			}
		}

		private void OnTypeSelectionChanged(object sender, EventArgs e)
		{
			if (isLoadingFromTask)
			{
				return;
			}
			// The task must receive the new type before LoadOptions, because LoadTaskListAsync
			// returns early unless task.Type is Task.
			UpdateTaskFromInputs();
			LoadOptions();
			RaiseContentChanged();
		}

		private void LoadFromTask()
		{
			if (task == null)
			{
				return;
			}
			isLoadingFromTask = true;
			Type = task.Type;
			isLoadingFromTask = false;
			// Column items and the parameter value are filled before LoadOptions and
			// UpdateVisibility show the matching input.
			LoadColumnNames();
			SetParameterName(task.ParameterName);
			LoadOptions();
			UpdateVisibility();
		}

		private void LoadOptions()
		{
			if (Type == MorphServerTaskType.Task)
			{
				LoadTaskListAsync();
			}
			else if (Type == MorphServerTaskType.Column && metaDataset != null && !Morph.CSContracts.MetaDataset.IsCalculated(metaDataset))
			{
				RaiseError(LocalizedStrings.mal(977499098));
			}
			else
			{
				RaiseLoaded(EventArgs.Empty);
			}
			UpdateVisibility();
		}

		private void UpdateVisibility()
		{
			WpfUtil.SetVisibility(Type == MorphServerTaskType.Task, taskList, busyIndicator);
			WpfUtil.SetVisibility(Type == MorphServerTaskType.Parameter, parameterBox);
			WpfUtil.SetVisibility(Type == MorphServerTaskType.Column, columnBox);
		}

		public void FocusActiveInput()
		{
			if (Type == MorphServerTaskType.Task)
			{
				taskList.Focus();
			}
			else if (Type == MorphServerTaskType.Parameter)
			{
				parameterBox.Focus();
			}
			else if (Type == MorphServerTaskType.Column)
			{
				columnBox.Focus();
			}
		}

		public async void LoadTaskListAsync()
		{
			// Checks task.Type rather than the selector, so the caller must update the task's type
			// first.
			if (task == null || task.Type != MorphServerTaskType.Task)
			{
				return;
			}
			// Detached while items are replaced so filling the list does not write back into the
			// task or raise ContentChanged; reattached at the end by the latest load only.
			taskList.SelectionChanged -= OnTaskSelectionChanged;
			// A new source per load; a new load cancels the previous one, and SetSession and
			// CancelLoading cancel only the latest one.
			cancellationTokenSource?.Cancel();
			CancellationTokenSource cts = new CancellationTokenSource();
			cancellationTokenSource = cts;
			bool flag = session != null && !session.IsConnected;
			// The placeholder list shows no selection for an empty task and no items when a
			// session exists but is disconnected. Otherwise it shows only the current task, so the
			// task stays visible without a session or while the fetch runs.
			if (MorphServerTask.IsNullOrEmpty(task))
			{
				taskList.ClearSelection();
			}
			else if (flag)
			{
				taskList.SetItems(new List<MorphServerTask>(), task, new MorphServerTaskComparer());
			}
			else
			{
				taskList.SetItems(new List<MorphServerTask> { task }, task, new MorphServerTaskComparer());
			}
			if (session?.IsConnected ?? false)
			{
				try
				{
					Mouse.OverrideCursor = Cursors.Wait;
					busyIndicator.vup();
					List<MorphServerTask> list = new List<MorphServerTask>();
					SpaceTasksList spaceTasksList = await session.ApiClient.GetTasksListAsync(session.Session, cts.Token);
					// Checked after the await, so a load cancelled while its request was in flight
					// does not overwrite the list of a newer load.
					cts.Token.ThrowIfCancellationRequested();
					foreach (SpaceTasksListItem item in spaceTasksList.Items)
					{
						MorphServerTask item2 = new MorphServerTask(item.Id, item.TaskName, item.Note);
						list.Add(item2);
					}
					// The current task is reselected among the fetched items through
					// MorphServerTaskComparer; an empty task leaves nothing selected.
					taskList.SetItems(list, MorphServerTask.IsNullOrEmpty(task) ? null : task, new MorphServerTaskComparer());
					busyIndicator.vuq();
					Mouse.OverrideCursor = null;
					// Loaded is raised only after a successful fetch. Cancellation raises nothing,
					// and any other failure raises ErrorRaised with the exception message
					// appended.
					RaiseLoaded(EventArgs.Empty);
				}
				catch (OperationCanceledException)
				{
				}
				catch (Exception ex)
				{
					RaiseError(LocalizedStrings.mal(977499140) + ex.Message);
				}
				finally
				{
					// Repeated in finally so the indicator and cursor are also reset after a
					// cancellation or an error.
					busyIndicator.vuq();
					Mouse.OverrideCursor = null;
				}
			}
			if (cancellationTokenSource == cts)
			{
				taskList.SelectionChanged += OnTaskSelectionChanged;
			}
		}

		public bool ValidateInput(string message, Action onInvalid)
		{
			if (string.IsNullOrEmpty(message))
			{
				// A null or empty message falls back to a default localized text.
				message = LocalizedStrings.mal(977499015);
			}
			if (Type == MorphServerTaskType.Task)
			{
				return taskList.ValidateRequired(message, onInvalid);
			}
			if (Type == MorphServerTaskType.Parameter)
			{
				return parameterBox.ValidateRequired(message, onInvalid);
			}
			// Any type other than Task or Parameter validates the column box.
			return columnBox.ValidateRequired(message, onInvalid);
		}

		public void SetSession(IPooledSession pooledSession)
		{
			session = pooledSession;
			// Only cancels the running load, so its results from the previous session are
			// discarded; it does not start a new load.
			cancellationTokenSource?.Cancel();
		}

		public async void AcquireSessionAsync(MorphServerDataConnector connector)
		{
			try
			{
				try
				{
					if (connector == null)
					{
						SetSession(null);
					}
					else
					{
						IPooledSession pooledSession = await ServerSessionHub.evm().GetOrOpenSessionAsync(connector, CancellationToken.None);
						SetSession(pooledSession);
						// The list is reloaded only when the connector differs from the last one
						// that produced a session and the task type is active. currentConnector is
						// updated afterwards, in the finally block.
						if (!connector.IsEquivalentTo(currentConnector) && Type == MorphServerTaskType.Task)
						{
							LoadTaskListAsync();
						}
					}
				}
				catch (Exception ex)
				{
					SetSession(null);
					RaiseError(ex.Message);
				}
			}
			finally
			{
				// Recorded only when a session was obtained, so a later call with the same
				// connector reloads after a failure.
				currentConnector = session != null ? connector : null;
			}
		}

		public void CancelLoading()
		{
			cancellationTokenSource?.Cancel();
		}

		public MorphServerTaskType Type
		{
			get
			{
				// The selector index is cast directly, so the selector's items must stay in the
				// enum's order.
				return (MorphServerTaskType)typeSelector.SelectedItemIndex;
			}
			set
			{
				typeSelector.SelectedItemIndex = (int)value;
			}
		}

		private void LoadColumnNames()
		{
			if (task != null && metaDataset != null)
			{
				// The task's current column name is passed in and selected, so the list can offer
				// it alongside the dataset's known columns.
				columnBox.SetItems(Morph.CSContracts.MetaDataset.GetKnownColumnNames(metaDataset, task.ColumnName), task.ColumnName, false);
			}
		}

		private string GetParameterName()
		{
			return parameterBox.SelectedValue;
		}

		private void SetParameterName(string parameterName)
		{
			parameterBox.Initialize(parameterName);
		}

		private string GetColumnName()
		{
			return columnBox.SelectedValue;
		}

		public bool IsTaskPanelVisible
		{
			get
			{
				return isTaskPanelVisible;
			}
			set
			{
				isTaskPanelVisible = value;
				// Only the type selector is shown or hidden; the active type's input keeps its
				// visibility.
				WpfUtil.SetVisibility(isTaskPanelVisible, typeSelector);
			}
		}

		public MetaDataset GetMetaDataset()
		{
			return metaDataset;
		}

		public void SetMetaDataset(MetaDataset dataset)
		{
			metaDataset = dataset;
			LoadColumnNames();
			// Repeats LoadOptions' column check when the dataset changes while the column type is
			// active.
			if (task != null && Type == MorphServerTaskType.Column)
			{
				if (metaDataset != null && !Morph.CSContracts.MetaDataset.IsCalculated(metaDataset))
				{
					RaiseError(LocalizedStrings.mal(977499098));
					return;
				}
				RaiseLoaded(EventArgs.Empty);
			}
		}

		public MorphServerTask GetTask()
		{
			return task;
		}

		public void SetTask(MorphServerTask value)
		{
			// Setting an equal task again returns without reloading the inputs.
			if (task == value)
			{
				return;
			}
			task = value;
			LoadFromTask();
		}

		public event EventHandler Refreshed;

		public event EventHandler ContentChanged;

		/// <summary>
		/// Declared with new, so it hides FrameworkElement.Loaded; code that sees this type
		/// subscribes to this event and not to WPF's loaded event.
		/// </summary>
		public new event EventHandler Loaded;

		public event StringEventHandler ErrorRaised;

		protected void RaiseRefreshed(EventArgs e)
		{
			Refreshed?.Invoke(this, e);
		}

		protected void RaiseContentChanged(EventArgs e)
		{
			ContentChanged?.Invoke(this, e);
		}

		protected void RaiseContentChanged()
		{
			RaiseContentChanged(EventArgs.Empty);
		}

		protected void RaiseLoaded(EventArgs e)
		{
			Loaded?.Invoke(this, e);
		}

		protected void RaiseError(StringEventArgs e)
		{
			ErrorRaised?.Invoke(this, e);
		}

		protected void RaiseError(string message)
		{
			RaiseError(new StringEventArgs(message));
		}
	}
}

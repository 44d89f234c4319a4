/*
 * An editor for one MorphServerTask, which is one of three kinds: a server task picked from a
 * list, a parameter name, or a recalculated column name. SetTask stores the task, and LoadTo
 * pushes its fields into the controls. User selections flow back through SaveFrom, which writes
 * into that same object, and then the changed handlers run. For the server kind, LoadTasksAsync
 * fetches the task list through the pooled session and keeps its CancellationTokenSource in a
 * field, so that a newer load, SetSession or unloading cancels the earlier request. SetSession and
 * SetDataset should come before SetTask, because LoadTo uses both.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;

namespace CharInput
{
	internal sealed partial class TaskEditor : UserControl
	{
		/// <summary>
		/// Passed to every SetItems call on the server task selector to match the stored task
		/// against list items.
		/// </summary>
		private readonly MorphServerTaskComparer morphServerTaskComparer = new MorphServerTaskComparer();
		private IPooledSession pooledSession;
		/// <summary>
		/// Source of the most recent list load; it is replaced at the start of each load and
		/// compared at its end.
		/// </summary>
		private CancellationTokenSource spaceTasksListRefreshCancellationTokenSource;
		private MetaDataset dataset;
		private MorphServerTask serverTask;

		/// <summary>
		/// Set while LoadTo changes the type selector, so that TaskTypeSelector_OnSelectionChanged
		/// does not run SaveFrom and overwrite the stored task with controls that are not filled
		/// yet.
		/// </summary>
		private bool isLoadingFromTask;
		/// <summary>
		/// Kept as a private delegate and exposed through AddChangedHandler and
		/// RemoveChangedHandler rather than as an event.
		/// </summary>
		private EventHandler changed;

		public TaskEditor()
		{
			InitializeComponent();
		}

		private void TaskEditor_Unloaded(object sender, RoutedEventArgs e)
		{
			// A pending list request ends with OperationCanceledException, which LoadTasksAsync
			// swallows.
			CancelLoading();
		}

		private void MorphServerTaskRadioButton_Checked(object sender, SelectionChangedEventArgs e)
		{
			// Each handler checks the current type, so a selection change in a kind that is not
			// active saves nothing.
			if (GetTaskType() == MorphServerTaskType.MorphServer)
			{
				SaveFrom();
				RaiseChanged();
			}
		}

		private void ParameterRadioButton_Checked(object sender, SelectionChangedEventArgs e)
		{
			if (GetTaskType() == MorphServerTaskType.Parameter)
			{
				SaveFrom();
				RaiseChanged();
			}
		}

		private void RecalculatedColumnRadioButton_Checked(object sender, SelectionChangedEventArgs e)
		{
			if (GetTaskType() == MorphServerTaskType.RecalculatedColumn)
			{
				SaveFrom();
				RaiseChanged();
			}
		}

		private void RefreshButton_OnClick(object sender, RoutedEventArgs e)
		{
			// LoadTasksAsync returns at its first await, so Refreshed is raised before the list
			// arrives.
			LoadTasksAsync();
			RaiseRefreshed(EventArgs.Empty);
		}

		private void SaveFrom()
		{
			// serverTask must already be set. Type is always written, but only the current kind's
			// fields are; switching from Parameter to RecalculatedColumn keeps ParameterName in
			// the object.
			serverTask.Type = GetTaskType();
			if (GetTaskType() == MorphServerTaskType.MorphServer)
			{
				if (morphServerTaskSelectorCancelableComboSelectorControl.GetSelectedItem() is MorphServerTask selectedTask)
				{
					serverTask.Id = selectedTask.Id;
					serverTask.Name = selectedTask.Name;
					serverTask.Note = selectedTask.Note;
					return;
				}

				// With no task selected, the id, name and note are reset instead of keeping the
				// previous values.
				serverTask.Id = Guid.Empty;
				serverTask.Name = string.Empty;
				serverTask.Note = string.Empty;
				return;
			}

			if (GetTaskType() == MorphServerTaskType.Parameter)
			{
				serverTask.ParameterName = GetParameterName();
				return;
			}

			if (GetTaskType() == MorphServerTaskType.RecalculatedColumn)
			{
				serverTask.ColumnName = GetRecalculatedColumnName();
			}
		}

		private void TaskTypeSelector_OnSelectionChanged(object sender, EventArgs e)
		{
			if (isLoadingFromTask)
			{
				return;
			}
			SaveFrom();
			RefreshControls();
			RaiseChanged();
		}

		private void LoadTo()
		{
			if (serverTask == null)
			{
				return;
			}

			// The guard covers only the type change; the column and parameter controls are filled
			// afterwards, and RefreshControls runs last so that any list load sees them filled.
			isLoadingFromTask = true;
			SetTaskType(serverTask.Type);
			isLoadingFromTask = false;
			recalculatedColumnComboSelectorControl.SetItems(
				MetaDataset.GetKnownColumnNames(GetDataset(), serverTask.ColumnName), serverTask.ColumnName, false);
			SetParameterName(serverTask.ParameterName);
			RefreshControls();
		}

		private void RefreshControls()
		{
			// When no list is needed and there is no error, TasksLoaded is raised at once, so
			// listeners still get it for the parameter kind and for a valid column.
			if (GetTaskType() == MorphServerTaskType.MorphServer)
			{
				LoadTasksAsync();
			}
			else if (GetTaskType() == MorphServerTaskType.RecalculatedColumn && !MetaDataset.IsCalculated(GetDataset()))
			{
				RaiseError(
					"Для задуманного расчёта необходимо создать и указать в столбце столбец-источник, в котором будут расчитываться значения");
			}
			else
			{
				RaiseTasksLoaded(EventArgs.Empty);
			}

			UpdateControlsVisibility();
		}

		private void UpdateControlsVisibility()
		{
			WpfUtil.SetVisibility(GetTaskType() == MorphServerTaskType.MorphServer,
				morphServerTaskSelectorCancelableComboSelectorControl, spinnerControl);
			WpfUtil.SetVisibility(GetTaskType() == MorphServerTaskType.Parameter, parameterComboBox);
			WpfUtil.SetVisibility(GetTaskType() == MorphServerTaskType.RecalculatedColumn,
				recalculatedColumnComboSelectorControl);
		}

		public void FocusActiveInput()
		{
			if (GetTaskType() == MorphServerTaskType.MorphServer)
			{
				morphServerTaskSelectorCancelableComboSelectorControl.Focus();
			}
			else if (GetTaskType() == MorphServerTaskType.Parameter)
			{
				parameterComboBox.Focus();
			}
			else if (GetTaskType() == MorphServerTaskType.RecalculatedColumn)
			{
				recalculatedColumnComboSelectorControl.Focus();
			}
		}

		public async void LoadTasksAsync()
		{
			// Checks the stored task's type, not the selector, so calls while the stored type is
			// another kind do nothing.
			if (serverTask.Type != MorphServerTaskType.MorphServer)
			{
				return;
			}

			// The selection handler is detached while items are replaced so that filling the list
			// does not run SaveFrom and overwrite the stored task; it is attached again at the end
			// by the most recent load only.
			morphServerTaskSelectorCancelableComboSelectorControl.SelectionChanged -=
				MorphServerTaskRadioButton_Checked;
			// Cancels the previous load before storing a new source; the old request then ends
			// through the swallowed OperationCanceledException.
			spaceTasksListRefreshCancellationTokenSource?.Cancel();
			var loadTokenSource = new CancellationTokenSource();
			spaceTasksListRefreshCancellationTokenSource = loadTokenSource;

			var disconnected = pooledSession != null && !pooledSession.IsConnected;
			// Placeholder items shown before the server answers: an empty task adds the
			// no-selection entry, a disconnected session gives an empty list with the stored task
			// selected, and otherwise (including a null session) a one-item list keeps the stored
			// task visible.
			if (MorphServerTask.IsNullOrEmpty(serverTask))
			{
				morphServerTaskSelectorCancelableComboSelectorControl.AddNoApply();
			}
			else
			{
				if (disconnected)
				{
					morphServerTaskSelectorCancelableComboSelectorControl.SetItems(
						new List<MorphServerTask>(), serverTask, morphServerTaskComparer);
				}
				else
				{
					morphServerTaskSelectorCancelableComboSelectorControl.SetItems(
						new List<MorphServerTask> {serverTask}, serverTask, morphServerTaskComparer);
				}
			}

			// The server is queried only when a session exists and is connected; otherwise the
			// placeholder items stay.
			if (pooledSession?.IsConnected == true)
			{
				try
				{
					Mouse.OverrideCursor = Cursors.Wait;
					spinnerControl.Spin();
					// ConfigureAwait(true) resumes on the UI thread, which the following control
					// updates need.
					var result = await ((MorphServerApiClient) pooledSession
							.ApiClient).GetTasksListAsync(pooledSession.Session,
							loadTokenSource.Token)
						.ConfigureAwait(true);
					List<MorphServerTask> morphServerTasks = new List<MorphServerTask>();
					SpaceTasksListItem spaceTasksListItem;
					foreach (var spaceTasksList in result.Items)
					{
						spaceTasksListItem = spaceTasksList;
						var morphServerTask =
							new MorphServerTask(spaceTasksListItem.Id, spaceTasksListItem.TaskName,
								spaceTasksListItem.Note);
						morphServerTasks.Add(morphServerTask);
					}

					// Reselects the stored task unless it is empty, in which case nothing is
					// selected.
					morphServerTaskSelectorCancelableComboSelectorControl.SetItems(morphServerTasks,
						MorphServerTask.IsNullOrEmpty(GetTask()) ? null : GetTask(),
						morphServerTaskComparer);
					spinnerControl.Unspin();
					Mouse.OverrideCursor = null;
					RaiseTasksLoaded(EventArgs.Empty);
				}
				catch (OperationCanceledException)
				{
				}
				catch (Exception exception)
				{
					RaiseError("Произошла ошибка при обращении к серверу: " + exception.Message);
				}
				finally
				{
					// The spinner and cursor are reset again here so that the cancel and error
					// paths also restore them.
					spinnerControl.Unspin();
					Mouse.OverrideCursor = null;
				}
			}

			// Compared by reference. SetSession and CancelLoading cancel the source without
			// replacing it, so a load ended that way still reattaches the handler.
			if (loadTokenSource == spaceTasksListRefreshCancellationTokenSource)
			{
				morphServerTaskSelectorCancelableComboSelectorControl.SelectionChanged +=
					MorphServerTaskRadioButton_Checked;
			}
		}

		public bool ValidateInput(string fieldName)
		{
			if (string.IsNullOrEmpty(fieldName))
			{
				// Falls back to a resource string when no field name is given.
				fieldName = ResourceIds.GetString(33540422);
			}

			if (GetTaskType() == MorphServerTaskType.MorphServer)
			{
				return morphServerTaskSelectorCancelableComboSelectorControl.ValidateRequired(fieldName, null);
			}

			if (GetTaskType() == MorphServerTaskType.Parameter)
			{
				return parameterComboBox.ValidateRequired(fieldName, null);
			}

			// Any type other than MorphServer and Parameter is validated as a recalculated column.
			return recalculatedColumnComboSelectorControl.ValidateRequired(fieldName, null);
		}

		public void SetSession(IPooledSession session)
		{
			pooledSession = session;
			// Cancels the current load but starts no new one; the list reloads only on the next
			// LoadTasksAsync call.
			spaceTasksListRefreshCancellationTokenSource?.Cancel();
		}

		public void CancelLoading()
		{
			spaceTasksListRefreshCancellationTokenSource?.Cancel();
		}

		public MorphServerTaskType GetTaskType()
		{
			// SelectedMode holds the enum's integer value; SetTaskType converts it back the same
			// way.
			return (MorphServerTaskType) MorphClientCommandTypeComboBox.SelectedMode;
		}

		public void SetTaskType(MorphServerTaskType value)
		{
			MorphClientCommandTypeComboBox.SelectedMode = (int) value;
		}

		private string GetParameterName()
		{
			return parameterComboBox.SelectedValue;
		}

		private void SetParameterName(string parameter)
		{
			parameterComboBox.Initialize(parameter);
		}

		private string GetRecalculatedColumnName()
		{
			return recalculatedColumnComboSelectorControl.SelectedValue;
		}

		private void SetRecalculatedColumnName(string valueName)
		{
			recalculatedColumnComboSelectorControl.SelectedValue = valueName;
		}

		public MetaDataset GetDataset()
		{
			return dataset;
		}

		public void SetDataset(MetaDataset value)
		{
			dataset = value;
		}

		public MorphServerTask GetTask()
		{
			return serverTask;
		}

		public void SetTask(MorphServerTask value)
		{
			// Passing the same reference again does not reload the controls, even if the object
			// was edited elsewhere.
			if (serverTask == value)
			{
				return;
			}

			serverTask = value;
			LoadTo();
		}

		/// <summary>
		/// Возникает когда нажата кнопка "Обновить"
		/// </summary>
		public event EventHandler Refreshed;

		public void AddChangedHandler(EventHandler handler)
		{
			changed += handler;
		}

		public void RemoveChangedHandler(EventHandler handler)
		{
			changed -= handler;
		}

		public event EventHandler TasksLoaded;

		public event StringEventHandler ErrorOccurred;

		protected void RaiseRefreshed(EventArgs e)
		{
			Refreshed?.Invoke(this, e);
		}

		protected void RaiseChanged(EventArgs e)
		{
			changed?.Invoke(this, e);
		}

		protected void RaiseChanged()
		{
			RaiseChanged(EventArgs.Empty);
		}

		protected void RaiseTasksLoaded(EventArgs e)
		{
			TasksLoaded?.Invoke(this, e);
		}

		protected void RaiseError(StringEventArgs e)
		{
			ErrorOccurred?.Invoke(this, e);
		}

		protected void RaiseError(string text)
		{
			RaiseError(new StringEventArgs(text));
		}
	}
}

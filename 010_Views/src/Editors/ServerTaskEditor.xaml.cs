namespace Editors
{
	using System;
	using System.Linq;
	using System.Windows.Markup;
	using Morph.CSContracts;
	using Morph.CSContracts.Commands;
	using Morph.CSContracts.Util;

	/// <summary>
	/// Interaction logic for ServerTaskEditor.xaml
	/// </summary>
	/// <seealso cref="EditorBase" />
	/// <seealso cref="System.Windows.Markup.IComponentConnector" />
	internal sealed partial class ServerTaskEditor : EditorBase, IComponentConnector
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ServerTaskEditor"/> class.
		/// </summary>
		public ServerTaskEditor()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gets the action.
		/// </summary>
		/// <returns></returns>
		public MorphServerCommandRunTask GetTask()
		{
			return (MorphServerCommandRunTask)GetData();
		}

		/// <inheritdoc />
		public override void LoadFromTask(bool initialize)
		{
			SetAsyncCheckbox(GetTask().IsAsyncRun);
			// The selection handler is detached while the stored task is selected and the list
			// reloads, so loading does not count as a user change and does not reset the stored
			// parameters; it is attached again afterwards.
			TaskSelector.RemoveSelectionChanged(new EventHandler(TaskDataChanged));
			TaskSelector.SetSelectedTask(GetTask().Task);
			TaskSelector.ReloadTasks(initialize);
			TaskSelector.AddSelectionChanged(new EventHandler(TaskDataChanged));

			// Called with the caller's flag; a user selection later calls it with true and a
			// finished task load with false.
			UpdateParameters(initialize);
			GetOwner().UpdateControl();
		}

		/// <inheritdoc />
		public override void ValidateTask(ButtonState diffList)
		{
			// With no parameters loaded yet there is nothing to compare, so no differences are
			// reported at all, including task and async changes.
			if (ParameterManager.GetParameters() == null)
			{
				return;
			}

			if (!GetTask().Task.Equals(TaskSelector.GetSelectedTask()))
			{
				diffList.AddDifference(GetTask(), StringTable.Get(1647263530), GetTask().Task, TaskSelector.GetSelectedTask());
			}

			// Parameters are compared item by item with the task parameter comparer, so list order
			// counts as a change.
			if (!GetTask().TaskParameters.SequenceEqual<MorphServerTaskParameter>(ParameterManager.GetParameters(), new MorphServerTaskParameterComparer()))
			{
				diffList.AddDifference(GetTask(), StringTable.Get(1647259664), GetTask().TaskParameters, ParameterManager.GetParameters());
			}

			if (GetAsyncCheckbox() != GetTask().IsAsyncRun)
			{
				diffList.AddDifference(GetTask(), StringTable.Get(1647259707), GetTask().IsAsyncRun, GetAsyncCheckbox());
			}
		}

		/// <inheritdoc />
		public override void ApplyTask()
		{
			GetTask().Task = TaskSelector.GetSelectedTask();
			GetTask().TaskParameters = ParameterManager.GetParameters();
			GetTask().IsAsyncRun = GetAsyncCheckbox();
		}

		/// <inheritdoc />
		public override bool IsValid()
		{
			// Validity is taken from the selector's result for SelectTask with null; a false
			// result stops before the parameters are checked.
			if (!TaskSelector.SelectTask(null))
			{
				return false;
			}
			if (!ParameterManager.ValidateParameters())
			{
				return false;
			}
			return true;
		}

		/// <inheritdoc />
		public override void Dispose()
		{
			TaskSelector.Dispose();
			ParameterManager.Dispose();
		}

		/// <inheritdoc />
		public override bool CanEdit()
		{
			return true;
		}

		/// <inheritdoc />
		public override void SetContext(MorphSession session)
		{
			TaskSelector.SetSession(session);
			ParameterManager.SetServerContext(session);
		}

		/// <inheritdoc />
		public override ActionEditorControl GetOwner()
		{
			return base.GetOwner();
		}

		/// <inheritdoc />
		public override void SetOwner(ActionEditorControl owner)
		{
			base.SetOwner(owner);
			ParameterManager.SetHost(owner);
		}

		/// <summary>
		/// Tasks load asynchronously, so parameters are refreshed again once the list arrives.
		/// </summary>
		private void TaskSelectorTasksLoaded(object sender, EventArgs e)
		{
			UpdateParameters(false);
		}

		private void TaskDataChanged(object sender, EventArgs e)
		{
			UpdateParameters(true);
		}

		private void TaskSelectorErrorCleared(object sender, EventArgs e)
		{
			TaskNameBox.Text = string.Empty;
			UpdateErrorVisibility();
		}

		private void TaskSelectorErrorRaised(object sender, StringEventArgs e)
		{
			TaskNameBox.Text = e.Value;
			UpdateErrorVisibility();
		}

		private void ParameterErrorCleared(object sender, EventArgs e)
		{
			TaskValueBox.Text = string.Empty;
			UpdateErrorVisibility();
		}

		private void ParameterErrorRaised(object sender, StringEventArgs e)
		{
			TaskValueBox.Text = e.Value;
			UpdateErrorVisibility();
		}

		/// <summary>
		/// Loads the parameters of the selected task into the parameter editor.
		/// </summary>
		/// <param name="keepValues">Passed on to the parameter editor together with the stored parameters.</param>
		private async void UpdateParameters(bool keepValues)
		{
			ParameterManager.Action = Action;
			// The selection is read again after the await because it may have changed while
			// parameters were loading.
			await ParameterManager.LoadTaskAsync(TaskSelector.GetSelectedTask());

			// A different task than the stored one gets fresh parameters; the same task, or no
			// selection, gets a clone of the stored ones so editing never touches the action
			// before it is applied.
			if (TaskSelector.GetSelectedTask() != null && !TaskSelector.GetSelectedTask().Equals(GetTask().Task))
			{
				ParameterManager.ResetParameters();
			}
			else
			{
				ParameterManager.SetParameters(GetTask().TaskParameters.Clone(), keepValues);
			}
		}

		/// <summary>
		/// Shows the error texts only when they are not empty.
		/// </summary>
		private void UpdateErrorVisibility()
		{
			WpfUtil.SetVisibility(!string.IsNullOrEmpty(TaskNameBox.Text), TaskNameBox);
			WpfUtil.SetVisibility(!string.IsNullOrEmpty(TaskValueBox.Text), TaskValueBox);
			GetOwner().UpdateControl();
		}

		/// <summary>
		/// Gets the checkbox of the asynchronous run.
		/// </summary>
		/// <returns></returns>
		private bool GetAsyncCheckbox()
		{
			// Value throws if the checkbox is indeterminate; it is only ever set from a bool here.
			return AsyncRunCheckBox.IsChecked.Value;
		}

		/// <summary>
		/// Sets the checkbox of the asynchronous run.
		/// </summary>
		/// <param name="checkBoxStatus">The status of the checkbox</param>
		private void SetAsyncCheckbox(bool checkBoxStatus)
		{
			AsyncRunCheckBox.IsChecked = (checkBoxStatus);
		}
	}
}

using System.Linq;

namespace Views {
	internal sealed partial class ConflictChoiceDialog : System.Windows.Controls.UserControl
	{
		private global::Morph.DataDrivers.FileManager.FileTask currentTask;
		private global::Morph.DataDrivers.FileManager.Conflicts.FileTaskChoice[] choices;
		public ConflictChoiceDialog()
		{
			this.InitializeComponent();
		}
		public event global::System.EventHandler ResolutionCompleted;
		public global::Morph.DataDrivers.FileManager.FileTask GetCurrentTask()
		{
			return this.currentTask;
		}
		private void SetCurrentTask(global::Morph.DataDrivers.FileManager.FileTask task)
		{
			this.currentTask = task;
		}
		public global::Morph.DataDrivers.FileManager.Conflicts.FileTaskChoice[] GetChoices()
		{
			return this.choices;
		}
		private void SetChoices(global::Morph.DataDrivers.FileManager.Conflicts.FileTaskChoice[] newChoices)
		{
			this.choices = newChoices;
		}
		public void ShowConflict(global::Morph.DataDrivers.FileManager.FileTask task)
		{
			this.SetCurrentTask(task);
			this.Dispatcher.Invoke<global::System.Threading.Tasks.Task>(async () =>
			{
				this.SetChoices(await this.GetCurrentTask().GetAvailableChoices(global::System.Threading.CancellationToken.None));
				this.MessageText.Text = task.Conflict.Message;
				this.ChoiceGroup.SetOptions(this.GetChoices().Select(choice => choice.Title).ToArray());
				this.ChoiceGroup.SelectedIndex = 0;
			});
		}
		private void OnResolveClick(object sender, global::System.Windows.RoutedEventArgs e)
		{
			this.Dispatcher.Invoke<global::System.Threading.Tasks.Task>(this.ResolveAsync);
		}
		private bool IsToggleChecked()
		{
			return this.ChoiceToggle.IsChecked.Value;
		}
		private async global::System.Threading.Tasks.Task ResolveAsync()
		{
			var choice = this.GetChoices()[this.ChoiceGroup.SelectedIndex];
			await this.GetCurrentTask().Choose(choice, this.IsToggleChecked(), global::System.Threading.CancellationToken.None);
			this.OnResolutionCompleted(global::System.EventArgs.Empty);
		}

		public bool HasChoices()
		{
			return !Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(this.GetChoices());
		}
		protected void OnResolutionCompleted(global::System.EventArgs e)
		{
			var handler = ResolutionCompleted;
			if (handler != null)
			{
				handler(this, e);
			}
		}
	}
}

/*
 * Editor page that binds the Task value of a Qlik Sense run-task command to a task panel. Push
 * copies the command's Task into the panel and initializes the panel's connection, Pull writes the
 * panel's value back, and ReportTaskChange logs the difference in between. SetDataConnector hands
 * the connector to the base editor and to the panel.
 */
using Morph.CSContracts.Commands;
using System.Windows;
using Morph.CSContracts.Util;
using System;

namespace Editors
{
	internal sealed partial class CommandRunTaskPage : CommandEditorBase4
	{
		public CommandRunTaskPage()
		{
			InitializeComponent();
		}

		public QlikSenseCommandRunTask GetCommandTask()
		{
			// The cast throws if the original command is of another type.
			return (QlikSenseCommandRunTask)OrginalCommand;
		}

		public override void PushTaskToPanel()
		{
			TaskPanel.TransformationName = GetCommandTask().Task;
			TaskPanel.InitializeConnection();
		}

		public override void ReportTaskChange(ChangeRecorder e)
		{
			if (!GetCommandTask().Task.Equals(TaskPanel.TransformationName))
			{
				// Call this before PullTaskFromPanel; after the pull, both values match and
				// nothing is recorded.
				e.AddChange(GetCommandTask(), "Task", GetCommandTask().Task, TaskPanel.TransformationName);
			}
		}

		public override void PullTaskFromPanel()
		{
			GetCommandTask().Task = TaskPanel.TransformationName;
		}

		public override bool IsPanelValid()
		{
			if (!TaskPanel.ValidateUserInput("Task"))
			{
				return false;
			}

			return true;
		}

		#region IDisposable

		public override void Dispose()
		{
			TaskPanel.Dispose();
		}
		#endregion

		public override Morph.CSContracts.DataConnectors.QlikServerDataConnector GetDataConnector()
		{
			return base.GetDataConnector();
		}

		public override void SetDataConnector(Morph.CSContracts.DataConnectors.QlikServerDataConnector source)
		{
			base.SetDataConnector(source);
			// The base editor stores the connector, then the panel is initialized with the same
			// source.
			TaskPanel.Init(source);
		}

		#region Privates

		/// <summary>
		/// Aktualizuje stav kontrol podle aktualnich hodnot editacnich prvku
		/// </summary>
		private void _UpdateUiControls()
		{
			// Filter is visible only while it holds text.
			WpfUtil.SetVisibility(!String.IsNullOrEmpty(Filter.Text), new UIElement[] { Filter });
			EditorHost.RefreshButtons();
		}

		/// <summary>
		/// Vyprazdni text filtru
		/// </summary>
		private void _btnClearNoLocQlikSenseApp_Click(object sender, EventArgs e)
		{
			Filter.Text = String.Empty;
			_UpdateUiControls();
		}

		/// <summary>
		/// Zpracuje zmenu textu filtru
		/// </summary>
		private void _cedTask_TextChanged(object sender, SearchTextEventArgs e)
		{
			Filter.SetText(e.Text, null);
			_UpdateUiControls();
		}
		#endregion
	}
}

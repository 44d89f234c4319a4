/*
 * Editor for a server command that triggers a task, with a task picker, a parameter list and a
 * detach check box. ResetFromCommand loads the command's task and flag, then reloads the task's
 * parameter definitions. It either restores the command's saved values or clears them when another
 * task is chosen. The picker's event drives the same reload on user picks. ConfigureSession passes
 * the server client and session to both the picker and the list.
 */
using System;
using System.Linq;
using System.Windows;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;

namespace Editors
{
	internal sealed partial class TriggerTaskEditor : CommandEditorBase
	{
		public TriggerTaskEditor()
		{
			InitializeComponent();

			Loaded += ControlLoaded;
		}

		public MorphServerCommandTriggerTask GetTriggerCommand()
		{
			return (MorphServerCommandTriggerTask) TypedElement;
		}

		#region Interface Implementation

		public override void ResetFromCommand( bool reload )
		{
			SetIsAsyncRun( GetTriggerCommand().IsAsyncRun );
			
			// The pick handler is detached while SelectedTask and the reload mode are set, so
			// those assignments cannot reach it; removing before adding also stops repeated resets
			// from subscribing it twice. The reload then runs once with the caller's flag.
			this.TaskPicker.PickTriggerTaskEvent -= UiTriggerTaskNameOnOnPickTriggerTask;

			this.TaskPicker.SelectedTask = GetTriggerCommand().Task;
			this.TaskPicker.SetReloadMode( reload );

			this.TaskPicker.PickTriggerTaskEvent += UiTriggerTaskNameOnOnPickTriggerTask;

			UiOnPickTriggerTask( reload );

			MorphClientApiController.ValueUpdated();
		}

		public override void ReportChanges ( ChangeRecorder c )
		{
			// While the list returns no parameters nothing is recorded at all, including changes
			// to the task or the detach flag.
			if ( ParameterList.GetParameters() == null )
			{
				return;
			}

			if ( ! GetTriggerCommand().Task.Equals( TaskPicker.SelectedTask ) )
			{
				c.RecordChange( GetTriggerCommand() , "Triggered task" , GetTriggerCommand().Task , TaskPicker.SelectedTask );
			}
			// Compared element by element in order with the parameter comparer, so a reordering
			// counts as a change.
			if ( ! GetTriggerCommand().TaskParameters.SequenceEqual( ParameterList.GetParameters() , new MorphServerTaskParameterComparer() ) )
			{
				c.RecordChange( GetTriggerCommand() , "Task parameters" , GetTriggerCommand().TaskParameters ,
				       ParameterList.GetParameters() );
			}
			if ( ! ( GetIsAsyncRun() == GetTriggerCommand().IsAsyncRun ) )
			{
				c.RecordChange( GetTriggerCommand() , "Detach task (and let run in background)" , GetTriggerCommand().IsAsyncRun ,
				       GetIsAsyncRun() );
			}
		}

		public override void CopyToCommand()
		{
			GetTriggerCommand().Task = TaskPicker.SelectedTask;
			GetTriggerCommand().TaskParameters = ParameterList.GetParameters();
			GetTriggerCommand().IsAsyncRun = GetIsAsyncRun();
		}

		public override bool CheckValidity()
		{
			if ( !this.TaskPicker.Validate( null ) )
			{
				return false;
			}
			if ( !this.ParameterList.Validate() )
			{
				return false;
			}
			return true;
		}

		public override void Dispose()
		{
			// Disposes the two child controls that receive the server client and session in
			// ConfigureSession.
			TaskPicker.Dispose();
			ParameterList.Dispose();
		}

		#endregion

		#region Internal Logic

		public override bool SupportsSessionRefresh
		{
			get
			{
				return true;
			}
		}

		public override void ConfigureSession( MorphServerApiClient morphServerApiClientBuffer, ApiSession session)
		{
			TaskPicker.UpdateClient( morphServerApiClientBuffer , session );
			ParameterList.UpdateServerApiClient( morphServerApiClientBuffer, session );
		}

		void ControlLoaded ( object sender , RoutedEventArgs e )
		{
			// On load the list fetches task parameters through the client API controller.
			ParameterList.RetrieveTaskParameter( MorphClientApiController );
		}

		void UiTriggerTaskNameOnOnPickTriggerTask ( object sender , EventArgs e )
		{
			UiOnPickTriggerTask( true );
		}

		void ResetTaskParameterOne ( object sender , EventArgs eventArgs )
		{
			TaskParameterOneBox.Text = string.Empty;
			UpdateTaskParameterBoxes();
		}

		void TaskParameterOneUpdated ( object sender , SelectionEventArgs e )
		{
			TaskParameterOneBox.Text = e.Value;
			UpdateTaskParameterBoxes();
		}

		void ResetTaskParameterTwo ( object sender , EventArgs eventArgs )
		{
			TaskParameterTwoBox.Text = string.Empty;
			UpdateTaskParameterBoxes();
		}

		void TaskParameterTwoUpdated ( object sender , SelectionEventArgs e )
		{
			TaskParameterTwoBox.Text = e.Value;
			UpdateTaskParameterBoxes();
		}

		async void UiOnPickTriggerTask ( bool eraseTableRows )
		{
			await ParameterList.ReloadMorphTaskParameter( TaskPicker.SelectedTask );

			// Choosing a non-null task other than the command's clears the parameters; the same
			// task, or none, restores the command's stored values through Clone(). For example,
			// picking B while the command holds A clears the list, and picking A again brings back
			// A's saved values.
			if ( TaskPicker.SelectedTask != null && ! TaskPicker.SelectedTask.Equals( GetTriggerCommand().Task ) )
			{
				ParameterList.ResetParameters();
			}
			else
			{
				ParameterList.ReloadMorphTaskParameterByValue( GetTriggerCommand().TaskParameters.Clone(), eraseTableRows );
			}
		}

		void UpdateTaskParameterBoxes ()
		{
			// Each parameter box is shown only while it has text, so the reset handlers hide it
			// and the update handlers show it with the selected value.
			WpfUtil.SetVisibility( !string.IsNullOrEmpty( ( (IconLabel) TaskParameterOneBox ).Text ) , TaskParameterOneBox );
			WpfUtil.SetVisibility( !string.IsNullOrEmpty( ( (IconLabel) TaskParameterTwoBox ).Text ) , TaskParameterTwoBox );
			MorphClientApiController.ValueUpdated();
		}

		public bool GetIsAsyncRun ()
		{
			// .Value throws if the check box is ever indeterminate; SetIsAsyncRun assigns only
			// true or false.
			return IsAsyncCheck.IsChecked.Value;
		}

		public void SetIsAsyncRun ( bool doRun )
		{
			IsAsyncCheck.IsChecked = doRun;
		}

		#endregion
	}
}

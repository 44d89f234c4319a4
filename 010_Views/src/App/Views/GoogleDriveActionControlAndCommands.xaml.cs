/*
 * Lets a user edit a command that deletes a remote file, using a path editor and a combo box of
 * not-found options. LoadFromCommand copies the command's values into the controls. RecordChanges
 * compares the controls against the command and logs each differing field, so it has to run before
 * ApplyToCommand, which writes the control values back; afterwards the values would match and
 * nothing would be logged.
 */
using System;
using Morph.CSContracts.Commands;
using Morph.CSContracts;


namespace App.Views
{
	/// <summary>
	/// Interaction logic for GoogleDriveActionControlAndCommands.xaml
	/// </summary>
	internal sealed partial class GoogleDriveCommandDeleteFileControl : CommandEditorBase
	{

		public Morph.CSContracts.Commands.GoogleDriveCommandDeleteFile GetCommand() => (Morph.CSContracts.Commands.GoogleDriveCommandDeleteFile) GetBaseCommand();
		
		public GoogleDriveCommandDeleteFileControl(Morph.CSContracts.Commands.GoogleDriveCommandDeleteFile command)
			: base(command)
		{
			InitializeComponent();
			
			pathEditor.SetHeaderControl();
			// The header callback decorates each path item for display through ColorAndIconFile.
			pathEditor.SetupHeader(AppServices.Localize("RemoteFilePathLabel"), "RemoteFilePathDescription", (item) =>
			{
				return ColorAndIconFile(item, true, true);
			});

			notFoundOptionBox.FillWithEnum<Morph.CSContracts.FileNotFoundOption>();
		}

		

		public override void LoadFromCommand()
		{
			RemoteFilePath = GetCommand().RemoteFilePath.Clone();
			FileNotFoundOption = GetCommand().FileNotFoundOption;
			UpdateDataset();
		}

		public override void RecordChanges(ChangeLog auditParams)
		{
			// Each field is logged on its own, so a change of only the option adds one replace
			// operation.
			if (!RemoteFilePath.Equals(GetCommand().RemoteFilePath))
				auditParams.AddReplaceOperation(GetCommand(), "RemoteFilePath", GetCommand().RemoteFilePath, RemoteFilePath);
			if (FileNotFoundOption != GetCommand().FileNotFoundOption)
				auditParams.AddReplaceOperation(GetCommand(), "FileNotFoundOption", GetCommand().FileNotFoundOption, FileNotFoundOption);
		}

		public override void ApplyToCommand()
		{
			GetCommand().RemoteFilePath = RemoteFilePath;
			GetCommand().FileNotFoundOption = FileNotFoundOption;
		}

		public override bool Validate()
		{

			// Validation fails as soon as the path editor cannot yield a path name.
			if (!pathEditor.TryGetPathName("RemoteFilePathLabel", null)) return false;

			return true;

		}

		public override void UpdateDataset()
		{
			pathEditor.SetDataset(GetDataset());
		}

		private TypifiedText RemoteFilePath
		{
			get => pathEditor.TypifiedText;
			set => pathEditor.setPathName(value, getAnalysisContext());
		}

		private Morph.CSContracts.FileNotFoundOption FileNotFoundOption
		{
			// The cast assumes the combo item at each index is the enum member with that integer
			// value, which depends on the order FillWithEnum fills the box in.
			get => (Morph.CSContracts.FileNotFoundOption)notFoundOptionBox.SelectedIndex;
			set => notFoundOptionBox.SelectedIndex = (int)value;
		}


	}



}

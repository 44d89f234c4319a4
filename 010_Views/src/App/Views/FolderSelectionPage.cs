using Morph.CSContracts;
using Morph.CSContracts.Commands;
using System;
using System.Linq;

namespace App.Views
{

	#region File: ./Default/Connector.Explorer_Amazon/Morph/FolderSelectionPage.cs

	/// <summary>
	/// Interaction logic for FolderSelectionPage.xaml
	/// </summary>
	internal sealed partial class FolderSelectionPage : FolderCommandPageBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FolderSelectionPage"/> class.
		/// </summary>
		public FolderSelectionPage()
		{
			// The suggestion and caption setup runs after InitializeComponent, which creates
			// FolderPathBox.
			InitializeComponent();
			FolderPathBox.HideChoiceMode();
			FolderPathBox.ConfigureTextSuggestions(AppContext2.GetImage("Select a file selection action:"), "Select a file or directory path as the source path.", ResolvePath);
			FolderPathBox.SetTextCaption("Here you set a path to list the contents of.  This path is relative to the path set in the connection properties.");
		}

		public AmazonCommandListFolders GetCommand()
		{
			// The edited command is cast through object, so a command of another type throws here.
			return (AmazonCommandListFolders)(object)GetEditedCommand();
		}

		#region Method Overrides


		/// <summary>
		/// Applies the command being edited to the form.
		/// </summary>
		/// <param name="command">The command being edited.</param>
		/// <param name="project">The project that is being edited.</param>
		/// <param name="commander">The commander used to open the command (if applicable).</param>
		public override void ApplyCommandSettings(AmazonCommandBase command, Project project, Commander commander)
		{
			// The base class stores the command first; the adapter then gets the same command as
			// its S3 base type.
			base.ApplyCommandSettings(command, project, commander);

			CommandAdapter.ApplyCommandSettings((AmazonS3CommandBase)(object)command, project, commander);
		}


		/// <summary>
		/// Method to populate the form from the command.
		/// </summary>
		public override void LoadFromCommand()
		{
			// The adapter loads first so the connection is set before suggestions are enabled at
			// the end.
			CommandAdapter.LoadFromCommand();

			// A clone is bound so that edits in the box leave the command's path unchanged until
			// saved, which lets RecordChanges compare old and new.
			SetRemoteFolderPath(GetCommand().RemoteFolderPath.Clone());

			// The column list is filled from the command's columns with an empty second set.
			ColumnListBox.FillItems(GetCommand().Columns, new FolderColumn[0]);

			UpdateSuggestions();
		}


		/// <summary>
		/// Method called to save the form changes to the command.
		/// </summary>
		/// <param name="changes">List of changes being made to this command (in the form of PropertyChange objects)</param>
		public override void RecordChanges(ChangeRecorder changes)
		{
			CommandAdapter.RecordChanges(changes);

			if (!GetRemoteFolderPath().Equals(GetCommand().RemoteFolderPath))
				changes.Record(GetCommand(), nameof(AmazonCommandListFolders.RemoteFolderPath), GetCommand().RemoteFolderPath, GetRemoteFolderPath());

			// Columns are compared in order, so the same columns reordered count as a change.
			if (!GetCommand().Columns.SequenceEqual(GetColumns()))
				changes.Record(GetCommand(), nameof(AmazonCommandListFolders.Columns), GetCommand().Columns, GetColumns());

		}


		/// <summary>
		/// Saves the state of the form to the command before it closes.
		/// </summary>
		public override void SaveToCommand()
		{
			CommandAdapter.SaveToCommand();

			GetCommand().RemoteFolderPath = GetRemoteFolderPath();
			GetCommand().Columns = GetColumns();
		}

		/// <summary>
		/// Determines whether this form instance is valid.
		/// </summary>
		/// <returns>
		///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
		/// </returns>
		public override bool Validate()
		{
			// Checks run in order and stop at the first failure: connection, path, then columns.
			if (!CommandAdapter.Validate())
				return false;

			if (!FolderPathBox.ValidateInput("Select a file selection action:", null))
				return false;

			if (!ColumnListBox.Validate("Additional Folder Columns to Retrieve"))
				return false;

			return true;
		}

		public override void Dispose()
		{
			CommandAdapter.Dispose();
		}

		#endregion


		/// <summary>
		/// Switching connection can change whether the remote path can be browsed.
		/// </summary>
		private void CommandAdapter_ConnectionChanged(object sender, EventArgs e)
		{
			UpdateSuggestions();
		}

		private void UpdateSuggestions()
		{
			FolderPathBox.SetTextSuggestionsEnabled(CommandAdapter.CanBrowse());
		}

		/// <summary>
		/// The path is resolved against the connection's base path; the adapter gets false as its
		/// second argument.
		/// </summary>
		private string ResolvePath(string input)
		{
			return CommandAdapter.ResolvePath(input, false);
		}

		private TypifiedText GetRemoteFolderPath()
		{
			return FolderPathBox.TypifiedText;
		}

		private void SetRemoteFolderPath(TypifiedText remoteFolderPath)
		{
			FolderPathBox.BindWithMetaData(remoteFolderPath, GetMetaDataset());
		}
	}

	#endregion
}

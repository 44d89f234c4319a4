/*
 * Edits the remote folder path and the column set of a Google Drive list-folders command.
 * ShowProperties loads the command's values into the editors, and the private properties read back
 * from those editors. GetPropertyChanges records each value that differs with its old and new
 * value, and Apply writes both values onto the command.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;

namespace Views
{
	/// <summary>
	/// Interaction logic for GoogleDriveFolderPage.xaml
	/// </summary>
	internal sealed partial class GoogleDriveFolderPage
	{
		/// <summary>
		/// This hides the base accessor. The cast holds because the constructor only accepts this
		/// command type.
		/// </summary>
		public new GoogleDriveCommandListFolders GetCommand()
							=> (GoogleDriveCommandListFolders)base.GetCommand();
		public GoogleDriveFolderPage(GoogleDriveCommandListFolders command)
							: base(command)
		{
			InitializeComponent();
			PathEditor.HideListOption();
			PathEditor.ShowInputPicker(Global.GetImageSource("Arrow_22558"), "Select a folder", new Func<string, string>(ShowFolderDialog));
		}
		/// <summary>
		/// Shows the command's path (a clone, so edits stay off the command until Apply) and columns, as the
		/// sibling list-files page does.
		/// </summary>
		public override void ShowProperties()
		{
			RemoteFolderPath = GetCommand().RemoteFolderPath.Clone();
			Columns = GetCommand().Columns;
		}
		public override void GetPropertyChanges(NamedItemCollection propertyChanges)
		{
			// The path is compared with Equals. Columns use SequenceEqual, so a reordering alone
			// counts as a change.
			if (!RemoteFolderPath.Equals(GetCommand().RemoteFolderPath))
				propertyChanges.AddItem(GetCommand(), nameof(GoogleDriveCommandListFolders.RemoteFolderPath), GetCommand().RemoteFolderPath, RemoteFolderPath);

			if (!GetCommand().Columns.SequenceEqual(Columns))
				propertyChanges.AddItem(GetCommand(), nameof(GoogleDriveCommandListFolders.Columns), GetCommand().Columns, Columns);

		}
		public override void Apply()
		{
			GetCommand().RemoteFolderPath = RemoteFolderPath;
			GetCommand().Columns = Columns;
		}
		public override void OnFileBrowserSet()
		{
			PathEditor.SetInputDateMode(HasFileBrowser());
		}
		private TypifiedText RemoteFolderPath
		{
			get => PathEditor.TypifiedText;
			set => PathEditor.SetValueWithColumns(value, GetFirstInput());
		}
		private FolderColumnCollection Columns
		{
			// Every read calls LoadEnumCollection again, so GetPropertyChanges and Apply each
			// receive their own collection built from the editor.
			get => ColumnsEditor.LoadEnumCollection<FolderColumn, FolderColumnCollection>();
			set => ColumnsEditor.AddUnselectedEnumValues<FolderColumn, FolderColumnCollection>(value, null);
		}
	}
}

/*
 * Edits the settings of a SharePoint delete-file command: the remote file path and the action to
 * take when the file is not found. ShowProperties loads the command's values into the controls.
 * GetPropertyChanges reports each value that differs, as an old/new pair. Apply writes the edited
 * values back onto the command.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
	internal sealed partial class SharePointCommandDeleteFile
	{
		public SharePointCommandDeleteFile(Morph.CSContracts.Commands.SharePointCommandDeleteFile owner)
			: base(owner)
		{
			InitializeComponent();
			PathBox.HideListOption();
			// The picker opens a file browser seeded with the text currently typed in the box.
			PathBox.ShowInputPicker(Global.GetImageSource("file"), "SharePoint GUID or server-relative path", text => ShowFileBrowser(text, true, true));
			// Lists FileNotFoundOption values in the combo, passing null as the exception list.
			NotFoundBox.SetEnumOptionsExcept<global::Morph.CSContracts.FileNotFoundOption>(null);
		}

		public new Morph.CSContracts.Commands.SharePointCommandDeleteFile GetCommand()
		{
			return (Morph.CSContracts.Commands.SharePointCommandDeleteFile)base.GetCommand();
		}

		#region UserControl Overrides

		public override void ShowProperties()
		{
			// Works on a clone, so edits in the box do not touch the command's path until Apply
			// runs.
			RemoteFilePath         = GetCommand().RemoteFilePath.Clone();
			FileNotFoundOption     = GetCommand().FileNotFoundOption;
			OnContentReady();
		}

		public override void GetPropertyChanges(NamedItemCollection change)
		{
			if (!RemoteFilePath.Equals(GetCommand().RemoteFilePath))
			{
				change.AddItem(GetCommand(), "RemoteFilePath", GetCommand().RemoteFilePath, RemoteFilePath);
			}
			if (FileNotFoundOption != GetCommand().FileNotFoundOption)
			{
				change.AddItem(GetCommand(), "FileNotFoundOption", GetCommand().FileNotFoundOption, FileNotFoundOption);
			}
		}

		public override void Apply()
		{
			GetCommand().RemoteFilePath       = RemoteFilePath;
			GetCommand().FileNotFoundOption = FileNotFoundOption;
		}

		public override void OnContentReady()
		{
			PathBox.SetInputDateMode(HasBrowser());
		}
		#endregion
		#region Properties
		TypifiedText RemoteFilePath
		{
			get { return PathBox.TypifiedText; }
			set { PathBox.SetValueWithColumns(value, GetFirstInput()); }
		}

		global::Morph.CSContracts.FileNotFoundOption	FileNotFoundOption
		{
			// Maps the combo position straight to the enum value, so the listed options must keep
			// the enum's numeric order.
			get { return (global::Morph.CSContracts.FileNotFoundOption)NotFoundBox.SelectedIndex; }
			set { NotFoundBox.SelectedIndex = (int)value; }
		}
		#endregion
	}
}

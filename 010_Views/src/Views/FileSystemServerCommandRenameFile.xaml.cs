/*
 * Edits a server command that renames one file: the old path, the new name, and the options for a
 * missing source and an existing target. ShowProperties loads the command into the controls,
 * GetPropertyChanges records each differing field with its old and new value, and Apply writes all
 * four back. SetServerSession decides whether the old-path picker can browse the server: a live
 * connection creates a file browser, any other clears it. The picker lambda reads that field each
 * time it is clicked.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.DataDrivers.MorphServer;
using Morph.FileBrowser;

namespace Views
{
	/// <summary>
	/// Interaction logic for RenameFileEditor.xaml
	/// </summary>
	internal sealed partial class RenameFileEditor : PropertyEditorBase
	{
		/// <summary>
		/// This stays null until SetServerSession receives a live connection, and it is set back to
		/// null when a connection that is not alive arrives.
		/// </summary>
		private ServerFileBrowser fileBrowser;


		#region Constructor
		public RenameFileEditor()
		{
			InitializeComponent();

			OldPathBox.HideListOption();
			OldPathBox.ShowInputPicker(Global.GetImageSource("folder-16.png"), "Укажите переименовываемый файл", (string currentPath) =>
			{
				// Without a browser the picker returns an empty string instead of opening the
				// dialog.
				return fileBrowser != null
					? FileBrowserDialog.ShowDialog(fileBrowser, currentPath, null, null, null, false, true, false, string.Empty, Window.GetWindow(this))
					: string.Empty;
			});

			FileNotFoundBox.SetEnumOptionsExcept((FileNotFoundOption[])null);
			FileExistsBox.SetEnumOptionsExcept((FileExistsOption[])null);
		}
		#endregion

		#region Shortcut accessors
		/// <summary>
		/// Casts the base command and throws InvalidCastException if the editor holds a different
		/// command type.
		/// </summary>
		public MorphServerCommandRenameFile GetCommand15()
		{
			return (MorphServerCommandRenameFile)GetCommand();
		}
		#endregion Shortcut accessors

		#region PropertyEditorBase members
		public override void ShowProperties()
		{
			this.FilePath   = this.GetCommand15().OldFilePath.Clone();
			this.NewName    = this.GetCommand15().NewName.Clone();

			this.FileNotFoundOptionValue = this.GetCommand15().FileNotFoundOption;
			this.FileExistsOptionValue   = this.GetCommand15().FileExistsOption;
			return;
		}

		public override void GetPropertyChanges(NamedItemCollection pcargs)
		{
			if (!this.FilePath.Equals(this.GetCommand15().OldFilePath))
			{
				pcargs.AddItem(this.GetCommand15(),
					nameof(MorphServerCommandRenameFile.OldFilePath),
					this.GetCommand15().OldFilePath,
					this.FilePath);
			}

			if (!this.NewName.Equals(this.GetCommand15().NewName))
			{
				pcargs.AddItem(this.GetCommand15(),
					nameof(MorphServerCommandRenameFile.NewName),
					this.GetCommand15().NewName,
					this.NewName);
			}

			if (this.FileNotFoundOptionValue != this.GetCommand15().FileNotFoundOption)
			{
				pcargs.AddItem(this.GetCommand15(),
					nameof(MorphServerCommandRenameFile.FileNotFoundOption),
					this.GetCommand15().FileNotFoundOption,
					this.FileNotFoundOptionValue);
			}

			if (this.FileExistsOptionValue != this.GetCommand15().FileExistsOption)
			{
				pcargs.AddItem(this.GetCommand15(),
					nameof(MorphServerCommandRenameFile.FileExistsOption),
					this.GetCommand15().FileExistsOption,
					this.FileExistsOptionValue);
			}
		}

		public override void Apply()
		{
			this.GetCommand15().OldFilePath        = this.FilePath;
			this.GetCommand15().NewName            = this.NewName;
			this.GetCommand15().FileNotFoundOption = this.FileNotFoundOptionValue;
			this.GetCommand15().FileExistsOption   = this.FileExistsOptionValue;
		}

		/// <summary>
		/// Always true, so this editor declares that it needs a server connection.
		/// </summary>
		public override bool RequiresConnection { get { return true; } }

		public override void SetServerSession(IServerConnection connection)
		{
			// A browser is built for each session, so a connection that is not alive drops the old
			// browser rather than keeping one bound to the previous connection.
			if (connection.IsAlive)
			{
				fileBrowser = new ServerFileBrowser(connection, true, null);
				OldPathBox.SetInputDateMode(true);
			}
			else
			{
				fileBrowser = null;
				OldPathBox.SetInputDateMode(false);
			}
		}
		#endregion

		#region Value accessors
		private TypifiedText FilePath
		{
			get
			{
				return this.OldPathBox.TypifiedText;
			}

			set
			{
				this.OldPathBox.SetValueWithColumns(value, GetFirstInput());
			}
		}

		private TypifiedText NewName
		{
			get
			{
				return this.NewNameBox.TypifiedText;
			}
			set
			{
				this.NewNameBox.SetValueWithColumns(value, GetFirstInput());
			}
		}

		/// <summary>
		/// Both option properties cast SelectedIndex straight to the enum, so the combo's item
		/// order has to match the enum's numbering: index 2 reads as the member whose value is 2.
		/// </summary>
		private FileNotFoundOption FileNotFoundOptionValue
		{
			get
			{
				return (FileNotFoundOption)this.FileNotFoundBox.SelectedIndex;
			}

			set
			{
				this.FileNotFoundBox.SelectedIndex = (int)value;
			}
		}

		private FileExistsOption FileExistsOptionValue
		{
			get
			{
				return (FileExistsOption)this.FileExistsBox.SelectedIndex;
			}

			set
			{
				this.FileExistsBox.SelectedIndex = (int)value;
			}
		}
		#endregion Value accessors
	}
}

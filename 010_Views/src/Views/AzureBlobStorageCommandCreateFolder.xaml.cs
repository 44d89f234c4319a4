/*
 * Edits a create-folder command for blob storage: the parent folder path, the new folder's name
 * and the option used when the folder already exists. ShowProperties loads the command's values
 * into the three controls. GetPropertyChanges reports each control value that differs from the
 * command as an old/new pair, and Apply writes all three back. The private value accessors are the
 * only link between the controls and these methods.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

using System.Diagnostics.CodeAnalysis;

namespace Views
{
	/// <summary>
	/// Interaction logic for AzureCreateFolderEditor.xaml
	/// </summary>
	internal sealed partial class AzureCreateFolderEditor : BlobCommandEditorBase
	{
		public AzureCreateFolderEditor(AzureBlobStorageCommandCreateFolder command) : base(command)
		{
			InitializeComponent();

			ParentPathBox.HideListOption();
			// The picker button runs PickFolderAsync, and OnFileBrowserChanged later sets this
			// box's input mode from HasFileBrowser().
			ParentPathBox.ShowAsyncInputPicker(Global.GetImageSource("folder-16.png"), "Укажите папку для перемещения, копирования\r\nили переименования", PickFolderAsync);

			FolderNameBox.HideListOption();

			FolderExistsPicker.SetEnumOptionsExcept((FailDoNothingOption[])null);
		}

		#region Shortcut accessors

		public new AzureBlobStorageCommandCreateFolder GetCommand()
		{
			return (AzureBlobStorageCommandCreateFolder)base.GetCommand();
		}
		#endregion Shortcut accessors


		#region BlobCommandEditorBase members
		public override void ShowProperties()
		{
			this.PathToFolder  = this.GetCommand().ParentFolderPath.Clone();
			this.FolderName    = this.GetCommand().FolderName.Clone();

			this.FolderExistsValue = this.GetCommand().FolderExistsOption;

			// This runs after loading, so the path box's mode matches whether a file browser is
			// available at the moment the properties are shown.
			OnFileBrowserChanged();

			return;
		}

		/// <summary>
		/// Adds one entry per field whose control value differs from the command, giving the
		/// command, the property name, the old value and the new value, so unchanged fields produce
		/// no entry.
		/// </summary>
		public override void GetPropertyChanges(NamedItemCollection pcargs)
		{
			if (!this.PathToFolder.Equals(this.GetCommand().ParentFolderPath))
			{
				pcargs.AddItem(this.GetCommand(),
					nameof(AzureBlobStorageCommandCreateFolder.ParentFolderPath),
					this.GetCommand().ParentFolderPath,
					this.PathToFolder);
			}
			if (!this.FolderName.Equals(this.GetCommand().FolderName))
			{
				pcargs.AddItem(this.GetCommand(),
					nameof(AzureBlobStorageCommandCreateFolder.FolderName),
					this.GetCommand().FolderName,
					this.FolderName);
			}
			if (this.FolderExistsValue != this.GetCommand().FolderExistsOption)
			{
				pcargs.AddItem(this.GetCommand(),
					nameof(AzureBlobStorageCommandCreateFolder.FolderExistsOption),
					this.GetCommand().FolderExistsOption,
					this.FolderExistsValue);
			}
		}

		/// <summary>
		/// Writes every value back without comparing, unlike GetPropertyChanges, which only lists
		/// the fields that differ.
		/// </summary>
		public override void Apply()
		{
			this.GetCommand().ParentFolderPath   = this.PathToFolder;
			this.GetCommand().FolderName         = this.FolderName;
			this.GetCommand().FolderExistsOption = this.FolderExistsValue;
		}

		public override void OnFileBrowserChanged()
		{
			this.ParentPathBox.SetInputDateMode(HasFileBrowser());
		}
		#endregion

		#region Value accessors
		private TypifiedText PathToFolder
		{
			get
			{
				return this.ParentPathBox.TypifiedText;
			}

			set
			{
				this.ParentPathBox.SetValueWithColumns(value, GetFirstInput());
			}
		}

		private TypifiedText FolderName
		{
			get
			{
				return this.FolderNameBox.TypifiedText;
			}
			set
			{
				this.FolderNameBox.SetValueWithColumns(value, GetFirstInput());
			}
		}

		/// <summary>
		/// The selected index is read directly as the enum's numeric value, so index 0 maps to the
		/// member numbered 0; the picker's option order has to follow the enum's numbering.
		/// </summary>
		private FailDoNothingOption FolderExistsValue
		{
			get
			{
				return (FailDoNothingOption)this.FolderExistsPicker.SelectedIndex;
			}

			set
			{
				this.FolderExistsPicker.SelectedIndex = (int)value;
			}
		}
		#endregion
	}
}

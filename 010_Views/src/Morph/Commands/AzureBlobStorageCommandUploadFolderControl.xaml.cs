/*
 * Provides a WPF editor for a command that uploads a local folder to Azure Blob Storage; the
 * command is held by BlobCommandEditorBase and read through CastedCommand. The constructor sets up
 * the remote path input with an async folder picker and fills the option list. ShowProperties
 * loads the command's values into the controls through the private properties. GetPropertyChanges
 * records each value that differs, and Apply writes the values back to the command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Commands;
using System.IO;

namespace Morph.Commands
{
    /// <summary>
    /// Interaction logic for AzureBlobStorageCommandUploadFolderControl.xaml
    /// </summary>
    internal partial class AzureBlobStorageCommandUploadFolderControl : BlobCommandEditorBase
    {
        public AzureBlobStorageCommandUploadFolderControl(AzureBlobStorageCommandUploadFolder command)
            :base(command)
        {
            InitializeComponent();

            this.ctlRemoteFolderPath.HideListOption();

            // The picker button calls PickFolderAsync asynchronously to fill the remote path.
            this.ctlRemoteFolderPath.ShowAsyncInputPicker(Global.GetImageSource("folder32.png"), "File Browser", PickFolderAsync);

            this.ctlRemoteFolderPath.SetInputPlaceholder("");

            // The options come from the UploadFolderExistsOption enum, and the property below maps
            // the selected index straight to an enum value. The listed order therefore has to
            // match the enum's integer values.
            this.rsUploadFolderExistsOption.SetEnumOptionsExcept<UploadFolderExistsOption>(null);
        }

        /// <summary>
        /// Gets the command as the concrete command class type.
        /// </summary>
        /// <value>The Command.</value>
        public AzureBlobStorageCommandUploadFolder CastedCommand
        {
            // Casts on every access; if GetCommand returned another type, this would throw
            // InvalidCastException.
            get { return (AzureBlobStorageCommandUploadFolder)this.GetCommand(); }
        }

        public override void ShowProperties()
        {
            // Clones go to the controls so edits stay apart from the command until Apply.
            this.LocalFolderPath = this.CastedCommand.LocalFolderPath.Clone();
            this.RemoteFolderPath = this.CastedCommand.RemoteFolderPath.Clone();
            this.UploadFolderExistsOption = this.CastedCommand.UploadFolderExistsOption;
            this.OnFileBrowserChanged();
        }

        /// <summary>
        /// Adds one entry per differing property, with the command's value as old and the control's
        /// as new; nothing is added when all three match.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            if (this.LocalFolderPath.Equals(this.CastedCommand.LocalFolderPath) == false) { propertyChanges.AddItem(this.CastedCommand, nameof(AzureBlobStorageCommandUploadFolder.LocalFolderPath), this.CastedCommand.LocalFolderPath, this.LocalFolderPath); }
            if (this.RemoteFolderPath.Equals(this.CastedCommand.RemoteFolderPath) == false) { propertyChanges.AddItem(this.CastedCommand, nameof(AzureBlobStorageCommandUploadFolder.RemoteFolderPath), this.CastedCommand.RemoteFolderPath, this.RemoteFolderPath); }
            if (this.UploadFolderExistsOption != this.CastedCommand.UploadFolderExistsOption) { propertyChanges.AddItem(this.CastedCommand, nameof(AzureBlobStorageCommandUploadFolder.UploadFolderExistsOption), this.CastedCommand.UploadFolderExistsOption, this.UploadFolderExistsOption); }
        }

        public override void Apply()
        {
            this.CastedCommand.LocalFolderPath = this.LocalFolderPath;
            this.CastedCommand.RemoteFolderPath = this.RemoteFolderPath;
            this.CastedCommand.UploadFolderExistsOption = this.UploadFolderExistsOption;
        }

        #region Properties

        /// <summary>
        /// Gets the local folder path as concrete TypifiedPath instance.
        /// </summary>
        private TypifiedPath LocalFolderPath
        {
            get { return this.ctlLocalFolderPath.TypifiedPath; }
            set
            {
                // The first input is passed with the value so the path control can offer its
                // columns.
                this.ctlLocalFolderPath.SetTypifiedPathWithColumnNames(value, this.GetFirstInput());
            }
        }

        /// <summary>
        /// Gets the remote folder path as concrete TypifiedText instance.
        /// </summary>
        private TypifiedText RemoteFolderPath
        {
            get { return this.ctlRemoteFolderPath.TypifiedText; }
            set
            {
                this.ctlRemoteFolderPath.SetValueWithColumns(value, this.GetFirstInput());
            }
        }

        /// <summary>
        /// Gets or sets the UploadFolderExistsOption.
        /// </summary>
        private UploadFolderExistsOption UploadFolderExistsOption
        {
            // The index maps to the enum by integer value: index 0 becomes the member with value
            // 0, index 1 the member with value 1, and so on.
            get { return (UploadFolderExistsOption)this.rsUploadFolderExistsOption.SelectedIndex; }
            set { this.rsUploadFolderExistsOption.SelectedIndex = (int)value; }
        }
        #endregion
    }
}

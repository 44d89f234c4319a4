namespace Views
{
    using System;
    using System.CodeDom.Compiler;
    using System.Windows;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;

    /// <summary>
    /// Edits a command that downloads a remote folder.
    /// </summary>
    internal sealed partial class DownloadFolderCommandEditor : BlobCommandEditorBase
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadFolderCommandEditor"/> class.
        /// </summary>
        public DownloadFolderCommandEditor(Morph.CSContracts.Commands.AzureBlobStorageCommandDownloadFolder command)
            : base(command)
        {
            this.InitializeComponent();

            this.RemoteFolderEditor.HideListOption();

            this.RemoteFolderEditor.ShowAsyncInputPicker(Morph.Global.GetImageSource("folder_remote_16xLG.png"), "Select remote server folder path…", this.PickFolderAsync);
            // The placeholder is only a hint shown while the input is empty; it is not stored as a
            // value.
            this.RemoteFolderEditor.SetInputPlaceholder("*");

            // Passing null leaves out no value, so every option is listed in declaration order,
            // matching the index casts in GetExistsOption and SetExistsOption.
            this.ExistsOptionBox.SetEnumOptionsExcept<Morph.CSContracts.DownloadFolderExistsOption>(null);
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Gets the command.
        /// </summary>
        public new Morph.CSContracts.Commands.AzureBlobStorageCommandDownloadFolder GetCommand()
        {
            return (Morph.CSContracts.Commands.AzureBlobStorageCommandDownloadFolder)base.GetCommand();
        }

        /// <summary>
        /// Gets the properties of the command and pushes them to the controls that represent them.
        /// </summary>
        public override void ShowProperties()
        {
            // The stored paths are cloned, so editing the controls cannot change the command
            // before Apply; GetPropertyChanges relies on this to compare old with new.
            this.SetRemoteFolderPath(this.GetCommand().RemoteFolderPath.Clone());
            this.SetLocalFolderPath(this.GetCommand().LocalFolderPath.Clone());
            this.SetExistsOption(this.GetCommand().DownloadFolderExistsOption);
            // Called last, after all controls hold the command's values.
            this.OnFileBrowserChanged();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Collects all the properties that the user has changed and adds them to the change list.
        /// </summary>
        /// <param name="changes">
        /// The list that is filled with the changes that the user has made.
        /// </param>
        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            // Value equality is used; with the clone above, an unchanged path records no change.
            if (!this.GetRemoteFolderPath().Equals(this.GetCommand().RemoteFolderPath))
            {
                changes.AddItem(this.GetCommand(), "RemoteFolderPath", this.GetCommand().RemoteFolderPath, this.GetRemoteFolderPath());
            }

            if (!this.GetLocalFolderPath().Equals(this.GetCommand().LocalFolderPath))
            {
                changes.AddItem(this.GetCommand(), "LocalFolderPath", this.GetCommand().LocalFolderPath, this.GetLocalFolderPath());
            }

            // An entry is added only for values that differ, so an untouched editor yields an
            // empty list.
            if (this.GetExistsOption() != this.GetCommand().DownloadFolderExistsOption)
            {
                changes.AddItem(this.GetCommand(), "DownloadFolderExistsOption", this.GetCommand().DownloadFolderExistsOption, this.GetExistsOption());
            }
        }

        /// <summary>
        /// Applies the values of the controls to the command.
        /// </summary>
        public override void Apply()
        {
            // Writes the control values straight into the command, with no change list and no undo
            // entries.
            this.GetCommand().RemoteFolderPath = this.GetRemoteFolderPath();
            this.GetCommand().LocalFolderPath = this.GetLocalFolderPath();
            this.GetCommand().DownloadFolderExistsOption = this.GetExistsOption();
        }

        private Morph.CSContracts.TypifiedText GetRemoteFolderPath()
        {
            return this.RemoteFolderEditor.TypifiedText;
        }

        private void SetRemoteFolderPath(Morph.CSContracts.TypifiedText pValue)
        {
            this.RemoteFolderEditor.SetValueWithColumns(pValue, this.GetFirstInput());
        }
        
        private TypifiedPath GetLocalFolderPath()
        {
            return this.LocalFolderPicker.TypifiedPath;
        }

        private void SetLocalFolderPath(TypifiedPath pValue)
        {
            this.LocalFolderPicker.SetTypifiedPathWithColumnNames(pValue, this.GetFirstInput());
        }
        
        private Morph.CSContracts.DownloadFolderExistsOption GetExistsOption()
        {
            // The selected index is the enum value, so the option box must list the values in
            // declaration order with none missing. An index of -1 (nothing selected) is cast as it
            // is.
            return (Morph.CSContracts.DownloadFolderExistsOption)this.ExistsOptionBox.SelectedIndex;
        }

        private void SetExistsOption(Morph.CSContracts.DownloadFolderExistsOption pValue)
        {
            // Relies on the same index order as GetExistsOption.
            this.ExistsOptionBox.SelectedIndex = (int)pValue;
        }
        #endregion
    }
}

/*
 * Edits a folder-copy command through three inputs: a source path, a destination path and an
 * option for when the target folder exists. ShowProperties loads clones of the command's values
 * into the inputs. GetPropertyChanges reports each input that differs from the command, with its
 * old and new value. Apply writes all three inputs back onto the command.
 */
namespace Views
{
    /// <summary>
    /// Interaction logic for AzureBlobCopyFolderEditor.xaml
    /// </summary>
    internal sealed partial class AzureBlobCopyFolderEditor : BlobCommandEditorBase
    {
        /// <summary>
        /// Both path boxes get the same async folder picker, and their list option is hidden.
        /// </summary>
        public AzureBlobCopyFolderEditor(Morph.CSContracts.Commands.AzureBlobStorageCommandCopyFolder folder) : base(folder) 
        {
            InitializeComponent();
            this.folderPathBox.HideListOption();
            this.folderPathBox.ShowAsyncInputPicker (Morph.Global.GetImageSource (ResourceStrings.ResolveString (548614978)), ResourceStrings.ResolveString (548614936), PickFolderAsync);

            this.destinationBox.HideListOption();
            this.destinationBox.ShowAsyncInputPicker (Morph.Global.GetImageSource (ResourceStrings.ResolveString (548614978)), ResourceStrings.ResolveString (548614936), PickFolderAsync);

            this.existsOptionBox.SetEnumOptionsExcept<Morph.CSContracts.CopyFolderExistsOption> (null);
        }


        public Morph.CSContracts.Commands.AzureBlobStorageCommandCopyFolder GetTargetCommand () {
            return (Morph.CSContracts.Commands.AzureBlobStorageCommandCopyFolder) GetCommand();
        }


        public override void ShowProperties ()
        {
            // The boxes receive clones of the command's paths rather than the command's own
            // objects.
            this.FolderPath = GetTargetCommand().FolderPath.Clone ();
            this.DestinationPath = GetTargetCommand().DestinationPath.Clone ();
            this.CopyFolderExistsOption = GetTargetCommand().CopyFolderExistsOption;

            OnFileBrowserChanged();
        }


        public override void GetPropertyChanges(NamedItemCollection collector)
        {
            // Each field is compared separately, so the collector receives one entry per changed
            // field.
            if (!this.FolderPath.Equals(GetTargetCommand().FolderPath))
            {
                collector.AddItem(GetTargetCommand(), ResourceStrings.ResolveString(548607414), GetTargetCommand().FolderPath, this.FolderPath);
            }

            if (!this.DestinationPath.Equals(GetTargetCommand().DestinationPath))
            {
                collector.AddItem(GetTargetCommand(), ResourceStrings.ResolveString(548542971), GetTargetCommand().DestinationPath, this.DestinationPath);
            }

            if (this.CopyFolderExistsOption != GetTargetCommand().CopyFolderExistsOption)
            {
                collector.AddItem(GetTargetCommand(), ResourceStrings.ResolveString(548542949), GetTargetCommand().CopyFolderExistsOption, this.CopyFolderExistsOption);
            }
        }


        public override void Apply()
        {
            // Apply assigns the boxes' current TypifiedText objects directly, with no clone.
            GetTargetCommand().FolderPath = this.FolderPath;
            GetTargetCommand().DestinationPath = this.DestinationPath;
            GetTargetCommand().CopyFolderExistsOption = this.CopyFolderExistsOption;
        }


        private Morph.CSContracts.TypifiedText FolderPath
        {
            get { return this.folderPathBox.TypifiedText; }
            // The columns from GetFirstInput are passed along with the value.
            set { this.folderPathBox.SetValueWithColumns(value, GetFirstInput()); }
        }


        private Morph.CSContracts.TypifiedText DestinationPath
        {
            get { return this.destinationBox.TypifiedText; }
            set { this.destinationBox.SetValueWithColumns(value, GetFirstInput()); }
        }


        private Morph.CSContracts.CopyFolderExistsOption CopyFolderExistsOption
        {
            // The selected index is cast straight to the enum, so the order of the box's options
            // must match the enum's numeric values. For example, index 2 becomes the value 2, and
            // if nothing is selected, -1 is cast as it is.
            get { return (Morph.CSContracts.CopyFolderExistsOption)this.existsOptionBox.SelectedIndex; }
            set { this.existsOptionBox.SelectedIndex = (int)value; }
        }
    }
}

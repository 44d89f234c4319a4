/*
 * Edits three settings of an Azure Blob Storage copy-folder command: the source folder path, the
 * destination path and what to do when the folder exists. The constructor wires two
 * expression-capable text inputs and a combo box. LoadFromCommand fills the controls from the
 * command, CollectChanges reports which fields differ from it, and SaveToCommand writes the page
 * values back. The private properties are the only bridge between controls and command values, so
 * every load, compare and save goes through them.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Editors
{
    /// <summary>
    /// Interaction logic for CopyFolderOptionsPage.xaml
    /// </summary>
    internal sealed partial class CopyFolderOptionsPage : CommandEditorBase2
    {
        public CopyFolderOptionsPage(Morph.CSContracts.Commands.AzureBlobStorageCommandCopyFolder azureBlobStorageCommandCopyFolder)
            : base(azureBlobStorageCommandCopyFolder)
        {
            // Controls declared in the XAML exist only after InitializeComponent, so the setup
            // below must follow it.
            InitializeComponent();
            FolderPath_TextBoxWithMetadataFilters.LoadControl();
            FolderPath_TextBoxWithMetadataFilters.RegisterEvents_EvaluateExpressionAndAck_OnButtonClick(Morph.Global.GetImageSource(Morph.CSContracts.Global.Default.AccessDictionary_Image), Morph.CSContracts.Global.Default.AccessDictionary_Tooltip, GetSqlEvaluatedPath);

            destinationPathInput.LoadControl();
            // The destination input gets the same button image, tooltip and GetSqlEvaluatedPath
            // callback as the source input.
            destinationPathInput.RegisterEvents_EvaluateExpressionAndAck_OnButtonClick(Morph.Global.GetImageSource(Morph.CSContracts.Global.Default.AccessDictionary_Image), Morph.CSContracts.Global.Default.AccessDictionary_Tooltip, GetSqlEvaluatedPath);

            FolderExists_ComboBox.LoadComboBoxItems<CopyFolderExistsOption>();
        }


        public AzureBlobStorageCommandCopyFolder Command()
        {
            // Every read and write on this page goes through this cast, so the rule held by the
            // base class must be a copy-folder command.
            return (AzureBlobStorageCommandCopyFolder)this.CurrentBaseAssistedRule();
        }

        public override void LoadFromCommand()
        {
            // The controls get clones rather than the command's own path objects, so the two stay
            // apart until SaveToCommand assigns the page values back.
            this.FolderPath = this.Command().FolderPath.Clone();
            this.DestinationPath = this.Command().DestinationPath.Clone();
            this.CopyFolderExistsOption = this.Command().CopyFolderExistsOption;
            this.LoadCommonFromCommand();
        }


        public override void CollectChanges(ChangeTracker usageForDiagnostics)
        {
            // Each field is compared on its own and recorded with its old value, then its new one.
            // An unchanged field adds nothing, so a page with no edits leaves the tracker empty.
            if (!this.FolderPath.Equals(this.Command().FolderPath))
                usageForDiagnostics.AddChangedField(this.Command(), nameof(this.Command().FolderPath), this.Command().FolderPath, this.FolderPath);

            if (!this.DestinationPath.Equals(this.Command().DestinationPath))
                usageForDiagnostics.AddChangedField(this.Command(), nameof(this.Command().DestinationPath), this.Command().DestinationPath, this.DestinationPath);

            if (this.CopyFolderExistsOption != this.Command().CopyFolderExistsOption)
                usageForDiagnostics.AddChangedField(this.Command(), nameof(this.Command().CopyFolderExistsOption), this.Command().CopyFolderExistsOption, this.CopyFolderExistsOption);
        }

        public override void SaveToCommand()
        {
            this.Command().FolderPath = this.FolderPath;
            this.Command().DestinationPath = this.DestinationPath;
            this.Command().CopyFolderExistsOption = this.CopyFolderExistsOption;
        }


        public override bool Validate()
        {
            // Validation passes or fails on the source folder input alone, with the message naming
            // what was not sane.
            if (!this.FolderPath_TextBoxWithMetadataFilters.IsSane("Storage folder is not sane", null))
                return false;

            return true;
        }


        private TypifiedText FolderPath
        {
            get
            {
                return this.FolderPath_TextBoxWithMetadataFilters.TypifiedText;
            }
            set
            {
                // The value is set through SetText along with the page's current data type, rather
                // than by assigning TypifiedText directly.
                this.FolderPath_TextBoxWithMetadataFilters.SetText(value, this.CurrentDataType());
            }
        }

        private TypifiedText DestinationPath
        {
            get
            {
                return this.destinationPathInput.TypifiedText;
            }
            set
            {
                this.destinationPathInput.SetText(value, this.CurrentDataType());
            }
        }

        private CopyFolderExistsOption CopyFolderExistsOption
        {
            get
            {
                // The combo index is cast straight to the enum, so item n must stand for enum
                // value n. For example, index 2 maps to the member whose value is 2, and the
                // setter reverses this.
                return (CopyFolderExistsOption) FolderExists_ComboBox.SelectedIndex;
            }
            set
            {
                FolderExists_ComboBox.SelectedIndex = (int)value;
            }
        }
    }
}

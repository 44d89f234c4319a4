/*
 * A command editor for a OneDrive download-folder command with three settings: the remote folder
 * path, the local folder path, and what to do when the folder already exists. ShowProperties fills
 * the controls from the command. GetPropertyChanges records each setting whose control value
 * differs from the command, as old/new pairs. Apply writes all three values back to the command.
 * The constructor prepares the controls, so it must run before ShowProperties fills them.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Server.Sdk;
using System.Windows;
using static Morph.Global;

namespace ActionViews
{
    internal sealed partial class DownloadFolderEditor : CommandEditorBase
    {
        //-----------------------------------------------------------
        // CONSTRUCTOR
        //-----------------------------------------------------------
        public DownloadFolderEditor(OneDriveCommandDownloadFolder command) : base(command)
        {
            InitializeComponent();

            // prep types
            RemoteFolderBox.Init();
            // Configures the remote path box with the folder icon, title and a function that turns
            // a column name into display text.
            RemoteFolderBox.SetupTypifiedFolderPathControlComboBox(GetImageSource(ImageProvider.ON_DRIVE_FOLDER_ICON_16_PATH), ON_DRIVE_FOLDER_TITLE, s => GetColumnNameTextFromColumnNameIncludingEnclosingCharacters(s));
            RemoteFolderBox.SetTypifiedFolderPathControlButtonTooltip(ON_DRIVE_TOOLTIP);

            // Filling from the enum ties each combo index to the enum's numeric value, which the
            // getter and setter cast between.
            ExistsOptionBox.InitializeFromEnum<DownloadFolderExistsOption>(null);
        }

        //-----------------------------------------------------------
        // ACCESSORS
        //-----------------------------------------------------------
        public new OneDriveCommandDownloadFolder GetCommand()
        {
            // Narrows the base class's command, which is the instance passed to the constructor.
            return (OneDriveCommandDownloadFolder) base.GetCommand();
        }

        //-----------------------------------------------------------
        // OVERRIDES
        //-----------------------------------------------------------
        public override void ShowProperties()
        {
            // The controls receive Clone() results, and OnInitializeComplete is called only after
            // all three are filled.
            SetRemoteFolderPath(GetCommand().RemoteFolderPath.Clone());
            SetLocalFolderPath(GetCommand().LocalFolderPath.Clone());
            SetDownloadFolderExistsOption(GetCommand().DownloadFolderExistsOption);
            OnInitializeComplete();
        }

        public override void GetPropertyChanges(ChangeRecorder propertyList)
        {
            // Changes are detected with Equals, so an unchanged path adds no entry. Each entry
            // records the old command value before the new control value.
            if (!GetRemoteFolderPath().Equals(GetCommand().RemoteFolderPath))
            {
                propertyList.AddPropertyTupleWithSourceObject(GetCommand(), PROP_REMOTE_FOLDER_PATH, GetCommand().RemoteFolderPath, GetRemoteFolderPath());
            }
            if (!GetLocalFolderPath().Equals(GetCommand().LocalFolderPath))
            {
                propertyList.AddPropertyTupleWithSourceObject(GetCommand(), PROP_LOCAL_FOLDER_PATH, GetCommand().LocalFolderPath, GetLocalFolderPath());
            }
            if (GetDownloadFolderExistsOption() != GetCommand().DownloadFolderExistsOption)
            {
                propertyList.AddPropertyTupleWithSourceObject(GetCommand(), PROP_DOWNLOAD_FOLDER_EXISTS_OPTION, GetCommand().DownloadFolderExistsOption, GetDownloadFolderExistsOption());
            }
        }

        /// <summary>
        /// Writes every setting unconditionally, whether or not GetPropertyChanges reported it as
        /// changed.
        /// </summary>
        public override void Apply()
        {
            GetCommand().RemoteFolderPath = GetRemoteFolderPath();
            GetCommand().LocalFolderPath = GetLocalFolderPath();
            GetCommand().DownloadFolderExistsOption = GetDownloadFolderExistsOption();
        }

        //-----------------------------------------------------------
        // PRIVATE METHODS
        //-----------------------------------------------------------
        private string GetColumnNameTextFromColumnNameIncludingEnclosingCharacters(string s)
        {
            return GetColumnNameTextFromTypifiedTextOrColumnName(s, false, false);
        }

        private TypifiedText GetRemoteFolderPath()
        {
            return RemoteFolderBox.TypifiedText;
        }

        private void SetRemoteFolderPath(TypifiedText remoteFolderPath)
        {
            // The column names are passed along with the path so column references inside it can
            // be resolved by the box.
            RemoteFolderBox.SetTypifiedTextWithColumnNames(remoteFolderPath, GetColumnNames());
        }

        private TypifiedPath GetLocalFolderPath()
        {
            return LocalFolderBox.TypifiedPath;
        }

        private void SetLocalFolderPath(TypifiedPath localFolderPath)
        {
            LocalFolderBox.SetTypifiedPathWithColumnNames(localFolderPath, GetColumnNames());
        }

        private DownloadFolderExistsOption GetDownloadFolderExistsOption()
        {
            // Casts the index straight to the enum; with no selection, SelectedIndex is -1, which
            // matches no declared member.
            return (DownloadFolderExistsOption) ExistsOptionBox.SelectedIndex;
        }

        private void SetDownloadFolderExistsOption(DownloadFolderExistsOption downloadFolderExistsOption)
        {
            // Relies on the enum order matching the items added by InitializeFromEnum.
            ExistsOptionBox.SelectedIndex = (int) downloadFolderExistsOption;
        }
    }
}

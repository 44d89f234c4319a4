/*
 * A design-time editor for a SharePoint folder-upload command: it shows the command's local folder
 * path, remote folder path and folder-exists option in WPF controls, then reports and writes back
 * what the user changed. ShowProperties fills the controls from the command, GetPropertyChanges
 * compares the control values with the command's current values, and Apply copies the control
 * values onto the command. The remote path control gets an input picker whose callback,
 * ShowFileBrowserDialog, lets the user browse for a folder.
 */
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Commands;
using Views;

namespace Morph.Commands
{
    /// <summary>
    /// Interaction at design-time: Configuration window for a SharePointCommandUploadFolder
    /// </summary>
    partial class SharePointCommandUploadFolderControl : PropertyEditorBase2
    {
        #region Constructors and Destructors

        /// <summary>
        /// Render radiobuttons for the enum values of UploadFolderExistsOption
        /// </summary>
        public SharePointCommandUploadFolderControl(SharePointCommandUploadFolder command)
            : base(command)
        {
            InitializeComponent();

            this.ctlRemoteFolderPath.HideListOption();
            // The picker's button text is built from constants wrapped in brace keys, and
            // ShowFileBrowserDialog is registered as the callback that runs when the picker is
            // used.
            this.ctlRemoteFolderPath.ShowInputPicker(Global.GetImageSource(ResourceStrings.ResolveString(548614978)), $"{Constants.KEY_OPENBRACE} {Constants.LITERAL_SHAREPOINT} {Constants.KEY_DOT} {Constants.KEY_SEARCHPATH} {Constants.KEY_CLOSEBRACE}", ShowFileBrowserDialog);
            this.ctlRemoteFolderPath.SetInputPlaceholder(ResourceStrings.ResolveString(548544428));

            // Passing null excludes no enum values, so every UploadFolderExistsOption gets a radio
            // button; the UploadFolderExistsOption property relies on each button's index matching
            // the enum's integer value.
            rsUploadFolderExistsOption.SetEnumOptionsExcept<UploadFolderExistsOption>(null);
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// The command which is to be edited by this control
        /// Provide a stronger type than the Command property in CommandControlBase
        /// </summary>
        public SharePointCommandUploadFolder CastedCommand
        {
            get
            {
                return (SharePointCommandUploadFolder)this.GetCommand();
            }
        }

        #endregion Properties

        #region Methods

        public override void ShowProperties()
        {
            this.LocalFolderPath = this.CastedCommand.LocalFolderPath.Clone();
            this.RemoteFolderPath = this.CastedCommand.RemoteFolderPath.Clone();
            this.UploadFolderExistsOption = this.CastedCommand.UploadFolderExistsOption;

            // Called only after all three controls hold the command's values.
            this.OnContentReady();
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // Each differing property adds one entry with its XML attribute name, the command's
            // old value and the control's new value; if nothing was edited the collection gets no
            // entries.
            if (!this.LocalFolderPath.Equals(this.CastedCommand.LocalFolderPath))
            {
                propertyChanges.AddItem(this.CastedCommand, Constants.XML_ATTRIBUTE_LOCALFOLDERPATH, this.CastedCommand.LocalFolderPath, this.LocalFolderPath);
            }
            if (!this.RemoteFolderPath.Equals(this.CastedCommand.RemoteFolderPath))
            {
                propertyChanges.AddItem(this.CastedCommand, Constants.XML_ATTRIBUTE_REMOTEFOLDERPATH, this.CastedCommand.RemoteFolderPath, this.RemoteFolderPath);
            }
            if (this.UploadFolderExistsOption != this.CastedCommand.UploadFolderExistsOption)
            {
                propertyChanges.AddItem(this.CastedCommand, Constants.XML_ATTRIBUTE_UPLOADFOLDEREXISTSOPTION, this.CastedCommand.UploadFolderExistsOption, this.UploadFolderExistsOption);
            }
        }

        public override void Apply()
        {
            // All three values are written whether or not they changed, so calling Apply without
            // edits leaves the command's values equal to what ShowProperties loaded.
            this.CastedCommand.LocalFolderPath = this.LocalFolderPath;
            this.CastedCommand.RemoteFolderPath = this.RemoteFolderPath;
            this.CastedCommand.UploadFolderExistsOption = this.UploadFolderExistsOption;
        }

        /// <summary>
        /// Let the user browse for a folder, starting at the supplied path
        /// </summary>
        private string ShowFileBrowserDialog(string path)
        {
            // The starting path comes from the picker, and the returned string is handed back to
            // it; the two flags are passed to ShowFileBrowser as false.
            return this.ShowFileBrowser(path, false, false);
        }

        #endregion Methods

        #region Private properties

        private TypifiedPath LocalFolderPath
        {
            get { return this.ctlLocalFolderPath.TypifiedPath; }
            set
            {
                // The first input is passed along with the path so the control can offer that
                // input's column names.
                this.ctlLocalFolderPath.SetTypifiedPathWithColumnNames(value, this.GetFirstInput());
            }
        }

        private TypifiedText RemoteFolderPath
        {
            get { return this.ctlRemoteFolderPath.TypifiedText; }
            set { this.ctlRemoteFolderPath.SetValueWithColumns(value, this.GetFirstInput()); }
        }

        private UploadFolderExistsOption UploadFolderExistsOption
        {
            // The selected radio button's index is cast straight to the enum, so button order must
            // follow the enum's values.
            get { return (UploadFolderExistsOption)rsUploadFolderExistsOption.SelectedIndex; }
            set { rsUploadFolderExistsOption.SelectedIndex = (int)value; }
        }

        #endregion Private properties
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using Morph;
using Morph.Actions;
using Morph.Commands;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// The AmazonDeleteFolderEditor edits the properties of the AmazonDeleteFolder command.
    /// </summary>
    sealed internal partial class AmazonDeleteFolderEditor : AmazonCommandControlBase, IComponentConnector
    {
        /// <summary>
        /// Constructs a new instance of the class.
        /// </summary>
        public AmazonDeleteFolderEditor()
        {
            this.InitializeComponent();
            this.PathPicker.HideListOption();
            // The browse callback opens the S3 file browser for the typed path; the false argument
            // is passed through unchanged.
            this.PathPicker.ShowInputPicker(Global.GetImageSource("Images/Folder_16x.png"), "A remote folder.", (path) => this.S3Control.ShowFileBrowserDialog(path, false));
            this.PathPicker.HideListOption();
            this.FolderNotFoundSelector.SetEnumOptionsExcept<FolderNotFoundOption>(null);
        }

        /// <summary>
        /// Gets the command to edit.
        /// </summary>
        public new AmazonCommandDeleteFolder GetCommand()
        {
            return (AmazonCommandDeleteFolder)base.GetCommand();
        }

        /// <summary>
        /// Initializes the dialog.
        /// </summary>
        public override void Initialize(AmazonCommandBase originalCommand, Project containingProject, Morph.Actions.ActionContainer containingAction)
        {
            // The base is initialized first so that GetCommand and GetFirstInput work before the
            // S3 control reads the same command.
            base.Initialize(originalCommand, containingProject, containingAction);
            // The command must be an AmazonS3CommandBase, or this cast throws.
            S3Control.Initialize((AmazonS3CommandBase)originalCommand, containingProject, containingAction);
        }

        /// <summary>
        /// Shows the properties of the command.
        /// </summary>
        public override void ShowProperties()
        {
            S3Control.ShowProperties();
            // A clone is shown so that edits in the picker do not change the command until Apply.
            this.SetRemoteFolderPath(this.GetCommand().RemoteFolderPath.Clone());
            this.SetFolderNotFoundOption(this.GetCommand().FolderNotFoundOption);
            // Runs last so that the path picker mode reflects the connection state loaded by the
            // S3 control.
            this.OnChanged();
        }

        /// <summary>
        /// Gets changes made to properties by the user.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            // The S3 control adds its own changes first, and this editor adds only the path and
            // the option.
            S3Control.GetPropertyChanges(changes);
            // Value equality on the path text, not reference equality, since the shown value is a
            // clone.
            if (!GetRemoteFolderPath().Equals(this.GetCommand().RemoteFolderPath))
                changes.AddItem(this.GetCommand(), "RemoteFolderPath", this.GetCommand().RemoteFolderPath, GetRemoteFolderPath());
            if (this.GetFolderNotFoundOption() != this.GetCommand().FolderNotFoundOption)
                changes.AddItem(this.GetCommand(), "FolderNotFoundOption", this.GetCommand().FolderNotFoundOption, this.GetFolderNotFoundOption());
        }

        /// <summary>
        /// Applies the changes specified by the user.
        /// </summary>
        public override void Apply()
        {
            // The S3 settings are applied together with the folder settings, so one Apply writes
            // the whole command.
            S3Control.Apply();
            this.GetCommand().RemoteFolderPath = GetRemoteFolderPath();
            this.GetCommand().FolderNotFoundOption = this.GetFolderNotFoundOption();
        }
        
        /// <summary>
        /// Dispose of this object
        /// </summary>
        public override void Dispose()
        {
            S3Control.Dispose();
        }

        /// <summary>
        /// Handles the property changed event of the authorization command
        /// </summary>
        void OnauthorizationChanged(object sender, System.EventArgs e)
        {
            this.OnChanged();
        }

        /// <summary>
        /// Updates the path picker for the connection state
        /// </summary>
        private void OnChanged()
        {
            // The path picker's input mode follows whether the S3 control can connect.
            this.PathPicker.SetInputDateMode(S3Control.CanConnect);
        }

        /// <summary>
        /// Remote folder path
        /// </summary>
        Morph.CSContracts.TypifiedText GetRemoteFolderPath()
        {
            return this.PathPicker.TypifiedText;
        }

        /// <summary>
        /// Remote folder path
        /// </summary>
        void SetRemoteFolderPath(Morph.CSContracts.TypifiedText value)
        {
            this.PathPicker.SetValueWithColumns(value, this.GetDatasetInput());
        }

        /// <summary>
        /// FolderNotFoundOption
        /// </summary>
        Morph.CSContracts.FolderNotFoundOption GetFolderNotFoundOption()
        {
            // The selected index is cast straight to the enum, so the radio options must stay in
            // enum order with no gaps.
            return (FolderNotFoundOption)this.FolderNotFoundSelector.SelectedIndex;
        }

        /// <summary>
        /// FolderNotFoundOption
        /// </summary>
        void SetFolderNotFoundOption(Morph.CSContracts.FolderNotFoundOption value)
        {
            // Relies on the same order between the enum values and the radio buttons as the
            // getter.
            this.FolderNotFoundSelector.SelectedIndex = (int)value;
        }
    }
}

using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;



namespace Editors
{

    /// <summary>
    /// Settings of the command that uploads files to a remote folder
    /// </summary>
    internal sealed partial class OneDriveUploadFilesEditor : CommandEditorBase2
    {
        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="command"></param>
        public OneDriveUploadFilesEditor(OneDriveCommandUploadFiles command) : base(command)
        {
            this.InitializeComponent();

            this.RemoteFolderBox.InitializeEditor();
            // The resolver delegate lets the folder box show the resolved form of whatever raw
            // text the user enters.
            this.RemoteFolderBox.DefineLocations(AppHost.Localize(StringTable.Get(1647308473)), StringTable.Get(1647253236), new Func<string, string>(this.Do_GetRemoteFolderPath));
        }

        /// <summary>
        /// Return the command
        /// </summary>
        /// <returns></returns>
        public OneDriveCommandUploadFiles GetCommand()
        {
            // Cast through object because the base command type is not statically convertible; any
            // other command type throws here.
            return (OneDriveCommandUploadFiles)(object)this.GetBaseCommand();
        }

        /// <summary>
        /// Display command to display of settings
        /// </summary>
        public override void LoadFromAction()
        {
            // The status message is shown only when the first input is not calculated, since
            // columns may not be resolvable then.
            WpfUtil.SetVisibility(!((ActionBase)this.Action).IsFirstInputCalculated, this.StatusBlock);

            // The stored column name is passed as well as the found column, so the selection is
            // kept even when the column is not in the input.
            this.FileColumnSelector.SetSelectedColumn(ColumnValues.FindColumn(((ActionBase)this.Action).FirstInput, this.GetCommand().FileListColumnName), this.GetCommand().FileListColumnName, false);
            // A clone is loaded so edits in the box do not change the command until ApplyToAction.
            this.Do_SetRemoteFolderPath(this.GetCommand().RemoteFolderPath.Clone());
            this.RefreshFolderOptions();
        }

        /// <summary>
        /// Record anything on this page that is different to the command
        /// </summary>
        public override void AddChanges(ChangeRecorder diffContext)
        {
            // Each difference is recorded with old and new values; unchanged fields add nothing.
            if (this.Get_FileListColumnName() != this.GetCommand().FileListColumnName)
                diffContext.AddChange(this.GetCommand(), StringTable.Get(1647256300), this.GetCommand().FileListColumnName, this.Get_FileListColumnName());
            // Equals is used because TypifiedText is a reference type and the box returns a
            // separate instance.
            if (!this.Do_GetRemoteFolderPath().Equals(this.GetCommand().RemoteFolderPath))
                diffContext.AddChange(this.GetCommand(), StringTable.Get(1647253287), this.GetCommand().RemoteFolderPath, this.Do_GetRemoteFolderPath());
        }

        /// <summary>
        /// Save command to update any variables/objects we have based on our settings
        /// </summary>
        public override void ApplyToAction()
        {
            this.GetCommand().FileListColumnName = this.Get_FileListColumnName();
            this.GetCommand().RemoteFolderPath = this.Do_GetRemoteFolderPath();
        }

        /// <summary>
        /// Show any errors that are appropriate
        /// </summary>
        public override bool Validate()
        {
            // Only the file column is required; an empty remote folder passes validation.
            if (!this.FileColumnSelector.ValidateRequired(StringTable.Get(1647261953), null))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Refresh the options offered by the remote folder field
        /// </summary>
        public override void RefreshFolderOptions()
        {
            this.RemoteFolderBox.SetOptions(this.GetFolderOptions());
        }

        /// <summary>
        /// Resolves a text used by the remote folder field
        /// </summary>
        private string Do_GetRemoteFolderPath(string rawRemoteFolderPath)
        {
            return this.ResolveText(rawRemoteFolderPath, false, false);
        }

        /// <summary>
        /// The name of the column selected as the file list
        /// </summary>
        private string Get_FileListColumnName()
        {
            return this.FileColumnSelector.SelectedValue;
        }

        /// <summary>
        /// Converts this page's field for remote folder path into a TypifiedText suitable for placing into the command
        /// </summary>
        private TypifiedText Do_GetRemoteFolderPath()
        {
            return this.RemoteFolderBox.TypifiedText;
        }

        /// <summary>
        /// Places the TypifiedText for the remote folder path into this page's field for remote folder path  
        /// </summary>
        private void Do_SetRemoteFolderPath(TypifiedText remoteFolderPath)
        {
            this.RemoteFolderBox.SetTypifiedText(remoteFolderPath, this.GetModule());
        }
    }

}

/*
 * Edits the folder path of a delete-all file command through a path control. LoadValues puts a
 * clone of the command's path into the control. SynchroniseModelFromControl records any difference
 * in a change log, and SaveValues writes the control's path back to the command.
 */
namespace Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    
    
    internal sealed partial class DeleteAllFilesPage : CommandEditorBase
    {
        
        public DeleteAllFilesPage()
        {
            this.InitializeComponent();
        }
        
        public Morph.CSContracts.Commands.FileCommandDeleteAll GetCommand()
        {
            return ((Morph.CSContracts.Commands.FileCommandDeleteAll)(this.GetFileCommand()));
        }
        
        public override void LoadValues()
        {
            // Cloning means the control edits a copy, so the command's own path stays unchanged
            // until SaveValues assigns the control's value.
            this.InternalFolderPath = this.GetCommand().FolderPath.Clone();
        }
        
        public override void SynchroniseModelFromControl(ChangeLog mc)
        {
            // A change is logged only when the paths differ, with the old and new values under the
            // "Folder Path" label.
            if ((this.InternalFolderPath.Equals(this.GetCommand().FolderPath) == false))
            {
                mc.ChangeFileCommandFolderPath(this.GetCommand(), "Folder Path", this.GetCommand().FolderPath, this.InternalFolderPath);
            }
        }
        
        public override void SaveValues()
        {
            this.GetCommand().FolderPath = this.InternalFolderPath;
        }
        
        public override bool ValidateInput()
        {
            // Passes the resource message asking for a folder path, and fails the page when the
            // control rejects its path.
            if ((this.FolderPathControl.Validate(Properties.Resources.IDS_PLEASE_SPECIFY_A_FOLDER_PATH) == false))
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// There is no backing field; the control itself holds the edited path between load and
        /// save.
        /// </summary>
        private Morph.CSContracts.TypifiedPath InternalFolderPath
        {
            get
            {
                return this.FolderPathControl.TypifiedPath;
            }
            set
            {
                this.FolderPathControl.TypifiedPath = value;
            }
        }
    }
}

/*
 * Edits a SharePoint delete-folder command's remote folder path and the action to take when the
 * folder is not found. ShowProperties copies the command's values into the path picker and option
 * box. GetPropertyChanges compares the controls with the command and records each difference as an
 * old and new value. Apply writes both values back to the command. The option box is read and
 * written by index, so its item order must match the FolderNotFoundOption values.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using System;

namespace Views
{
    /// <summary>
    /// Control for the DeleteFolder SharePoint command
    /// </summary>
    internal sealed partial class SharePointDeleteFolderEditor
    {
        public SharePointDeleteFolderEditor(SharePointCommandDeleteFolder command) : base(command)
        {
            InitializeComponent();
            PathPicker.HideListOption();
            PathPicker.ShowInputPicker(Global.GetImageSource(ResourceStrings.ResolveString(548614978)), Morph.GUI.strRemoteFolderPathBrowseButtonToolTip, BrowseFolder);
            FolderNotFoundOptionBox.SetEnumOptionsExcept<FolderNotFoundOption>(null);
        }

        public new SharePointCommandDeleteFolder GetCommand()
        {
            return (SharePointCommandDeleteFolder)base.GetCommand();
        }

        public override void ShowProperties()
        {
            // The picker gets a clone, so edits in the control stay apart from the command's own
            // path until Apply.
            SetFolderPath(GetCommand().RemoteFolderPath.Clone());
            SetFolderNotFoundOption(GetCommand().FolderNotFoundOption);
            OnContentReady();
        }

        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            // Each change is recorded with the command, a label, the old value and the new value.
            if (!GetFolderPath().Equals(GetCommand().RemoteFolderPath))
                changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548542528), GetCommand().RemoteFolderPath, GetFolderPath());
            if (GetFolderNotFoundOption() != GetCommand().FolderNotFoundOption)
                changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548542569), GetCommand().FolderNotFoundOption, GetFolderNotFoundOption());
        }

        public override void Apply()
        {
            GetCommand().RemoteFolderPath = GetFolderPath();
            GetCommand().FolderNotFoundOption = GetFolderNotFoundOption();
        }

        public override void OnContentReady()
        {
            // The picker's input mode follows whether a browser is available.
            PathPicker.SetInputDateMode(HasBrowser());
        }

        private string BrowseFolder(string text)
        {
            // This is the picker's browse callback: it takes the current text and returns whatever
            // ShowFileBrowser returns.
            return ShowFileBrowser(text, false, false);
        }

        private TypifiedText GetFolderPath()
        {
            return PathPicker.TypifiedText;
        }

        private void SetFolderPath(TypifiedText path)
        {
            PathPicker.SetValueWithColumns(path, GetFirstInput());
        }

        private FolderNotFoundOption GetFolderNotFoundOption()
        {
            // The selected index is cast straight to the enum, so index 0 means the first enum
            // value.
            return (FolderNotFoundOption)FolderNotFoundOptionBox.SelectedIndex;
        }

        private void SetFolderNotFoundOption(FolderNotFoundOption option)
        {
            FolderNotFoundOptionBox.SelectedIndex = (int)option;
        }
    }
}

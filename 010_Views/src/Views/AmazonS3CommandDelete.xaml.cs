/*
 * Edits an Amazon S3 delete-file command: the remote file path and the option for when that file
 * is not found. Initialize hands the command to the base page and to the shared CommandControl.
 * After that, ShowProperties loads the command's values into the editors, GetPropertyChanges
 * reports differences to a ChangeCollector, and Apply writes the editor values back. Each of these
 * steps calls CommandControl first, so its standard settings are handled before this page's own
 * fields. The browse item on the path editor is enabled only while CommandControl reports that it
 * can connect.
 */
using System;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
    internal sealed partial class AmazonS3DeleteFilePage
    {
        public AmazonS3DeleteFilePage()
        {
            InitializeComponent();

            //Register events
            PathEditor.InitializeAutoComplete();
            PathEditor
                .AddAutoCompleteMenuItem(Global.GetImageSource("IconAdd_16x16.png"), "FileBrowserMenuItem", path => CommandControl.ShowFileBrowserDialog(path, true));           
            PathEditor.SetPlaceholder("RemoteFilePathPlaceholder");
            FileNotFoundSelector.LoadEnumValues<FileNotFoundOption>(null);
        }

        #region Get & Set Values

        private TypifiedText GetRemoteFilePath()
        {
            return PathEditor.TypifiedText;
        }

        private void SetRemoteFilePath(TypifiedText textObject)
        {
            PathEditor.UpdateValue(textObject, GetContainerForm());
        }

        private FileNotFoundOption GetFileNotFoundOption()
        {
            // The enum value comes from the selector's position, so the items loaded in the
            // constructor must keep the enum's numeric order; index 1 becomes the member whose
            // value is 1.
            return (FileNotFoundOption) FileNotFoundSelector.SelectedIndex;
        }

        private void SetFileNotFoundOption(FileNotFoundOption value)
        {
           FileNotFoundSelector.SelectedIndex = (int) value;
        }
        #endregion

        #region Overridden methods

        public AmazonCommandDeleteFile GetCommand()
        {
            // The cast throws InvalidCastException if the page was given a command of another
            // type.
            return (AmazonCommandDeleteFile) Command;
        }

        public override void Initialize(AmazonCommandBase command, Project project, Morph.Actions.ActionContainer actionContainer)
        {
            base.Initialize(command, project, actionContainer);
            // The cast throws if the command does not derive from AmazonS3CommandBase.
            CommandControl.Initialize((AmazonS3CommandBase) command, project, actionContainer);
        }

        public override void ShowProperties()
        {
            CommandControl.ShowProperties();

            // The editor gets the copy returned by Clone rather than the command's own
            // RemoteFilePath instance.
            SetRemoteFilePath(GetCommand().RemoteFilePath.Clone());
            SetFileNotFoundOption(GetCommand().FileNotFoundOption);
            
            // Run after loading so the browse state matches the connection state of the freshly
            // shown settings.
            CheckButtonsAccessibility();
        }

        public override void GetPropertyChanges(ChangeCollector tracker)
        {
            //the Amazon command control has standard settings
            CommandControl.GetPropertyChanges(tracker);

            // The old value is passed to the tracker before the new one; a change is recorded only
            // when Equals reports a difference.
            if (!GetRemoteFilePath().Equals(GetCommand().RemoteFilePath))
            {
                tracker.Add(GetCommand(), nameof(AmazonCommandDeleteFile.RemoteFilePath), GetCommand().RemoteFilePath, GetRemoteFilePath());
            }
            if (GetFileNotFoundOption() != GetCommand().FileNotFoundOption)
            {
                tracker.Add(GetCommand(), nameof(AmazonCommandDeleteFile.FileNotFoundOption), GetCommand().FileNotFoundOption, GetFileNotFoundOption());
            }
        }

        public override void Apply()
        {
            CommandControl.Apply();

            // Values are written without validation; the path is the editor's current
            // TypifiedText.
            GetCommand().RemoteFilePath = GetRemoteFilePath();
            GetCommand().FileNotFoundOption = GetFileNotFoundOption();
        }
        #endregion

        public override void Dispose()
        {
            CommandControl.Dispose();
        }

        #region Control events
        private void OnChangeEventHandler(object sender, EventArgs e)
        {
            CheckButtonsAccessibility();
        }

        private void CheckButtonsAccessibility()
        {
            PathEditor.SetBrowseEnabled(CommandControl.CanConnect);
        }
        #endregion
    }
}

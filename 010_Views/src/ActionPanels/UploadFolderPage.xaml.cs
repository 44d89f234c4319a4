/*
 * Edits an upload-folder command: local folder, remote folder, recursion and an optional file
 * filter. Settings shared with the other S3 commands live in model. Each of the initialize, show,
 * record, save and validate steps calls model before handling this page's own controls, and
 * Dispose only disposes model. OperationComplete runs after loading and after every edit. It keeps
 * the remote path input's connection and the filter controls' enabled state in step, and tells
 * Owner that the command is modified.
 */
using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;

namespace ActionPanels
{
    internal sealed partial class UploadFolderPage : CommandEditorBase
    {
        public UploadFolderPage()
        {
            InitializeComponent();

            remotePathInput.Initialize();
            // Resolving the entered remote path is delegated to model.ResolveRemotePath.
            remotePathInput.Setup(ApplicationContext.Localize(ResourceStrings.GetString(-1450315089)), ResourceStrings.GetString(-1450354613), path => model.ResolveRemotePath(path, false));
        }

        public AmazonCommandUploadFolder GetCommand()
        {
            // Throws InvalidCastException if the base class holds any other command type.
            return (AmazonCommandUploadFolder)EditedCommand;
        }

        public override void InitializeFromCommand(AmazonCommandBase command, Project parentProject, CommandContext context)
        {
            base.InitializeFromCommand(command, parentProject, context);
            // model works on the S3 base type, so a command that is not an AmazonS3CommandBase
            // fails at this cast.
            model.InitializeFromCommand((AmazonS3CommandBase)command, parentProject, context);
        }

        public override void ShowCommandValues()
        {
            model.ShowCommandValues();
            // The controls receive Clone() copies of the stored paths. SaveToCommand writes the
            // control values back into the command.
            SetLocalFolderPath(GetCommand().LocalFolderPath.Clone());
            SetRemoteFolderPath(GetCommand().RemoteFolderPath.Clone());
            SetRecursive(GetCommand().UploadSubfoldersRecursively);
            SetUseFilter(GetCommand().UseFileFilter);

            // With the filter off, the stored condition is not shown and the box is blanked
            // instead.
            if (GetUseFilter())
                SetFilter(GetCommand().FileFilterCondition);
            else
                SetFilter(string.Empty);

            // Sets the connection and the enabled state of the filter controls for the loaded
            // values. It also reports the command as modified to Owner.
            OperationComplete();
        }

        public override void RecordChanges(ChangeRecorder logEntry)
        {
            model.RecordChanges(logEntry);

            // Each Write passes the stored value first and then the edited one, and only runs when
            // the two differ.
            if (!GetLocalFolderPath().Equals(GetCommand().LocalFolderPath))
                logEntry.Write(GetCommand(), ResourceStrings.GetString(-1450353672), GetCommand().LocalFolderPath, GetLocalFolderPath());

            if (!GetRemoteFolderPath().Equals(GetCommand().RemoteFolderPath))
                logEntry.Write(GetCommand(), ResourceStrings.GetString(-1450354578), GetCommand().RemoteFolderPath, GetRemoteFolderPath());

            if (GetRecursive() != GetCommand().UploadSubfoldersRecursively)
                logEntry.Write(GetCommand(), ResourceStrings.GetString(-1450354250), GetCommand().UploadSubfoldersRecursively, GetRecursive());
            if (GetUseFilter() != GetCommand().UseFileFilter)
                logEntry.Write(GetCommand(), ResourceStrings.GetString(-1450354220), GetCommand().UseFileFilter, GetUseFilter());
            // The filter text is compared only while filtering is on. This matches SaveToCommand,
            // which stores an empty condition otherwise.
            if (GetUseFilter() && GetFilter() != GetCommand().FileFilterCondition)
                logEntry.Write(GetCommand(), ResourceStrings.GetString(-1450354240), GetCommand().FileFilterCondition, GetFilter());
        }

        public override void SaveToCommand()
        {
            model.SaveToCommand();
            GetCommand().LocalFolderPath = GetLocalFolderPath();
            GetCommand().RemoteFolderPath = GetRemoteFolderPath();
            GetCommand().UploadSubfoldersRecursively = GetRecursive();
            GetCommand().UseFileFilter = GetUseFilter();
            if (GetUseFilter())
            {
                GetCommand().FileFilterCondition = GetFilter();
                return;
            }
            GetCommand().FileFilterCondition = string.Empty;
        }

        public override bool Validate()
        {
            // Checks stop at the first failure, starting with model, so the controls after a
            // failing one are not validated.
            if (!model.Validate())
                return false;
            if (!folderPathPicker.Validate(ResourceStrings.GetString(-1450353694), null))
                return false;
            if (!remotePathInput.Validate(ResourceStrings.GetString(-1450354535), null))
                return false;
            // The filter box is validated only when the filter checkbox is checked.
            if (GetUseFilter() && !InputValidator.ValidateTextBox(filterTextBox, ResourceStrings.GetString(-1450354202), false, null))
                return false;
            return true;
        }

        public override void Dispose()
        {
            model.Dispose();
        }

        private void Any_Changed(object sender, EventArgs e)
        {
            OperationComplete();
        }

        private void Any_Checked(object sender, RoutedEventArgs e)
        {
            OperationComplete();
        }

        private void OperationComplete()
        {
            remotePathInput.SetConnection(model.GetConnection());
            // The filter text box and the browse button are enabled only while the filter checkbox
            // is checked.
            WpfUtil.EnableControls(GetUseFilter(), new UIElement[] { filterTextBox, browseButton });
            Owner.TellThatEditedCommandIsModified();
        }

        private TypifiedPath GetLocalFolderPath()
        {
            return folderPathPicker.TypifiedPath;
        }

        private void SetLocalFolderPath(TypifiedPath value)
        {
            folderPathPicker.TypifiedPath = value;
        }

        private TypifiedText GetRemoteFolderPath()
        {
            return remotePathInput.TypifiedText;
        }

        private void SetRemoteFolderPath(TypifiedText value)
        {
            remotePathInput.TypifiedText = value;
        }

        private bool GetRecursive()
        {
            // IsChecked.Value throws InvalidOperationException if the checkbox is in its
            // indeterminate null state, and GetUseFilter works the same way.
            return recursiveCheckBox.IsChecked.Value;
        }

        private void SetRecursive(bool value)
        {
            recursiveCheckBox.IsChecked = value;
        }

        private bool GetUseFilter()
        {
            return filterCheckBox.IsChecked.Value;
        }

        private void SetUseFilter(bool value)
        {
            filterCheckBox.IsChecked = value;
        }

        private string GetFilter()
        {
            return filterTextBox.Text;
        }

        private void SetFilter(string value)
        {
            filterTextBox.Text = value;
        }
    }
}

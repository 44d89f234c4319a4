/*
 * Edits an AmazonCommandUploadFolder through a set of controls: a local folder picker, a remote
 * folder input, a recursive-subfolders checkbox, an optional file filter and a shared options
 * panel. The host calls InitializeFromCommand first and then LoadFromCommand to fill the controls
 * from the command. CollectChanges then records each value that differs in a ChangeLog, IsValid
 * checks the controls, and SaveToCommand writes the values back. Each of these steps handles the
 * options panel before this page's own fields. UpdateControls keeps the remote input's connection
 * context and the enabled state of the filter controls in line with the panel and the filter
 * checkbox.
 */
using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;

namespace Editors
{
    /// <summary>
    /// Provides the page to upload a local folder to an Amazon S3 repository.
    /// </summary>
    internal sealed partial class AmazonUploadFolderPage : ControlPageBase
    {
        public AmazonUploadFolderPage()
            : base()
        {
            InitializeComponent();

            // Reset runs before Configure so the remote input starts clear, and ReplaceParameters
            // is passed as the callback that resolves parameters in the remote path through the
            // options panel.
            remoteFolderInput.Reset();
            remoteFolderInput.Configure(CommandContext.GetResource(ResourceLookup.GetString(167716491)), ResourceLookup.GetString(167748395), ReplaceParameters);
            remoteFolderInput.SetCaption(ResourceLookup.GetString(167748368));
        }

        /// <summary>
        /// Throws InvalidCastException if the base command is not an AmazonCommandUploadFolder.
        /// </summary>
        public AmazonCommandUploadFolder GetCommand()
            => (AmazonCommandUploadFolder)GetBaseCommand();

        public override void InitializeFromCommand(AmazonCommandBase command, Project project, ActionEditorControl editor)
        {
            base.InitializeFromCommand(command, project, editor);

            // The options panel takes the command as AmazonS3CommandBase, and this cast throws for
            // any other command type.
            optionsPanel.Initialize((AmazonS3CommandBase)command, project, editor);
        }


        #region BaseCommand Overrides

        public override void LoadFromCommand()
        {
            optionsPanel.LoadFromCommand();

            SetLocalFolderPath(GetCommand().LocalFolderPath.Clone());
            SetRemoteFolderPath(GetCommand().RemoteFolderPath.Clone());
            SetUploadSubfolders(GetCommand().UploadSubfoldersRecursively);
            SetUseFileFilter(GetCommand().UseFileFilter);
            // Reads the checkbox that was just set, so a stored condition is shown only when the
            // command has filtering turned on.
            if (IsUseFileFilterChecked())
            { SetFileFilterCondition(GetCommand().FileFilterCondition); }
            else
            {
                SetFileFilterCondition(string.Empty);
            }

            // Runs last, after the panel has loaded, so the remote input gets the panel's current
            // connection context.
            UpdateControls();
        }

        public override void CollectChanges(ChangeLog changes)
        {
            optionsPanel.CollectChanges(changes);

            if (!GetLocalFolderPath().Equals(GetCommand().LocalFolderPath))
            {
                changes.Add(GetCommand(), ResourceLookup.GetString(167748506), GetCommand().LocalFolderPath, GetLocalFolderPath());
            }
            if (!GetRemoteFolderPath().Equals(GetCommand().RemoteFolderPath))
            {
                changes.Add(GetCommand(), ResourceLookup.GetString(167748358), GetCommand().RemoteFolderPath, GetRemoteFolderPath());
            }
            if (IsUploadSubfoldersChecked() != GetCommand().UploadSubfoldersRecursively)
            {
                changes.Add(GetCommand(), ResourceLookup.GetString(167747662), GetCommand().UploadSubfoldersRecursively, IsUploadSubfoldersChecked());
            }
            if (IsUseFileFilterChecked() != GetCommand().UseFileFilter)
            {
                changes.Add(GetCommand(), ResourceLookup.GetString(167748012), GetCommand().UseFileFilter, IsUseFileFilterChecked());
            }
            // The condition is compared only while filtering is on, matching SaveToCommand, which
            // stores an empty condition otherwise. For example, unchecking the filter on a command
            // that has a condition logs only the UseFileFilter change.
            if (IsUseFileFilterChecked() && GetFileFilterCondition() != GetCommand().FileFilterCondition)
            {
                changes.Add(GetCommand(), ResourceLookup.GetString(167747984), GetCommand().FileFilterCondition, GetFileFilterCondition());
            }
        }

        public override void SaveToCommand()
        {
            optionsPanel.SaveToCommand();

            GetCommand().LocalFolderPath = GetLocalFolderPath();
            GetCommand().RemoteFolderPath = GetRemoteFolderPath();
            GetCommand().UploadSubfoldersRecursively = IsUploadSubfoldersChecked();
            GetCommand().UseFileFilter = IsUseFileFilterChecked();
            if (IsUseFileFilterChecked())
            { GetCommand().FileFilterCondition = GetFileFilterCondition(); }
            else
            {
                GetCommand().FileFilterCondition = string.Empty;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Stops at the first failing check, in this order: the options panel, the local folder,
        /// the remote folder, then the filter text, which is checked only when filtering is on.
        /// </summary>
        public override bool IsValid()
        {
            if (!optionsPanel.IsValid())
            { return false; }

            if (!localFolderPicker.Validate(ResourceLookup.GetString(167748492), null))
            { return false; }

            if (!remoteFolderInput.Validate(ResourceLookup.GetString(167748463), null))
            { return false; }

            if (IsUseFileFilterChecked() && !fileFilterTextBox.Validate(ResourceLookup.GetString(167748094), false, null))
            { return false; }

            return true;
        }

        public override void Dispose()
            => optionsPanel.Dispose();

        private void OptionsPanel_Changed(object sender, EventArgs e)
            => UpdateControls();

        private void FileFilterCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
            => UpdateControls();

        /// <summary>
        /// Called after loading and whenever the options panel or the filter checkbox changes.
        /// After updating the remote context and the filter controls, it asks the editor to
        /// recompute its content height.
        /// </summary>
        private void UpdateControls()
        {
            remoteFolderInput.SetContext(optionsPanel.GetConnectionContext());
            WpfUtil.EnableControls(IsUseFileFilterChecked(), fileFilterTextBox, fileFilterButton);
            GetEditor().UpdateContentHeight();
        }

        private string ReplaceParameters(string x)
            => optionsPanel.ReplaceParameters(x, false);

        private TypifiedPath GetLocalFolderPath()
            => localFolderPicker.TypifiedPath;

        private void SetLocalFolderPath(TypifiedPath value)
            => localFolderPicker.TypifiedPath = value;

        private TypifiedText GetRemoteFolderPath()
            => remoteFolderInput.TypifiedText;

        private void SetRemoteFolderPath(TypifiedText value)
            => remoteFolderInput.TypifiedText = value;

        /// <summary>
        /// Nullable Value throws if the checkbox is indeterminate, so both checkboxes must hold
        /// true or false.
        /// </summary>
        private bool IsUploadSubfoldersChecked()
            => subfoldersCheckBox.IsChecked.Value;

        private void SetUploadSubfolders(bool value)
            => subfoldersCheckBox.IsChecked = value;

        private bool IsUseFileFilterChecked()
            => fileFilterCheckBox.IsChecked.Value;

        private void SetUseFileFilter(bool value)
            => fileFilterCheckBox.IsChecked = value;

        private string GetFileFilterCondition()
            => fileFilterTextBox.Text;

        private void SetFileFilterCondition(string value)
            => fileFilterTextBox.Text = value;

        #endregion
    }
}

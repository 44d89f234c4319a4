/*
 * Edits a list-files command against Amazon S3: a nested S3 options control, a remote folder
 * selector, and a file-column list. The constructor wires the folder browser to resolve paths
 * through the S3 options. Load hands the command to both the base class and the options control.
 * CollectChanges, ApplyChanges and Validate each handle the options first and the fields owned
 * here afterwards. When the options change, the folder selector is rebound to the options' current
 * connection.
 */
using Morph.CSContracts.Commands;
using Morph.CSContracts;
using System.Linq;
using System;

namespace App.Views
{
    internal sealed partial class AmazonS3FileDriver : AmazonCommandEditorBase
    {
        public AmazonS3FileDriver()
        {
            InitializeComponent();
            folderSelector.Init();
            folderSelector.SetBrowser(AppServices.GetString(StringLookup.Get(1634188232)), StringLookup.Get(1634151484), path => s3Options.ResolvePath(path, false));
            folderSelector.SetLabel(StringLookup.Get(1634151451));
        }

        public AmazonCommandListFiles GetCommand()
        {
            // The cast throws if the loaded command is not an AmazonCommandListFiles.
            return (AmazonCommandListFiles)GetCommandBase();
        }

        public override void Load(AmazonCommandBase command, Project project, EditorContext context)
        {
            base.Load(command, project, context);
            // The same command is also cast to AmazonS3CommandBase for the options control, so the
            // loaded command has to satisfy both casts.
            s3Options.Load((AmazonS3CommandBase)command, project, context);
        }

        public override void CollectChanges(ChangeLog changeLog)
        {
            s3Options.CollectChanges(changeLog);
            if (!RemoteFolderPath.Equals(GetCommand().RemoteFolderPath))
            {
                changeLog.LogChange(GetCommand(), "mb.driver.remoteFolderPath", GetCommand().RemoteFolderPath, RemoteFolderPath);
            }
            // SequenceEqual compares element by element in order, so reordering the columns also
            // counts as a change.
            if (!(Enumerable.SequenceEqual<FileColumn>(GetCommand().Columns, GetColumns())))
            {
                changeLog.LogChange(GetCommand(), "criteriaEditor.l1.columns", GetCommand().Columns, GetColumns());
            }
        }

        public override void ApplyChanges()
        {
            s3Options.ApplyChanges();
            GetCommand().RemoteFolderPath = RemoteFolderPath;
            GetCommand().Columns = GetColumns();
        }

        /// <summary>
        /// Stops at the first failing check: S3 options, then a non-empty remote folder, then a
        /// bucket selection.
        /// </summary>
        public override bool Validate()
        {
            if (!s3Options.Validate())
            {
                return false;
            }
            if (!folderSelector.ValidateNotEmpty("mb.driver.remoteFolderPath", null))
            {
                return false;
            }
            if (!bucketSelector.ValidateSelectedValues("mb.command.passwordIdentity"))
            {
                return false;
            }
            return true;
        }

        public override void Dispose()
        {
            s3Options.Dispose();
        }

        /// <summary>
        /// A change in the options can alter the connection, so the folder selector is given the
        /// new one. Otherwise browsing would keep using the old one.
        /// </summary>
        private void s3Options_Changed(object sender, EventArgs e)
        {
            RefreshFolderSelector();
        }

        private void RefreshFolderSelector()
        {
            folderSelector.SetConnection(s3Options.GetConnection());
        }

        private TypifiedText RemoteFolderPath
        {
            get
            {
                return folderSelector.TypifiedText;
            }
            set
            {
                // Setting re-initializes the selector with the value and the current module rather
                // than only assigning text.
                folderSelector.Init(value, GetModule());
            }
        }
    }
}

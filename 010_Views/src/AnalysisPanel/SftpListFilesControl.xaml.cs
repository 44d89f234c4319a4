/*
 * An editor page for an SFTP list-files command, covering a remote folder path and a set of
 * columns. ShowProperties copies the command's values into the folder text box and the column
 * control. GetPropertyChanges reports each value that differs from the command, and Apply writes
 * both values back. Validate requires a non-empty folder and at least one selected column. The
 * folder box gets a button wired to BrowseRemoteFolderAsync, and that button is enabled only while
 * a data connector is set.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace AnalysisPanel
{
    internal sealed partial class SftpListFilesControl : ActionEditorBase2
    {
        public SftpListFilesControl()
        {
            InitializeComponent();
            // Existing buttons are removed first, so the box ends up with only the browse button
            // added next.
            txtRemoteFolder.ClearButtons();
            txtRemoteFolder.AddButton(Global.GetImageSource(ResourceStrings.Get(-472209221)), ResourceStrings.Get(-472189384), new Func<string, Task<string>>(BrowseRemoteFolderAsync));
        }

        public FileTransferCommandSftpListFiles GetCommand()
        {
            return (FileTransferCommandSftpListFiles)GetActionCommand();
        }

        public override void ShowProperties()
        {
            // The path is cloned before it goes to the text box, and GetPropertyChanges compares
            // the box's value against the command's own path.
            SetRemoteFolderPath(GetCommand().RemoteFolderPath.Clone());
            SetColumns(GetCommand().Columns);
        }

        public override void GetPropertyChanges(PropertyChangeList changes)
        {
            // The path is compared with Equals, while the column lists are compared element by
            // element in order with SequenceEqual. Only the properties that differ get an entry,
            // holding the old and new values.
            if (!GetRemoteFolderPath().Equals(GetCommand().RemoteFolderPath))
            {
                changes.Add(GetCommand(), ResourceStrings.Get(-472144868), GetCommand().RemoteFolderPath, GetRemoteFolderPath());
            }
            if (!GetCommand().Columns.SequenceEqual(GetColumns()))
            {
                changes.Add(GetCommand(), ResourceStrings.Get(-472219043), GetCommand().Columns, GetColumns());
            }
        }

        public override void Apply()
        {
            GetCommand().RemoteFolderPath = GetRemoteFolderPath();
            GetCommand().Columns = GetColumns();
        }

        public override bool Validate()
        {
            // The first failing check returns false, and the checks after it are not run.
            if (!txtRemoteFolder.ValidateNotEmpty(ResourceStrings.Get(-472145269), null))
            {
                return false;
            }
            if (!ctlColumns.ValidateAnySelected(ResourceStrings.Get(-472202016)))
            {
                return false;
            }
            return true;
        }

        public override void SetDataConnector(SshDataConnector connector)
        {
            base.SetDataConnector(connector);
            // A null connector disables browsing, because there is no connection to browse
            // through.
            txtRemoteFolder.SetBrowseEnabled(connector != null);
        }

        private TypifiedText GetRemoteFolderPath()
        {
            return txtRemoteFolder.TypifiedText;
        }

        private void SetRemoteFolderPath(TypifiedText value)
        {
            txtRemoteFolder.SetTypifiedText(value, GetParameters());
        }
    }
}

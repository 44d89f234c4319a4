/*
 * Edits the settings of an S3 file-download command in a WPF panel. The nested s3Control owns the
 * connection part, and every lifecycle step forwards to it before handling the remote file, local
 * folder and file-exists choice. Initialize must run before ShowProperties, GetPropertyChanges or
 * Apply, because those read the command through GetDownloadCommand. ShowProperties pushes command
 * values into the editors. GetPropertyChanges records only values that differ from the command,
 * while Apply writes all three back unconditionally. The remote-file editor's input mode follows
 * s3Control.CanConnect and is refreshed on load and on each connection change.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using Morph;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
    /// <summary>
    /// Interaction logic for AmazonS3DownloadFileControl.xaml
    /// </summary>
    internal sealed class AmazonS3DownloadFileControl : AmazonCommandControlBase, global::System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Assigned by Connect for id 1; every override below calls into it first, so it must be
        /// connected before any of them run.
        /// </summary>
        internal Morph.Commands.AmazonS3CommandControl s3Control;

        internal ParameterEditor2 remoteFileEditor;

        internal Morph.Controls.TypifiedFolderPathControl localFolderControl;

        internal RadioButtonGroup fileExistsOptions;

        public AmazonS3DownloadFileControl()
        {
            // Must come first, because the editor fields stay null until Connect assigns them
            // while the XAML loads.
            InitializeComponent();
            remoteFileEditor.HideListOption();
            // The picker lambda reads s3Control when clicked, not at construction, and hands the
            // editor's argument to ShowFileBrowserDialog with true.
            remoteFileEditor.ShowInputPicker(Global.GetImageSource(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548615025), (string b) => s3Control.ShowFileBrowserDialog(b, true));
            remoteFileEditor.SetInputPlaceholder(ResourceStrings.ResolveString(548542670));
            // The array cast selects the FileExistsOption overload for the null argument.
            fileExistsOptions.SetEnumOptionsExcept((FileExistsOption[])null);
        }

        public AmazonCommandDownloadFile GetDownloadCommand()
        {
            // A direct cast, so it throws if the base command is of any other type.
            return (AmazonCommandDownloadFile)GetCommand();
        }

        public override void Initialize(AmazonCommandBase b, Project d, ActionContainer e)
        {
            base.Initialize(b, d, e);
            // The same command is cast to AmazonS3CommandBase, so b must derive from it or this
            // line throws.
            s3Control.Initialize((AmazonS3CommandBase)b, d, e);
        }

        public override void ShowProperties()
        {
            s3Control.ShowProperties();
            SetRemoteFilePath(GetDownloadCommand().RemoteFilePath.Clone());
            SetLocalFolderPath(GetDownloadCommand().LocalFolderPath.Clone());
            SetFileExistsOption(GetDownloadCommand().FileExistsOption);
            // Runs last, after s3Control.ShowProperties, so CanConnect reflects the connection
            // settings just loaded.
            UpdateInputMode();
        }

        public override void GetPropertyChanges(NamedItemCollection b)
        {
            s3Control.GetPropertyChanges(b);
            // Each value is compared with the command's current one, and only differences are
            // recorded with old and new values; if only the folder changed, exactly one item is
            // added.
            if (!GetRemoteFilePath().Equals(GetDownloadCommand().RemoteFilePath))
            {
                b.AddItem(GetDownloadCommand(), ResourceStrings.ResolveString(548542706), GetDownloadCommand().RemoteFilePath, GetRemoteFilePath());
            }
            if (!GetLocalFolderPath().Equals(GetDownloadCommand().LocalFolderPath))
            {
                b.AddItem(GetDownloadCommand(), ResourceStrings.ResolveString(548544456), GetDownloadCommand().LocalFolderPath, GetLocalFolderPath());
            }
            if (GetFileExistsOption() != GetDownloadCommand().FileExistsOption)
            {
                b.AddItem(GetDownloadCommand(), ResourceStrings.ResolveString(548602873), GetDownloadCommand().FileExistsOption, GetFileExistsOption());
            }
        }

        public override void Apply()
        {
            // Unlike GetPropertyChanges, nothing is compared here; all three properties are
            // overwritten even when unchanged.
            s3Control.Apply();
            GetDownloadCommand().RemoteFilePath = GetRemoteFilePath();
            GetDownloadCommand().LocalFolderPath = GetLocalFolderPath();
            GetDownloadCommand().FileExistsOption = GetFileExistsOption();
        }

        public override void Dispose()
        {
            s3Control.Dispose();
        }

        /// <summary>
        /// Keeps the remote-file input mode in step with the connection state whenever it changes.
        /// </summary>
        private void OnConnectionChanged(object b, EventArgs d)
        {
            UpdateInputMode();
        }

        private void UpdateInputMode()
        {
            remoteFileEditor.SetInputDateMode(s3Control.CanConnect);
        }

        private TypifiedText GetRemoteFilePath()
        {
            return remoteFileEditor.TypifiedText;
        }

        private void SetRemoteFilePath(TypifiedText b)
        {
            // Passing GetDatasetInput lets the editor offer column names from the dataset input
            // alongside the path.
            remoteFileEditor.SetValueWithColumns(b, GetDatasetInput());
        }

        private TypifiedPath GetLocalFolderPath()
        {
            return localFolderControl.TypifiedPath;
        }

        private void SetLocalFolderPath(TypifiedPath b)
        {
            localFolderControl.SetTypifiedPathWithColumnNames(b, GetDatasetInput());
        }

        private FileExistsOption GetFileExistsOption()
        {
            // The selected index maps straight onto the enum, so radio buttons must be in the same
            // order as the enum values; index 1 yields the value 1.
            return (FileExistsOption)fileExistsOptions.SelectedIndex;
        }

        private void SetFileExistsOption(FileExistsOption b)
        {
            fileExistsOptions.SelectedIndex = (int)b;
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (!_contentLoaded)
            {
                _contentLoaded = true;
                System.Uri resourceLocator = new System.Uri(ResourceStrings.ResolveString(548544498), System.UriKind.Relative);
                global::System.Windows.Application.LoadComponent(this, resourceLocator);
            }
        }

        [DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal global::System.Delegate CreateEventHandler(global::System.Type delegateType, string handler)
        {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Ids match the named elements in the XAML; an unknown id skips the field assignments
            // and only marks the content as loaded.
            switch (connectionId)
            {
                case 1:
                    this.s3Control = ((Morph.Commands.AmazonS3CommandControl)(target));
                    return;
                case 2:
                    this.remoteFileEditor = ((ParameterEditor2)(target));
                    return;
                case 3:
                    this.localFolderControl = ((Morph.Controls.TypifiedFolderPathControl)(target));
                    return;
                case 4:
                    this.fileExistsOptions = ((RadioButtonGroup)(target));
                    return;
            }
            this._contentLoaded = true;
        }

        /// <summary>
        /// Guards InitializeComponent so the XAML is loaded at most once per instance.
        /// </summary>
        private bool _contentLoaded;
    }
}

/*
 * Property editor for a SharePoint upload-file command. ShowProperties loads the command's local
 * file path, remote folder path and file-exists option into three controls. GetPropertyChanges
 * compares each control value with the command and records only the properties that differ, along
 * with their old and new values. Apply writes all three values back without comparing them.
 * GetCommand casts the command passed to the constructor, so every step reads and writes that same
 * object.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
/// Interaction logic for SharePointUploadFileEditor.xaml
/// </summary>
internal sealed partial class SharePointUploadFileEditor :  PropertyEditorBase2
{
        /// <summary>
        /// The remote folder box is set up without a list option and with an input picker whose
        /// icon opens the file browser.
        /// </summary>
        public SharePointUploadFileEditor(SharePointCommandUploadFile b) : base(b)
		{
            InitializeComponent();
            RemoteFolderBox.HideListOption();
            RemoteFolderBox.ShowInputPicker(Global.GetImageSource("folder-parent-folder-2.ico"), "folder name", d => ShowFileBrowser(d, false, false));
            FileExistsSelector.SetEnumOptionsExcept<FileExistsOption>(null);
		}
        public new SharePointCommandUploadFile GetCommand()
        {
			// The cast holds because the constructor only accepts a SharePointCommandUploadFile
			// and passes it to the base.
			return (SharePointCommandUploadFile)base.GetCommand();
        }
        public override void ShowProperties()
        {
            // The paths are passed to the controls as clones of the command's values.
            SetLocalFilePath(GetCommand().LocalFilePath.Clone());
            SetRemoteFolderPath(GetCommand().RemoteFolderPath.Clone());
            SetFileExistsOption(GetCommand().FileExistsOption);
            // Called after the values are loaded, so the remote folder box's input mode is set
            // only once its content is in place.
            OnContentReady();
        }

        public override void GetPropertyChanges(NamedItemCollection b)
        {
            // Each property is compared on its own, so an unchanged property adds no entry.
            if (!GetLocalFilePath().Equals(GetCommand().LocalFilePath))
            {
                b.AddItem(GetCommand(), "LocalFilePath", GetCommand().LocalFilePath, GetLocalFilePath());
            }
            if (!GetRemoteFolderPath().Equals(GetCommand().RemoteFolderPath))
            {
                b.AddItem(GetCommand(), "RemoteFolderPath", GetCommand().RemoteFolderPath, GetRemoteFolderPath());
            }
            if (GetFileExistsOption() != GetCommand().FileExistsOption)
            {
                b.AddItem(GetCommand(), "FileExistsOption", GetCommand().FileExistsOption, GetFileExistsOption());
            }
        }

        public override void Apply()
        {
            // Every property is assigned, even those that did not change.
            GetCommand().LocalFilePath = GetLocalFilePath();
            GetCommand().RemoteFolderPath = GetRemoteFolderPath();
            GetCommand().FileExistsOption = GetFileExistsOption();
        }

        override public void OnContentReady()
        {
            RemoteFolderBox.SetInputDateMode(HasBrowser());
        }


        /// <summary>
        /// Gets the local file path
        /// </summary>
        /// <returns></returns>
        private TypifiedPath GetLocalFilePath()
        {
            return LocalPathBox.TypifiedPath;
        }
        /// <summary>
        /// Sets the local file path
        /// </summary>
        private void SetLocalFilePath(TypifiedPath localFilePath)
        {
            // Column names from the first input are supplied together with the path.
            LocalPathBox.SetTypifiedPathWithColumnNames(localFilePath, GetFirstInput());
        }
        /// <summary>
        /// Gets the remote folder path
        /// </summary>
        /// <returns></returns>
        private TypifiedText GetRemoteFolderPath()
        {
            return RemoteFolderBox.TypifiedText;
        }

        /// <summary>
        /// Sets the remote folder path
        /// </summary>
        private void SetRemoteFolderPath(TypifiedText remoteFolderPath)
        {
            RemoteFolderBox.SetValueWithColumns(remoteFolderPath, GetFirstInput());
        }
        /// <summary>
        /// Gets the file exists option
        /// </summary>
        /// <returns></returns>
        private FileExistsOption GetFileExistsOption()
        {
            // The getter and SetFileExistsOption both assume the selector's item order matches the
            // enum's integer values, so index 0 maps to value 0.
            return (FileExistsOption)FileExistsSelector.SelectedIndex;
        }
        /// <summary>
        /// Sets the file exists option
        /// </summary>
        private void SetFileExistsOption(FileExistsOption value)
        {
            FileExistsSelector.SelectedIndex = (int)value;
        }
    }

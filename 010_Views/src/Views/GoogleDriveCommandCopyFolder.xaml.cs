/*
 * Edits a Google Drive copy-folder command, which has a source folder path, a destination path and
 * an option for when the destination already exists. ShowProperties copies the command's three
 * values into the controls. GetPropertyChanges records each control value that differs from the
 * command as a named change holding the old and new value. Apply writes all three back to the
 * command. Both path inputs get a folder picker and follow the file-browser state through
 * OnFileBrowserSet.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common;
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Baml2006;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Xaml;
using Morph.CSContracts.Util;
using Morph.CSContracts.DataConnectors;

namespace Views
{
    /// <summary>
    /// Interaction logic for GoogleDriveCommandCopyFolder.xaml
    /// </summary>
    internal sealed partial class GoogleDriveCopyFolderEditor : GoogleDriveCommandEditor
    {
        public GoogleDriveCopyFolderEditor(GoogleDriveCommandCopyFolder command) : base(command)
        {
            InitializeComponent();

            inputTextBoxFolder.HideListOption();
            inputTextBoxFolder.ShowInputPicker(Global.GetImageSource("Folder16"), GoogleDriveDataConnector.FolderDataTypeDescription, ShowFolderDialog);

            inputTextBoxDestination.HideListOption();
            inputTextBoxDestination.ShowInputPicker(Global.GetImageSource("Folder16"), GoogleDriveDataConnector.FolderDataTypeDescription, ShowFolderDialog);

            // The combo is read and written by casting SelectedIndex to and from the enum, so its
            // item order has to match the enum's numeric values.
            comboBoxExistsAction.SetEnumOptionsExcept<CopyFolderExistsOption>(null);
        }

        public new GoogleDriveCommandCopyFolder GetCommand()
        {
            return (GoogleDriveCommandCopyFolder)base.GetCommand();
        }

        public override void ShowProperties()
        {
            // The inputs get clones rather than the command's own path objects, and
            // GetPropertyChanges later compares the control values against those originals.
            SetFolderPathTextBox(GetCommand().FolderPath.Clone());
            SetDestinationPathTextBox (GetCommand().DestinationPath.Clone());
            SetExistsAction(GetCommand().CopyFolderExistsOption);

            // After the values are loaded, this sets both path inputs' mode from the current
            // file-browser state.
            OnFileBrowserSet();
        }

        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            // Determine property change:

            if (!GetFolderPathTextBox().Equals(GetCommand().FolderPath))
                changes.AddItem(GetCommand(), nameof(GoogleDriveCommandCopyFolder.FolderPath), GetCommand().FolderPath, GetFolderPathTextBox());

            if (!GetDestinationPathTextBox().Equals(GetCommand().DestinationPath))
                changes.AddItem(GetCommand(), nameof(GoogleDriveCommandCopyFolder.DestinationPath), GetCommand().DestinationPath, GetDestinationPathTextBox());

            if (GetExistsAction() != GetCommand().CopyFolderExistsOption)
                changes.AddItem(GetCommand(), nameof(GoogleDriveCommandCopyFolder.CopyFolderExistsOption), GetCommand().CopyFolderExistsOption, GetExistsAction());
        }

        public override void Apply()
        {
            // Apply assigns all three values whether or not they changed, so it does not depend on
            // GetPropertyChanges having run.
            GetCommand().FolderPath = GetFolderPathTextBox();
            GetCommand().DestinationPath = GetDestinationPathTextBox();
            GetCommand().CopyFolderExistsOption = GetExistsAction();
        }

        public override void OnFileBrowserSet()
        {
            // Both folder inputs follow the file-browser state, as both have the remote picker.
            inputTextBoxFolder.SetInputDateMode(HasFileBrowser());
            inputTextBoxDestination.SetInputDateMode(HasFileBrowser());
        }

        private TypifiedText GetFolderPathTextBox()
        {
            return inputTextBoxFolder.TypifiedText;
        }

        private void SetFolderPathTextBox(TypifiedText input)
        {
            // The value is shown together with column information from the command's first input,
            // as is the destination below.
            inputTextBoxFolder.SetValueWithColumns(input, GetFirstInput());
        }


        private TypifiedText GetDestinationPathTextBox()
        {
            return inputTextBoxDestination.TypifiedText;
        }

        private void SetDestinationPathTextBox(TypifiedText input)
        {
            inputTextBoxDestination.SetValueWithColumns(input, GetFirstInput());
        }

        private CopyFolderExistsOption GetExistsAction()
        {
            // For example, SelectedIndex 0 maps to the enum member whose numeric value is 0, and
            // member 2 is set back as index 2.
            return (CopyFolderExistsOption) comboBoxExistsAction.SelectedIndex;
        }

        private void SetExistsAction(CopyFolderExistsOption action)
        {
            comboBoxExistsAction.SelectedIndex = (int) action;
        }

    }
}

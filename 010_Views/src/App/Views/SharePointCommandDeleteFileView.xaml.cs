/*
 * Edits a SharePoint delete-file command through a path editor with server file suggestions and a
 * combo box of FileNotFoundOption values. ReadFromCommand fills the controls from the command,
 * RecordChanges reports each field whose control value differs from the command, and ApplyChanges
 * writes the control values back. RecordChanges has to run before ApplyChanges, because once the
 * values are written back the comparisons find no differences and nothing is recorded.
 */
namespace App.Views
{
    using System;
    using System.Windows.Markup;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;

    internal sealed partial class SharePointDeleteFileEditor : CommandEditorBase,
        IComponentConnector
    {
        public SharePointDeleteFileEditor(SharePointCommandDeleteFile ac) :
                base(ac)
        {
            this.InitializeComponent();
            this.PathEditor.HideChoiceMode();
            // Suggestions use a resource image and label, and they call
            // GetServerFilePathAndTypifiedText to resolve the entered text.
            this.PathEditor.ConfigureTextSuggestions(
                            AppContext2.GetImage(StringResources.Get(1620353622)),
                            StringResources.Get(1620356285),
                            this.GetServerFilePathAndTypifiedText);
            // Fills the combo from the enum; FileNotFoundOption() and SetFileNotFoundOption rely
            // on the item order matching the enum's integer values.
            this.FileNotFoundSelector.InitializeComboContent<
                        FileNotFoundOption>();
        }

        public SharePointCommandDeleteFile GetCommand()
        {
            return (SharePointCommandDeleteFile)this.GetBaseCommand();
        }

        public override void ReadFromCommand()
        {
            // Binds a Clone() of RemoteFilePath together with the command's metadata, so the path
            // editor can resolve typified fields.
            this.SetTypifiedText(
                            this.GetCommand().
                            RemoteFilePath.Clone());
            this.SetFileNotFoundOption(
                            this.GetCommand().
                            FileNotFoundOption);
            // Runs after the values are loaded so that suggestions follow the editor's current
            // editability.
            this.InitializeControlsState();
        }

        public override void RecordChanges(
                            ChangeRecorder recorder)
        {
            // Each field is recorded with the command, a resource label, the old command value and
            // the new control value.
            if (!this.TypifiedText().Equals(
                            this.GetCommand().
                            RemoteFilePath))
            {
                recorder.AddChange(
                            this.GetCommand(),
                            StringResources.Get(1620332210),
                            this.GetCommand().RemoteFilePath,
                            this.TypifiedText());
            }

            if (this.FileNotFoundOption() != this.
                            GetCommand().FileNotFoundOption)
            {
                recorder.AddChange(
                            this.GetCommand(),
                            StringResources.Get(1620332199),
                            this.GetCommand().
                            FileNotFoundOption,
                            this.FileNotFoundOption());
            }
        }

        public override void ApplyChanges()
        {
            this.GetCommand().RemoteFilePath =
                            this.TypifiedText();
            this.GetCommand().FileNotFoundOption =
                            this.FileNotFoundOption();
        }

        /// <summary>
        /// Only the path is validated; the FileNotFoundOption selection is not checked.
        /// </summary>
        public override bool Validate()
        {
            if (!this.PathEditor.ValidateInput(
                            StringResources.Get(1620332108),
                            null))
            {
                return false;
            }

            return true;
        }

        public override void InitializeControlsState()
        {
            this.PathEditor.SetTextSuggestionsEnabled(this.IsEditable());
        }

        /// <summary>
        /// Forwards to the base class with both flags set to true.
        /// </summary>
        private string GetServerFilePathAndTypifiedText(string paraName)
        {
            return this.GetServerFilePathValue(paraName, true, true);
        }

        private TypifiedText TypifiedText()
        {
            return this.PathEditor.TypifiedText;
        }

        private void SetTypifiedText(TypifiedText value)
        {
            this.PathEditor.BindWithMetaData(
                            value,
                            this.GetMetaDataset());
        }

        private FileNotFoundOption FileNotFoundOption()
        {
            // The selected index is cast directly to the enum, so index 2 yields the enum member
            // whose value is 2.
            return (FileNotFoundOption)this.FileNotFoundSelector.
                            SelectedIndex;
        }

        private void SetFileNotFoundOption(FileNotFoundOption value)
        {
            this.FileNotFoundSelector.SelectedIndex = (int)value;
        }
    }
}

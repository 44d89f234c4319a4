/*
 * Editor view for an upload command that edits two values: a column of the first input that lists
 * the files, and a remote folder path held as TypifiedText. LoadViewState copies the command's
 * values into the column selector and the folder editor. TakeInputInfosFromForm records each value
 * that differs in the ChangeRecorder, and ApplyChanges writes both form values back onto the
 * command. ValidateInput checks only the column selector.
 */
#pragma warning disable 1591

using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;

namespace App.Views
{
    internal sealed partial class OneDriveUploadFilesView
    {
        public OneDriveUploadFilesView(OneDriveCommandUploadFiles values)
            : base(values)
        {
            InitializeComponent();

            // The folder editor gets text suggestions, with CustomIsFileNameAcccepted as the
            // acceptance check for suggested names.
            typifiedTextEditor.HideChoiceMode();
            typifiedTextEditor.ConfigureTextSuggestions(
                AppContext2.bws(StringResources.bcp(1620353622)),
                StringResources.bcp(1620332417),
                CustomIsFileNameAcccepted);

        }

        public OneDriveCommandUploadFiles GetCommand()
        {
            // The command object is kept by the base class and cast here to the concrete command
            // type.
            return (OneDriveCommandUploadFiles) GetLazyActionCommandValues();
        }


        #region Overrides

        

        /// <inheritdoc />
        public override void LoadViewState()
        {
            // The warning panel is shown only while the first input has not been calculated.
            WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, firstInputWarningPanel);

            columnSelector.SetTypifiedOrDelayedValueController(
                TextExporter.GetDelayedValueController(Action.FirstInput, GetCommand().FileListColumnName), 
                GetCommand().FileListColumnName,
                false);

            SetRemoteFolderPath(GetCommand().RemoteFolderPath.Clone());

            // Re-evaluates whether suggestions are enabled once the folder path has been bound.
            AfterFormTextBoxChanged();
        }

        /// <inheritdoc />
        public override void TakeInputInfosFromForm(ChangeRecorder comparer)
        {
            // Only changed values are registered, each with its old value followed by its new
            // value.
            if (GetSelectedFileListColumnValue() != GetCommand().FileListColumnName)
            {
                comparer.Register(GetCommand(), 
                    nameof(OneDriveCommandUploadFiles.FileListColumnName), 
                    GetCommand().FileListColumnName, GetSelectedFileListColumnValue());
            }

            // TypifiedText values are compared with Equals, not by reference.
            if (!GetRemoteFolderPath().Equals(GetCommand().RemoteFolderPath))
            {
                comparer.Register(GetCommand(),
                    nameof(OneDriveCommandUploadFiles.RemoteFolderPath),
                    GetCommand().RemoteFolderPath, GetRemoteFolderPath());
            }
        }

        /// <inheritdoc />
        public override void ApplyChanges()
        {
            GetCommand().FileListColumnName = GetSelectedFileListColumnValue();
            GetCommand().RemoteFolderPath = GetRemoteFolderPath();
        }

        /// <inheritdoc />
        public override bool ValidateInput()
        {
            if (!columnSelector.IsInputValid(StringResources.bcp(1620335747), null))
            {
                return false;
            }

            return true;
        }

        public override void AfterFormTextBoxChanged()
        {
            // Suggestions are switched on or off from the folder verification text provided by the
            // base class.
            typifiedTextEditor.SetTextSuggestionsEnabled(GetFolderVerificationText());
        }

        #endregion

        #region Private methods

        private string CustomIsFileNameAcccepted(string fileName)
        {
            // Adapts IsFileNameAccepted to the single-argument callback ConfigureTextSuggestions
            // expects, fixing both flags to false.
            return IsFileNameAccepted(fileName, false, false);
        }


        private string GetSelectedFileListColumnValue()
        {
            return columnSelector.SelectedValue;
        }

        /// <summary>
        /// Get remoteFolderPath
        /// </summary>
        private TypifiedText GetRemoteFolderPath()
        {
            return typifiedTextEditor.TypifiedText;
        }


        private void SetRemoteFolderPath(TypifiedText value)
        {
            // The path is bound together with the source table or dictionary metadata taken from
            // the base class.
            typifiedTextEditor.BindWithMetaData(value, GetSourceDataTableOrDictionary());
        }

        #endregion
    }

}
